/*
 * Sets up Entity Framework 6 over the SQLite file named by Settings.Location. The provider is
 * configured in code by ReportDbConfiguration, which the DbConfigurationType attribute attaches to
 * the context. The context never creates or checks tables, so the schema must already exist in the
 * file before the first query.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace CheckReportClient.Database
{
    /// <summary>
    /// Контекст базы данных SQLite из файла Classes.Settings.Location
    /// </summary>
    [DbConfigurationType(typeof(ReportDbConfiguration))]
    public class ReportContext : DbContext
    {
        /// <summary>
        /// Runs once before the first context is built. A null initializer stops EF from checking
        /// or creating the database, so a missing table fails only when it is first queried or
        /// saved.
        /// </summary>
        static ReportContext()
        {
            // Таблицы создает MainWindow.CreateDatabase, поэтому инициализатор не нужен
            System.Data.Entity.Database.SetInitializer<ReportContext>(null);
        }

        /// <summary>
        /// Settings.Location is read on every construction, so a changed path affects only contexts
        /// created afterwards. Passing true makes the context dispose the SQLiteConnection it owns.
        /// </summary>
        public ReportContext()
            : base(new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = Classes.Settings.Location }.ConnectionString), true)
        { }

        public DbSet<Organization> Organizations { get; set; }
        public DbSet<Document> Documents { get; set; }
        public DbSet<Package> Packages { get; set; }
        public DbSet<ReceiveMessage> ReceiveMessages { get; set; }
    }

    /// <summary>
    /// Настройка поставщика SQLite для Entity Framework в коде, без App.config
    /// </summary>
    public class ReportDbConfiguration : DbConfiguration
    {
        public ReportDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            // EF looks up provider services by the invariant name, so this registration is what
            // lets queries and saves run over SQLite.
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
        }

        /// <summary>
        /// Для соединения SQLite отдает фабрику SQLite, для остальных - зарегистрированную
        /// </summary>
        private class FactoryResolver : System.Data.Entity.Infrastructure.IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                // Maps a SQLiteConnection to its factory without any provider registration in a
                // config file; other connection types still go through DbProviderFactories.
                if (connection is SQLiteConnection)
                    return SQLiteFactory.Instance;
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
