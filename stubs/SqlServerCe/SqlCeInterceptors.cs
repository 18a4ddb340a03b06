// Stand-in for what SQL Server Compact 4.0 does on its own and SQLite does not: adding and dropping
// a named constraint, and enforcing foreign keys on every connection.
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Text.RegularExpressions;

namespace SqlServerCe
{
    /// <summary>
    /// Carries out ALTER TABLE [T] DROP CONSTRAINT [C] by cutting the constraint out of the table's
    /// stored definition, and ALTER TABLE [T] ADD CONSTRAINT ... by adding it at the end (SQLite's
    /// writable_schema route).
    /// </summary>
    public class DropConstraintInterceptor : IDbCommandInterceptor
    {
        private static readonly Regex DropConstraint = new Regex(@"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+DROP\s+CONSTRAINT\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex AddConstraint = new Regex(@"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ADD\s+(CONSTRAINT\s.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Only commands run as non-queries are matched, and only table and constraint names made
        /// of word characters, bare or in brackets. SQL Server Compact carries out ALTER TABLE ...
        /// ADD CONSTRAINT and DROP CONSTRAINT itself, however the command reaches it.
        /// </summary>
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            var drop = DropConstraint.Match(command.CommandText);
            var add = AddConstraint.Match(command.CommandText);
            if (!drop.Success && !add.Success)
                return;
            var table = (drop.Success ? drop : add).Groups[1].Value;
            var definition = (string)Execute(command, "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @p0", table);
            // An added constraint goes last; a dropped one runs from its name to the next comma
            // outside brackets, or to the end.
            var cut = add.Success ? definition.Substring(0, definition.LastIndexOf(')')) + ", " + add.Groups[2].Value + ")"
                : Regex.Replace(definition, @",\s*CONSTRAINT\s+\[?" + Regex.Escape(drop.Groups[2].Value) + @"\]?\s+(\([^)]*\)|[^,()])*", string.Empty, RegexOptions.IgnoreCase);
            // The table's stored definition is rewritten directly, and the schema version is then
            // raised by one so that connections holding the old definition read the table anew.
            var version = (long)Execute(command, "PRAGMA schema_version");
            Execute(command, "PRAGMA writable_schema = ON");
            Execute(command, "UPDATE sqlite_master SET sql = @p0 WHERE type = 'table' AND name = @p1", cut, table);
            Execute(command, "PRAGMA schema_version = " + (version + 1));
            Execute(command, "PRAGMA writable_schema = OFF");
            // Setting Result makes Entity Framework skip the original ALTER TABLE, which SQLite
            // would reject, and report 0 rows affected.
            interceptionContext.Result = 0;
        }

        private static object Execute(DbCommand source, string sql, params object[] values)
        {
            using (var command = source.Connection.CreateCommand())
            {
                command.Transaction = source.Transaction;
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                return command.ExecuteScalar();
            }
        }

        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
    }

    /// <summary>
    /// Turns SQLite's foreign keys on for each connection, so cascades and required relations hold.
    /// </summary>
    public class ForeignKeysInterceptor : IDbConnectionInterceptor
    {
        /// <summary>
        /// Only connections opened through Entity Framework's interception get foreign keys here.
        /// SQL Server Compact enforces declared foreign keys on every connection.
        /// </summary>
        public void Opened(DbConnection connection, DbConnectionInterceptionContext interceptionContext)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA foreign_keys = ON";
                command.ExecuteNonQuery();
            }
        }

        public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
        public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
        public void Closed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Closing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void Disposed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Disposing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
        public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
        public void Opening(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }
        public void StateGot(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }
    }
}
