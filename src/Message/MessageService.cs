namespace TeldeLix.Message
{
    using System.ServiceModel.Activation;

    using Xiap.Framework;
    using Xiap.Framework.Data;
    using Xiap.Framework.Messages;

    /// <summary>
    /// Class which applications can use to make SOAP based service requests to acquire messages
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class MessageService : IMessageService
    {
        #region IMessageService Members

        /// <summary>
        /// Wrapper around <see cref="IMessageService.GetMessage(string, out string, out string, object[])"/>
        /// to allow the use of SOAP based services
        /// </summary>
        public MessageData GetMessageUsingMessageAlias(string messageAlias, params object[] messageParams)
        {
            // No try block is used: message lookup failures reach the caller without being logged
            // or wrapped.
            MessageData messageData = new MessageData();
            string messageTitle = string.Empty;
            string message = string.Empty;
            // The title and text start empty, so if the lookup leaves them untouched, empty
            // strings are returned rather than null.
            MessageServiceFactory.GetMessageService().GetMessage(messageAlias, out messageTitle, out message, messageParams);
            messageData.MessageAlias = messageAlias;
            messageData.MessageTitle = messageTitle;
            messageData.MessageText = message;
            return messageData;
        }

        /// <summary>
        /// Wrapper around <see cref="IMessageService.GetMessage(short, string, out string, out string, object[])"/>
        /// to allow the use of SOAP based services
        /// </summary>
        public MessageData GetMessageUsingLanguageId(short languageID, string messageAlias, params object[] messageParams)
        {
            MessageData messageData = new MessageData();
            string messageTitle = string.Empty;
            string message = string.Empty;
            // Same as the alias lookup, but for an explicit language id instead of the default
            // language.
            MessageServiceFactory.GetMessageService().GetMessage(
                languageID,
                messageAlias,
                out messageTitle,
                out message,
                messageParams);
            messageData.MessageAlias = messageAlias;
            messageData.MessageTitle = messageTitle;
            messageData.MessageText = message;
            return messageData;
        }

        /// <summary>
        /// Wrapper around <see cref="IMessageService.GetMessage(string, short, string, out string, out string, out string, object[])"/>
        /// to allow the use of SOAP based services
        /// </summary>
        public MessageData GetMessageUsingCultureInfo(string locale, short languageID, string messageAlias, params object[] messageParams)
        {
            MessageData messageData = new MessageData();
            string messageTitle = string.Empty;
            string message = string.Empty;
            string uniqueId = string.Empty;
            // Only this overload also takes a locale and returns a unique message id, which is
            // copied onto the result.
            MessageServiceFactory.GetMessageService().GetMessage(
                locale,
                languageID,
                messageAlias,
                out messageTitle,
                out message,
                out uniqueId,
                messageParams);
            messageData.MessageAlias = messageAlias;
            messageData.MessageTitle = messageTitle;
            messageData.MessageUniqueId = uniqueId;
            messageData.MessageText = message;

            return messageData;
        }
        #endregion
    }
}
