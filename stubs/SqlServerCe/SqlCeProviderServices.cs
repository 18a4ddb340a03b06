// Stand-in for SQL Server Compact 4.0's Entity Framework provider services: hands the work on to
// SQLite's EF6 services, with a manifest that also knows the store types SQL Server Compact names.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SqlServerCe
{
    public class SqlCeProviderServices : DbProviderServices
    {
        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        /// <summary>
        /// BinaryGUID=True: Guids are stored as blobs, as the connection writes them.
        /// </summary>
        public const string ManifestToken = "BinaryGUID=True";

        internal readonly DbProviderServices Inner = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return Inner.CreateCommandDefinition(((SqlCeProviderManifest)providerManifest).Inner, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SqlCeProviderManifest(Inner.GetProviderManifest(manifestToken));
        }

        internal static string FileOf(DbConnection connection)
        {
            return new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return File.Exists(FileOf(connection));
        }

        /// <summary>
        /// Only an empty SQLite file is made, and storeItemCollection and commandTimeout are not
        /// used, so the model's tables are not created here. SQL Server Compact's services also
        /// create those tables when they create the database.
        /// </summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.CreateFile(FileOf(connection));
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            File.Delete(FileOf(connection));
        }
    }

    /// <summary>
    /// SQLite's manifest with ntext, image and bigint added; each type is mapped through SQLite's
    /// type of the same kind.
    /// </summary>
    public class SqlCeProviderManifest : DbXmlEnabledProviderManifest
    {
        internal readonly DbProviderManifest Inner;

        /// <summary>
        /// SQL Server Compact's names and the SQLite types they stand for.
        /// </summary>
        private static readonly string[][] Added = { new[] { "ntext", "nvarchar" }, new[] { "image", "blob" }, new[] { "bigint", "integer" } };

        public SqlCeProviderManifest(DbProviderManifest inner)
            : base(ManifestXml())
        {
            Inner = inner;
        }

        private static XmlReader ManifestXml()
        {
            var assembly = typeof(SQLiteProviderFactory).Assembly;
            var name = assembly.GetManifestResourceNames().Single(n => n.EndsWith("ProviderManifest.xml"));
            var document = XDocument.Load(assembly.GetManifestResourceStream(name));
            var types = document.Root.Elements().Single(e => e.Name.LocalName == "Types");
            foreach (var pair in Added)
            {
                var like = new XElement(types.Elements().Single(e => (string)e.Attribute("Name") == pair[1]));
                like.SetAttributeValue("Name", pair[0]);
                types.Add(like);
            }
            return document.CreateReader();
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return Inner.GetInformation(informationType);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name;
            var added = Added.FirstOrDefault(a => a[0] == name);
            var innerType = Inner.GetStoreTypes().Single(t => t.Name == (added != null ? added[1] : name));
            return Inner.GetEdmType(Rehome(storeType, innerType));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var innerUsage = Inner.GetStoreType(edmType);
            return Rehome(innerUsage, StoreTypeNameToStorePrimitiveType[innerUsage.EdmType.Name]);
        }

        /// <summary>
        /// The same usage (length, unicode, precision) over a type of the other manifest.
        /// </summary>
        private static TypeUsage Rehome(TypeUsage usage, PrimitiveType type)
        {
            Facet facet;
            bool unicode = !usage.Facets.TryGetValue("Unicode", false, out facet) || facet.Value == null || (bool)facet.Value;
            bool fixedLength = usage.Facets.TryGetValue("FixedLength", false, out facet) && facet.Value != null && (bool)facet.Value;
            int? maxLength = usage.Facets.TryGetValue("MaxLength", false, out facet) && !facet.IsUnbounded && facet.Value is int ? (int?)facet.Value : null;
            switch (type.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                    return maxLength.HasValue ? TypeUsage.CreateStringTypeUsage(type, unicode, fixedLength, maxLength.Value) : TypeUsage.CreateStringTypeUsage(type, unicode, fixedLength);
                case PrimitiveTypeKind.Binary:
                    return maxLength.HasValue ? TypeUsage.CreateBinaryTypeUsage(type, fixedLength, maxLength.Value) : TypeUsage.CreateBinaryTypeUsage(type, fixedLength);
                case PrimitiveTypeKind.Decimal:
                    byte precision = usage.Facets.TryGetValue("Precision", false, out facet) && facet.Value is byte ? (byte)facet.Value : (byte)18;
                    byte scale = usage.Facets.TryGetValue("Scale", false, out facet) && facet.Value is byte ? (byte)facet.Value : (byte)0;
                    return TypeUsage.CreateDecimalTypeUsage(type, precision, scale);
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(type, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(type);
            }
        }
    }
}
