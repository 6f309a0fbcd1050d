// Namespaces the sources import that hold no type of their own in this build.
namespace Devart.AppCore.Configuration { }
namespace Devart.AppCore.Configuration.Service { }
namespace Devart.AppCore.Parallel { }
namespace Devart.AppCore.Wpf.MarkupExtensions { }
namespace Devart.AppCore.Contracts.MessageBoxes { }
namespace Devart.Forms { }
namespace Devart.CommonControls.Wpf { }
namespace Devart.DataCompareSql.Document.Editor.Wizard { }
namespace Devart.SqlAzureBackup.NavigationBar { }
namespace Devart.SQLServer.SqlAzure { }
namespace Devart.SqlAzureBackupEngine { }
