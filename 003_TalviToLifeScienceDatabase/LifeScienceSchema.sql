-- LifeScience audit database (PostgreSQL): the tables DatabaseManager uses.
-- Columns follow EventLog/EventTypes (events) and SystemInfo (the system row).

CREATE TABLE IF NOT EXISTS eventlog (
    id          serial PRIMARY KEY,
    createtime  timestamp NOT NULL,
    userid      integer NOT NULL,
    type        integer NOT NULL,
    details     text
);

CREATE TABLE IF NOT EXISTS systeminfo (
    id               serial PRIMARY KEY,
    name             varchar(64) NOT NULL UNIQUE,
    createddate      timestamp NOT NULL DEFAULT now(),
    updateddate      timestamp NOT NULL DEFAULT now(),
    schemaversion    varchar(32),
    softwareversion  varchar(32),
    type             varchar(64)
);
