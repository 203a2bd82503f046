-- Stand-in for the platform's database: only the tables and columns the project's SQL names.
-- Every schema (Uw, Claims, Code, ...) is the same SQLite file, so a table is named once.
CREATE TABLE IF NOT EXISTS StandInSchemaVersion (Version INTEGER);

-- Accounting: GL extract holding tables (FindUnpostedExtractsForPreviousPeriods).
CREATE TABLE IF NOT EXISTS GLExtractHoldingHeader (GLExtractHoldingHeaderID INTEGER PRIMARY KEY, AccCompanyCode NVARCHAR(20), RunPeriod INT);
CREATE TABLE IF NOT EXISTS GLExtractHoldingDetail (GLExtractHoldingHeaderID INTEGER, IsPostedToGL BIT);
