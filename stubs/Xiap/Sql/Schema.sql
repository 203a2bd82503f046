-- Stand-in for the platform's database: only the tables and columns the project's SQL names.
-- Every schema (Uw, Claims, Code, ...) is the same SQLite file, so a table is named once.

-- Accounting: GL extract holding tables (FindUnpostedExtractsForPreviousPeriods).
CREATE TABLE IF NOT EXISTS GLExtractHoldingHeader (GLExtractHoldingHeaderID INTEGER PRIMARY KEY, AccCompanyCode NVARCHAR(20), RunPeriod INT);
CREATE TABLE IF NOT EXISTS GLExtractHoldingDetail (GLExtractHoldingHeaderID INTEGER, IsPostedToGL BIT);

-- Claims: claim headers and details, detail types, write-back responses, name involvements, and
-- the policy headers claims point at (Uw.Header, in the underwriting policy block below).
CREATE TABLE IF NOT EXISTS ClaimHeader (ClaimHeaderID INTEGER PRIMARY KEY, ClaimReference TEXT, InsuranceMarketClaimHeaderReference TEXT, PolicyHeaderID INTEGER);
CREATE TABLE IF NOT EXISTS ClaimDetail (ClaimDetailID INTEGER PRIMARY KEY, ClaimHeaderID INTEGER, ClaimDetailReference TEXT, InsuranceMarketClaimDetailReference TEXT, CustomReference10 TEXT, ClaimDetailTypeCode TEXT);
CREATE TABLE IF NOT EXISTS ClaimDetailType (Code TEXT PRIMARY KEY, IsFGUProcessingAllowed INTEGER);
CREATE TABLE IF NOT EXISTS WriteBackClaimDetail (WriteBackClaimDetailID INTEGER PRIMARY KEY, ClaimDetailID INTEGER);
CREATE TABLE IF NOT EXISTS WriteBackTransaction (WriteBackTransactionID INTEGER PRIMARY KEY, WriteBackClaimDetailID INTEGER, TransactionReference TEXT);
CREATE TABLE IF NOT EXISTS WriteBackTransactionVersion (WriteBackTransactionVersionID INTEGER PRIMARY KEY, WriteBackTransactionID INTEGER);
CREATE TABLE IF NOT EXISTS WriteBackTransactionVersionResponse (WriteBackTransactionVersionResponseID INTEGER PRIMARY KEY, WriteBackTransactionVersionID INTEGER, UUID TEXT);
CREATE TABLE IF NOT EXISTS ClaimInvolvement (ClaimInvolvementID INTEGER PRIMARY KEY, ClaimHeaderID INTEGER);
CREATE TABLE IF NOT EXISTS ClaimNameInvolvement (ClaimNameInvolvementID INTEGER PRIMARY KEY, ClaimInvolvementID INTEGER, NameID INTEGER, NameInvolvementType INTEGER);

-- Underwriting policy service: headers, their links, latest versions (lineslip earning method),
-- name involvements, terms and the accounting company they book to; accounting companies (names,
-- currencies, bank accounts) and the member companies that use them; bureau-settled ledger items
-- with the generic data of their statistics headers.
CREATE TABLE IF NOT EXISTS Header (HeaderID INTEGER PRIMARY KEY, HeaderReference NVARCHAR(30), InsuranceMarketHeaderReference NVARCHAR(30), ProductCategory SMALLINT);
CREATE TABLE IF NOT EXISTS HeaderVersion (HeaderVersionID INTEGER PRIMARY KEY, HeaderID BIGINT, IsLatestVersion BIT, LineslipBinderEarningMethod SMALLINT);
CREATE TABLE IF NOT EXISTS HeaderToHeaderLink (HeaderToHeaderLinkID INTEGER PRIMARY KEY, HeaderIDFrom BIGINT, HeaderIDTo BIGINT, HeaderLinkType SMALLINT);
CREATE TABLE IF NOT EXISTS UwNameInvolvement (UwNameInvolvementID INTEGER PRIMARY KEY, HeaderID BIGINT, NameID BIGINT, NameInvolvementType SMALLINT);
CREATE TABLE IF NOT EXISTS Terms (TermsID INTEGER PRIMARY KEY, HeaderID BIGINT);
CREATE TABLE IF NOT EXISTS TermsVersion (TermsVersionID INTEGER PRIMARY KEY, TermsID BIGINT, AccCompanyVersionID BIGINT, IsLatestVersion BIT);
CREATE TABLE IF NOT EXISTS AccCompanyVersion (AccCompanyVersionID INTEGER PRIMARY KEY, AccCompanyCode NVARCHAR(10), DefaultJournalTypeCodeForReceipt NVARCHAR(10), DefaultJournalTypeCodeForPayment NVARCHAR(10));
CREATE TABLE IF NOT EXISTS AccCompanyNames (Code NVARCHAR(10), LanguageID INT, LongDescription NVARCHAR(100));
CREATE TABLE IF NOT EXISTS AccCompanyCurrency (AccCompanyVersionID BIGINT, CurrencyCode NVARCHAR(3), IsAccountingCurrency BIT);
CREATE TABLE IF NOT EXISTS AccCompanyBankAccount (AccCompanyBankAccountID INTEGER PRIMARY KEY, AccCompanyVersionID BIGINT, IsDefaultBankAccount BIT);
CREATE TABLE IF NOT EXISTS InsuranceMarketMemberCompany (Code NVARCHAR(10), AccCompanyVersionID BIGINT);
CREATE TABLE IF NOT EXISTS LedgerItem (LedgerItemID INTEGER PRIMARY KEY, LedgerItemType SMALLINT, LedgerItemSettlementReference NVARCHAR(30), StatisticsHeaderID BIGINT);
CREATE TABLE IF NOT EXISTS StatisticsHeader (StatisticsHeaderID INTEGER PRIMARY KEY, GenericDataSetID BIGINT);
CREATE TABLE IF NOT EXISTS GenericDataItem (GenericDataItemID INTEGER PRIMARY KEY, GenericDataSetID BIGINT, GenericDataTypeVersionID BIGINT, CustomNumeric01 DECIMAL(18,2));
CREATE TABLE IF NOT EXISTS GenericDataTypeVersion (GenericDataTypeVersionID INTEGER PRIMARY KEY, GenericDataTypeCode NVARCHAR(10));
