// Names the code uses for types declared under other names.
global using AppCoreManager = global::CoreServiceProvider;
global using AsyncFunc = global::AsyncTask;
global using DocumentEventHandler = global::DocumentLockedHandler;
global using DocumentKindEventHandler = global::DocumentRenamedHandler;
global using DocumentLockEventHandler = global::DocumentUnlockedHandler;
global using PluginCommandFlags = global::CommandFlags;
global using ServiceBus = global::CoreServiceProvider;
global using ServiceContainer = global::ShellServiceProvider;
global using ServiceContainerImpl = global::ApplicationCoreLoader;
global using ServiceProvider = global::ServiceProviderExtensions;
global using SimpleCommandTarget = Devart.AppCore.Wpf.DelegateTargetAdapter;
global using TaskContext = global::AsyncTask;
global using UICore = global::ShellServiceProvider;
global using UpdateCommandDelegate = global::CommandQueryHandler;
global using UpdateCommandStateDelegate = global::CommandStateHandler;
