// Stand-in for the platform's metadata entity sets, read from the store.
using System;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    /// <summary>The name of a static value: Code within the value set SetCode, in a language.</summary>
    public class StaticValueName
    {
        public int SetCode { get; set; }
        public short Code { get; set; }
        public short LanguageID { get; set; }
        public string Mnemonic { get; set; }
        public string LongDescription { get; set; }
    }

    public class MetadataEntities : IDisposable
    {
        public IQueryable<StaticValueName> StaticValueNames => Store.Current.StaticValueNames.AsQueryable();

        public void Dispose()
        {
        }
    }

    public static class MetadataEntitiesFactory
    {
        public static MetadataEntities GetMetadataEntities()
        {
            return new MetadataEntities();
        }
    }
}
