// Stand-in for SQL Server Compact 4.0's migration SQL generator: writes SQLite DDL for the
// operations that the library's migrations and EF's history table produce.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace SqlServerCe
{
    public class SqlCeMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var created = operations.OfType<CreateTableOperation>().Select(t => t.Name).ToList();
            var dropped = operations.OfType<DropTableOperation>().Select(t => t.Name).ToList();
            var statements = new List<MigrationStatement>();
            foreach (var operation in operations)
            {
                var sql = Generate(operation, operations, created, dropped, providerManifestToken);
                if (sql != null)
                    statements.Add(new MigrationStatement { Sql = sql, SuppressTransaction = operation is SqlOperation && ((SqlOperation)operation).SuppressTransaction });
            }
            return statements;
        }

        private string Generate(MigrationOperation operation, List<MigrationOperation> operations, List<string> created, List<string> dropped, string token)
        {
            var createTable = operation as CreateTableOperation;
            if (createTable != null)
            {
                // SQLite adds no foreign key to an existing table, so those of a new table go inline.
                var parts = createTable.Columns.Select(Column).ToList();
                if (createTable.PrimaryKey != null)
                    parts.Add(string.Format("CONSTRAINT {0} PRIMARY KEY ({1})", Quote(createTable.PrimaryKey.Name), Columns(createTable.PrimaryKey.Columns)));
                foreach (var key in operations.OfType<AddForeignKeyOperation>().Where(k => k.DependentTable == createTable.Name))
                    parts.Add(ForeignKey(key));
                return string.Format("CREATE TABLE {0} ({1})", Table(createTable.Name), string.Join(", ", parts));
            }
            var foreignKey = operation as AddForeignKeyOperation;
            if (foreignKey != null)
                // That of an existing table is added by the DropConstraintInterceptor.
                return created.Contains(foreignKey.DependentTable) ? null : string.Format("ALTER TABLE {0} ADD {1}", Table(foreignKey.DependentTable), ForeignKey(foreignKey));
            // A table's foreign keys and indexes go with the table.
            var dropForeignKey = operation as DropForeignKeyOperation;
            if (dropForeignKey != null && dropped.Contains(dropForeignKey.DependentTable))
                return null;
            var dropIndex = operation as DropIndexOperation;
            if (dropIndex != null && dropped.Contains(dropIndex.Table))
                return null;
            var dropTable = operation as DropTableOperation;
            if (dropTable != null)
                return string.Format("DROP TABLE {0}", Table(dropTable.Name));
            var addColumn = operation as AddColumnOperation;
            if (addColumn != null)
                return string.Format("ALTER TABLE {0} ADD COLUMN {1}", Table(addColumn.Table), Column(addColumn.Column));
            var dropColumn = operation as DropColumnOperation;
            if (dropColumn != null)
                return string.Format("ALTER TABLE {0} DROP COLUMN {1}", Table(dropColumn.Table), Quote(dropColumn.Name));
            var createIndex = operation as CreateIndexOperation;
            if (createIndex != null)
                // Index names are per database in SQLite, so the table's name goes first.
                return string.Format("CREATE {0}INDEX {1} ON {2} ({3})", createIndex.IsUnique ? "UNIQUE " : string.Empty,
                    Quote(Table(createIndex.Table).Trim('[', ']') + "_" + createIndex.Name), Table(createIndex.Table), Columns(createIndex.Columns));
            var sqlOperation = operation as SqlOperation;
            if (sqlOperation != null)
                return sqlOperation.Sql;
            var history = operation as HistoryOperation;
            if (history != null)
                return string.Join(";" + Environment.NewLine, history.CommandTrees.Select(tree => HistorySql(tree, token)));
            // AlterColumnOperation and RenameTableOperation end here with NotSupportedException,
            // where SQL Server Compact's generator writes SQL for them.
            throw new NotSupportedException(operation.GetType().Name);
        }

        /// <summary>
        /// The services' own command for the history row, its values written into the statement,
        /// since a migration statement carries no parameters.
        /// </summary>
        private static string HistorySql(System.Data.Entity.Core.Common.CommandTrees.DbModificationCommandTree tree, string token)
        {
            var services = SqlCeProviderServices.Instance;
            using (var command = services.CreateCommandDefinition(services.GetProviderManifest(token), tree).CreateCommand())
            {
                var sql = command.CommandText;
                foreach (var parameter in command.Parameters.Cast<DbParameter>().OrderByDescending(p => p.ParameterName.Length))
                    sql = sql.Replace(parameter.ParameterName, Literal(parameter.Value));
                return sql;
            }
        }

        private static string Literal(object value)
        {
            if (value == null || value is DBNull)
                return "NULL";
            var bytes = value as byte[];
            if (bytes != null)
                return "X'" + BitConverter.ToString(bytes).Replace("-", string.Empty) + "'";
            if (value is string)
                return "'" + ((string)value).Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string ForeignKey(AddForeignKeyOperation key)
        {
            return string.Format("CONSTRAINT {0} FOREIGN KEY ({1}) REFERENCES {2} ({3}){4}", Quote(key.Name), Columns(key.DependentColumns),
                Table(key.PrincipalTable), Columns(key.PrincipalColumns), key.CascadeDelete ? " ON DELETE CASCADE" : string.Empty);
        }

        /// <summary>
        /// Only the name, store type and NOT NULL are written. A column's identity and its default
        /// value are left out, where SQL Server Compact's generator writes IDENTITY and DEFAULT.
        /// </summary>
        private static string Column(ColumnModel column)
        {
            return Quote(column.Name) + " " + StoreType(column) + (column.IsNullable == false ? " NOT NULL" : string.Empty);
        }

        private static string StoreType(ColumnModel column)
        {
            if (!string.IsNullOrEmpty(column.StoreType))
                return column.StoreType;
            switch (column.Type)
            {
                case PrimitiveTypeKind.Guid: return "uniqueidentifier";
                case PrimitiveTypeKind.String: return column.MaxLength.HasValue ? "nvarchar(" + column.MaxLength + ")" : "ntext";
                case PrimitiveTypeKind.Binary: return "image";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Double: return "float";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Decimal: return string.Format("decimal({0},{1})", column.Precision ?? 18, column.Scale ?? 0);
                default: throw new NotSupportedException(column.Type.ToString());
            }
        }

        /// <summary>
        /// SQLite has no schemas: "dbo.Book" is the table Book.
        /// </summary>
        private static string Table(string name)
        {
            return Quote(name.Substring(name.IndexOf('.') + 1));
        }

        private static string Columns(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(Quote));
        }

        private static string Quote(string name)
        {
            return "[" + name + "]";
        }
    }
}
