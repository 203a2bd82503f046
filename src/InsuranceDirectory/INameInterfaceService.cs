/*
 * WCF contract to create or update a name from NameData. Both operations take an ignoreNull flag,
 * but only creation takes a name type, which is declared as a known type.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.InsuranceDirectory.Data.DataContract;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.InsuranceDirectory
{
    #region Service Contract

    [ServiceContract]
    [ServiceKnownType(typeof(StaticValues.NameType))]
    [XiapContractBehavior]
    public interface INameInterfaceService
    {
        [OperationContract]
        void CreateName(NameData nameData, StaticValues.NameType nameType, bool ignoreNull);

        [OperationContract]
        void UpdateName(NameData nameData, bool ignoreNull);
    }

    #endregion
}
