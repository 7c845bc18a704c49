-- Tables and saved queries of the setup database that SetupGenDB.ReadFromArchive reads over ODBC
-- (database version 1.1). The columns are the ones the reader asks for; flags are INTEGER (0 = false)
-- except Is64Bit, EmbedCab and HasTransformations, which are BIT. The saved queries sel... are views
-- with a SetupId column, by which the reader picks the rows of its setup.
-- Here the database is an SQLite file read through the Access ODBC driver stand-in
-- (stubs/odbc): sqlite3 setup.mdb < SetupGenDB.sql

CREATE TABLE [General] (Version TEXT);

CREATE TABLE ArpEntry (ArpEntryID INTEGER PRIMARY KEY, Comments TEXT, Contact TEXT, DisplayName TEXT,
  EstimatedSize INTEGER NOT NULL DEFAULT 0, HelpLink TEXT, HelpTelephone TEXT, IconFileComponent TEXT,
  IconFileName TEXT, NoModify INTEGER NOT NULL DEFAULT 0, NoRepair INTEGER NOT NULL DEFAULT 0, ProductId TEXT,
  Publisher TEXT, Readme TEXT, SystemComponent INTEGER NOT NULL DEFAULT 0, UrlInfoAbout TEXT, UrlUpdateInfo TEXT);

CREATE TABLE Setup (SetupId INTEGER PRIMARY KEY, Name TEXT NOT NULL, Description TEXT, Version TEXT,
  BootStrapperToolsPackage TEXT, MsiToolsPackage TEXT, IsPatch INTEGER NOT NULL DEFAULT 0, IsUpdateOfName TEXT,
  IsUpdateOfVersion TEXT, MsiCodepage TEXT, MsiInstallerVersion TEXT, MsiInstallPrivileges TEXT NOT NULL DEFAULT 'Elevated',
  MsiLanguage INTEGER NOT NULL DEFAULT 1033, MsiManufacturer TEXT, ArpEntryID INTEGER NOT NULL DEFAULT 0,
  HasTransformations BIT);

CREATE TABLE Setup_has_Mainpackage (SetupId INTEGER NOT NULL, MainPackageName TEXT NOT NULL);

CREATE TABLE Setup_has_SearchPath (SetupId INTEGER NOT NULL, SearchPath TEXT NOT NULL);

CREATE TABLE Setup_has_Property (SetupId INTEGER NOT NULL, PropertyName TEXT NOT NULL, PropertyValue TEXT);

CREATE TABLE EnvironmentVariable (EnvironmentVariableId INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL,
  EnvironmentName TEXT, Name TEXT, Part TEXT NOT NULL DEFAULT 'first', Permanent INTEGER NOT NULL DEFAULT 0,
  Separator TEXT, System INTEGER NOT NULL DEFAULT 0, Value TEXT);

CREATE TABLE FileAction (FileActionId INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL, BrFileActionName TEXT NOT NULL,
  BrSequencePhase TEXT, Description TEXT, InstallExecutableProperty TEXT, InstallArguments TEXT,
  UninstallExecutableProperty TEXT, UninstallArguments TEXT);

CREATE TABLE FileExtension (FileExtensionId INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL, Extension TEXT,
  Executable TEXT, Arguments TEXT, ContextMenuText TEXT, BrComponentName TEXT);

CREATE TABLE PathTranslation (PathTranslationId INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL, BrDirName TEXT,
  MSIPropertyName TEXT, ReplacementPath TEXT, InstallSequence INTEGER NOT NULL DEFAULT 0);

CREATE TABLE BsAction (BsActionId INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL, Name TEXT,
  SequenceNumber INTEGER NOT NULL DEFAULT 0, Executable TEXT, QueryValue TEXT, TrueActionArguments TEXT,
  FalseActionArguments TEXT, UiErrorMessage TEXT, ExecutePostMsiInstall INTEGER NOT NULL DEFAULT 0,
  IsUI INTEGER NOT NULL DEFAULT 0, IsVital INTEGER NOT NULL DEFAULT 0, IsInternal INTEGER NOT NULL DEFAULT 0);

CREATE TABLE Shortcut (ShortcutId INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL, Name TEXT, ShortcutName TEXT,
  Description TEXT, BrComponentName TEXT, Target TEXT, Arguments TEXT, DestPath TEXT, WorkDir TEXT,
  IconFileComponent TEXT, IconFileName TEXT, ShowMaximized INTEGER NOT NULL DEFAULT 0,
  ShowMinimized INTEGER NOT NULL DEFAULT 0);

CREATE TABLE ServiceDefinition (ServiceDefinitonId INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL, ServiceName TEXT,
  DisplayName TEXT, Description TEXT, EraseDescription INTEGER NOT NULL DEFAULT 0, BrComponentName TEXT,
  ServiceExecutable TEXT, Arguments TEXT, Account TEXT, Password TEXT, Type TEXT, ServiceInstallStart TEXT,
  ErrorControl TEXT, [Group] TEXT, LoadOrderGroup TEXT, IsInteractive INTEGER NOT NULL DEFAULT 0,
  IsVital INTEGER NOT NULL DEFAULT 0, Start TEXT, Stop TEXT, Remove TEXT, AutoRemove TEXT, AutoStop TEXT,
  WaitForCompletion INTEGER NOT NULL DEFAULT 0, FirstFailureActionType TEXT, SecondFailureActionType TEXT,
  ThirdFailureActionType TEXT, ResetPeriodInDays INTEGER, RestartServiceDelayInSeconds INTEGER,
  ProgrammCommandLine TEXT, RebootMessage TEXT);

CREATE TABLE ServiceDefinition_has_Dependency (ServiceDefinitionId INTEGER NOT NULL, ServiceDependency TEXT NOT NULL);

CREATE TABLE ServiceDefinition_has_GroupDependency (ServiceDefinitionId INTEGER NOT NULL,
  ServiceGroupDependency TEXT NOT NULL);

CREATE TABLE MsiFileInfo (MSIFileInfoID INTEGER PRIMARY KEY, SetupId INTEGER NOT NULL, Name TEXT, Version TEXT,
  PackageGUID TEXT, ProductGUID TEXT, UpgradeCodeGUID TEXT, RootPath TEXT, InstallSequence INTEGER NOT NULL DEFAULT 0,
  ArpEntryID INTEGER, Is64Bit BIT, EmbedCab BIT);

CREATE TABLE MsiFileInfo_has_Package (MsiFileInfoID INTEGER NOT NULL, Package TEXT NOT NULL);

CREATE VIEW selEnvironment AS SELECT * FROM EnvironmentVariable;
CREATE VIEW selFileAction AS SELECT * FROM FileAction;
CREATE VIEW selFileExtensions AS SELECT * FROM FileExtension;
CREATE VIEW selPathTranslation AS SELECT * FROM PathTranslation;
CREATE VIEW selBsAction AS SELECT * FROM BsAction;
CREATE VIEW selShortcut AS SELECT * FROM Shortcut;
CREATE VIEW selService AS SELECT * FROM ServiceDefinition;
CREATE VIEW selMsiFileInfo AS SELECT * FROM MsiFileInfo;
CREATE VIEW selCustomProperties AS SELECT * FROM Setup_has_Property;
