-- Stand-in for the AEOS SQL Server database: the tables that the back end reads and writes, with a small sample.
-- SQLite DDL with SQL Server type names; run by the SQL Server stand-in (stubs/SqlServerStandIn).
CREATE TABLE dbo.department (objectid bigint PRIMARY KEY, name varchar(50), removaldate datetime, unitobjectid bigint,
    description varchar(50), uniqueid varchar(36));

CREATE TABLE dbo.carrier (objectid bigint PRIMARY KEY, networkid int NOT NULL, ctype varchar(10), carriertype int NOT NULL,
    profileobjectid bigint NOT NULL, arrivaldatetime datetime, leavedatetime datetime, extrafromdatetime datetime,
    extratodatetime datetime, presencetime int, nrmovements int, unitobjectid bigint, useinbiofilter varchar(1) NOT NULL,
    transient varchar(1) NOT NULL, isreadonly varchar(1) NOT NULL, externalid varchar(50), creationdate datetime,
    modificationdate datetime, removaldate datetime, removalstatus int NOT NULL, title varchar(40), initials varchar(40),
    middlename varchar(25), lastname varchar(50), email varchar(128), gender int, personnelnr varchar(50),
    phonenumber varchar(25), mobilephonenumber varchar(25), canbeuser varchar(1) NOT NULL, canbeguard varchar(1) NOT NULL,
    language varchar(12), unit varchar(50), company varchar(50), permitfromdatetime datetime, permituntildatetime datetime,
    vendorobjectid bigint, ownerobjectid bigint, identification varchar(50), licencenumber varchar(50), weight int,
    carnumber varchar(25), departmentobjectid bigint, uniqueid varchar(36), foureyesenabled bit NOT NULL);

CREATE TABLE dbo.picture (objectid bigint PRIMARY KEY, carrierobjectid bigint NOT NULL, picture varbinary NOT NULL,
    picturetype int NOT NULL, lastchanged datetime, creationdate datetime NOT NULL, uniqueid varchar(36), thumbnail varbinary);

CREATE TABLE dbo.token (objectid bigint PRIMARY KEY, class int NOT NULL, badgenumber varchar(32), badgenumbernumeric bigint,
    badgelabel varchar(32), thirdpartylabel varchar(32), reasonblocked bigint, dateblocked datetime,
    identifiertype_objectid bigint, unitobjectid bigint, locationobjectid bigint, identifierstatusobjectid bigint,
    remarks varchar(50), status int NOT NULL, encodedate datetime, externalid varchar(50), authenticationkey varchar(100),
    uniqueid varchar(36), blocked bit NOT NULL, removaldate datetime);

CREATE TABLE dbo.tokenassignment (objectid bigint PRIMARY KEY, carrierobjectid bigint NOT NULL,
    identifierobjectid bigint NOT NULL, assignmentdate datetime, withdrawaldate datetime, endvaliditydate datetime,
    uniqueid varchar(36), withdrawn bit NOT NULL);

CREATE TABLE dbo.carrier_personassignment (objectid bigint PRIMARY KEY, uniqueid varchar(36), carrierobjectid bigint NOT NULL,
    relatedpersonid bigint NOT NULL, ptype varchar(1));

CREATE TABLE dbo.freefielddefinition (objectid bigint PRIMARY KEY, categoryobjectid bigint NOT NULL, parentfieldobjectid bigint,
    freefieldtype int NOT NULL, sequencenumber int NOT NULL, iscapfield int NOT NULL, memofield int, usageinauth int NOT NULL,
    readonly int, required int, useinsearch int, useinsearchresult int, useinlookup int, checkforduplicate int,
    checkforblacklist int, lookuptable varchar(50), lookupcolumn varchar(50), defaultvalue varchar(50), length int NOT NULL,
    uniquefield int, columnnumber int, includeinreplicate int, validator varchar(36), uniqueid varchar(36), filtertype int,
    usesearchrange int, name varchar(50) NOT NULL);

CREATE TABLE dbo.freefieldassignment (objectid bigint PRIMARY KEY, carrierobjectid bigint NOT NULL,
    freefieldobjectid bigint NOT NULL, value varchar(300), uniqueid varchar(36), dtype varchar(1), freefieldlookupobjectid bigint);

