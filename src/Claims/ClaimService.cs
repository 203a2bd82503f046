/*
 * Answers claim lookup requests by building or calling SQL against the claims database and mapping
 * the rows into response DTOs, and adds two object-model lookups: decimal precision from metadata,
 * and claim detail information from the claims query service. Each SQL call passes the connection
 * string named Default to SqlUtils, together with a callback that receives the reader. The private
 * row mappers read the current row before calling Read, so they expect the reader to already be on
 * the first row when the callback gets it. Where a method validates its request, the check sits
 * before the try block, so it surfaces as a typed RequestFault. Errors inside the try blocks are
 * logged in full and rethrown as a plain FaultException that carries only the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using Xiap.Claims.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Data.InsuranceDirectory;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;
using System.Configuration;
using Xiap.Framework.Logging;
using TeldeLix.Common;

namespace TeldeLix.Claims
{
    /// <summary>
    /// Holds no instance state; every method works only from its arguments, configuration, resolved
    /// services and the static fields below.
    /// </summary>
    public class ClaimService : IClaimService
    {
        #region Fields
        private const string MinDurationToLogConfigSetting = "MinDurationToLogConfigSetting";

        /// <summary>
        /// Read once, when the type initializes. An absent or empty appSettings entry gives -1. Any
        /// other value must parse as an integer, or the first use of the class fails with a type
        /// initialization error. The value is handed to PerfLogger in GetClaimDetailInformation.
        /// </summary>
        private static readonly int MinDurationToLog = string.IsNullOrEmpty(ConfigurationManager.AppSettings[MinDurationToLogConfigSetting])
            ? -1
            : int.Parse(ConfigurationManager.AppSettings[MinDurationToLogConfigSetting]);

        private static readonly ILogger Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region IClaimService Members
        public GetMatchingClaimIdentifierResponse GetMatchingClaimIdentifier(GetMatchingClaimIdentifierRequest request)
        {
            // Accepts a request that has a ClaimReference, or an
            // InsuranceMarketClaimHeaderReference, or both InsuranceMarketClaimDetailReference and
            // SyndicateLineNumber. A detail reference without its line number, or the reverse, is
            // rejected when neither header-level reference is set.
            if (request == null || (string.IsNullOrWhiteSpace(request.ClaimReference) &&
                                    string.IsNullOrWhiteSpace(request.InsuranceMarketClaimHeaderReference) &&
                                    (string.IsNullOrWhiteSpace(request.InsuranceMarketClaimDetailReference) || string.IsNullOrWhiteSpace(request.SyndicateLineNumber))))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                // Conditions collected here are joined with AND into the WHERE clause. The
                // validation above guarantees at least one: either a header-level reference is
                // added, or the else branch below adds two.
                List<String> parameterList = new List<String>();
                string from;

                // The policy filter applies only when ClaimIsAttachedToPolicy is true; a
                // PolicyHeaderID on its own is ignored.
                if (request.PolicyHeaderID != null && request.ClaimIsAttachedToPolicy == true)
                {
                    parameterList.Add("ch.PolicyHeaderID = @PolicyHeaderID");
                }

                if (request.ClaimReference != null)
                {
                    parameterList.Add("ch.ClaimReference = @ClaimReference");
                }

                if (request.InsuranceMarketClaimHeaderReference != null)
                {
                    parameterList.Add("ch.InsuranceMarketClaimHeaderReference = @InsuranceMarketClaimHeaderReference");
                }
                string cdStructure;
                // When FGU processing is unset or allowed, every claim detail can join. When it is
                // false, the parenthesised inner join limits the joined details to those whose
                // detail type has IsFGUProcessingAllowed = 0. The outer LEFT JOIN still keeps
                // headers that have no such detail.
                if (request.IsFGUProcessingAllowed == null || request.IsFGUProcessingAllowed == true)
                    cdStructure = "Claims.ClaimDetail cd";
                else
                    cdStructure = "( Claims.ClaimDetail cd INNER JOIN Code.ClaimDetailType cdt ON cdt.Code = cd.ClaimDetailTypeCode AND cdt.IsFGUProcessingAllowed = 0 )";

                from = string.Format("FROM Claims.ClaimHeader ch LEFT JOIN {0} ON ch.ClaimHeaderID = cd.ClaimHeaderID ", cdStructure);

                // With a header-level reference, the detail match goes into the ON clause, so the
                // header is still returned with null detail columns when no detail fits. For
                // example, ClaimReference X with no detail reference joins only the details whose
                // InsuranceMarketClaimDetailReference is null. Without a header-level reference,
                // both detail conditions go into WHERE, so a row needs a matching detail.
                if (request.ClaimReference != null || request.InsuranceMarketClaimHeaderReference != null)
                {
                    if (request.InsuranceMarketClaimDetailReference != null)
                        from += " AND cd.InsuranceMarketClaimDetailReference = @InsuranceMarketClaimDetailReference";
                    else
                        from += " AND cd.InsuranceMarketClaimDetailReference is null";
                }
                else
                {
                    parameterList.Add("cd.InsuranceMarketClaimDetailReference = @InsuranceMarketClaimDetailReference");
                    parameterList.Add("cd.CustomReference10 = @SyndicateLineNumber");
                }

                StringBuilder builder = new StringBuilder();
                // TOP 2 caps the result at two rows, which is enough to tell a single match from
                // more than one.
                builder.AppendLine("SELECT TOP 2 ch.ClaimHeaderID, ch.ClaimReference, ch.InsuranceMarketClaimHeaderReference, cd.ClaimDetailID, cd.ClaimDetailReference");
                builder.AppendLine(from);
                builder.AppendLine("WHERE " + string.Join(" AND ", parameterList));

                GetMatchingClaimIdentifierResponse response = new GetMatchingClaimIdentifierResponse();

                // All five parameters are always supplied, even those the built SQL does not
                // reference. GetResult is a lazy iterator over the reader, so ToArray drains it
                // inside the callback. If the callback never runs, the response keeps a null
                // Result.
                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString, builder.ToString(),
                                       new SqlParameter[]
						{
							SqlUtils.CreateSqlParameter("@PolicyHeaderID", SqlDbType.BigInt, request.PolicyHeaderID),
							SqlUtils.CreateSqlParameter("@ClaimReference", SqlDbType.NVarChar, request.ClaimReference),
							SqlUtils.CreateSqlParameter("@InsuranceMarketClaimHeaderReference", SqlDbType.NVarChar, request.InsuranceMarketClaimHeaderReference),
							SqlUtils.CreateSqlParameter("@InsuranceMarketClaimDetailReference", SqlDbType.NVarChar, request.InsuranceMarketClaimDetailReference),
							SqlUtils.CreateSqlParameter("@SyndicateLineNumber", SqlDbType.NVarChar, request.SyndicateLineNumber)
						}, reader => response = new GetMatchingClaimIdentifierResponse { Result = GetResult(reader).ToArray() });

                return response;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public GetMatchingClaimIdentifierResponse GetMatchingClaimIdentifierForUUID(GetMatchingClaimIdentifierWritebackRequest request)
        {
            // Only the write-back response UUID is required.
            if (request == null || string.IsNullOrWhiteSpace(request.ClaimResponseUUId))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                StringBuilder builder = new StringBuilder();
                // Follows the chain from a write-back transaction version response back through
                // its version, transaction and write-back claim detail to the claim detail and
                // header. Because these are inner joins, a row exists only when the whole chain
                // does. With no TOP, every match is returned.
                builder.Append(
                    @"SELECT ch.ClaimHeaderID, ch.ClaimReference, ch.InsuranceMarketClaimHeaderReference, cd.ClaimDetailID, cd.ClaimDetailReference, wbt.TransactionReference
                                FROM Claims.ClaimHeader ch
                                INNER JOIN Claims.ClaimDetail cd ON ch.ClaimHeaderID = cd.ClaimHeaderID
                                INNER JOIN Claims.WriteBackClaimDetail wbcd ON cd.ClaimDetailID = wbcd.ClaimDetailID
                                INNER JOIN Claims.WriteBackTransaction wbt ON wbcd.WriteBackClaimDetailID = wbt.WriteBackClaimDetailID
                                INNER JOIN Claims.WriteBackTransactionVersion wbtv ON wbt.WriteBackTransactionID = wbtv.WriteBackTransactionID
                                INNER JOIN Claims.WriteBackTransactionVersionResponse wbtvr ON wbtv.WriteBackTransactionVersionID = wbtvr.WriteBackTransactionVersionID
                                WHERE wbtvr.UUID = @ClaimResponseUUId");

                GetMatchingClaimIdentifierResponse response = new GetMatchingClaimIdentifierResponse();

                // GetWritebackResult reads the transaction reference by position, so it must stay
                // the sixth selected column.
                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString, builder.ToString(),
                                       new SqlParameter[]
						{
							SqlUtils.CreateSqlParameter("@ClaimResponseUUId", SqlDbType.NVarChar, request.ClaimResponseUUId)
						}, reader => response = new GetMatchingClaimIdentifierResponse { Result = GetWritebackResult(reader).ToArray() });

                return response;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public GetMatchingClaimIdentifierResponse GetMatchingClaimIdentifierForSCM(GetMatchingClaimIdentifierRequest request)
        {
            // At least one of InsuranceMarketClaimHeaderReference,
            // InsuranceMarketClaimDetailReference or SyndicateLineNumber must be non-blank;
            // PolicyHeaderID is optional.
            if (request == null || (string.IsNullOrWhiteSpace(request.InsuranceMarketClaimHeaderReference) &&
                                    string.IsNullOrWhiteSpace(request.InsuranceMarketClaimDetailReference) &&
                                    string.IsNullOrWhiteSpace(request.SyndicateLineNumber)))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");

            try
            {
                GetMatchingClaimIdentifierResponse response = new GetMatchingClaimIdentifierResponse();

                // The procedure receives InsuranceMarketClaimDetailReference as @LCO and
                // InsuranceMarketClaimHeaderReference as @UCR. Its result set must supply the five
                // leading columns in the order GetResult reads them.
                SqlUtils.ExecuteStoredProcedure(ConfigurationManager.ConnectionStrings["Default"].ConnectionString, "Claims.GetMatchingClaimIdentifierForSCM",
                                       new SqlParameter[]
						{
							SqlUtils.CreateSqlParameter("@LCO", SqlDbType.NVarChar, request.InsuranceMarketClaimDetailReference),
							SqlUtils.CreateSqlParameter("@SyndicateLineNumber", SqlDbType.NVarChar, request.SyndicateLineNumber),
							SqlUtils.CreateSqlParameter("@UCR", SqlDbType.NVarChar, request.InsuranceMarketClaimHeaderReference),
							SqlUtils.CreateSqlParameter("@PolicyHeaderID", SqlDbType.BigInt, request.PolicyHeaderID)
						}, reader => response = new GetMatchingClaimIdentifierResponse { Result = GetResult(reader).ToArray() }, 30);

                return response;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }

        }
        public NameKeyResponse GetInsuranceMarketIdentifiers(NameKeyRequest request)
        {
            // A ContractID of 0 counts as missing; GetNameIDs matches the value against
            // ClaimHeaderID.
            if (request == null || request.ContractID == 0)
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");
            IEnumerable<long> nameIDs = null;

            List<NameKeyEntry> response = new List<NameKeyEntry>();

            // A null result means the query callback never ran; the method then returns an empty
            // list rather than null.
            nameIDs = GetNameIDs(request);

            if (nameIDs == null)
                return new NameKeyResponse() { NameKeys = response };

            // Names are fetched in one batch, but each name's latest company needs a separate
            // call. Names without a current company are left out, so the response can be shorter
            // than the ID list.
            IInsuranceDirectoryService insDirSvc = ObjectFactory.Resolve<IInsuranceDirectoryService>();
            var names = insDirSvc.GetNames(nameIDs);
            foreach (IName name in names)
            {
                var currentCompany = insDirSvc.GetCompanyForNameLatest(name.NameID);
                if (currentCompany != null)
                {
                    response.Add(GetNameEntry(request, currentCompany));
                }

            }

            return new NameKeyResponse() { NameKeys = response };
        }

        /// <summary>
        /// Copies the requested involvement type onto the entry beside the company's main and
        /// alternative market identifiers, so every entry in one response shares that type.
        /// </summary>
        private static NameKeyEntry GetNameEntry(NameKeyRequest request, ICompany company)
        {
            return new NameKeyEntry()
            {
                NameInvolvementType = request.NameInvolvementType,
                MarketIdentifierMain = company.InsuranceMarketIdentifierMain,
                MarketIdentifierAlternative = company.InsuranceMarketIdentifierAlternative
            };
        }

        /// <summary>
        /// Returns the NameIDs of the claim involvements on the claim header given by ContractID
        /// that have the requested involvement type. The condition on cni in WHERE drops the rows
        /// the LEFT JOIN left unmatched. ToList drains the lazy reader iterator inside the
        /// callback, and null is returned when the callback never runs.
        /// </summary>
        private List<long> GetNameIDs(NameKeyRequest request)
        {
            List<long> nameIDs = null;

            try
            {
                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                   "select cni.NameID " +
                   "from Claims.ClaimInvolvement ci " +
                   "left join Claims.ClaimNameInvolvement cni " +
                   "on ci.ClaimInvolvementID = cni.ClaimInvolvementID " +
                   "where ci.ClaimHeaderID = @ContractID and cni.NameInvolvementType = @InvolvementType",
                   new SqlParameter[]
                        {
                            SqlUtils.CreateSqlParameter("@ContractID", SqlDbType.NVarChar, request.ContractID),
                            SqlUtils.CreateSqlParameter("@InvolvementType", SqlDbType.NVarChar, request.NameInvolvementType)
                        }, reader => nameIDs = GetNameIDs(reader).ToList());

                return nameIDs;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the current row before calling Read, so the reader must already be on the first
        /// row.
        /// </summary>
        private IEnumerable<long> GetNameIDs(IDataReader reader)
        {
            do
            {
                yield return reader.GetInt64(0);
            } while (reader.Read());
        }

        public GetPolicyKeysFromClaimResponse GetMatchingPolicyKeysForUCR(GetMatchingClaimIdentifierRequest request)
        {
            // Only InsuranceMarketClaimHeaderReference is required.
            if (request == null || string.IsNullOrWhiteSpace(request.InsuranceMarketClaimHeaderReference))
                throw new FaultException<RequestFault>(new RequestFault(), "The request is null or incomplete.");
            try
            {
                GetPolicyKeysFromClaimResponse response = new GetPolicyKeysFromClaimResponse();

                // Returns the HeaderReference of each policy linked to a claim with this
                // InsuranceMarketClaimHeaderReference, other than the given policy. There is no
                // DISTINCT, so several claims on one policy repeat its reference.
                SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                    "select h.HeaderReference from Claims.ClaimHeader ch join UW.Header h on ch.PolicyHeaderId = h.HeaderID " +
                    "where ch.InsuranceMarketClaimHeaderReference = @UCR and ch.PolicyHeaderID <> @PolicyHeaderID",
                       new SqlParameter[]
                        {
							SqlUtils.CreateSqlParameter("@UCR", SqlDbType.NVarChar, request.InsuranceMarketClaimHeaderReference),
                            // No header has ID 0, so a request without a policy header lists every claim's policy.
                            SqlUtils.CreateSqlParameter("@PolicyHeaderID", SqlDbType.NVarChar, request.PolicyHeaderID ?? 0)
                        }, reader => response = new GetPolicyKeysFromClaimResponse { Result = GetPolicyKeys(reader) });

                return response;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Columns 2 to 4 can be null because of the LEFT JOIN, or because a header-level match
        /// found no fitting detail, so they are checked. The claim header ID and ClaimReference are
        /// read without a null check.
        /// </summary>
        private IEnumerable<MatchingClaimIdentifier> GetResult(IDataReader reader)
        {
            do
            {
                yield return new MatchingClaimIdentifier
                {
                    ClaimHeaderID = reader.GetInt64(0),
                    ClaimReference = reader.GetString(1),
                    UniqueClaimReference = reader.IsDBNull(2) ? null : reader.GetString(2),
                    ClaimDetailID = reader.IsDBNull(3) ? null : (long?)reader.GetInt64(3),
                    ClaimDetailReference = reader.IsDBNull(4) ? null : reader.GetString(4)
                };
            } while (reader.Read());
        }

        /// <summary>
        /// Same shape as GetResult, except that ClaimDetailReference comes from column 5, the
        /// write-back transaction reference, and is read without a null check. Column 4 is not
        /// read.
        /// </summary>
        private IEnumerable<MatchingClaimIdentifier> GetWritebackResult(IDataReader reader)
        {
            do
            {
                yield return new MatchingClaimIdentifier
                {
                    ClaimHeaderID = reader.GetInt64(0),
                    ClaimReference = reader.GetString(1),
                    UniqueClaimReference = reader.IsDBNull(2) ? null : reader.GetString(2),
                    ClaimDetailID = reader.IsDBNull(3) ? null : (long?)reader.GetInt64(3),
                    ClaimDetailReference = reader.GetString(5)
                };
            } while (reader.Read());
        }

        /// <summary>
        /// Collects eagerly into a list, so unlike the iterators above it needs no draining by the
        /// caller. It still reads the current row before calling Read.
        /// </summary>
        private string[] GetPolicyKeys(IDataReader reader)
        {
            List<string> response = new List<string>();
            do
            {
                response.Add(reader.GetString(0));
            } while (reader.Read());


            return response.ToArray();
        }

        /// <summary>
        /// Marks the claim as missing with empty strings and a zero product version. The strings
        /// not set here stay null and the numeric fields stay 0.
        /// </summary>
        private GetClaimDetailResponseDto CreateNonExistingClaimDetailInformationResponse()
        {
            return new GetClaimDetailResponseDto
            {
                ClaimExists = false,
                ClaimReference = string.Empty,
                ProductCode = string.Empty,
                ProductVersionID = 0
            };
        }
        #endregion

        #region GetDecimalPrecision
        /// <summary>
        /// Returns the number of decimal places for an amount. It takes the currency's places for
        /// the accounting company behind the member company, then caps them by the product's
        /// ReserveAmountMaximumNumberOfDecimalPlaces when that is smaller.
        /// </summary>
        public int GetDecimalPrecision(string insuranceMarketMemberCompanyCode, string currencyCode, long claimProductVersionID, DateTime transactionDate)
        {
            try
            {
                using (MetadataEntities metadataEntities = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    string accountingCompanyCode;
                    int decimalPlaces;
                    // Single throws when no member company, or more than one, has this code. That
                    // error and both explicit ones below reach the caller as a FaultException.
                    var insuranceMarketMemberCompany = metadataEntities.InsuranceMarketMemberCompany.Single(a => a.Code == insuranceMarketMemberCompanyCode);
                    if (insuranceMarketMemberCompany.AccCompanyVersionIDValue != null)
                    {
                        accountingCompanyCode = insuranceMarketMemberCompany.AccCompanyVersion.AccCompanyCode;
                        if (string.IsNullOrEmpty(accountingCompanyCode)) throw new Exception(string.Format("Accounting Company Code not found for Insurance Market Member Company {0}.", insuranceMarketMemberCompanyCode));
                    }
                    else throw new Exception(string.Format("Accounting Member Company Version not found for Insurance Market Member Company {0}.", insuranceMarketMemberCompanyCode));

                    // For example, a currency with 3 places and a product maximum of 2 returns 2;
                    // a product maximum of 4, or none, leaves 3.
                    decimalPlaces = CurrencyUtils.GetDecimalPlacesForCurrency(accountingCompanyCode, transactionDate, currencyCode);
                    byte? productCurrencyDecimals = metadataEntities.GetProductClaimDefinition(claimProductVersionID).ReserveAmountMaximumNumberOfDecimalPlaces;
                    if (productCurrencyDecimals != null && productCurrencyDecimals.Value < decimalPlaces) return productCurrencyDecimals.Value;
                    return decimalPlaces;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns the claim's product data and, when exactly one claim detail matches, that
        /// detail's ID and reference. A blank ClaimReference or a missing product version yields
        /// the not-exists response instead. This method has no try block, so errors propagate
        /// unchanged.
        /// </summary>
        public GetClaimDetailResponseDto GetClaimDetailInformation(string claimHeaderReference, long? claimDetailID, string LCOReference, string syndicateLineNumber)
        {
            // Logged at warning level on every call; the whole lookup runs inside a PerfLogger
            // given MinDurationToLog.
            Logger.Warn("Invoking GetClaimDetailInformation for claim reference " + claimHeaderReference);

            using (new PerfLogger(GetType(), "GetClaimDetailInformation for claim reference  " + claimHeaderReference, MinDurationToLog))
            {
                IClaimsQuery query = ObjectFactory.Resolve<IClaimsQuery>();

                ClaimHeader header = query.GetClaimHeader(claimHeaderReference);

                // A missing header raises a typed fault rather than returning the not-exists
                // response used for the cases below.
                if (header == null)
                    throw new FaultException<RequestFault>(new RequestFault(), "'Header is null.");

                if (!String.IsNullOrWhiteSpace(header.ClaimReference))
                {
                    if (header.ClaimProductVersionID != null)
                    {
                        //Get Product Code from Product Version
                        string productCode = ProductHelper.GetProductCode(header.ClaimProductVersionID.Value);
                        long claimDetailId = 0;
                        string claimDetailReferenceNumber = string.Empty;
                        // If ClaimDetails is null, the claim is still returned, with ClaimDetailID
                        // 0 and an empty detail reference.
                        if (header.ClaimDetails != null)
                        {
                            //If ClaimDetailID is filled
                            var foundClaimdetails = claimDetailID != null && claimDetailID != 0
                                ? header.ClaimDetails.Where(d => d.ClaimDetailID == claimDetailID)
                                : header.ClaimDetails.Where(d =>
                                    d.InsuranceMarketClaimDetailReference == LCOReference && d.CustomReference10 == syndicateLineNumber);

                            // A non-zero claimDetailID selects by ID alone. Otherwise both
                            // InsuranceMarketClaimDetailReference and CustomReference10 must equal
                            // LCOReference and syndicateLineNumber. No match leaves the ID at 0
                            // and the reference empty. Two or more matches, say two details with
                            // the same reference and line number, log an error and throw.
                            if (foundClaimdetails.Count() == 1)
                            {
                                claimDetailId = foundClaimdetails.Single().ClaimDetailID;
                                claimDetailReferenceNumber = foundClaimdetails.Single().ClaimDetailReference;
                            }
                            else if (foundClaimdetails.Count() > 1)
                            {
                                string message = $"Multiple ClaimDetails found for LCOReference: {LCOReference} and SyndicateLineNumber: {syndicateLineNumber}";
                                Logger.Error(message);
                                throw new FaultException(message);
                            }
                        }
                        // ProductStage and the loss dates go through Convert.ToString, so a null
                        // value becomes an empty string and dates are formatted in the current
                        // culture.
                        return new GetClaimDetailResponseDto
                        {
                            ClaimExists = true,
                            ClaimReference = header.ClaimReference,
                            InsuranceMarketClaimHeaderReference = header.InsuranceMarketClaimHeaderReference,
                            ProductCode = productCode,
                            ProductVersionID = header.ClaimProductVersionID.Value,
                            ProductStage = Convert.ToString(header.ClaimStage),
                            DateOfLossFrom = Convert.ToString(header.DateOfLossFrom),
                            ClaimDetailID = claimDetailId,
                            ClaimDetailReference = claimDetailReferenceNumber,
                            DateOfLossTo = Convert.ToString(header.DateOfLossTo)
                        };
                    }
                }
            }
            //Return a non existing Claim response
            return CreateNonExistingClaimDetailInformationResponse();
        }
    }
}
