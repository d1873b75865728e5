-- Sample source database for the migrator (stand-in data, see ../SqlCeConnection.cs).
-- The old tables, with column types as SQL Server Compact declares them. Make it with:
--   sqlite3 ManicTime.sdf < stubs/System.Data.SqlServerCe/sample/ManicTime.sql
-- Password: "secret". [__SqlCePassword] holds what the migrator puts in the connection string
-- for it (SourceDatabaseReader.EncryptPassword, then the suffix "sqlcecomm").
CREATE TABLE [__SqlCePassword] ([Password] nvarchar(100));
INSERT INTO [__SqlCePassword] VALUES ('BC6B7991C2483FE4273CAD7E87882C40sqlcecomm');

CREATE TABLE [Settings] ([ItemKey] nvarchar(100) PRIMARY KEY, [Value] ntext);
INSERT INTO [Settings] VALUES ('StorageSettings', '{"DatabaseId":"6f1c2a","InstanceName":"Default","IsDefaultInstanceName":true,"ViewPath":null,"Files":["ManicTime.sdf"]}');
CREATE TABLE [ApplicationSetting] ([Key] nvarchar(100) PRIMARY KEY, [Value] ntext);

CREATE TABLE [Timeline] ([Id] int PRIMARY KEY, [TypeName] nvarchar(200), [DisplayName] nvarchar(200), [DisplayOrder] int,
  [GenericTypeName] nvarchar(200), [SourceTypeName] nvarchar(200), [SourceAddress] nvarchar(500), [UpdateInterval] int, [TextData] ntext);
INSERT INTO [Timeline] VALUES (1, 'ManicTime/Applications', 'Applications', 1, 'ManicTime/Generic/Group', NULL, NULL, 0, NULL);
INSERT INTO [Timeline] VALUES (2, 'ManicTime/Tags', 'Tags', 2, 'ManicTime/Generic/Group', NULL, NULL, 0, NULL);

CREATE TABLE [Folder] ([Id] int PRIMARY KEY, [DisplayName] nvarchar(200), [Color] int, [Key] nvarchar(200), [TimelineId] int);
INSERT INTO [Folder] VALUES (1, 'Browsers', 255, 'browsers', 1);

CREATE TABLE [Group] ([Id] int PRIMARY KEY, [DisplayName] nvarchar(200), [Color] int, [Icon16] image, [Icon32] image, [FolderId] int,
  [TextData] ntext, [Key] nvarchar(200), [DeleteWhenNotUsed] bit, [SkipColor] bit);
INSERT INTO [Group] VALUES (1, 'Firefox', 16711680, NULL, NULL, 1, NULL, 'firefox.exe', 0, 0);
INSERT INTO [Group] VALUES (2, 'Terminal', 65280, NULL, NULL, NULL, NULL, 'terminal', 0, 0);

CREATE TABLE [GroupList] ([Id] int PRIMARY KEY, [DeleteWhenNotUsed] bit, [Color] int, [GroupIds] nvarchar(4000));

CREATE TABLE [ActivityType] ([Id] int PRIMARY KEY, [Name] nvarchar(200));
INSERT INTO [ActivityType] VALUES (1, 'Application');
INSERT INTO [ActivityType] VALUES (2, 'Tag');

CREATE TABLE [Activity] ([Id] int PRIMARY KEY, [TimelineId] int, [StartTime] datetime, [EndTime] datetime, [DisplayName] nvarchar(500),
  [GroupId] int, [GroupListId] int, [TextData] ntext, [ActivityTypeId] int);
INSERT INTO [Activity] VALUES (1, 1, '2024-03-04 09:00:00', '2024-03-04 09:40:00', 'Mozilla Firefox', 1, NULL, NULL, 1);
INSERT INTO [Activity] VALUES (2, 1, '2024-03-04 09:40:00', '2024-03-04 10:05:00', 'bash', 2, NULL, NULL, 1);
INSERT INTO [Activity] VALUES (3, 1, '2024-03-04 10:05:00', '2024-03-04 11:00:00', 'Mozilla Firefox', 1, NULL, NULL, 1);
INSERT INTO [Activity] VALUES (4, 2, '2024-03-04 09:00:00', '2024-03-04 10:00:00', 'Project A, Design', NULL, NULL, NULL, 2);
INSERT INTO [Activity] VALUES (5, 2, '2024-03-04 10:00:00', '2024-03-04 11:00:00', 'Project B', NULL, NULL, NULL, 2);

CREATE TABLE [ActivityTag] ([ActivityInfoId] int, [TagValue] nvarchar(500));
INSERT INTO [ActivityTag] VALUES (4, 'Project A');
INSERT INTO [ActivityTag] VALUES (4, 'Design');
INSERT INTO [ActivityTag] VALUES (5, 'Project B');
