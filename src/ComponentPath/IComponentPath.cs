using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.ComponentPath
{
    #region Service Contract

    /// <summary>
    /// Read Service Request Interface - which returns a datacontractdto when invoked from a C# client.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(UpdateData))]
    [ServiceKnownType(typeof(AddData))]
    [ServiceKnownType(typeof(MergeData))]
    [ServiceKnownType(typeof(DeleteData))]
    [ServiceKnownType(typeof(ReadRequestItem))]
    [ServiceKnownType(typeof(ReadResponseItem))]
    [XiapContractBehavior]
    public interface IComponentPath
    {
        /// <summary>
        /// Returns the component path request dto data contract representation.
        /// </summary>
        [OperationContract]
        ReadResponse Read(ReadRequest request);

        /// <summary>
        /// Each request type may carry UpdateData, AddData, MergeData or DeleteData, which are
        /// declared as known types above.
        /// </summary>
        [OperationContract]
        UpdateResponse Update(ComponentPathRequest request);

        /// <summary>
        /// Takes several component path requests together in one call.
        /// </summary>
        [OperationContract]
        ComponentPathResponse CompositeUpdate(CompositeComponentPathRequest request);

        /// <summary>
        /// The parameters array is passed alongside the request.
        /// </summary>
        [OperationContract]
		CreateResponse Create(ComponentPathRequest request, string[] parameters);
    }

    #endregion
}
