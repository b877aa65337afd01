-- The security store on MariaDB (run with sql_mode=MSSQL), as the LINQ to SQL mappings say, and the
-- seed that the jobs need: permission 1000 (role administration), an administrator role that holds
-- it, and the user admin with password admin.
DROP DATABASE IF EXISTS dbo;
CREATE DATABASE dbo CHARACTER SET utf8mb4;
USE dbo;

CREATE TABLE Role (
    id CHAR(36) NOT NULL DEFAULT (UUID()) PRIMARY KEY,
    Name TEXT NOT NULL
);

CREATE TABLE Permission (
    id CHAR(36) NOT NULL DEFAULT (UUID()) PRIMARY KEY,
    Permission INT NOT NULL,
    RoleId CHAR(36) NOT NULL,
    FOREIGN KEY (RoleId) REFERENCES Role (id) ON DELETE CASCADE
);

CREATE TABLE RoleInherit (
    id CHAR(36) NOT NULL DEFAULT (UUID()) PRIMARY KEY,
    ParentRoleId CHAR(36) NOT NULL,
    ChildRoleId CHAR(36) NOT NULL,
    FOREIGN KEY (ParentRoleId) REFERENCES Role (id) ON DELETE CASCADE,
    FOREIGN KEY (ChildRoleId) REFERENCES Role (id) ON DELETE CASCADE
);

CREATE TABLE PermissionDescription (
    Permission INT NOT NULL PRIMARY KEY,
    Name VARCHAR(250) NOT NULL
);

CREATE TABLE EnumDescription (
    id CHAR(36) NOT NULL DEFAULT (UUID()) PRIMARY KEY,
    ClassName VARCHAR(250) NOT NULL,
    Value SMALLINT NOT NULL,
    Description VARCHAR(250) NOT NULL
);

CREATE TABLE Users (
    id CHAR(36) NOT NULL DEFAULT (UUID()) PRIMARY KEY,
    Login VARCHAR(100) NOT NULL UNIQUE,
    Password BINARY(100) NOT NULL,
    RemeberCode CHAR(36) NULL,
    IsEnabled BOOLEAN NOT NULL,
    RoleId CHAR(36) NULL,
    FOREIGN KEY (RoleId) REFERENCES Role (id) ON DELETE SET NULL
);

INSERT INTO PermissionDescription (Permission, Name) VALUES (1000, 'Администрирование ролей');
INSERT INTO Role (id, Name) VALUES ('00000000-0000-0000-0000-000000001000', 'Администраторы');
INSERT INTO Permission (Permission, RoleId) VALUES (1000, '00000000-0000-0000-0000-000000001000');
-- GetPasswordHash: the MD5 of the password's bytes, padded with zeros to 100 bytes.
INSERT INTO Users (Login, Password, IsEnabled, RoleId)
VALUES ('admin', UNHEX(MD5('admin')), TRUE, '00000000-0000-0000-0000-000000001000');

CREATE USER IF NOT EXISTS 'security'@'127.0.0.1' IDENTIFIED BY 'security';
GRANT ALL ON dbo.* TO 'security'@'127.0.0.1';
