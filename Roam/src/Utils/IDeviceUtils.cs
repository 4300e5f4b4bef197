/*
 * Platform hooks: screen lock, the version number, keyboard shown and hidden events, the server
 * URL from app config, device checks, asynchronous key/value storage and map setup.
 */
using System;
using System.Threading.Tasks;

namespace Roam.Utils
{
    public interface IDeviceUtils
    {
        void PreventScreenLock(bool prevent);
        string GetVersionNumber();

        event EventHandler KeyboardIsShown;
        event EventHandler KeyboardIsHidden;

        string GetServerUrlFromAppConfig();
        bool AllowChangeServer();

        bool IsChromeInstalled { get; }
        bool IsJailBroken { get; }
        Task SetAsync(string key, string value);
        void InitMaps(string mapAuthKey);
    }
}
