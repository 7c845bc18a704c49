-- Sample content for the SetupGenDbDump example: one MessageHandler setup (load after ../schema/SetupGenDB.sql).
INSERT INTO [General] (Version) VALUES ('1.1');
INSERT INTO ArpEntry (ArpEntryID, Comments, Contact, DisplayName, EstimatedSize, HelpLink, HelpTelephone, Publisher,
  Readme, NoRepair, UrlInfoAbout) VALUES (1, 'Message Handler setup', 'setup.contact@vendor.example',
  'torneTec Message Handler', 1024, 'www.vendor.example', 'torneTec Hotline - 0000', 'torneTec GmbH',
  '[SourceDir]readme.txt', 1, 'www.vendor.example');
INSERT INTO Setup (SetupId, Name, Description, Version, MsiCodepage, MsiInstallerVersion, MsiInstallPrivileges,
  MsiLanguage, MsiManufacturer, ArpEntryID, HasTransformations) VALUES (1, 'MessageHandler',
  'Description for SetupGenDB', '1.0.0', '1252', '400', 'Elevated', 1033, 'torneTec', 1, 0);
INSERT INTO Setup_has_Mainpackage (SetupId, MainPackageName) VALUES (1, 'MessageHandler');
INSERT INTO Setup_has_SearchPath (SetupId, SearchPath) VALUES (1, '[DSPACETOOLS]'), (1, '[SystemFolder]');
INSERT INTO Setup_has_Property (SetupId, PropertyName, PropertyValue) VALUES (1, 'CP_FORCETARGETDIR', '1');
INSERT INTO EnvironmentVariable (SetupId, EnvironmentName, Name, Part, System, Value)
  VALUES (1, 'torneTec Root', 'TorneTecRoot', 'first', 1, '[DSPACEROOT]');
INSERT INTO FileAction (SetupId, BrFileActionName, BrSequencePhase, Description, InstallExecutableProperty,
  InstallArguments, UninstallExecutableProperty, UninstallArguments)
  VALUES (1, 'tlb', 'Register', 'Reg File with tlb', 'DSPACEREG', ' /is /tlb "%%"', 'DSPACEREG', ' /us /tlb "%%"');
INSERT INTO FileExtension (SetupId, Extension, Executable, Arguments, ContextMenuText, BrComponentName)
  VALUES (1, 'xyz', 'torneTec.Common.MessageHandler.MessageService.exe', '"%1"', 'Open with Message Handler', 'MsgHdlExe');
INSERT INTO PathTranslation (SetupId, BrDirName, MSIPropertyName, ReplacementPath, InstallSequence)
  VALUES (1, 'MessageHandler', 'MESSAGEHANDLER', '[ProgramFilesFolder]torneTec', 1);
INSERT INTO BsAction (SetupId, Name, SequenceNumber, Executable, QueryValue, TrueActionArguments, UiErrorMessage, IsVital)
  VALUES (1, 'HelloWorld', 1, '[DSPACETOOLS]dspInstExec.exe', 'NOT Installed', '//?', 'HelloWorld failed', 1);
INSERT INTO Shortcut (SetupId, Name, ShortcutName, Description, BrComponentName, Target, DestPath, WorkDir, IconFileName)
  VALUES (1, 'MessageHandler', 'Message Handler', 'Starts the Message Handler', 'MsgHdlExe',
  '[#MessageService.exe]', '[ProgramMenuFolder]torneTec', '[MESSAGEHANDLER]', 'DSSetup.ico');
INSERT INTO ServiceDefinition (ServiceDefinitonId, SetupId, ServiceName, DisplayName, Description, BrComponentName,
  ServiceExecutable, Type, ServiceInstallStart, ErrorControl, IsVital, Start, Stop, Remove, ResetPeriodInDays,
  RestartServiceDelayInSeconds) VALUES (1, 1, 'torneTec Message Service', 'torneTec Message Service',
  'torneTec Message Service', 'MsgHdlExe', 'torneTec.Common.MessageHandler.MessageService.exe', 'ownProcess',
  'auto', 'normal', 1, 'install', 'both', 'uninstall', 30, 5);
INSERT INTO ServiceDefinition_has_Dependency (ServiceDefinitionId, ServiceDependency) VALUES (1, 'RpcSs');
INSERT INTO MsiFileInfo (MSIFileInfoID, SetupId, Name, Version, PackageGUID, ProductGUID, UpgradeCodeGUID, RootPath,
  InstallSequence, ArpEntryID, Is64Bit, EmbedCab) VALUES (1, 1, 'MessageHandler.msi', '1.1.1.1',
  '{B0712397-B768-4C80-A63A-5A3FCAA37C76}', '{699358F2-1913-4316-B7AD-421719D8F944}',
  '{20E3F92D-9C15-4326-8FBF-802F88EBE27B}', 'C:\', 1, 1, 0, 1);
INSERT INTO MsiFileInfo_has_Package (MsiFileInfoID, Package) VALUES (1, 'MessageHandler'), (1, 'TestFiles');
