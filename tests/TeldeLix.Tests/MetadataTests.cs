/*
 * Tests MetadataRetrievalService's product version lookups against the versions seeded by
 * Products, and how the authentication module treats metadata requests. Products gives MOTOR two
 * policy versions, 11 ending where 12 begins, and three claim versions split by ClaimStage. The
 * module tests call the module's non-public ContextAuthenticateRequest handler by reflection, in a
 * new application domain for each request, through Authenticate and ModuleRun. They compare the
 * response status plus any WWW-Authenticate header as one string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Web;
using System.Web.Hosting;
using TeldeLix.Metadata;
using Xiap.Metadata.BusinessComponent;
using Xiap.StandIn;
using Xunit;

namespace TeldeLix.Tests
{
    public class MetadataTests
    {
        /// <summary>
        /// Rows without ClaimStage are the policy versions; 21 and 22 are stage 1, split where 11
        /// and 12 are, and 23 is the only stage 2 version.
        /// </summary>
        private static Store Products()
        {
            var store = TestStore.Reset();
            store.ProductVersions.Add(new ProductVersion { ProductVersionID = 11, ProductCode = "MOTOR", VersionStartDate = new DateTime(2020, 1, 1), VersionEndDate = new DateTime(2024, 12, 31) });
            store.ProductVersions.Add(new ProductVersion { ProductVersionID = 12, ProductCode = "MOTOR", VersionStartDate = new DateTime(2025, 1, 1) });
            store.ProductVersions.Add(new ProductVersion { ProductVersionID = 21, ProductCode = "MOTOR", VersionStartDate = new DateTime(2020, 1, 1), ClaimStage = 1 });
            store.ProductVersions.Add(new ProductVersion { ProductVersionID = 22, ProductCode = "MOTOR", VersionStartDate = new DateTime(2025, 1, 1), ClaimStage = 1 });
            store.ProductVersions.Add(new ProductVersion { ProductVersionID = 23, ProductCode = "MOTOR", VersionStartDate = new DateTime(2020, 1, 1), ClaimStage = 2 });
            return store;
        }

        [Fact]
        public void ProductCodeOfAVersion()
        {
            Products();
            var service = new MetadataRetrievalService();

            Assert.Equal("MOTOR", service.GetProductCodeForVersion(22));
            // An unknown version id faults instead of returning null.
            Assert.Throws<FaultException>(() => service.GetProductCodeForVersion(99));
        }

        [Fact]
        public void PolicyVersionIsTheOneInForceAtTheDate()
        {
            Products();
            var service = new MetadataRetrievalService();

            // The end date is inclusive, so its last day still returns 11 and the next day 12; a
            // date before every version, or an unknown product, faults.
            Assert.Equal(11, service.GetPolicyProductVersion("MOTOR", new DateTime(2024, 12, 31)));
            Assert.Equal(12, service.GetPolicyProductVersion("MOTOR", new DateTime(2025, 1, 1)));
            Assert.Throws<FaultException>(() => service.GetPolicyProductVersion("MOTOR", new DateTime(2019, 6, 1)));
            Assert.Throws<FaultException>(() => service.GetPolicyProductVersion("HOME", new DateTime(2025, 6, 1)));
        }

        [Fact]
        public void ClaimVersionIsChosenByTheDateOfLossElseTheInceptionDateAndByTheStage()
        {
            Products();
            var service = new MetadataRetrievalService();

            // The loss date picks the version when given, so a stage 1 loss in the later range
            // gets 22 though inception lies in 21's range; with no loss date, inception picks 21.
            // Stage 2 has only 23, and stage 3 has none and faults.
            Assert.Equal(22, service.GetClaimProductVersion("MOTOR", new DateTime(2025, 3, 1), new DateTime(2024, 6, 1), 1));
            Assert.Equal(21, service.GetClaimProductVersion("MOTOR", null, new DateTime(2024, 6, 1), 1));
            Assert.Equal(23, service.GetClaimProductVersion("MOTOR", new DateTime(2025, 3, 1), new DateTime(2024, 6, 1), 2));
            Assert.Throws<FaultException>(() => service.GetClaimProductVersion("MOTOR", null, new DateTime(2024, 6, 1), 3));
        }

        [Fact]
        public void ModulePassesOtherRequestsAndRefusesMetadataQueriesOverPlainHttp()
        {
            // A non-metadata page, or a metadata page without the wsdl query, passes with 200 even
            // over plain HTTP; a metadata wsdl request over HTTP is refused with a WRAP challenge
            // even when it carries a WRAP header.
            Assert.Equal("200", Authenticate("AgedDebt/AgedDebtService.svc", "wsdl", false, null));
            Assert.Equal("200", Authenticate("Metadata/MetadataRetrievalService.svc", "", false, null));
            Assert.Equal("401 WRAP", Authenticate("Metadata/MetadataRetrievalService.svc", "wsdl", false, "WRAP access_user=\"tester\""));
        }

        [Fact]
        public void ModuleAdmitsAWrapUserOverHttpsOnlyAsTheUserTheHostAuthenticated()
        {
            const string path = "Metadata/MetadataRetrievalService.svc";

            // Over HTTPS only a host user equal to the header's access_user passes. No host user,
            // a different host user, "nobody" even when both names agree, another scheme, a token
            // instead of access_user, or no header all get 401 WRAP.
            Assert.Equal("200", Authenticate(path, "wsdl", true, "WRAP access_user=\"tester\"", "tester"));
            Assert.Equal("401 WRAP", Authenticate(path, "wsdl", true, "WRAP access_user=\"tester\""));
            Assert.Equal("401 WRAP", Authenticate(path, "wsdl", true, "WRAP access_user=\"tester\"", "admin"));
            Assert.Equal("401 WRAP", Authenticate(path, "wsdl", true, "WRAP access_user=\"nobody\"", "nobody"));
            Assert.Equal("401 WRAP", Authenticate(path, "wsdl", true, "Basic dGVzdGVyOng="));
            Assert.Equal("401 WRAP", Authenticate(path, "wsdl", true, "WRAP access_token=\"<token/>\""));
            Assert.Equal("401 WRAP", Authenticate(path, "wsdl", true, null));
        }

        /// <summary>
        /// The status (and WWW-Authenticate header) after the module's AuthenticateRequest handler ran on
        /// the request, as the user "tester" (and authenticated by the host as <paramref name="hostUser"/>). It runs in an application domain of its own, because
        /// ASP.NET, once started, changes how the configuration is read for the other tests.
        /// </summary>
        private static string Authenticate(string page, string query, bool secure, string authorization, string hostUser = null)
        {
            // The new domain reuses the current setup information, and unloading it in finally
            // discards whatever ASP.NET started there.
            var domain = AppDomain.CreateDomain("module", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ModuleRun derives from MarshalByRefObject, so Run executes in the new domain and
                // only its string result crosses back.
                var module = (ModuleRun)domain.CreateInstanceAndUnwrap(typeof(ModuleRun).Assembly.FullName, typeof(ModuleRun).FullName);
                return module.Run(page, query, secure, authorization, hostUser);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private class ModuleRun : MarshalByRefObject
        {
            public string Run(string page, string query, bool secure, string authorization, string hostUser)
            {
                // Static state is per application domain, so the store is reset inside the new
                // domain.
                TestStore.Reset();
                var context = new HttpContext(new Request(page, query, secure, authorization));
                // A null user stands for a request the host did not authenticate.
                context.User = hostUser == null ? null : new GenericPrincipal(new GenericIdentity(hostUser), null);
                HttpContext.Current = context;
                var application = new HttpApplication();
                // HttpApplication offers no public setter for its context, so its first non-public
                // HttpContext field is set by reflection to tie the application to this request.
                typeof(HttpApplication).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(HttpContext)).SetValue(application, context);
                typeof(BelrovelCustomAuthenticationModule).GetMethod("ContextAuthenticateRequest", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new BelrovelCustomAuthenticationModule(), new object[] { application, EventArgs.Empty });
                // Trim drops the trailing space when no WWW-Authenticate header was set, giving
                // plain "200".
                return (context.Response.StatusCode + " " + context.Response.Headers["WWW-Authenticate"]).Trim();
            }
        }

        /// <summary>
        /// Worker request that lets the test choose HTTPS and the Authorization header; every other
        /// header comes from the base class.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly bool secure;
            private readonly string authorization;

            public Request(string page, string query, bool secure, string authorization)
                : base("/", Path.GetTempPath(), page, query, new StringWriter())
            {
                this.secure = secure;
                this.authorization = authorization;
            }

            public override bool IsSecure() => secure;

            public override string GetKnownRequestHeader(int index)
            {
                // A null authorization makes the Authorization header absent.
                return index == HeaderAuthorization ? authorization : base.GetKnownRequestHeader(index);
            }
        }
    }
}
