// Stand-in for the platform's security: users and their rights are records of the store. The
// current user is the thread's identity, or, for anonymous calls, the user named by the
// appSetting StandInUser.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using Xiap.StandIn;

namespace Xiap.Framework.Security
{
    [DataContract(Namespace = "")]
    public class XiapUser
    {
        [DataMember] public long UserID { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public short LanguageId { get; set; }
        [DataMember] public List<string> Rights { get; set; } = new List<string>();
        [DataMember] public string Forename { get; set; }
        [DataMember] public string Surname { get; set; }
    }

    public static class XiapSecurity
    {
        public static string CurrentUserName
        {
            get
            {
                string name = Thread.CurrentPrincipal?.Identity?.Name;
                return string.IsNullOrEmpty(name) ? ConfigurationManager.AppSettings["StandInUser"] : name;
            }
        }

        public static XiapUser GetUser()
        {
            return GetUser(CurrentUserName);
        }

        /// <summary>The user of that name; throws for an unknown user.</summary>
        public static XiapUser GetUser(string userName)
        {
            var user = FindUser(userName);
            if (user == null)
            {
                throw new SecurityException(string.Format("Unknown user '{0}'", userName));
            }

            return user;
        }

        /// <summary>The user of that name (in any case), or null.</summary>
        internal static XiapUser FindUser(string userName)
        {
            return Store.Current.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Throws when the current user lacks the right.</summary>
        public static void Assert(string right)
        {
            var user = GetUser();
            if (!user.Rights.Contains(right))
            {
                throw new SecurityException(string.Format("User '{0}' does not have the right '{1}'", user.UserName, right));
            }
        }
    }
}
