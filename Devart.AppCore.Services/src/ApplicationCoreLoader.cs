/*
 * Builds the application core in two phases that share one CoreServiceProvider context. Initialize
 * applies culture settings, stores product info, and sets up the exception service, file system
 * and tracer. It then works out the cache and plugin paths and creates an empty option manager.
 * Load must follow Initialize. It gets a data tree either from the cache file or by merging every
 * "*.plugin" manifest in the base directory. From that tree it builds the option, string resource,
 * plugin and service managers, and finally auto-loads plugins. Either phase logs a failure as
 * critical and rethrows it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

using Devart.Foundation;
using Devart.AppCore.Contracts;

internal sealed class ApplicationCoreLoader
{
   /// <summary>
   /// Name of the merged-manifest cache file, kept in the per-user data folder that Initialize
   /// derives from ProductFolder.
   /// </summary>
   private const string CacheFileName = "plugins.cache";
   /// <summary>
   /// Manifests are found by this extension, searched as "*" + extension in the top directory only.
   /// </summary>
   private const string DefaultPluginManifestExt = ".plugin";

   /// <summary>
   /// Assigned once Initialize passes its argument check; Load refuses to run while this is null.
   /// </summary>
   private InitParams _initParams;
   private LoadParams _loadParams;
   private string _pluginsDir;
   private string _cacheFile;
   /// <summary>
   /// Shared context that every service created here is stored on; CoreUnloader later clears the
   /// same object.
   /// </summary>
   private CoreServiceProvider _context;
   private IServiceProvider _serviceProvider;

   internal ApplicationCoreLoader(IServiceProvider serviceProvider)
   {
      if (serviceProvider == null)
         throw new ArgumentNullException("serviceProvider");

      // The CoreServiceProvider context must be registered in the service provider before the
      // loader is created.
      _context = ServiceProviderExtensions.GetService<CoreServiceProvider>(serviceProvider, true);
      _serviceProvider = serviceProvider;
   }

   public void Initialize(InitParams initParams)
   {
      try
      {
         if (initParams == null)
            throw new ArgumentNullException("initParams");

         DefineCommonSettings();
         CheckInitParams(initParams);

         _initParams = initParams;

         _context.SetProductInfo(initParams.ProductInfo);

         // The default error info provider is added before the service is attached to the current
         // AppDomain, so domain-level exceptions go through it from the start.
         ExceptionService exceptionService = new ExceptionService(_context);
         exceptionService.AddProvider(new DefaultErrorInfoProvider(_context));
         exceptionService.AttachToDomain(AppDomain.CurrentDomain);

         // The caller's handler replaces the service's own only when one is supplied.
         if (initParams.ExceptionHandler != null)
            exceptionService.ExceptionHandler = initParams.ExceptionHandler;

         _context.SetExceptionService(exceptionService);

         // Файловая система и трассировщик должны быть установлены заранее, чтобы была возможность
         // записывать информацию об ошибках!

         if (!_context.HasFileSystem())
            _context.SetFileSystem(new FileSystemAdapter());

         // Must follow the file system setup because the tracer writes through
         // _context.GetFileSystem().
         CreateTracer();

         // Checking the level first keeps the message from being built when verbose tracing is
         // off; the same guard is used before every trace call in this class.
         if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            _context.GetTracer().LogVerbose("Application started.");

         // For example, ProductFolder "MyProduct" gives the cache path
         // LocalApplicationData\MyProduct\plugins.cache, which is separate for each user.
         string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), initParams.ProductFolder);
         _cacheFile = Path.Combine(dataDir, CacheFileName);
         // Plugin manifests are looked for next to the application's own binaries.
         _pluginsDir = AppDomain.CurrentDomain.BaseDirectory;

         // The option manager is only created here; it is filled from the data tree in Load, once
         // the tree exists.
         CreateOptionManager();
      }
      catch (Exception err)
      {
         // The tracer can be null when the failure happens before CreateTracer has run, so it is
         // checked before logging.
         if (_context.GetTracer() != null)
            _context.GetTracer().TraceCriticalException("Failed to initialize the application core.", err);

         throw;
      }
   }

   public void Load(LoadParams loadParams)
   {
      try
      {
         if (loadParams == null)
            throw new ArgumentNullException("loadParams");

         // Load depends on the paths, tracer and option manager that Initialize sets up.
         if (_initParams == null)
            throw new InvalidOperationException("The loader is not yet initialized.");

         CheckLoadParams(loadParams);

         _loadParams = loadParams;

         // The order matters. LoadManifests stores the data tree that every later step reads, and
         // the service manager takes the plugin manager in its constructor. Plugins are
         // auto-loaded only after services are registered. CoreUnloader undoes these steps in
         // reverse.
         LoadManifests();
         InitializeOptionManager();
         CreateStringResourceManager();
         CreatePluginManager();
         CreateServiceManager();

         StartPluginManager();
      }
      catch (Exception err)
      {
         if (_context.GetTracer() != null)
            _context.GetTracer().TraceCriticalException("Failed to load the application core.", err);

         throw;
      }
   }

   /// <summary>
   /// Reads the optional "language" and "culture" app settings and applies them to the calling
   /// thread only: "language" sets CurrentUICulture and "culture" sets CurrentCulture.
   /// </summary>
   private void DefineCommonSettings()
   {
      string lang = ConfigurationManager.AppSettings.Get("language");
      if (!string.IsNullOrEmpty(lang))
      {
         try
         {
            // An unknown culture name makes GetCultureInfo throw; the empty catch ignores it and
            // leaves the thread's culture unchanged.
            CultureInfo ci = CultureInfo.GetCultureInfo(lang);
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
         }
         catch
         {
         }
      }

      string culture = ConfigurationManager.AppSettings.Get("culture");
      if (!string.IsNullOrEmpty(culture))
      {
         try
         {
            CultureInfo ci = CultureInfo.GetCultureInfo(culture);
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
         }
         catch
         {
         }
      }
   }

   private void CheckInitParams(InitParams initParams)
   {
   }

   private void CheckLoadParams(LoadParams loadParams)
   {
   }
   
   /// <summary>
   /// The tracer writes through the context's file system, which is why Initialize sets the file
   /// system before calling this.
   /// </summary>
   private void CreateTracer()
   {
      FileTracer tracer = new FileTracer(_context.GetFileSystem());
      tracer.ConfigureFile(_pluginsDir, null, null, null);
      _context.SetTracer(tracer);
   }

   /// <summary>
   /// Chooses how to get the data tree. With IgnoreCache it merges manifests and saves no cache.
   /// With no cache file it merges and saves one. With ForceMerge and an existing cache it merges
   /// and overwrites the cache. Otherwise it loads the cache file as is.
   /// </summary>
   private void LoadManifests()
   {
      bool forceLoadManifestsNoCache = _loadParams.IgnoreCache;

      // Простые тесты, которые не проверяют возможность загрузить данные из кэша:

      bool cacheIsAvailable = false;
      // Only the cache file's existence is checked; if it exists but cannot be read, LoadFile
      // throws out of Load, and there is no fallback to the manifests.
      if (!forceLoadManifestsNoCache)
         cacheIsAvailable = _context.GetFileSystem().FileExists(_cacheFile);

      // Загружаем или создаём дерево данных, которое является удобным представлением
      // информации из манифестов.

      DataTree tree = null;
      // Environment.TickCount is in milliseconds, so the difference below is the elapsed time in
      // ms.
      int time = Environment.TickCount;

      if (forceLoadManifestsNoCache || !cacheIsAvailable || _loadParams.ForceMerge)
      {
         // Дерево данных будет создано на основании информации из манифестов каждого плагина:

         List<string> sourceDirs = new List<string>();
         sourceDirs.Add(AppDomain.CurrentDomain.BaseDirectory);

         // Passing null as the cache path tells LoadFromManifests to skip saving; this happens
         // only when IgnoreCache is set.
         tree = LoadFromManifests(forceLoadManifestsNoCache ? null : _cacheFile, sourceDirs);
      }
      else
      {
         if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            _context.GetTracer().LogVerboseFormat("Load data tree from file '{0}'.", _cacheFile);

         tree = new DataTree(_context.GetFileSystem());
         tree.LoadFile(_cacheFile);
      }

      time = Environment.TickCount - time;

      if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
         _context.GetTracer().LogVerboseFormat("The data tree loaded/created in {0} ms.", time);

      // Every manager created afterwards in Load reads this tree from the context.
      _context.SetDataTree(tree);
   }

   private void CreateOptionManager()
   {
      OptionManager optMngr = new OptionManager(_context);
      _context.SetOptionManager(optMngr);
   }

   private void InitializeOptionManager()
   {
      ((OptionManager)_context.GetOptionManager()).Initialize(_context.GetDataTree(), _initParams.ProductFolder, _initParams.SettingsFolder);
   }

   private void CreateStringResourceManager()
   {
      // The string resource manager takes its data from the same tree, so it must run after
      // LoadManifests.
      StringResourceManager srMngr = new StringResourceManager(_context.GetTracer());
      srMngr.Initialize(_context.GetDataTree());
      _context.SetStringResourceManager(srMngr);
   }

   private void CreatePluginManager()
   {
      // The plugin manager gets the whole service provider rather than only the context.
      PluginManager mngr = new PluginManager(_serviceProvider);
      mngr.Initialize(_context.GetDataTree());
      _context.SetPluginManager(mngr);
   }

   private void CreateServiceManager()
   {
      // Services are loaded with the plugin manager at hand, so CreatePluginManager must run
      // first.
      ServiceManager mngr = new ServiceManager(_context.GetTracer(), _context.GetPluginManager());
      mngr.LoadServices(_context.GetDataTree());
      _context.SetServiceManager(mngr);
   }

   private void StartPluginManager()
   {
      PluginManager mngr = (PluginManager)_context.GetPluginManager();
      mngr.AutoLoadPlugins();
   }

   /// <summary>
   /// Reads, parses, stamps and merges each manifest in turn. A file that fails to load, parse or
   /// merge is logged and skipped, and the others still go through. The merged tree is saved to
   /// cacheFile when a path is given; a failed save is logged but not thrown.
   /// </summary>
   private DataTree LoadFromManifests(string cacheFile, IList<string> sourceDirs)
   {
      if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
         _context.GetTracer().LogVerbose("Begin merge manifest files.");

      DataTree tree = new DataTree(_context.GetFileSystem());

      // totalMnfCount counts the manifest files found and mnfCount the ones fully merged. For
      // example, 5 files with one unreadable and one turned off give "3 of 5".
      int totalMnfCount = 0;
      int mnfCount = 0;

      for (int j = 0; j < sourceDirs.Count; j++)
      {
         string srcDir = sourceDirs[j];
         IList<string> mnfFiles = FindManifestFiles(srcDir);
         // FindManifestFiles returns null when the search fails, and that case is treated the same
         // as a directory with no manifests.
         if (mnfFiles == null || mnfFiles.Count == 0)
         {
            if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
               _context.GetTracer().LogVerboseFormat("The directory '{0}' does not contain manifest files.", srcDir);

            continue;
         }

         totalMnfCount += mnfFiles.Count;

         for (int i = 0; i < mnfFiles.Count; i++)
         {
            string mnfFile = mnfFiles[i];

            // Read manifest.

            DataTree newTree = new DataTree(_context.GetFileSystem());

            if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
               _context.GetTracer().LogVerboseFormat("Load plugin manifest from file '{0}'.", mnfFile);

            try
            {
               newTree.LoadFile(mnfFile);
            }
            catch (Exception err)
            {
               if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Error)
                  _context.GetTracer().LogErrorFormat("Failed to load plugin manifest from file '{0}': {1} ({2}).", mnfFile, err.Message, err.GetType().Name);

               continue;
            }

            // Parse manifest.

            string uri;
            bool isOld;
            try
            {
               // GetPluginManifestUri throws unless the manifest has exactly one plugin under
               // "plugins"; that plugin's name becomes the owner stamped on every item.
               uri = GetPluginManifestUri(newTree, out isOld);
            }
            catch (Exception err)
            {
               if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Error)
                  _context.GetTracer().LogErrorFormat("The file '{0}' is not a valid plugin manifest: {1} ({2}).", mnfFile, err.Message, err.GetType().Name);

               continue;
            }

            // Assign the authorship data to everything is in the manifest.

            PutAuthorshipData(newTree, uri);

            // PutAuthorshipData has just stamped the plugin name on every item. isOld comes from
            // the descriptor's IsDefault, and the check returns its negation. When the check
            // fails, only the manifest's "plugins" node is merged, so the plugin stays listed but
            // none of its other sections reach the tree; it is not counted in mnfCount.
            if (!CheckLicense(uri, !isOld))
            {
               if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
                  _context.GetTracer().LogVerboseFormat("The plugin '{0}' is turned off.", uri);

               tree.GetOrCreateNode("plugins").MergeFrom((DataNode)newTree.GetNode(null, "plugins"));
               continue;
            }

            // Merge tree with cache tree.

            if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
               _context.GetTracer().LogVerboseFormat("Merge plugin manifest from file '{0}' into common repository.", mnfFile);

            // MergeFrom appends items without removing duplicates, so the same manifest merged
            // twice would add its items twice.
            try
            {
               ((DataNode)tree).MergeFrom((DataNode)newTree);
            }
            catch (Exception err)
            {
               if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Error)
                  _context.GetTracer().LogErrorFormat("Failed to merge plugin manifest from file '{0}' into common repository: {1} ({2}).", mnfFile, err.Message, err.GetType().Name);

               continue;
            }

            // Add to counter for success.

            mnfCount++;
         }
      }

      // Save cache.

      if (string.IsNullOrEmpty(cacheFile))
      {
         if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            _context.GetTracer().LogVerbose("Skip save data tree to a file.");
      }
      else
      {
         if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            _context.GetTracer().LogVerboseFormat("Save the data tree to the file '{0}'.", cacheFile);

         try
         {
            // The per-user data folder may not exist on first run, so it is created before the
            // cache file is written.
            string dataDir = Path.GetDirectoryName(cacheFile);
            if (!string.IsNullOrEmpty(dataDir) && !_context.GetFileSystem().DirectoryExists(dataDir))
               _context.GetFileSystem().CreateDirectory(dataDir);

            tree.SaveFile(cacheFile);
         }
         catch (Exception err)
         {
            if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Error)
               _context.GetTracer().LogErrorFormat("Failed to save the data tree to file '{0}': {1} ({2}).", cacheFile, err.Message, err.GetType().Name);
         }
      }

      if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
         _context.GetTracer().LogVerbose("Finish merge manifest files.");

      if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
         _context.GetTracer().LogVerboseFormat("{0} of {1} plugins' manifest files successfully merged.", mnfCount, totalMnfCount);

      return tree;
   }

   /// <summary>
   /// Returns the "*.plugin" files in dir itself, not in subdirectories, or null after logging a
   /// warning if the search throws.
   /// </summary>
   private IList<string> FindManifestFiles(string dir)
   {
      try
      {
         IList<string> mnfFileNames = _context.GetFileSystem().GetFiles(dir, "*" + DefaultPluginManifestExt, SearchOption.TopDirectoryOnly);
         return mnfFileNames;
      }
      catch (Exception err)
      {
         if (_context.GetTracer() != null && _context.GetTracer().Level >= Devart.Foundation.TraceLevel.Warning)
            _context.GetTracer().LogWarningFormat("Failed to search for plugin manifest files in the directory '{0}': {1} ({2})", dir, err.Message, err.GetType().Name);

         return null;
      }
   }

   /// <summary>
   /// Requires the top-level "plugins" node to have exactly one child: none or several raise
   /// InvalidDataException, which LoadFromManifests turns into "not a valid plugin manifest". The
   /// child is parsed by PluginManager.ParsePluginNode.
   /// </summary>
   private string GetPluginManifestUri(DataTree tree, out bool isOld)
   {
      if (tree == null)
         throw new ArgumentNullException("tree");

      IDataNode pluginsNode;
      if (!tree.TryGetNode(null, "plugins", out pluginsNode))
         throw new InvalidDataException(string.Format("The node '{0}' is not found.", "plugins"));

      if (pluginsNode.Nodes == null || pluginsNode.Nodes.Count == 0)
         throw new InvalidDataException(string.Format("The node '{0}' has no a plugin sub-node.", "plugins"));

      if (pluginsNode.Nodes.Count != 1)
         throw new InvalidDataException(string.Format("The node '{0}' has more than one sub-node.", "plugins"));

      IDataNode pluginNode = pluginsNode.Nodes[0];
      PluginDescriptor pp = PluginManager.ParsePluginNode(_context.GetTracer(), pluginNode);

      // isOld carries the descriptor's IsDefault flag.
      isOld = pp.IsDefault;
      return pp.Name;
   }

   /// <summary>
   /// Recursively sets owner on every item of node and all its descendants. DataItem.Write keeps
   /// the owner as the "pm:owner" attribute, so it also survives a round trip through the cache.
   /// </summary>
   private void PutAuthorshipData(DataNode node, string owner)
   {
      IList<IDataItem> items = node.Items;
      if (items != null && items.Count > 0)
      {
         for (int i = 0; i < items.Count; i++)
            ((DataItem)items[i]).SetOwner(owner);
      }

      IList<IDataNode> nodes = node.Children;
      if (nodes != null && nodes.Count > 0)
      {
         for (int i = 0; i < nodes.Count; i++)
            PutAuthorshipData((DataNode)nodes[i], owner);
      }
   }

   private bool CheckLicense(string uri, bool isNew)
   {
      return isNew;
   }
}
