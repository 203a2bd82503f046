/*
 * Guards the metadata retrieval service on the AuthenticateRequest event. A request is checked
 * only when its lower-cased path contains that service's lower-cased type name and it carries a
 * query string; every other request passes through untouched. A checked request must arrive over
 * HTTPS with an Authorization header in WRAP form. That header carries either an XML token, which
 * the configured WIF security token handlers read and validate, or a user name, which must match
 * the identity the host has already authenticated. Any failure, including an exception, ends the
 * request with 401 and a WRAP challenge.
 */
using System;
using System.Web;
using System.IdentityModel.Tokens;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.IdentityModel.Services;
using System.Linq;

using Xiap.Framework.Security;

namespace TeldeLix
{
    public class BelrovelCustomAuthenticationModule : IHttpModule
    {
        const string HeaderKey = "Authorization";
        const string TokenGroup = "TOKEN";
        const string UserGroup = "USER";
        /// <summary>
        /// Both groups are optional, so a header such as WRAP access_" matches with neither group
        /// captured, and the caller checks for that case. For WRAP access_user="alice", USER
        /// captures alice. The greedy .* takes everything up to the last quote, and that quote must
        /// end the header.
        /// </summary>
        const string Expression = @"^WRAP\s*access_(token=""(?<" + TokenGroup + @">.*))?(user=""(?<" + UserGroup + @">.*))?""$";

        /// <summary>
        /// Lower-cased once so that the path test below is case-insensitive.
        /// </summary>
        static string MetadataServiceName = typeof(Metadata.MetadataRetrievalService).Name.ToLower();

        static Regex accessExpression = new Regex(Expression);


        #region IHttpModule Members

        public void Init(HttpApplication context)
        {
            context.AuthenticateRequest += new EventHandler(ContextAuthenticateRequest);
        }

        void ContextAuthenticateRequest(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;

            if (!Authenticate(application.Context))
            {
                Unauthenticated(application);
            }
        }

        private void Unauthenticated(HttpApplication application)
        {
            application.Context.Response.Status = "401 Unauthorized";
            application.Context.Response.StatusCode = 401;
            application.Context.Response.AddHeader("WWW-Authenticate", "WRAP");
            // Skips the rest of the pipeline, so no handler runs for the rejected request.
            application.CompleteRequest();
        }

        public void Dispose()
        {
        }

        #endregion

        #region Private Methods

        private bool Authenticate(HttpContext context)
        {
            try
            {
                // Only metadata service requests with a query string are authenticated.
                if (!context.Request.Url.AbsolutePath.ToLower().Contains(MetadataServiceName) || String.IsNullOrEmpty(context.Request.Url.Query))
                {
                    return true;
                }

                if (context.Request.IsSecureConnection &&
                    context.Request.Headers.AllKeys.Contains(HeaderKey))
                {
                    var regularMatch = accessExpression.Match(context.Request.Headers[HeaderKey]);

                    if (regularMatch.Success && (regularMatch.Groups[TokenGroup].Success || regularMatch.Groups[UserGroup].Success))
                    {
                        // A captured token takes precedence; the user name is used only when no
                        // token was captured.
                        if (regularMatch.Groups[TokenGroup].Success)
                        {
                            SecurityToken securityToken = FederatedAuthentication.FederationConfiguration.IdentityConfiguration.SecurityTokenHandlers.ReadToken(new XmlTextReader(new StringReader(regularMatch.Groups[TokenGroup].Value)));
                            // Only the first identity returned is checked. An empty result gives
                            // null, and the request is rejected.
                            var identity = FederatedAuthentication.FederationConfiguration.IdentityConfiguration.SecurityTokenHandlers.ValidateToken(securityToken).FirstOrDefault();

                            return identity != null && identity.IsAuthenticated;
                        }
                        else
                        {
                            var user = XiapSecurity.GetUser(regularMatch.Groups[UserGroup].Value);

                            // A user name is no credential: it is admitted only as the identity the host already authenticated.
                            return context.User != null && context.User.Identity.IsAuthenticated && String.Equals(context.User.Identity.Name, user.UserName, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }

                return false;
            }
            catch
            {
                // unable to process match expression and performing validation on token.
                return false;
            }
        }

        #endregion
    }
}
