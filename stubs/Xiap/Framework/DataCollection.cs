// Stand-in for the platform's named data providers: a data collection builds an XML data set
// from its parameters; a reference look-up maps one reference to another. Each is resolved by
// the name it is registered under.
using System.Collections.Generic;
using System.Xml;

namespace Xiap.Framework.Common
{
    public interface IDataCollection
    {
        XmlElement GetData(Dictionary<string, object> parameters);
    }

    public interface IReferenceLookup
    {
        string GetQuoteReferenceFromPolicy(string policyReference);
    }
}