CREATE TABLE dbo.import (id INTEGER PRIMARY KEY, import_function int NOT NULL, carriertype int, lastname varchar(50),
    initials varchar(40), middlename varchar(25), gender int, title varchar(40), personnelnr varchar(50),
    departmentname varchar(50), company varchar(50), identification varchar(50), weight int, licensenumber varchar(50),
    carnumber varchar(25), owner_personnelnr varchar(50), unit varchar(50), phonenumber varchar(25), arrivaldatetime datetime,
    leavedatetime datetime, contactperson_personnelnr varchar(50), freefieldid varchar(2000), freefielddata varchar(2000),
    vendor_code varchar(50), picture_file varchar(100), badgetype varchar(25), badgenumber varchar(32), blocked int,
    temporarybadgetype varchar(25), temporarybadgenumber varchar(32), verifiertype int, verifierid varchar(40),
    accessduringholidays int, template varchar(150), entrancename varchar(150), entrancegroupname varchar(150),
    datetimeschedulename varchar(50), validfrom datetime, validto datetime, disabled int, countgroup varchar(50),
    presencetime int, nrmovements int, canbeappperson int, carriergroup varchar(100), mobilephonenumber varchar(25),
    email varchar(128), canbeguard int, language varchar(12), username varchar(40), isreadonly int, status varchar(1000),
    timestamp datetime, errorcode varchar(10), isactive int, externalbadgenumber varchar(32), blockreason varchar(50),
    violaton varchar(50), violatontype varchar(1), description varchar(50), carrierproperty varchar(10), viewlog int,
    osssoupdateinterval int, externalreference varchar(50), toggle int, extendedunlock int, foureyesenabled int,
    approver_personnelnr varchar(50), approver_type int, osssoblacklistenabled int);

CREATE TABLE dbo.systemproperty (objectid bigint PRIMARY KEY, keyname varchar(100), value varchar(1024), valuetype varchar(255),
    resourcestring varchar(50), modifiable varchar(1) NOT NULL, mapkeytype varchar(50), mapkey varchar(512), userid bigint NOT NULL);

INSERT INTO dbo.department (objectid, name) VALUES (1, 'Engineering'), (2, 'Security');

INSERT INTO dbo.carrier (objectid, networkid, ctype, carriertype, profileobjectid, useinbiofilter, transient, isreadonly,
    removalstatus, title, initials, lastname, email, personnelnr, phonenumber, canbeuser, canbeguard, company,
    licencenumber, ownerobjectid, departmentobjectid, foureyesenabled, creationdate) VALUES
    (101, 1, 'Employee', 1, 1, 'N', 'N', 'N', 0, 'Mr.', 'J.', 'de Vries', 'j.devries@example.com', 'E001', '0101', 'Y', 'N', 'Acme', NULL, NULL, 1, 0, '2024-01-15 08:30:00'),
    (102, 1, 'Employee', 1, 1, 'N', 'N', 'N', 0, 'Ms.', 'A.', 'Jansen', 'a.jansen@example.com', 'E002', '0102', 'Y', 'Y', 'Acme', NULL, NULL, 2, 0, '2024-02-01 09:00:00'),
    (103, 1, 'Visitor', 2, 2, 'N', 'N', 'N', 0, 'Mr.', 'P.', 'Bakker', NULL, 'V001', NULL, 'N', 'N', 'Bakker BV', NULL, NULL, NULL, 0, '2024-03-10 10:00:00'),
    (104, 1, 'Car', 4, 3, 'N', 'N', 'N', 0, NULL, NULL, NULL, NULL, 'C001', NULL, 'N', 'N', NULL, 'AB-123-C', 101, NULL, 0, '2024-03-11 11:00:00');

INSERT INTO dbo.token (objectid, class, badgenumber, status, blocked) VALUES
    (201, 1, '1001', 1, 0), (202, 1, '1002', 1, 0), (203, 1, '2001', 1, 0), (204, 1, '3001', 1, 0);

INSERT INTO dbo.tokenassignment (objectid, carrierobjectid, identifierobjectid, withdrawn) VALUES
    (301, 101, 202, 1), (302, 101, 201, 0), (303, 102, 203, 0), (304, 103, 204, 0);

INSERT INTO dbo.picture (objectid, carrierobjectid, picture, picturetype, creationdate, thumbnail) VALUES
    (401, 101, X'89504E470D0A1A0A0000000D49484452', 1, '2024-01-15 08:30:00', X'FFD8FFE0');

INSERT INTO dbo.freefielddefinition (objectid, categoryobjectid, freefieldtype, sequencenumber, iscapfield, usageinauth,
    length, name) VALUES (501, 1, 1, 1, 0, 0, 50, 'Function'), (502, 1, 1, 2, 0, 0, 10, 'Floor'), (503, 1, 1, 3, 0, 0, 300, 'Remarks');

INSERT INTO dbo.freefieldassignment (objectid, carrierobjectid, freefieldobjectid, value) VALUES
    (601, 101, 501, 'Engineer'), (602, 101, 502, '3'), (603, 102, 501, 'Guard'), (604, 102, 502, '1'),
    (605, 103, 501, 'Visitor'), (606, 104, 503, 'Company car');

INSERT INTO dbo.carrier_personassignment (objectid, carrierobjectid, relatedpersonid, ptype) VALUES (701, 103, 101, 'C');

INSERT INTO dbo.systemproperty (objectid, keyname, value, valuetype, modifiable, mapkey, userid) VALUES
    (801, 'ImportEnabled', 'TRUE', 'boolean', 'Y', NULL, 0), (802, 'MaxBadges', '5', 'integer', 'Y', NULL, 0),
    (803, 'SiteName', 'Head office', 'string', 'Y', NULL, 0), (804, 'Language', 'nl', 'string', 'Y', 'default', 0),
    (805, 'Language', 'en', 'string', 'Y', 'admin', 0);
