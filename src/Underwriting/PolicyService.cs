/*
 * Serves underwriting lookups as service operations. These cover matching incoming policy
 * references to headers, market identifiers, company and currency checks, reinsurance attachment
 * details for manual premium, ledger-based statistics reversal and estimate lookups, instalment
 * patterns and header classification. Many operations reject a bad request up front with a
 * FaultException carrying a RequestFault. They then query the "Default" connection through
 * SqlUtils or resolve framework services from ObjectFactory. Private reader helpers turn rows into
 * DTOs by reading the current row before advancing, so they rely on the reader already sitting on
 * a row. Inside every try block an exception is logged and rethrown as a plain FaultException with
 * the original message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Common.CurrencyService;
using Xiap.Framework.Common.Statistics;
using Xiap.Framework.Data;
using Xiap.Framework.Data.InsuranceDirectory;
using Xiap.Framework.Data.Underwriting;
using Xiap.Framework.Entity;
using Xiap.Framework.Logging;
using Xiap.Framework.ProcessHandling;
using Xiap.Framework.Security;
using Xiap.Framework.Utils;
using Xiap.Framework.Validation;
using Xiap.Metadata.BusinessComponent;
using TeldeLix.Common;
using Xiap.UW.Data.Dto;
using Xiap.UW.BusinessLogic;
using Xiap.UW.BusinessComponent;
using StaticValues = Xiap.Metadata.Data.Enums.StaticValues;

namespace TeldeLix.Underwriting
{
    /// <summary>
    /// Operations resolve their collaborators through ObjectFactory on each call rather than
    /// holding them in fields, so the class has no instance state.
    /// </summary>
    public class PolicyService : IPolicyService
    {
        /// <summary>
        /// Name of the appSettings key read once, at type initialisation, to set MinDurationToLog.
        /// </summary>
        private const string MinDurationToLogConfigSetting = "MinDurationToLogConfigSetting";
        private static readonly ILogger Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once when the type initialises: a missing or empty setting gives -1, otherwise
        /// Int32.Parse must succeed, and a non-numeric value makes the type initialiser throw, so
        /// no member of the class can then be used. The value is the threshold handed to PerfLogger
        /// in GetPolicyDetails.
        /// </summary>
        private static readonly int MinDurationToLog = string.IsNullOrEmpty(ConfigurationManager.AppSettings[MinDurationToLogConfigSetting]) ? -1 : Int32.Parse(ConfigurationManager.AppSettings[MinDurationToLogConfigSetting]);

        #region IPolicyService Members

        public GetMatchingPolicyIdentifierResponse GetMatchingPolicyIdentifier(GetMatchingPolicyIdentifierRequest request)
        {
            // Either reference alone is enough to attempt a match; only both blank is rejected,
            // before any database work, so this RequestFault reaches the caller instead of passing
            // through the generic catch below.
            if (request == null || (string.IsNullOrWhiteSpace(request.PolicyReference) && string.IsNullOrWhiteSpace(request.UMR)))
                throw new FaultException<RequestFault>(new RequestFault(), "The message does not contain a Policy Reference or UMR. It cannot be matched without one of these values. Please match manually.");

            try
            {
                SqlParameter[] queryParameters =
                {
                    SqlUtils.CreateSqlParameter("@HeaderReference", SqlDbType.NVarChar, request.PolicyReference),
                    SqlUtils.CreateSqlParameter("@UMR", SqlDbType.NVarChar,  request.UMR),
                };

                var response = new GetMatchingPolicyIdentifierResponse();

                // ToArray drains the deferred iterator inside the callback, while the reader is in
                // hand; a lazy sequence would only touch the reader later. If the callback never
                // runs, Result stays unset on the response.
                SqlUtils.ExecuteStoredProcedure(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                                                "[Uw].[MessagingAutomaticPolicyMatching]",
                                                queryParameters,
                                                reader => response.Result = GetMatchingPolicyResult(reader).ToArray(),
                                                30
                    );
                return response;
            }
            catch (Exception ex)
            {
                // Only the message travels back to the client; the full exception is kept in the
                // log.
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public GetMatchingPolicyIdentifierResponse GetLineslipMasterPolicyIdentifierFromDeclaration(GetMatchingPolicyIdentifierRequest request)
        {
            // Only PolicyReference is used here; a UMR in the same request type is ignored.
            if (request == null || string.IsNullOrWhiteSpace(request.PolicyReference))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                var response = new GetMatchingPolicyIdentifierResponse();

                // The nested scalar subqueries walk from the declaration's reference to its
                // HeaderID, then to the HeaderIDFrom of its link of type 3, then back to that
                // header's reference and ID. If a subquery yields more than one row SQL Server
                // raises an error, which the catch turns into a FaultException; if nothing
                // matches, the outer query returns no rows.
                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                                       "select h.HeaderReference, h.HeaderID from uw.Header h where HeaderID = " +
                                       "(select HeaderIDFrom from uw.HeaderToHeaderLink where HeaderIDTo  = " +
                                       "( select HeaderID from Uw.Header where HeaderReference = @PolicyReference ) and HeaderLinkType = 3 )",
                                       new[]
                                       {
                                           SqlUtils.CreateSqlParameter("@PolicyReference", SqlDbType.NVarChar, request.PolicyReference)
                                       },
                                       reader => response = new GetMatchingPolicyIdentifierResponse { Result = GetResult(reader).ToArray() }
                    );

                // The response is rebuilt inside the callback; when the callback does not run, the
                // empty response created above is returned.
                return response;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public NameKeyResponse GetAccountToInsuranceMarketIdentifiers(NameKeyRequest request)
        {
            // A ContractID of 0 counts as missing, the same as a null request.
            if (request == null || request.ContractID == 0L)
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            // Overwrites the caller's NameInvolvementType with the one configured on the policy's
            // premium processing type, or -1 when none is found, before reusing the ordinary
            // lookup; whatever the caller sent is discarded.
            request.NameInvolvementType = GetAccountToNameInvolvement(request);

            return GetInsuranceMarketIdentifiers(request);
        }

        public NameKeyResponse GetInsuranceMarketIdentifiers(NameKeyRequest request)
        {
            if (request == null || request.ContractID == 0L)
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            IEnumerable<long> nameIDs = null;
            var nameKeyEntries = new List<NameKeyEntry>();

            // Name IDs come from the header's name involvements of the requested type. A failure
            // in that query surfaces as a FaultException, while failures in the directory calls
            // below are not wrapped.
            nameIDs = GetNameIDs(request);

            IInsuranceDirectoryService service = ObjectFactory.Resolve<IInsuranceDirectoryService>();
            // Each name is looked up for its latest company; names without one are skipped, so the
            // response can hold fewer entries than there are name IDs, or none.
            foreach (IName name in service.GetNames(nameIDs))
            {
                ICompany company = service.GetCompanyForNameLatest(name.NameID);

                if (company != null)
                    nameKeyEntries.Add(GetNameEntry(request, company));
            }

            return new NameKeyResponse
            {
                NameKeys = nameKeyEntries
            };
        }

        /// <summary>
        /// Copies the request's involvement type onto every entry, so all entries in one response
        /// share it; only the two market identifiers differ per company.
        /// </summary>
        static private NameKeyEntry GetNameEntry(NameKeyRequest request, ICompany company)
        {
            return new NameKeyEntry
            {
                NameInvolvementType = request.NameInvolvementType,
                MarketIdentifierMain = company.InsuranceMarketIdentifierMain,
                MarketIdentifierAlternative = company.InsuranceMarketIdentifierAlternative,
            };
        }

        #endregion

        /// <summary>
        /// Reads the current row before advancing, so the first row must already be current when
        /// the callback receives the reader. Each row yields one identifier, with NULL columns
        /// mapped to their default value through GetValue.
        /// </summary>
        private IEnumerable<MatchingPolicyIdentifier> GetMatchingPolicyResult(IDataReader reader)
        {
            do
            {
                yield return new MatchingPolicyIdentifier
                {
                    PolicyReference = GetValue<string>(reader["HeaderReference"]),
                    PolicyHeaderID = GetValue<long>(reader["HeaderID"]),
                    IMHR = GetValue<string>(reader["IMHR"]),
                    IsDeclaration = GetValue<bool>(reader["IsDeclaration"]),
                    IsMaster = GetValue<bool>(reader["IsMaster"]),
                    IsStandardPolicy = GetValue<bool>(reader["IsStandardPolicy"]),
                    MasterEarning = GetValue<bool>(reader["MasterEarning"])
                };
            } while (reader.Read());
        }

        /// <summary>
        /// A DBNull becomes default(T), that is null, 0 or false; anything else is unboxed
        /// directly, so T must match the column's CLR type exactly. An int column read as long
        /// throws InvalidCastException rather than widening.
        /// </summary>
        private T GetValue<T>(object value)
        {
            return value == DBNull.Value ? default(T) : (T)value;
        }

        /// <summary>
        /// Reads positionally: column 0 must be the non-NULL reference string and column 1 the
        /// non-NULL bigint ID, matching the select list in
        /// GetLineslipMasterPolicyIdentifierFromDeclaration.
        /// </summary>
        private IEnumerable<MatchingPolicyIdentifier> GetResult(IDataReader reader)
        {
            do
            {
                yield return new MatchingPolicyIdentifier
                                 {
                                     PolicyReference = reader.GetString(0),
                                     PolicyHeaderID = reader.GetInt64(1)
                                 };
            } while (reader.Read());
        }

        /// <summary>
        /// Returns null rather than an empty list when the callback never runs, and the list of
        /// matching NameIDs otherwise.
        /// </summary>
        private List<long> GetNameIDs(NameKeyRequest request)
        {
            List<long> nameIDs = null;

            try
            {
                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                                       "select ni.NameID from uw.UwNameInvolvement ni where ni.HeaderID = @ContractID and ni.NameInvolvementType = @InvolvementType",
                                       new[]
                                       {
                                           SqlUtils.CreateSqlParameter("@ContractID", SqlDbType.NVarChar, request.ContractID), 
                                           SqlUtils.CreateSqlParameter("@InvolvementType", SqlDbType.NVarChar, request.NameInvolvementType)
                                       },
                                       reader => nameIDs = GetNameIDs(reader).ToList()
                    );

                return nameIDs;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Walks from the policy terms to the premium processing type named by their code and
        /// returns its PremiumAccountToName. Missing terms, an unknown processing type or an unset
        /// value each give -1, which then serves as the involvement type in GetNameIDs.
        /// </summary>
        private short GetAccountToNameInvolvement(NameKeyRequest request)
        {
            // Not inside a try block, so exceptions from these services reach the caller
            // unwrapped.
            var terms = ObjectFactory.Resolve<IUnderwritingService>().GetPolicyTerms(request.ContractID);

            PremiumProcessingType premiumProcessingType = null;

            if (terms != null)
                premiumProcessingType = ObjectFactory.Resolve<IMetadataQuery>().GetPremiumProcessingType(terms.PremiumProcessingTypeCode);

            if (premiumProcessingType != null)
            {
                if (premiumProcessingType.PremiumAccountToName.HasValue)
                    return premiumProcessingType.PremiumAccountToName.Value;
            }

            return -1;
        }

        /// <summary>
        /// Same current-row-first pattern: yields column 0 of each row as a long, starting with the
        /// row already current.
        /// </summary>
        private IEnumerable<long> GetNameIDs(IDataReader reader)
        {
            do
            {
                yield return reader.GetInt64(0);
            } while (reader.Read());
        }

        public GetCompanyNameResponse GetCompanyNameFromHeaderID(GetCompanyNameRequest request)
        {
            // PolicyHeaderID is checked for null, so it is a nullable value; a header with no
            // matching company row is not treated as an error.
            if (request == null || request.PolicyHeaderID == null)
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                var fetchResponse = new GetCompanyNameResponse();

                // Only latest terms versions are joined, and names are limited to one language. A
                // header yields a row for each terms record whose latest version has an accounting
                // company version named in that language; the inner joins drop any that lack one.
                string readerString = "SELECT accV.AccCompanyVersionID, accN.LongDescription FROM uw.Header h JOIN " +
                                      "Uw.Terms AS t ON h.HeaderID = t.HeaderId JOIN uw.TermsVersion AS tv ON t.TermsID = tv.TermsID " +
                                      "JOIN code.AccCompanyVersion AS accV ON tv.AccCompanyVersionID = accV.AccCompanyVersionID " +
                                      "JOIN code.AccCompanyNames AS accN ON accV.AccCompanyCode = accN.Code AND accN.LanguageID = @LanguageID WHERE tv.IsLatestVersion = 1 AND h.HeaderID = @PolicyHeaderID";

                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                                       readerString,
                                       new[]
                                       {
                                           SqlUtils.CreateSqlParameter("@PolicyHeaderID", SqlDbType.BigInt, request.PolicyHeaderID),
                                           SqlUtils.CreateSqlParameter("@LanguageID", SqlDbType.Int, XiapSecurity.GetUser().LanguageId)
                                       },
                                       reader => fetchResponse = new GetCompanyNameResponse { Result = GetResultAccCompanyName(reader).ToArray() }
                    );

                return fetchResponse;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Column 0 is the bigint company version ID and column 1 the description, in the order of
        /// the select list above.
        /// </summary>
        private IEnumerable<GetCompanyNameIdentifier> GetResultAccCompanyName(IDataReader reader)
        {
            do
            {
                yield return new GetCompanyNameIdentifier
                {
                    AccCompanyVersionID = reader.GetInt64(0),
                    CompanyDescription = reader.GetString(1),

                };
            } while (reader.Read());
        }

        public bool DoesCompanyAccountingCurrencyExist(CompanyAccountingCurrencyExistsRequest request)
        {
            // The request passes when either the currency code or the company version ID is
            // present; only both missing is rejected, so one of the two parameters may reach the
            // query empty or null.
            if (request == null || (string.IsNullOrEmpty(request.CurrencyCode) && request.AccCompanyVersionID == null))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                bool result = false;
                // Stays string.Empty, and the result false, unless the reader callback assigns it.
                var resultCurrencyExist = string.Empty;

                // Only currencies flagged as the accounting currency count; a currency held by the
                // company but not flagged that way yields false.
                string readercurrencyExistString = "Select CurrencyCode from Code.AccCompanyCurrency where IsAccountingCurrency = 1 and AccCompanyVersionID = @AccCompanyVersionID and CurrencyCode = @CurrencyCode";

                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                                       readercurrencyExistString,
                                       new[]
                                       {
                                           SqlUtils.CreateSqlParameter("@AccCompanyVersionID", SqlDbType.BigInt, request.AccCompanyVersionID),
                                           SqlUtils.CreateSqlParameter("@CurrencyCode", SqlDbType.NVarChar, request.CurrencyCode)
                                       },
                                       reader => resultCurrencyExist = GetResultCurrencyExist(reader).ToString()
                    );

                if (resultCurrencyExist.Length > 0)
                {
                    result = true;
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Yields column 0 of each row, starting from the current one.
        /// </summary>
        private IEnumerable<string> GetResultCurrencyExist(IDataReader reader)
        {
            do
            {
                yield return reader.GetString(0);
            } while (reader.Read());
        }

        public bool IsBureauReferenceProcessed(MatchingBureauReferenceRequest request)
        {
            bool fetchResponse;
            // Fixed generic data type code that the statistics data items must carry; it is sent
            // as a parameter rather than written into the query text.
            var genericDataTypeCode = "X-MPLUSMT1";
            // The check runs after the local declarations but before any query, so a blank bureau
            // reference becomes a RequestFault for the caller.
            if (request == null || string.IsNullOrWhiteSpace(request.BureauReference))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                fetchResponse = false;

                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                                       "SELECT li.LedgerItemSettlementReference " +
                                       "FROM Acc.LedgerItem li " +
                                       "INNER JOIN [Stats].StatisticsHeader sh on li.StatisticsHeaderID = sh.StatisticsHeaderID " +
                                       "INNER JOIN Common.GenericDataItem gdiUSMT1 on sh.GenericDataSetID = gdiUSMT1.GenericDataSetID " +
                                       "INNER JOIN code.GenericDataTypeVersion gdtvUSMT1 on gdiUSMT1.GenericDataTypeVersionID = gdtvUSMT1.GenericDataTypeVersionID " +
                                       "WHERE li.LedgerItemSettlementReference = @BureauReference " +
                                       "AND gdiUSMT1.CustomNumeric01 = @SyndicateLineNumber " +
                                       "AND gdtvUSMT1.GenericDataTypeCode = @GenericDataTypeCode " +
                                       "AND li.LedgerItemType in (3, 4)",
                                       new[]
                                       {
                                           SqlUtils.CreateSqlParameter("@BureauReference", SqlDbType.NVarChar, request.BureauReference),
                                           SqlUtils.CreateSqlParameter("@SyndicateLineNumber", SqlDbType.Decimal, request.SyndicateLineNumber),
                                           SqlUtils.CreateSqlParameter("@GenericDataTypeCode", SqlDbType.NVarChar, genericDataTypeCode)
                                       },
                                       reader => fetchResponse = DetermineIfBureauReferenceProcessedFromSQLResults(reader)
                    );
                return fetchResponse;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Returns true at the first row whose first column is non-NULL. The query matches that
        /// column against a non-blank parameter, so every returned row qualifies and the first row
        /// decides. Like the other helpers, it expects the reader to be on a row already.
        /// </summary>
        public bool DetermineIfBureauReferenceProcessedFromSQLResults(IDataReader reader)
        {
            do
            {
                if ((reader.IsDBNull(0) ? null : reader.GetString(0)) != null)
                    return true;
            } while (reader.Read());
            return false;
        }

        public GetMemberCompanyPropertiesResponse GetMemberCompanyProperties(string memberCompanyCode)
        {
            if (string.IsNullOrWhiteSpace(memberCompanyCode))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                var fetchResponse = new GetMemberCompanyPropertiesResponse();

                // An unknown member company leaves every property unset; a member company without
                // an accounting company version, or a version without a default bank account,
                // leaves those unset.
                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                                       "SELECT accV.AccCompanyCode, accV.AccCompanyVersionID, accV.DefaultJournalTypeCodeForReceipt, accV.DefaultJournalTypeCodeForPayment, accB.AccCompanyBankAccountID " +
                                       "FROM code.InsuranceMarketMemberCompany imm " +
                                       "LEFT JOIN code.AccCompanyVersion accV ON imm.AccCompanyVersionID = accV.AccCompanyVersionID " +
                                       "LEFT JOIN code.AccCompanyBankAccount accB ON accV.AccCompanyVersionID = accB.AccCompanyVersionID AND accB.IsDefaultBankAccount = 1 " +
                                       "WHERE imm.Code = @MemberCompanyCode",
                                       new[]
                                       {
                                           SqlUtils.CreateSqlParameter("@MemberCompanyCode", SqlDbType.NVarChar, memberCompanyCode)
                                       },
                                       reader => fetchResponse = GetResultMemberCompanyProperties(reader)
                    );

                return fetchResponse;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Only the first row is read; DBNull leaves a property unset.
        /// </summary>
        private GetMemberCompanyPropertiesResponse GetResultMemberCompanyProperties(IDataReader reader)
        {
            // Column indexes follow the select list in GetMemberCompanyProperties, so reordering
            // that list means changing these indexes. With more than one default bank account for
            // a version the join returns several rows, and whichever comes first supplies the bank
            // account ID.
            return new GetMemberCompanyPropertiesResponse
            {
                AccCompanyCode = reader.IsDBNull(0) ? null : reader.GetString(0),
                AccCompanyVersionID = reader.IsDBNull(1) ? (long?)null : reader.GetInt64(1),
                DefaultJournalTypeCodeForReceipt = reader.IsDBNull(2) ? null : reader.GetString(2),
                DefaultJournalTypeCodeForPayment = reader.IsDBNull(3) ? null : reader.GetString(3),
                AccCompanyBankAccountID = reader.IsDBNull(4) ? (long?)null : reader.GetInt64(4)
            };
        }

        public bool IsOutwardsFacNonFacility(long headerID)
        {
            // Stays false for outwards headers with no category or with a category outside the
            // four facultative enum sets.
            bool facOrNonFac = false;
            try
            {
                var header = ObjectFactory.Resolve<IUnderwritingService>().GetHeaderByHeaderID(headerID);

                if (header == null)
                {
                    // Thrown inside the try, so the catch below logs it and rethrows a plain
                    // FaultException with the same message; the RequestFault detail does not reach
                    // the client.
                    throw new FaultException<RequestFault>(new RequestFault(), "'Header is null.");
                }
                // Inwards headers return false without their category being read.
                if (header.InwardsOutwards == (int)StaticValues.InwardsOutwards.Inwards)
                {
                    return false;
                }
                if (Logger.IsDebugEnabled)
                {
                    // ToString on a null nullable category gives an empty string, so this debug
                    // line does not throw when the category is unset.
                    Logger.Debug("OutwardsHeaderCategory is : " + header.OutwardsHeaderCategory.ToString());
                }
                if (header.OutwardsHeaderCategory != null)
                {
                    // The numeric category is checked for membership in four enum types, and being
                    // defined in any one of them is enough. Adding a value to one of those enums
                    // therefore changes this result without touching this code.
                    if (Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_FacultativeProportionalPremium), (int)header.OutwardsHeaderCategory.Value)
                        || Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_FacultativeProportionalClaims), (int)header.OutwardsHeaderCategory.Value)
                        || Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_FacultativeNonProportionalPremium), (int)header.OutwardsHeaderCategory.Value)
                        || Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_FacultativeNonProportionalClaims), (int)header.OutwardsHeaderCategory.Value))
                    {
                        facOrNonFac = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
            return facOrNonFac;
        }

        public bool IsOutwardsTreatyProportional(long headerID)
        {
            bool isTreatyProportional = false;
            try
            {
                var header = ObjectFactory.Resolve<IUnderwritingService>().GetHeaderByHeaderID(headerID);

                if (header == null)
                {
                    // As in IsOutwardsFacNonFacility, this is raised inside the try and reaches
                    // the client as a plain FaultException whose message carries the HeaderID.
                    throw new FaultException<RequestFault>(new RequestFault(), $"Header not found for HeaderID {headerID}");
                }

                if (header.InwardsOutwards == (int)StaticValues.InwardsOutwards.Inwards)
                {
                    return false;
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("OutwardsHeaderCategory is : " + header.OutwardsHeaderCategory.ToString());
                }

                if (header.OutwardsHeaderCategory != null)
                {
                    // Only the two treaty proportional enum sets count; facultative categories
                    // leave the result false.
                    if (Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_TreatyProportionalPremium), (int)header.OutwardsHeaderCategory.Value)
                       || Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_TreatyProportionalClaims), (int)header.OutwardsHeaderCategory.Value))
                    {
                        isTreatyProportional = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }

            return isTreatyProportional;
        }

        /// <summary>
        /// Unlike the two outwards checks this has no try block, so a missing header reaches the
        /// client as the typed RequestFault and other exceptions pass through unwrapped.
        /// </summary>
        public bool IsInwardsProportionalTreaty(long headerID)
        {
            var header = ObjectFactory.Resolve<IUnderwritingService>().GetHeaderByHeaderID(headerID);

            if (header == null)
            {
                throw new FaultException<RequestFault>(new RequestFault(), $"Header not found for HeaderID {headerID}");
            }

            // Only an explicit Outwards value returns false early; any other InwardsOutwards value
            // goes on to the category test.
            if (header.InwardsOutwards == (int)StaticValues.InwardsOutwards.Outwards)
            {
                return false;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("InwardsHeaderCategory is : " + header.InwardsHeaderCategory.ToString());
            }

            // The nested inequalities amount to one rule: true when the inwards category equals
            // any of TreatyProportionalClaims, TreatyProportionalPremium, Treaty or
            // TreatyCasual_Quota. A null category differs from all four and returns false.
            if ((int?)StaticValues.InwardsHeaderCategory.TreatyProportionalClaims != header.InwardsHeaderCategory)
            {
                if ((int?)StaticValues.InwardsHeaderCategory.TreatyProportionalPremium != header.InwardsHeaderCategory)
                {
                    if ((int?)StaticValues.InwardsHeaderCategory.Treaty != header.InwardsHeaderCategory)
                    {
                        if ((int?)StaticValues.InwardsHeaderCategory.TreatyCasual_Quota != header.InwardsHeaderCategory)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }


        public GetManualPremiumAttachmentsForPolicyResponse GetManualPremiumAttachmentsForPolicy(GetManualPremiumAttachmentsForPolicyRequest request)
        {
            // Only the outwards reference is required; TransactionDate is not checked here and
            // decides which attachments are kept.
            if (request == null || string.IsNullOrWhiteSpace(request.OutwardsHeaderReference))
                throw new FaultException<RequestFault>(new RequestFault(), "GetInwardsPolicyIdentifierRequest is null or incomplete.");

            try
            {
                // retrieve the outwards header
                var outwardsHeader = ObjectFactory.Resolve<IUnderwritingService>().GetHeaderDetails(request.OutwardsHeaderReference);

                // Also thrown inside the try, so it surfaces as a plain FaultException.
                if (outwardsHeader == null)
                {
                    throw new FaultException<RequestFault>(new RequestFault(),
                        $"Policy cannot be found for HeaderReference {request.OutwardsHeaderReference}");
                }

                if (outwardsHeader.InwardsOutwards == (int)StaticValues.InwardsOutwards.Inwards)
                {
                    // if not an outwards policy, then log and return nothing
                    if (Logger.IsWarnEnabled)
                    {
                        Logger.Warn($"HeaderReference '{request.OutwardsHeaderReference}' represents an inwards policy not an outwards policy");
                    }
                    // An inwards reference is not an error: the caller gets a response whose
                    // Result is left unset.
                    return new GetManualPremiumAttachmentsForPolicyResponse();
                }

                // retrieve the riAttachments for the outwards header and keep those valid for the transaction date
                var riAttachments = ObjectFactory.Resolve<IUnderwritingQuery>().GetRiAttachmentForOutwardPolicy(outwardsHeader.HeaderID);
                // An attachment is kept when at least one of its versions spans TransactionDate
                // with both its version dates and its attachment dates, all bounds inclusive, so a
                // version ending on the transaction date itself still passes. The filter is
                // deferred and runs when the loop enumerates it.
                var reinsuranceAttachments =
                    riAttachments.Where(
                        attachment =>
                        attachment.RIAttachmentVersions.Any(
                            version =>
                            version.VersionStartDate <= request.TransactionDate &&
                            version.VersionEndDate >= request.TransactionDate &&
                            version.RIAttachmentStartDate <= request.TransactionDate &&
                            version.RIAttachmentEndDate >= request.TransactionDate));

                if (Logger.IsDebugEnabled)
                {
                    // The count covers all attachments on the policy, before the date filter, so
                    // it can exceed the number of DTOs returned.
                    Logger.Debug($"Policy '{request.OutwardsHeaderReference}' RIAttachment count: {riAttachments.Count()}");
                }

                var manualPremiumAttachmentDtos = new List<ManualPremiumAttachments>();

                // Each kept attachment yields exactly one DTO. It is a full one when product data
                // and a latest version exist. Otherwise it is a basic one holding only the inwards
                // header ID and reference, with IsValid false. The caller therefore sees every
                // date-matching attachment, valid or not.
                foreach (var reinsuranceAttachment in reinsuranceAttachments)
                {
                    // Only the first instalment pattern and the first premium transaction of the
                    // inwards product are used. A product with none of either is reported as an
                    // invalid attachment rather than failing the whole request.
                    var inwardsInstalmentPattern = reinsuranceAttachment.InwardsHeader.GetProduct().InstalmentPatterns.FirstOrDefault();
                    if (inwardsInstalmentPattern == null)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error($"ProductPremiumTransaction not found for HeaderReference {reinsuranceAttachment.InwardsHeader.HeaderReference}");
                        }

                        manualPremiumAttachmentDtos.Add(CreateBasicInvalidManualPremiumAttachments(reinsuranceAttachment));
                        continue;
                    }

                    var inwardsProductPremiumTransaction = reinsuranceAttachment.InwardsHeader.GetProduct().ProductPremiumTransactions.FirstOrDefault();
                    if (inwardsProductPremiumTransaction == null)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error($"ProductPremiumTransaction is not found for HeaderReference {reinsuranceAttachment.InwardsHeader.HeaderReference}");
                        }

                        manualPremiumAttachmentDtos.Add(CreateBasicInvalidManualPremiumAttachments(reinsuranceAttachment));
                        continue;
                    }
                    var manualPremiumAttachment = new ManualPremiumAttachments();

                    if (reinsuranceAttachment.LatestRIAttachmentVersion != null)
                    {
                        var inwardsHeaderProduct = reinsuranceAttachment.InwardsHeader.GetProduct();
                        manualPremiumAttachment.InwardsHeaderProductCode = inwardsHeaderProduct.ProductCode;
                        manualPremiumAttachment.InwardsHeaderProductVersionId = inwardsHeaderProduct.ProductVersionID;
                        manualPremiumAttachment.InwardsProductInstalmentPatternID = inwardsInstalmentPattern.ProductInstalmentPatternID;
                        manualPremiumAttachment.RIAttachmentVersionID = reinsuranceAttachment.LatestRIAttachmentVersion.RIAttachmentVersionID;
                        // Value requires a participation group to resolve for the transaction
                        // date. A null here throws InvalidOperationException, which fails the
                        // whole request through the catch rather than marking this attachment
                        // invalid.
                        manualPremiumAttachment.OutwardsParticipationGroupVersionID = UWBusinessLogicHelper.ResolveParticipationGroupForRiAttachment(reinsuranceAttachment, request.TransactionDate).Value;

                        // The inwards side must be filled before IsValidAttachmentDto runs,
                        // because validity is judged only on the inwards IDs. The outwards call
                        // throws for attachments below SectionDetail, which also aborts the whole
                        // request.
                        SetInwardsPolicyAttachment(manualPremiumAttachment, reinsuranceAttachment, GetPremiumAttachmentLevel(inwardsProductPremiumTransaction));
                        SetOutwardsPolicyAttachment(manualPremiumAttachment, reinsuranceAttachment);

                        manualPremiumAttachment.IsValid = IsValidAttachmentDto(manualPremiumAttachment);
                        manualPremiumAttachmentDtos.Add(manualPremiumAttachment);
                    }
                    else
                    {
                        manualPremiumAttachmentDtos.Add(CreateBasicInvalidManualPremiumAttachments(reinsuranceAttachment));
                    }
                }

                return new GetManualPremiumAttachmentsForPolicyResponse { Result = manualPremiumAttachmentDtos.ToArray() };
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// InwardsHeaderID.Value requires the attachment to carry an inwards header ID. The result
        /// is always marked invalid, so callers can list the attachment without using it.
        /// </summary>
        private ManualPremiumAttachments CreateBasicInvalidManualPremiumAttachments(RIAttachment reinsuranceAttachment)
        {
            return new ManualPremiumAttachments
            {
                InwardsHeaderID = reinsuranceAttachment.InwardsHeaderID.Value,
                InwardsHeaderReference = reinsuranceAttachment.InwardsHeader.HeaderReference,
                IsValid = false
            };
        }

        private void SetInwardsPolicyAttachment(ManualPremiumAttachments attachmentDto, RIAttachment riattachment,
                                                StaticValues.PolicyLinkLevel inwardsPremiumAttachmentLevel)
        {
            attachmentDto.InwardsPremiumAttachmentLevel = inwardsPremiumAttachmentLevel;
            attachmentDto.InwardsHeaderID = riattachment.InwardsHeaderID.Value;
            attachmentDto.InwardsHeaderReference = riattachment.InwardsHeader.HeaderReference;
            attachmentDto.InwardsHeaderVersionID = riattachment.InwardsHeader.LatestHeaderVersion.HeaderVersionID;

            // currentComponent and currentLevelPopulated track the deepest inwards component
            // filled so far; they start at the header, at Policy level.
            IBusinessComponent currentComponent =  riattachment.InwardsHeader;
            var currentLevelPopulated = StaticValues.PolicyLinkLevel.Policy;
            // Each level is filled only when both the product's premium attachment level and the
            // attachment's own level reach it, so the DTO stops at the shallower of the two. The
            // comparisons rely on PolicyLinkLevel rising from Policy through Section and
            // SectionDetail to Coverage. Example: product level SectionDetail with an attachment
            // made at Section fills only the section fields here and leaves currentLevelPopulated
            // at Section.
            if (inwardsPremiumAttachmentLevel >= StaticValues.PolicyLinkLevel.Section && riattachment.AttachmentLevel >= (short)StaticValues.PolicyLinkLevel.Section)
            {
                attachmentDto.InwardsSectionTypeCode = riattachment.InwardsSection.SectionTypeCode;
                attachmentDto.InwardsSubSectionTypeCode = riattachment.InwardsSection.SubSectionTypeCode;
                attachmentDto.InwardsSectionVersionID = riattachment.InwardsSection.LatestSectionVersion.SectionVersionID;

                currentComponent = riattachment.InwardsSection;
                currentLevelPopulated = StaticValues.PolicyLinkLevel.Section;
            }
            if (inwardsPremiumAttachmentLevel >= StaticValues.PolicyLinkLevel.SectionDetail && riattachment.AttachmentLevel >= (short)StaticValues.PolicyLinkLevel.SectionDetail)
            {
                attachmentDto.InwardsSectionDetailID = riattachment.InwardsSectionDetail.SectionDetailID;
                attachmentDto.InwardsSectionDetailVersionID = riattachment.InwardsSectionDetail.LatestSectionDetailVersion.SectionDetailVersionID;

                currentComponent = riattachment.InwardsSectionDetail;
                currentLevelPopulated = StaticValues.PolicyLinkLevel.SectionDetail;
            }
            if (inwardsPremiumAttachmentLevel >= StaticValues.PolicyLinkLevel.Coverage && riattachment.AttachmentLevel >= (short)StaticValues.PolicyLinkLevel.Coverage)
            {
                attachmentDto.InwardsCoverageVersionID = riattachment.InwardsCoverage.LatestCoverageVersion.CoverageVersionID;

                currentComponent = riattachment.InwardsCoverage;
                currentLevelPopulated = StaticValues.PolicyLinkLevel.Coverage;
            }

            // When the product wants a deeper level than the attachment reached, the missing
            // components are looked up beneath the deepest one filled. In the example above,
            // SectionDetail is greater than Section, so the lookup searches below the section for
            // a section detail. When the attachment is deeper than the product level, nothing more
            // happens and the extra depth is ignored.
            if (inwardsPremiumAttachmentLevel > currentLevelPopulated)
            {
                SetRemainderOfInwardsPolicyAttachment(attachmentDto, inwardsPremiumAttachmentLevel, currentLevelPopulated, currentComponent);
            }
        }

        private void SetRemainderOfInwardsPolicyAttachment(ManualPremiumAttachments attachmentDto,
            StaticValues.PolicyLinkLevel inwardsPremiumAttachmentLevel,
            StaticValues.PolicyLinkLevel currentLevelPopulated,
            IBusinessComponent currentComponent)
        {
            // FindAttachmentComponentAtLevel searches from the deepest populated component down to
            // the target level; a null result leaves the deeper fields unset, and
            // IsValidAttachmentDto then judges what was filled.
            var riAttachmentHierarchyDetails = RIAttachmentHelper.FindAttachmentComponentAtLevel(currentComponent, currentLevelPopulated, inwardsPremiumAttachmentLevel);

            if (riAttachmentHierarchyDetails != null)
            {
                // A level is written only if it lies below what SetInwardsPolicyAttachment already
                // filled, so values taken from the attachment itself are never overwritten by the
                // helper's result.
                if (riAttachmentHierarchyDetails.Section != null && currentLevelPopulated < StaticValues.PolicyLinkLevel.Section)
                {
                    attachmentDto.InwardsSectionTypeCode = riAttachmentHierarchyDetails.Section.SectionTypeCode;
                    attachmentDto.InwardsSubSectionTypeCode = riAttachmentHierarchyDetails.Section.SubSectionTypeCode;
                    attachmentDto.InwardsSectionVersionID = riAttachmentHierarchyDetails.Section.LatestSectionVersion.SectionVersionID;
                }

                if (riAttachmentHierarchyDetails.SectionDetail != null && currentLevelPopulated < StaticValues.PolicyLinkLevel.SectionDetail)
                {
                    attachmentDto.InwardsSectionDetailID = riAttachmentHierarchyDetails.SectionDetail.SectionDetailID;
                    attachmentDto.InwardsSectionDetailVersionID = riAttachmentHierarchyDetails.SectionDetail.LatestSectionDetailVersion.SectionDetailVersionID;
                }

                if (riAttachmentHierarchyDetails.Coverage != null && currentLevelPopulated < StaticValues.PolicyLinkLevel.Coverage)
                {
                    attachmentDto.InwardsCoverageVersionID = riAttachmentHierarchyDetails.Coverage.LatestCoverageVersion.CoverageVersionID;
                }
            }
        }

        private void SetOutwardsPolicyAttachment(ManualPremiumAttachments attachmentDto, RIAttachment riattachment)
        {
            // OutwardAttachmentLevel must have a value, and the header version ID is filled
            // whatever the level.
            attachmentDto.OutwardsRIAttachmentLinkLevel = (StaticValues.RIAttachmentLevel)riattachment.OutwardAttachmentLevel.Value;
            attachmentDto.OutwardsHeaderVersionID = riattachment.OutwardsHeader.HeaderVersionID;

            // The thresholds are cumulative: a SectionDetail attachment fills both the section and
            // the section detail version IDs, while a Header-level one fills neither.
            if (riattachment.OutwardAttachmentLevel >= (short)StaticValues.RIAttachmentLevel.Section)
            {
                attachmentDto.OutwardsSectionVersionID = riattachment.OutwardsSection.SectionVersionID;
            }

            if (riattachment.OutwardAttachmentLevel >= (short)StaticValues.RIAttachmentLevel.SectionDetail)
            {
                attachmentDto.OutwardsSectionDetailVersionID = riattachment.OutwardsSectionDetail.SectionDetailVersionID;
            }

            if (riattachment.OutwardAttachmentLevel >= (short)StaticValues.RIAttachmentLevel.Coverage)
            {
                // As outlined in user story #812 at this point the only item we can attach to is the SectionDetail component 
                //
                // If this exception is ever thrown then it will need to be substituteted for a more useful by populating the remainder of the 
                // outwards Policy Attachment details whether they are:
                // OutwardsCoverageVersionID, OutwardsInstalmentPatternLinkVersionID, 
                // OutwardsSectionClauseVersionID, OutwardsSectionDetailClauseVersionID, OutwardsHeaderClauseVersionID and 
                //  OutwardsSectionDetailInstalmentPatternLinkVersionID, OutwardsSectionInstalmentPatternLinkVersionID or OutwardsHeaderInstalmentPatternLinkVersionID

                throw new InvalidOperationException("Attachment to RI policy below SectionDetail is not supported");
            }
        }

        /// <summary>
        /// Each level requires a positive ID for itself and for every level above it, starting with
        /// the inwards header. Example: level SectionDetail needs InwardsHeaderID,
        /// InwardsSectionVersionID and InwardsSectionDetailVersionID all at least 1, while the
        /// coverage ID is not looked at. Outwards IDs play no part.
        /// </summary>
        private bool IsValidAttachmentDto(ManualPremiumAttachments attachmentDto)
        {
            if (attachmentDto.InwardsHeaderID < 1)
            {
                return false;
            }

            if (attachmentDto.InwardsPremiumAttachmentLevel >= StaticValues.PolicyLinkLevel.Section && attachmentDto.InwardsSectionVersionID < 1)
            {
                return false;
            }

            if (attachmentDto.InwardsPremiumAttachmentLevel >= StaticValues.PolicyLinkLevel.SectionDetail && attachmentDto.InwardsSectionDetailVersionID < 1)
            {
                return false;
            }

            if (attachmentDto.InwardsPremiumAttachmentLevel >= StaticValues.PolicyLinkLevel.Coverage && attachmentDto.InwardsCoverageVersionID < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the shallowest level at which the product allows manual premium attachment,
        /// testing Policy, Section, SectionDetail and Coverage in that order; a null flag counts as
        /// not allowed. With Section and Coverage both allowed the result is Section, and with no
        /// flag set it falls back to Policy.
        /// </summary>
        private StaticValues.PolicyLinkLevel GetPremiumAttachmentLevel(ProductPremiumTransaction inwardsProductPremiumTransaction)
        {

            var premiumAttachmentLevel = StaticValues.PolicyLinkLevel.Policy;

            if (inwardsProductPremiumTransaction.IsManualPremiumAttachmentAtPolicyLevelAllowed.GetValueOrDefault(false))
            {
                premiumAttachmentLevel = StaticValues.PolicyLinkLevel.Policy;
            }
            else if (inwardsProductPremiumTransaction.IsManualPremiumAttachmentAtSectionLevelAllowed.GetValueOrDefault(false))
            {
                premiumAttachmentLevel = StaticValues.PolicyLinkLevel.Section;
            }
            else if (inwardsProductPremiumTransaction.IsManualPremiumAttachmentAtSectionDetailLevelAllowed.GetValueOrDefault(false))
            {
                premiumAttachmentLevel = StaticValues.PolicyLinkLevel.SectionDetail;
            }
            else if (inwardsProductPremiumTransaction.IsManualPremiumAttachmentAtCoverageLevelAllowed.GetValueOrDefault(false))
            {
                premiumAttachmentLevel = StaticValues.PolicyLinkLevel.Coverage;
            }

            return premiumAttachmentLevel;
        }

        private void LogWarningForComponent(string component, string headerReference)
        {
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn($"No {component} component found for header reference: {headerReference}");
            }
        }

        public StatisticsRetrievalResult GetStatisticsForReversal(StatisticsRetrievalRequest request)
        {
            if (request == null)
                throw new FaultException<RequestFault>(new RequestFault(), "The StatisticsRetrievalRequest is null or incomplete.");

            // The result is seeded with the request's currency code and an empty header list, so
            // every early return below still yields a usable result with no statistics headers.
            var result = new StatisticsRetrievalResult();

            result.CriteriaAccountingCurrencyCode = request.AccountingCurrencyCode;
            result.StatisticsHeaders = new List<long>();

            try
            {
                var header = ObjectFactory.Resolve<IUnderwritingQuery>().GetHeader(request.HeaderReference);

                if (header == null)
                {
                    // Raised inside the try, so it reaches the client as a plain FaultException.
                    throw new FaultException<RequestFault>(new RequestFault(), $"Header not found for HeaderReference {request.HeaderReference}");
                }

                // Only outwards treaty proportional headers qualify; anything else returns the
                // seeded result after an error is logged. The latest version's category must be
                // set, since Value on a null category throws and becomes a FaultException.
                if (!Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_TreatyProportionalClaims), (int)header.LatestHeaderVersion.OutwardsHeaderCategory.Value) &&
                    !Enum.IsDefined(typeof(StaticValues.OutwardsHeaderCategory_TreatyProportionalPremium), (int)header.LatestHeaderVersion.OutwardsHeaderCategory.Value))
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error($"OutwardsHeaderCategory {header.LatestHeaderVersion.OutwardsHeaderCategory} is not one of Treaty Proportional – Premium or Treaty Proportional – Claim");
                    }

                    return result;
                }

                // The context is disposed at the end of the using block; FirstOrDefault leaves the
                // mnemonic null when the frequency code has no entry in set 289.
                using (MetadataEntities metadataEntities = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    result.CriteriaTreatyAccountPeriodFrequencyMnemonic =
                        metadataEntities.StaticValueNames
                        .Where(x => x.SetCode == 289 && x.Code == request.TreatyAccountPeriodFrequency)
                        .Select(x => x.Mnemonic)
                        .FirstOrDefault();
                }

                // Collects messages from the ledger account lookup; they are only logged, never
                // returned.
                var processResults = new ProcessResultsCollection();

                var ledgerAccountID = GetLedgerAccountID(request, header, processResults);

                string messagingAccountingCurrencyCode;
                // All three must hold: a ledger account was found, the member company and currency
                // resolve to a messaging accounting currency, and that code is not null. Otherwise
                // the result goes back with no statistics headers and no total.
                if (ledgerAccountID != null
                    && UWBusinessLogicHelper.TryGetMessagingAccountingCurrencyCode(request.InsuranceMarketMemberCompany, request.AccountingCurrencyCode, out messagingAccountingCurrencyCode)
                    && messagingAccountingCurrencyCode != null)
                {
                    var ledgerItemsForLedgerAccount = GetLedgerItems(request, ledgerAccountID.Value, messagingAccountingCurrencyCode, request.TreatyAccountPeriodYear, request.TreatyAccountPeriodFrequency, request.TreatyAccountPeriodOrdinal);
                    // With no ledger items in scope the result keeps its empty header list.
                    if (ledgerItemsForLedgerAccount.Count() > 0)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("LedgerItems found");
                        }

                        // When the messaging currency differs from the requested one, the
                        // request's amount is converted in place, so the comparison below is made
                        // in the ledger's currency. The caller's request object is changed, and
                        // the result reports the messaging currency as its criteria currency.
                        if (messagingAccountingCurrencyCode != request.AccountingCurrencyCode)
                        {
                            result.CriteriaAccountingCurrencyCode = messagingAccountingCurrencyCode;
                            var originalAmount = request.AccountingCurrencyAmount;
                            var currencyService = CurrencyServiceFactory.GetCurrencyService();
                            var currencyConversionResult = currencyService.GetAmount(header, request.AccountingCurrencyCode, messagingAccountingCurrencyCode, request.AccountingCurrencyAmount);
                            request.AccountingCurrencyAmount = currencyConversionResult.ConvertedAmount;

                            if (Logger.IsInfoEnabled)
                            {
                                Logger.Info($"The messaging accounting currency code {request.AccountingCurrencyCode} and amount {originalAmount} has been changed to Currency code {messagingAccountingCurrencyCode} and amount {request.AccountingCurrencyAmount}");
                            }
                        }

                        // Open amounts are summed with null counted as zero. Example: items open
                        // at 100, null and 50 give 150, which must equal the request amount
                        // exactly.
                        decimal? totalOpenAmountInAccountingCurrency = ledgerItemsForLedgerAccount.Sum(a => a.CurrentOpenAmountAccounting.GetValueOrDefault());
                        result.CriteriaTotalOpenAmountInAccountingCurrency = totalOpenAmountInAccountingCurrency;

                        // The comparison is exact decimal equality, so a converted amount that
                        // differs from the ledger total only by rounding still counts as a
                        // mismatch and returns no statistics headers.
                        if (totalOpenAmountInAccountingCurrency != request.AccountingCurrencyAmount)
                        {
                            if (Logger.IsErrorEnabled)
                            {
                                Logger.Error($"The requested Accounting Currency Amount {request.AccountingCurrencyAmount} does not equal the total amount of {totalOpenAmountInAccountingCurrency} retrieved from the Ledger for Ledger Account ID '{ledgerAccountID}', Accounting Currency Code '{messagingAccountingCurrencyCode}', Original Currency Code '{request.OriginalCurrencyCode}' and HeaderReference '{header.HeaderReference}'");
                            }

                            return result;
                        }


                        // Several ledger items can share a statistics header; Distinct keeps each
                        // ID once.
                        result.StatisticsHeaders =
                            ledgerItemsForLedgerAccount
                            .Select(li => li.AccountStatisticsHeader.StatisticsHeaderID)
                            .Distinct()
                            .ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        public GetEstimateDetailsResult GetEstimateDetails(GetEstimateDetailsRequest request)
        {
            ArgumentCheck.ArgumentNullCheck(request, nameof(request));
            // Only SectionDetail attachment with a positive SectionDetailId is supported. This
            // throws InvalidOperationException outside any try, so it reaches the caller unwrapped
            // rather than as a FaultException.
            if (request.PolicyAttachmentLevel != StaticValues.PolicyLinkLevel.SectionDetail || request.SectionDetailId < 1)
            {
                throw new InvalidOperationException("Estimate Details can only be retrieved via a Policy Link Level of SectionDetail");
            }

            var accountEntities = ObjectFactory.Resolve<IAccountEntities>("IAccountEntities");
            var metadata = ObjectFactory.Resolve<IMetadataQuery>();
            var statsEntities = ObjectFactory.Resolve<IStatsEntities>();
            var uwQuery = ObjectFactory.Resolve<IUnderwritingQuery>();

            // Ledger items may point at any version of the section detail, so every version ID is
            // collected.
            var sectionDetailVersionIds = uwQuery.GetSectionDetail(request.SectionDetailId).SectionDetailVersions.Select(sdv => sdv.SectionDetailVersionID).ToList();

            // Without an outwards header ID, null is passed in place of the outwards header
            // version IDs.
            var headerVersionIdsForOutwardsPolicy = request.OutwardsHeaderId == null
                                                        ? null
                                                        : uwQuery.GetHeaderVersionIdsFromHeaderID(request.OutwardsHeaderId.Value);

            var ledgerItems = accountEntities.GetEstimateLedgerItems(
                                                                        request.PolicyAttachmentLevel,
                                                                        sectionDetailVersionIds,
                                                                        headerVersionIdsForOutwardsPolicy,
                                                                        request.OriginalCurrencyCode,
                                                                        request.SearchDates);

            var actualTransactionType = metadata.GetTransactionType(request.ActualTransactionTypeCode);
            var actualPremiumEstimateErosionGroupCodeValue = actualTransactionType.PremiumEstimateErosionGroupCodeValue;

            // Keeps only ledger items whose transaction type falls in the same premium estimate
            // erosion group as the actual transaction. The filter is deferred, so it is evaluated
            // again for each search date below.
            ledgerItems = ledgerItems.Where(li => metadata.GetTransactionType(li.AccountStatisticsHeader.TransactionTypeCode).PremiumEstimateErosionGroupCodeValue
                                            == actualPremiumEstimateErosionGroupCodeValue);

            var estimateDetailsResult = new GetEstimateDetailsResult();

            // Search dates are tried in request order, and the first one with a matching ledger
            // item decides. Every path inside the match breaks out of the loop, so later dates are
            // never examined. With no match on any date the result keeps its defaults.
            foreach (var date in request.SearchDates)
            {
                // Only the date part of the settlement due date is compared, so times of day on
                // either side are ignored; items without a due date never match.
                var matchingLedgerItem = ledgerItems.FirstOrDefault(le => le.SettlementDueDate.HasValue && le.SettlementDueDate.Value.Date == date.Date);                

                if (matchingLedgerItem != null)
                {
                    estimateDetailsResult.LedgerItemId = matchingLedgerItem.LedgerItemID;
                    // ClosedAmountOriginal must have a value on a matched item; it becomes the
                    // estimate amount.
                    estimateDetailsResult.EstimateAmountOriginalCcy = matchingLedgerItem.ClosedAmountOriginal.Value;

                    var estimateDifference = request.ActualAmountOriginalCcy - estimateDetailsResult.EstimateAmountOriginalCcy;
                    if (estimateDifference == 0)
                    {
                        estimateDetailsResult.DifferenceAmountBaseCcy = 0;
                        break;
                    }

                    // Outside TransactionRate mode the ledger item and estimate amount are
                    // returned, but DifferenceAmountBaseCcy is left unset even for a non-zero
                    // difference.
                    if (request.ExchangeRateMode != GetEstimateExchangeRateMode.TransactionRate)
                    {
                        break;
                    }

                    // The rate comes from the first amount group of the item's statistics header,
                    // so the item must carry a StatisticsHeaderID and that header at least one
                    // amount group.
                    var matchingLedgerStatisticsAmounts = statsEntities.GetStatisticsHeader(matchingLedgerItem.StatisticsHeaderID.Value).StatisticsAmountGroups.First();
                    // Ledger Items can be located on different sides of the sector mechanism. Thus option for division should exist as well.
                    if (matchingLedgerStatisticsAmounts.OriginalToBaseExchangeRateOperand == (int)StaticValues.ExchangeRateOperand.Multiply)
                    {
                        // Example: actual 1200 against estimate 1000 gives a difference of 200. A
                        // Multiply operand with a rate of 0.8 gives a base amount of 160, while
                        // the divide branch with the same rate gives 250.
                        estimateDetailsResult.DifferenceAmountBaseCcy = estimateDifference * matchingLedgerStatisticsAmounts.OriginalToBaseExchangeRate.Value;
                    }
                    else
                    {
                        estimateDetailsResult.DifferenceAmountBaseCcy = estimateDifference / matchingLedgerStatisticsAmounts.OriginalToBaseExchangeRate.Value;
                    }
                    
                    break;
                }
            }

            return estimateDetailsResult;
        }

        /// <summary>
        /// Resolves the default ledger account for the header from the member company details. A
        /// null result and any messages in processResults are only logged, and the possibly null ID
        /// is returned for the caller to check.
        /// </summary>
        private long? GetLedgerAccountID(StatisticsRetrievalRequest statsRetrievalRequest, Header header, ProcessResultsCollection processResults)
        {
            var ledgerAccountRequest = new DefaultLedgerAccountRequest
            {
                Component = header,
                TransactionDate = statsRetrievalRequest.TransactionDate,
                HeaderID = header.HeaderID,
                InsuranceMarketMemberCompany = statsRetrievalRequest.InsuranceMarketMemberCompany,
                InsuranceMarketMemberName = statsRetrievalRequest.InsuranceMarketMemberName,
                SettlementActualDate = statsRetrievalRequest.SettlementActualDate
            };

            var ledgerAccountID = new DefaultLedgerAccountFromMemberCompany().Process(ledgerAccountRequest, processResults);

            if (ledgerAccountID == null)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"Ledger Account not found for HeaderReference {header.HeaderReference}");
                }
            }

            if (processResults.Results.Count() > 0)
            {
                if (Logger.IsErrorEnabled)
                {
                    foreach (var processResult in processResults.Results)
                    {
                        Logger.Error(processResult.ToString());
                    }
                }
            }

            return ledgerAccountID;
        }

        /// <summary>
        /// Fetches candidate items and narrows them to exactly the request's attachment level.
        /// Versions at and above that level must match the request, and version IDs for deeper
        /// levels must be null. Example: at Section, SectionVersionID must equal the request's and
        /// both deeper IDs must be null. At Coverage all three must match and no null check
        /// applies, and at Policy only the three null checks apply.
        /// </summary>
        private List<LedgerItem> GetLedgerItems(StatisticsRetrievalRequest request, long ledgerAccountID,
            string accountingCurrencyCode, short treatyAccountPeriodYear, short treatyAccountPeriodFrequency, short treatyAccountPeriodOrdinal)
        {
            var accountEntities = ObjectFactory.Resolve<IAccountEntities>("IAccountEntities");

            var ledgerItemsForLedgerAccount = accountEntities
                .GetLedgerItemsForStatisticsReversal(ledgerAccountID, accountingCurrencyCode, request.OriginalCurrencyCode,
                    request.HeaderReference, treatyAccountPeriodYear, treatyAccountPeriodFrequency, treatyAccountPeriodOrdinal, request.HeaderVersionID);

            if (request.AttachmentLevel >= StaticValues.PolicyLinkLevel.Section)
            {
                ledgerItemsForLedgerAccount = ledgerItemsForLedgerAccount
                    .Where(a => a.SectionVersionID == request.SectionVersionID);

                if (request.AttachmentLevel >= StaticValues.PolicyLinkLevel.SectionDetail)
                {
                    ledgerItemsForLedgerAccount = ledgerItemsForLedgerAccount
                        .Where(a => a.SectionDetailVersionID == request.SectionDetailVersionID);

                    if (request.AttachmentLevel >= StaticValues.PolicyLinkLevel.Coverage)
                    {
                        ledgerItemsForLedgerAccount = ledgerItemsForLedgerAccount
                            .Where(a => a.CoverageVersionID == request.ConverageVersionID);
                    }
                }
            }

            // The null checks exclude items booked deeper than the requested level, so a Section
            // request does not pick up items belonging to one of its section details.
            if (request.AttachmentLevel <= StaticValues.PolicyLinkLevel.SectionDetail)
            {
                ledgerItemsForLedgerAccount = ledgerItemsForLedgerAccount.Where(li => li.CoverageVersionID == null);

                if (request.AttachmentLevel <= StaticValues.PolicyLinkLevel.Section)
                {
                    ledgerItemsForLedgerAccount = ledgerItemsForLedgerAccount.Where(li => li.SectionDetailVersionID == null);

                    if (request.AttachmentLevel <= StaticValues.PolicyLinkLevel.Policy)
                    {
                        ledgerItemsForLedgerAccount = ledgerItemsForLedgerAccount.Where(li => li.SectionVersionID == null);
                    }
                }
            }

            // ToList materialises the chained filters, so callers can count and enumerate the
            // result more than once without re-running them.
            return ledgerItemsForLedgerAccount.ToList();
        }

        /// <summary>
        /// Gets the lead and subscription headers instalment pattern terms associated with HeaderID and SectionDetailID
        /// </summary>
        public GetInstalmentPatternsResponse GetInstalmentPatterns(GetInstalmentPatternsRequest request)
        {
            ArgumentCheck.ArgumentNullCheck(request, nameof(request));

            var response = new GetInstalmentPatternsResponse();

            var queryService = ObjectFactory.Resolve<IUnderwritingQuery>();
            // Terms must exist for the header, since their posting flag is read below.
            var terms = queryService.GetPolicyTerms(request.HeaderID);
            IEnumerable<InstalmentPatternLinkVersion> instalmentPatternLinks = null;
            instalmentPatternLinks = queryService.GetLatestInstalmentPatternLinks(request.HeaderID, request.SectionDetailID);

            // Settlement links are used only when the posting flag is one of the two
            // closed-basis-at-inception values and at least one settlement link exists. In every
            // other case only Lead links are returned, which may be none.
            if ((terms.StatisticsPostingFlag == (int?)StaticValues.StatisticsPostingFlag.PremiumPaidOnClosedBasisAtInceptionNoEstimatesNoIntroductoryState
                || terms.StatisticsPostingFlag == (int?)StaticValues.StatisticsPostingFlag.PremiumNotPaidOnClosedBasisAtInceptionNoEstimatesNoIntroductoryState)
                && instalmentPatternLinks.Any(a => a.InstalmentPatternLink.InstalmentPatternLinkType == (int?)StaticValues.InstalmentPatternLinkType.Settlement))
            {
                instalmentPatternLinks = instalmentPatternLinks.Where(a => a.InstalmentPatternLink.InstalmentPatternLinkType == (int?)StaticValues.InstalmentPatternLinkType.Settlement);
            }
            else
            {
                instalmentPatternLinks = instalmentPatternLinks.Where(a => a.InstalmentPatternLink.InstalmentPatternLinkType == (int?)StaticValues.InstalmentPatternLinkType.Lead);
            }

            var instalmentPatterns = new List<InstalmentPatternDto>();
            foreach (var instalmentPatternLink in instalmentPatternLinks)
            {
                // The pattern is converted shallow, so its details are converted one by one and
                // added to a fresh list in the pattern's own detail order.
                var responseInstalmentPattern = BusinessComponentConverter.ToDto(instalmentPatternLink.InstalmentPattern, RetrievalType.Shallow, true, true) as InstalmentPatternDto;
                responseInstalmentPattern.InstalmentPatternDetails = new List<InstalmentPatternDetailDto>();
                foreach (var instalmentPatternDetail in instalmentPatternLink.InstalmentPattern.InstalmentPatternDetails)
                {
                    var responseInstalmentPatternDetail = BusinessComponentConverter.ToDto(instalmentPatternDetail, RetrievalType.Shallow, true, true) as InstalmentPatternDetailDto;
                    responseInstalmentPattern.InstalmentPatternDetails.Add(responseInstalmentPatternDetail);
                }
                instalmentPatterns.Add(responseInstalmentPattern);
            }
            response.InstalmentPatterns = instalmentPatterns.ToArray();

            return response;
        }

        public TargetSystemPolicyDetailsResponse GetPolicyDetails(string headerReference, bool IsSigningDetailsRequired)
        {
            // Logged at Warn level on every call, before the header lookup.
            Logger.Warn("Invoking GetPolicyDetails for reference " + headerReference);
            // The PerfLogger spans the lookup and response building and is disposed on return;
            // MinDurationToLog, which is -1 when unset, is its threshold.
            using (new PerfLogger(GetType(), "GetPolicyDetails for reference  " + headerReference, MinDurationToLog))
            {
                IUnderwritingQuery queryService = ObjectFactory.Resolve<IUnderwritingQuery>();
                Header header = queryService.GetHeader(headerReference);
                // There is no try here, so this RequestFault reaches the client typed and other
                // exceptions pass through unwrapped.
                if (header == null)
                    throw new FaultException<RequestFault>(new RequestFault(), "'Header is null.");
                
                string productcode = ProductHelper.GetProductCode(header.ProductVersionID.Value);
                // Single throws unless exactly one header version is flagged latest; the same
                // holds for the first terms record's versions read below.
                HeaderVersion headerVersion = header.HeaderVersions.Where(hv => hv.IsLatestVersion == true).Single();

                var response = new TargetSystemPolicyDetailsResponse()
                {
                    HeaderID = header.HeaderID,
                    HeaderReference = header.HeaderReference,
                    InsuranceMarketHeaderReference = header.InsuranceMarketHeaderReference,
                    ProductCode = productcode,
                    ProductVersionID = header.ProductVersionID.ToString(),
                    ProductStage = Convert.ToString(header.UnderwritingStage),
                    InceptionDate = Convert.ToString(headerVersion.InceptionDate),
                    ExpiryDate = Convert.ToString(headerVersion.ExpiryDate),
                    UnderwritingYear = headerVersion.UnderwritingYear,
                    FirstStatementDate = Convert.ToString(header.Term.First().TermsVersions.Where(x => x.IsLatestVersion == true).Single().FirstStatementDate),
                    HeaderAuthorisationStatus = header.HeaderAuthorisationStatus,
                    HeaderAuthorisationType = header.HeaderAuthorisationType,
                    HeaderSigningStatus = header.HeaderSigningStatus,
                    SignedLinePercent = IsSigningDetailsRequired ? header.ParticipationGroups.ToList().Where(x => x.Header.HeaderID == header.HeaderID).FirstOrDefault().ParticipationGroupVersions.Where(pv => pv.IsLatestVersion == true).FirstOrDefault().Participations.ToList().Where(p => p.IsTopTier == true).FirstOrDefault().SignedLinePercent : null,
                    SignedOrderPercent = IsSigningDetailsRequired ? header.ParticipationGroups.ToList().Where(x => x.Header.HeaderID == header.HeaderID).FirstOrDefault().ParticipationGroupVersions.Where(pv => pv.IsLatestVersion == true).FirstOrDefault().Participations.ToList().Where(p => p.IsTopTier == true).FirstOrDefault().SignedOrderPercent : null,
                };

                return response;
            }
        }

        /// <summary>
        /// True for any lineslip header. Otherwise it is true only when a MasterDeclarations link
        /// points at this header and the linking master's latest version earns by Master. No link,
        /// a missing master or another earning method gives false.
        /// </summary>
        public bool IsMasterOrMasterEarningDeclaration(string headerReference)
        {
            IUnderwritingQuery queryService = ObjectFactory.Resolve<IUnderwritingQuery>();
            Header header = queryService.GetHeader(headerReference);

            if (header == null)
            {
                throw new FaultException<RequestFault>(new RequestFault(), "'Header is null.");
            }

            if (header.ProductCategory == (int)StaticValues.ProductCategory.Lineslip) return true;

            HeaderToHeaderLink linkToHeader = header.HeaderToHeaderLinkTos
                .Where(x => x.HeaderLinkType == (int)StaticValues.HeaderLinkType.MasterDeclarations && x.HeaderTo.HeaderID == header.HeaderID).FirstOrDefault();

            if (linkToHeader != null)
            {
                Header headerFrom = linkToHeader.HeaderFrom;
                if (headerFrom != null)
                {
                    if (headerFrom.LatestHeaderVersion.LineslipBinderEarningMethod == (short)StaticValues.LineslipBinderEarningMethod.Master) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Never true for a lineslip. For other headers it follows the same MasterDeclarations link
        /// as IsMasterOrMasterEarningDeclaration but looks for Declaration earning. A declaration
        /// with no link, or whose master uses another method, is false in both checks.
        /// </summary>
        public bool IsDeclarationEarningDeclaration(string headerReference)
        {
            IUnderwritingQuery queryService = ObjectFactory.Resolve<IUnderwritingQuery>();

            Header header = queryService.GetHeader(headerReference);

            if (header == null)
            {
                throw new FaultException<RequestFault>(new RequestFault(), "'Header is null.");
            }

            if (header.ProductCategory != (short)StaticValues.ProductCategory.Lineslip)
            {
                HeaderToHeaderLink linkToHeader = header.HeaderToHeaderLinkTos
                .Where(x => x.HeaderLinkType == (int)StaticValues.HeaderLinkType.MasterDeclarations && x.HeaderTo.HeaderID == header.HeaderID).FirstOrDefault();
                if (linkToHeader != null)
                {
                    Header headerFrom = linkToHeader.HeaderFrom;
                    if (headerFrom != null)
                    {
                        if (headerFrom.LatestHeaderVersion.LineslipBinderEarningMethod == (short)StaticValues.LineslipBinderEarningMethod.Declaration) return true;
                    }
                }
            }
            return false;
        }

        public VerifyMatchedHeaderResponse VerifyMatchedHeader(VerifyMatchedHeaderRequest request)
        {
            // Created before validation, but only returned once the request has passed the check
            // below.
            var response = new VerifyMatchedHeaderResponse();

            if (request == null || request.HeaderID == 0 || string.IsNullOrWhiteSpace(request.HeaderReference))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                IUnderwritingQuery queryService = ObjectFactory.Resolve<IUnderwritingQuery>();
                Header header = queryService.GetHeader(request.HeaderReference);
                // Verified only when the reference resolves to a header whose ID equals the
                // requested one; an unknown reference gives a false result, not a fault.
                if (header != null && header.HeaderID == request.HeaderID)
                {
                    response.Verified = true;
                }
                else
                { response.Verified = false; }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
            return response;
        }
    }
}
