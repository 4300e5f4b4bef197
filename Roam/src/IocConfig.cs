/*
 * Builds the Autofac container in one pass. Platform services become lazily fetched singletons, a
 * few stateful services are single instances, and the other services are created on every resolve.
 * Assembly scanning adds every concrete migration, feature, page and page model, and generic pages
 * and models are registered as open generics. Nothing is resolved while registering; the container
 * is built last and handed back to the caller.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using IdentityModel.OidcClient.Browser;
using Polly.Registry;
using Roam.Data;
using Roam.Features;
using Roam.Infrastructure;
using Roam.Infrastructure.Migrations;
using Roam.Notifications;
using Roam.RestApi;
using Roam.Services;
using Roam.Services.Authentication;
using Roam.Services.Routing;
using Roam.Services.Search;
using Roam.Utils;
using Roam.View.Pages;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;

namespace Roam
{
    /// <summary>
    /// Builds the container the app resolves its services, pages and models from. Platform services
    /// come from the head through the Xamarin.Forms DependencyService.
    /// </summary>
    public static class IocConfig
    {
        public static IContainer Configure()
        {
            var builder = new ContainerBuilder();
            var assembly = typeof(IocConfig).Assembly;

            // The Android head marks implementations such as SQLite_Android and
            // EncryptionService_Android with the assembly-level Dependency attribute, which is how
            // DependencyService finds them.
            RegisterPlatformService<IFileUtils>(builder);
            RegisterPlatformService<IDeviceUtils>(builder);
            RegisterPlatformService<ILocalize>(builder);
            RegisterPlatformService<ISQLite>(builder);
            RegisterPlatformService<IEncryptionService>(builder);
            RegisterPlatformService<ILocalNotificationService>(builder);
            RegisterPlatformService<IBrowser>(builder);
            RegisterPlatformService<IGeolocator>(builder);

            // These keep state (caches, clients, semaphores), so there is one of each.
            builder.RegisterType<Repository>().As<IRepository>().SingleInstance();
            builder.RegisterType<RestApiProvider>().As<IRestApiProvider>().SingleInstance();
            builder.RegisterType<OpenIdConnectService>().As<IOpenIdConnectService>().SingleInstance();
            builder.RegisterType<MobileConfigService>().As<IMobileConfigService>().SingleInstance();
            builder.RegisterType<PinnedKeysService>().As<IPinnedKeysService>().SingleInstance();
            builder.RegisterType<KeepAliveService>().As<IKeepAliveService>().SingleInstance();
            builder.RegisterType<FormDataService>().As<IFormDataService>().SingleInstance();
            // The registry is created once, here during configuration, and that one object is
            // given to every consumer.
            builder.RegisterInstance(ResiliencePolicyRegistry.GetRegistry()).As<IReadOnlyPolicyRegistry<string>>();

            // No lifetime is given from here on, so Autofac's default applies: every resolve
            // builds a new instance, and nothing these services keep in fields is shared between
            // consumers.
            builder.RegisterType<SecureRepository>().As<ISecureRepository>();
            builder.RegisterType<DbMigrator>().As<IDbMigrator>();
            builder.RegisterType<DateTimeOffsetProvider>().As<IDateTimeOffsetProvider>();
            builder.RegisterType<RoamApiService>().As<IRoamApiService>();
            builder.RegisterType<RoamLoginApiService>().As<IRoamLoginApiService>();
            // One registration exposes both interfaces, but without SingleInstance each resolve of
            // either interface still gets its own new object.
            builder.RegisterType<RoamConfigSettingsApiService>().As<IRoamConfigSettingsApiService>().As<IRoamConfigSettingsApi>();
            builder.RegisterType<RoamSearchApiService>().As<IRoamSearchApiService>();
            builder.RegisterType<AuthenticationService>().As<IAuthenticationService>();
            builder.RegisterType<BasicAuthenticationService>().As<IBasicAuthenticationService>();
            builder.RegisterType<AuthenticationResponseService>().As<IAuthenticationResponseService>();
            builder.RegisterType<AuthenticationResultHandler>().As<IAuthenticationResultHandler>();
            builder.RegisterType<SettingsService>().As<ISettingsService>();
            builder.RegisterType<StyleService>().As<IStyleService>();
            builder.RegisterType<NavigationService>().As<INavigationService>();
            builder.RegisterType<NotificationNavigationService>().As<INotificationNavigationService>();
            builder.RegisterType<ProfileDataService>().As<IProfileDataService>();
            builder.RegisterType<PushNotificationRegistrationService>().As<IPushNotificationRegistrationService>();
            builder.RegisterType<FormDefinitionService>().As<IFormDefinitionService>();
            builder.RegisterType<RecordUploadService>().As<IRecordUploadService>();
            builder.RegisterType<RecordValidationService>().As<IRecordValidationService>();
            builder.RegisterType<UploadHistoryService>().As<IUploadHistoryService>();
            builder.RegisterType<TransientRecordService>().As<ITransientRecordService>();
            builder.RegisterType<LinkCountService>().As<ILinkCountService>();
            builder.RegisterType<SearchService>().As<ISearchService>();
            builder.RegisterType<RoutingService>().As<IRoutingService>();
            builder.RegisterType<DialogService>().As<IDialogService>();
            builder.RegisterType<AttachmentsService>().As<IAttachmentsService>();

            // The scan skips interfaces and abstract classes, so each concrete migration is
            // registered as IDbMigration and resolving a collection of IDbMigration returns all of
            // them.
            builder.RegisterAssemblyTypes(assembly)
                .Where(t => typeof(IDbMigration).IsAssignableFrom(t))
                .As<IDbMigration>();

            // Features, pages and page models are resolved by their own type.
            builder.RegisterAssemblyTypes(assembly)
                .Where(t => typeof(IFeature).IsAssignableFrom(t) || typeof(Page).IsAssignableFrom(t) || typeof(BaseModel).IsAssignableFrom(t))
                .AsSelf();
            // Assembly scanning leaves out open generic definitions, so each non-abstract generic
            // page or model is registered here as an open generic. Autofac then closes it on
            // demand for whatever type argument is requested.
            foreach (var type in assembly.GetTypes().Where(t => t.IsGenericTypeDefinition && !t.IsAbstract
                && (typeof(Page).IsAssignableFrom(t) || typeof(BaseModel).IsAssignableFrom(t))))
            {
                builder.RegisterGeneric(type).AsSelf();
            }

            // Each call starts from a new builder, so a second call gives an independent container
            // whose singletons, such as Repository, are separate objects.
            return builder.Build();
        }

        private static void RegisterPlatformService<T>(ContainerBuilder builder) where T : class
        {
            // The lambda runs on the first resolve rather than at registration, and SingleInstance
            // keeps that first result for the container's lifetime.
            builder.Register(c => DependencyService.Get<T>()).As<T>().SingleInstance();
        }
    }
}
