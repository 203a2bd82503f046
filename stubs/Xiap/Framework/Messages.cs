// Stand-in for the platform's message catalogue: texts are records of the store, looked up by
// alias and language (and locale), their {0}.. placeholders filled from the arguments.
using System;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework.Security;
using Xiap.StandIn;

namespace Xiap.Framework.Messages
{
    [DataContract(Namespace = "")]
    public class MessageText
    {
        [DataMember] public string MessageAlias { get; set; }
        [DataMember] public short LanguageId { get; set; }
        [DataMember] public string Locale { get; set; }
        [DataMember] public string MessageTitle { get; set; }
        [DataMember] public string Text { get; set; }
        [DataMember] public string UniqueId { get; set; }
    }

    public interface IMessageService
    {
        void GetMessage(string messageAlias, out string messageTitle, out string message, params object[] messageParams);
        void GetMessage(short languageId, string messageAlias, out string messageTitle, out string message, params object[] messageParams);
        void GetMessage(string locale, short languageId, string messageAlias, out string messageTitle, out string message, out string uniqueId, params object[] messageParams);
    }

    public static class MessageServiceFactory
    {
        public static IMessageService GetMessageService()
        {
            return new MessageCatalogue();
        }

        /// <summary>The formatted text of the alias in the user's language; the alias itself when the catalogue lacks it.</summary>
        public static string GetMessageBody(string messageAlias, params object[] messageParams)
        {
            var text = MessageCatalogue.Find(null, MessageCatalogue.DefaultLanguage(), messageAlias);
            return text == null ? messageAlias : MessageCatalogue.Format(text.Text, messageParams);
        }

        private class MessageCatalogue : IMessageService
        {
            public static short DefaultLanguage()
            {
                var user = XiapSecurity.FindUser(XiapSecurity.CurrentUserName);
                return user == null ? (short)1 : user.LanguageId;
            }

            public static MessageText Find(string locale, short languageId, string messageAlias)
            {
                var texts = Store.Current.MessageTexts.Where(t => t.MessageAlias == messageAlias && t.LanguageId == languageId).ToList();
                return texts.FirstOrDefault(t => locale != null && t.Locale == locale) ?? texts.FirstOrDefault(t => string.IsNullOrEmpty(t.Locale)) ?? texts.FirstOrDefault();
            }

            public static string Format(string text, object[] messageParams)
            {
                return messageParams == null || messageParams.Length == 0 ? text : string.Format(text, messageParams);
            }

            public void GetMessage(string messageAlias, out string messageTitle, out string message, params object[] messageParams)
            {
                GetMessage(DefaultLanguage(), messageAlias, out messageTitle, out message, messageParams);
            }

            public void GetMessage(short languageId, string messageAlias, out string messageTitle, out string message, params object[] messageParams)
            {
                GetMessage(null, languageId, messageAlias, out messageTitle, out message, out _, messageParams);
            }

            public void GetMessage(string locale, short languageId, string messageAlias, out string messageTitle, out string message, out string uniqueId, params object[] messageParams)
            {
                var text = Find(locale, languageId, messageAlias);
                if (text == null)
                {
                    throw new ArgumentException(string.Format("No message '{0}' in language {1}", messageAlias, languageId));
                }

                messageTitle = text.MessageTitle;
                message = Format(text.Text, messageParams);
                uniqueId = text.UniqueId;
            }
        }
    }
}
