/*
 * WCF contract fetching a message by alias and format parameters, optionally narrowed by language
 * ID or by locale with language ID. It has no XiapContractBehavior attribute.
 */
using System.ServiceModel;
using Xiap.Framework.Data;

namespace TeldeLix.Message
{
    [ServiceContract]
    public interface IMessageService
    {
        [OperationContract]
        MessageData GetMessageUsingMessageAlias(string messageAlias, params object[] messageParams);

        [OperationContract]
        MessageData GetMessageUsingLanguageId(short languageID, string messageAlias, params object[] messageParams);

        [OperationContract]
        MessageData GetMessageUsingCultureInfo(string locale, short languageID, string messageAlias, params object[] messageParams);
    }
}
