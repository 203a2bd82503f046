/*
 * WCF contract that returns data as XmlElement. It looks up header detail by header reference, and
 * detail by reference, detail reference and date. It also queries a named data collection with a
 * dictionary of parameters. Each call takes a data collection identifier or name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using Xiap.UW.Data;
using Xiap.Framework.Common;
using Xiap.Framework.Service;

namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IDataService
    {
        [OperationContract]
        XmlElement GetHeaderDetail(string headerReference, string dataCollectionIdentifier);

        [OperationContract]
        XmlElement GetDetail(string reference, string detailReference, DateTime dateTime, string dataCollectionIdentifier);

        /// <summary>
        /// The dictionary values are typed as object, so each value's runtime type must be one the
        /// serializer can handle.
        /// </summary>
        [OperationContract]
        XmlElement GetData(string dataCollection, Dictionary<string, Object> parameters);
    }
}
