-- Stand-in for the platform's database: only the tables and columns the project's SQL names.
-- Every schema (Uw, Claims, Code, ...) is the same SQLite file, so a table is named once.
CREATE TABLE IF NOT EXISTS StandInSchemaVersion (Version INTEGER);
