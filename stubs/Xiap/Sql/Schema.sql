-- Stand-in for the platform's database: only the tables and columns the project's SQL names.
-- Every schema (Uw, Claims, Code, ...) is the same SQLite file, so a table is named once.
CREATE TABLE IF NOT EXISTS StandInSchemaVersion (Version INTEGER);

-- Claims: claim headers and details, detail types, write-back responses, name involvements, and
-- the policy headers claims point at (Uw.Header also belongs to underwriting: one statement).
CREATE TABLE IF NOT EXISTS ClaimHeader (ClaimHeaderID INTEGER PRIMARY KEY, ClaimReference TEXT, InsuranceMarketClaimHeaderReference TEXT, PolicyHeaderID INTEGER);
CREATE TABLE IF NOT EXISTS ClaimDetail (ClaimDetailID INTEGER PRIMARY KEY, ClaimHeaderID INTEGER, ClaimDetailReference TEXT, InsuranceMarketClaimDetailReference TEXT, CustomReference10 TEXT, ClaimDetailTypeCode TEXT);
CREATE TABLE IF NOT EXISTS ClaimDetailType (Code TEXT PRIMARY KEY, IsFGUProcessingAllowed INTEGER);
CREATE TABLE IF NOT EXISTS WriteBackClaimDetail (WriteBackClaimDetailID INTEGER PRIMARY KEY, ClaimDetailID INTEGER);
CREATE TABLE IF NOT EXISTS WriteBackTransaction (WriteBackTransactionID INTEGER PRIMARY KEY, WriteBackClaimDetailID INTEGER, TransactionReference TEXT);
CREATE TABLE IF NOT EXISTS WriteBackTransactionVersion (WriteBackTransactionVersionID INTEGER PRIMARY KEY, WriteBackTransactionID INTEGER);
CREATE TABLE IF NOT EXISTS WriteBackTransactionVersionResponse (WriteBackTransactionVersionResponseID INTEGER PRIMARY KEY, WriteBackTransactionVersionID INTEGER, UUID TEXT);
CREATE TABLE IF NOT EXISTS ClaimInvolvement (ClaimInvolvementID INTEGER PRIMARY KEY, ClaimHeaderID INTEGER);
CREATE TABLE IF NOT EXISTS ClaimNameInvolvement (ClaimNameInvolvementID INTEGER PRIMARY KEY, ClaimInvolvementID INTEGER, NameID INTEGER, NameInvolvementType INTEGER);
CREATE TABLE IF NOT EXISTS Header (HeaderID INTEGER PRIMARY KEY, HeaderReference TEXT);
