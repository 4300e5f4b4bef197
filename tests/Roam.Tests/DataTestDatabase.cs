using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Roam.Data;
using Roam.Infrastructure;
using Roam.Infrastructure.Migrations;
using Roam.Utils;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Roam.Tests
{
    /// <summary>
    /// A database file for tests, opened as the device opens it (double-quoted literals allowed).
    /// </summary>
    internal class DataTestDatabase : ISQLite
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");

        private static readonly Lazy<IRepository> SharedRepository = new Lazy<IRepository>(CreateAppRepository);

        public SQLiteConnection GetConnection()
        {
            var connection = new SQLiteConnection(_path);
            SQLitePCL.raw.sqlite3_db_config(connection.Handle, 1013, 1, out _);
            SQLitePCL.raw.sqlite3_db_config(connection.Handle, 1014, 1, out _);
            return connection;
        }

        /// <summary>
        /// Every migration of the app, built with null for the services they take.
        /// </summary>
        public static IDbMigration[] AllMigrations()
        {
            return typeof(DbMigrator).Assembly.GetTypes()
                .Where(t => typeof(IDbMigration).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IDbMigration) Activator.CreateInstance(t, t.GetConstructors()[0].GetParameters().Select(p => (object) null).ToArray()))
                .ToArray();
        }

        /// <summary>
        /// Migrates this file; the migrations read Device.RuntimePlatform, so an Android platform
        /// is set first when none is.
        /// </summary>
        public DataTestDatabase Migrate()
        {
            try
            {
                _ = Device.RuntimePlatform;
            }
            catch (InvalidOperationException)
            {
                Device.PlatformServices = DispatchProxy.Create<IPlatformServices, AndroidPlatform>();
            }
            new DbMigrator(this, AllMigrations(), new DateTimeOffsetProvider()).Migrate();
            return this;
        }

        /// <summary>
        /// The repository the models reach through App.DB; when no container is set yet, one on a
        /// freshly migrated file.
        /// </summary>
        public static IRepository AppRepository => SharedRepository.Value;

        private static IRepository CreateAppRepository()
        {
            if (App.IocContainer == null)
            {
                var builder = new ContainerBuilder();
                builder.RegisterInstance(new Repository(null, new DataTestDatabase().Migrate(), null)).As<IRepository>();
                App.IocContainer = builder.Build();
            }
            return App.DB;
        }

        /// <summary>
        /// A Forms platform that only answers RuntimePlatform, as Android.
        /// </summary>
        public class AndroidPlatform : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return targetMethod.Name == "get_RuntimePlatform" ? Device.Android : throw new NotSupportedException(targetMethod.Name);
            }
        }
    }
}
