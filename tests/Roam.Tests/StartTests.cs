/*
 * Starts the app in its own process from several starting points. These are an empty app data
 * folder, a managed configuration string of ';'-separated key=value pairs, a link, a typed address
 * and a scanned code. Each test asserts the first page shown and the server address the database
 * then holds. The last test reads device details through IDeviceUtils after a managed start.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Autofac;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Roam.Utils;
using Roam.View.Pages;
using Roam.View.Pages.Login;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The start: the first page the app shows, from a fresh app data folder, the managed
    /// configuration or a link, and the server address typed on ServerAddressPage.
    /// </summary>
    public class StartTests : AppTest
    {
        [Fact]
        public void FreshStartShowsWelcomePage() => InOwnProcess(async () =>
        {
            // A fresh start must create an installation id but store no server address.
            StartApp();
            await WaitForPage<WelcomePage>();
            Assert.NotNull(App.InstallationId);
            Assert.Null(App.DB.GetServerUrl());
        });

        [Fact]
        public void ManagedServerShowsLoginPage() => InOwnProcess(async () =>
        {
            var server = StartServer();
            // ServerURL alone goes straight to login and is stored as the server address.
            StartApp(restrictions: $"ServerURL={server}");
            await WaitForPage<LoginPage>();
            Assert.Equal(server, App.DB.GetServerUrl());
        });

        [Fact]
        public void ManagedServerThatMayChangeShowsServerAddressPage() => InOwnProcess(async () =>
        {
            var server = StartServer();
            // Adding AllowChangeServer=true shows the address page instead of login.
            StartApp(restrictions: $"ServerURL={server};AllowChangeServer=true");
            await WaitForPage<ServerAddressPage>();
        });

        [Fact]
        public void OpenLoginLinkShowsLoginPage() => InOwnProcess(async () =>
        {
            var server = StartServer();
            // The openLogin link still goes to login, even though changing the server is allowed.
            StartApp("alvovex-roam://open?openLogin=true", $"ServerURL={server};AllowChangeServer=true");
            await WaitForPage<LoginPage>();
        });

        [Fact]
        public void ServerAddressPageRefusesAnInvalidAddressAndTakesAValidOne() => InOwnProcess(async () =>
        {
            var server = StartServer();
            StartApp();
            var welcome = await WaitForPage<WelcomePage>();
            OnMain(() => { welcome.ServerAddressCommand.Execute(null); return 0; });
            var page = await WaitForPage<ServerAddressPage>();

            // An invalid address raises an alert, keeps the same page and stores nothing.
            OnMain(() => page.ServerAddress = "not an address");
            await Run(page.SubmitCommand);
            Assert.Contains(Alerts, a => a.Message == AppResources.InvalidServerAddress);
            Assert.Same(page, ShownPage());
            Assert.Null(App.DB.GetServerUrl());

            // Sets the valid address and submits it in a single main-thread call.
            OnMain(() => { page.ServerAddress = server; page.SubmitCommand.Execute(null); return 0; });
            await WaitForPage<LoginPage>();
            Assert.Equal(server, App.DB.GetServerUrl());
        });

        [Fact]
        public void ScannedServerAddressLeadsToLoginPage() => InOwnProcess(async () =>
        {
            var server = StartServer();
            // Read as the scanned code; the test also expects camera permission to be granted
            // afterwards.
            Environment.SetEnvironmentVariable("ROAM_QRCODE", server);
            StartApp();
            var welcome = await WaitForPage<WelcomePage>();
            OnMain(() => { welcome.ScanAddressCommand.Execute(null); return 0; });
            await WaitForPage<LoginPage>();
            Assert.Equal(server, App.DB.GetServerUrl());
            Assert.Equal(PermissionStatus.Granted, await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera));
        });

        [Fact]
        public void DeviceUtilitiesReadTheInstalledAppAndItsManagedConfiguration() => InOwnProcess(async () =>
        {
            // The configured address is only read back here; the address page confirms the
            // restrictions were applied.
            var activity = StartApp(restrictions: "ServerURL=http://127.0.0.1:1;AllowChangeServer=true");
            await WaitForPage<ServerAddressPage>();
            var device = OnMain(() => App.IocContainer.Resolve<IDeviceUtils>());

            Assert.Equal("1.0 (1)", device.GetVersionNumber());
            Assert.Equal("http://127.0.0.1:1", device.GetServerUrlFromAppConfig());
            Assert.True(device.AllowChangeServer());
            Assert.False(device.IsJailBroken);
            Assert.True(device.IsChromeInstalled);
            // PreventScreenLock(true) must set KeepScreenOn on the activity's window.
            OnMain(() => { device.PreventScreenLock(true); return 0; });
            Assert.True(activity.Window.Flags.HasFlag(WindowManagerFlags.KeepScreenOn));
        });
    }
}
