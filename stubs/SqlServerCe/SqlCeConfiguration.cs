// Stand-in for SQL Server Compact 4.0 under Entity Framework 6 (a Windows-only engine that is not
// served here): registers SQLite under the invariant name System.Data.SqlServerCe.4.0.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace SqlServerCe
{
    /// <summary>
    /// Code-based configuration that a program names in its app.config
    /// (entityFramework codeConfigurationType).
    /// </summary>
    public class SqlCeConfiguration : DbConfiguration
    {
        public const string ProviderName = "System.Data.SqlServerCe.4.0";

        public SqlCeConfiguration()
        {
            SetProviderFactory(ProviderName, SQLiteFactory.Instance);
            // The netstandard SQLiteConnection does not name its factory.
            SetProviderFactoryResolver(new FactoryResolver());
            SetProviderServices(ProviderName, SqlCeProviderServices.Instance);
            SetDefaultConnectionFactory(new SqlCeConnectionFactory(ProviderName));
            SetMigrationSqlGenerator(ProviderName, () => new SqlCeMigrationSqlGenerator());
            AddInterceptor(new DropConstraintInterceptor());
            AddInterceptor(new ForeignKeysInterceptor());
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
