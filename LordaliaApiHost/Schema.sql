-- The cloud API's own tables, created by the host at start where they are missing.

-- The sessions that LordaliaAuthorizeAttribute lets through; server consumers open theirs
-- under the role 'ServerToken'. SessionStatus 1 is an active session.
IF OBJECT_ID('LoginSessions') IS NULL
CREATE TABLE LoginSessions (
    SessionToken NVARCHAR(100) NOT NULL PRIMARY KEY,
    SessionLordaliaUserID INT NOT NULL,
    SessionLordaliaVenueID INT NOT NULL,
    Role NVARCHAR(50) NULL,
    SessionStatus BIT NOT NULL,
    SessionDateTime DATETIME NOT NULL
);

-- The web-service address of each hosted company's property server, with its API user and key.
IF OBJECT_ID('DatabaseConfig') IS NULL
CREATE TABLE DatabaseConfig (
    CompanyCode INT NOT NULL PRIMARY KEY,
    apiValue NVARCHAR(255) NULL,
    apiName NVARCHAR(100) NULL,
    keyValue NVARCHAR(255) NULL
);
