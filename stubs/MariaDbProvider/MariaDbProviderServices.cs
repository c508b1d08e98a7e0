// Stand-in for an Entity Framework 6 provider for MySQL/MariaDB, which no registry serves here.
// It turns the command trees that LansaLix's queries and saves produce into MariaDB SQL and hands the
// real work to MySqlConnector. It offers nothing else: no migrations SQL, no database creation.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Xml;
using MySqlConnector;

namespace MariaDbProvider
{
    public class MariaDbProviderServices : DbProviderServices
    {
        public static readonly MariaDbProviderServices Instance = new MariaDbProviderServices();

        /// <summary>
        /// Gives a fixed token without opening the connection, whereas a full MySQL or MariaDB
        /// provider derives it from the server's version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "10.11";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new MariaDbProviderManifest();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new MySqlCommand();
            command.CommandText = new SqlGenerator(command).Generate(commandTree, out Type[] types);
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(new MySqlParameter { ParameterName = parameter.Key });
            }
            return CreateCommandDefinition(new TypedCommand(command, types));
        }
    }

    public class MariaDbProviderManifest : DbXmlEnabledProviderManifest
    {
        public MariaDbProviderManifest() : base(XmlReader.Create(
            typeof(MariaDbProviderManifest).Assembly.GetManifestResourceStream("MariaDbProvider.ProviderManifest.xml")))
        {
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Throws for every kind of store information, where a full EF provider returns the
            // store schema XML that EF's tools ask for.
            throw new NotSupportedException(informationType);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            return TypeUsage.CreateDefaultTypeUsage(edmType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var storeType = GetStoreTypes().FirstOrDefault(t => t.PrimitiveTypeKind == kind)
                ?? throw new NotSupportedException("No MariaDB type for " + kind);
            return TypeUsage.CreateDefaultTypeUsage(storeType);
        }
    }
}
