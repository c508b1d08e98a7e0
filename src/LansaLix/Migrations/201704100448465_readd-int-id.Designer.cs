namespace LansaLix.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class readdintid : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(readdintid));
        
        string IMigrationMetadata.Id
        {
            get { return "201704100448465_readd-int-id"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
