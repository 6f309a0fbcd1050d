// Names the desktop plug-in uses for types declared elsewhere under other names.
global using ApplicationInfo = global::InitParams;
global using ProductOptions = global::LoadParams;
// The third parameter set of the application core (the start builds it and passes it nowhere).
global using ApplicationUpdateInfo = global::UnloadParams;
global using IOptionSet = Devart.AppCore.OptionSet;
global using StringListOptionSet = global::ItemRing;
global using ServiceProviderServiceExtension = global::ServiceProviderExtensions;
global using Service = global::ServiceProviderExtensions;
global using Services = global::ServiceProviderExtensions;
global using IUIService = global::ShellServiceProvider;
global using IMessageBox = Devart.AppCore.Contracts.IMessageService;
global using IMessageBoxes = Devart.AppCore.Contracts.IMessageService;
global using IServerWindowManager = Devart.AppCore.Contracts.IMessageService;
global using CryptoUtils = global::StringCipher;
global using AESCryptographer = global::StringCipher;
global using SqlAzureBackupFormatInfo = global::FileFormat;
global using DocumentModifiedChangedHandler = global::DocumentDataChangedHandler;
global using Task = global::AsyncTask;
global using Backuper = global::BackupJob;
global using LastSession = global::JobRecord;
global using SlabProcessor = global::ProgressStage;
global using ServerBrowser = global::ServerInstanceLocator;
