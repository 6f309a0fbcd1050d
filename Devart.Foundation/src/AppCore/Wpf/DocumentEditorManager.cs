using System;
using System.Collections.Generic;
using System.Diagnostics;
using Devart.AppCore.Contracts;
using Devart.AppCore.Services;
using Devart.Foundation;

namespace Devart.AppCore.Wpf {
    /// <summary>
    /// Provides the base implementation of an editor manager.
    /// </summary>
    internal sealed class DocumentEditorManager : IDocumentEditorManager, IDisposable {

        /// <summary>
        /// Resolved on first use by the DocumentManager property, not in the constructor, so the
        /// document manager may be registered after this object is created.
        /// </summary>
        private IDocumentManager _documentManager;
        private IServiceProvider _serviceProvider;
        private ITracer _tracer;
        private IServiceManager _serviceManager;
        private Dictionary<string, EditorFactoryHolder> _factories = new Dictionary<string, EditorFactoryHolder>();
        private Dictionary<string, IDocumentEditorInfo> _editors = new Dictionary<string, IDocumentEditorInfo>();
        private List<IDocumentEditorSelector> _documentEditorSelectors = new List<IDocumentEditorSelector>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentEditorManager"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider object.</param>
        public DocumentEditorManager(IServiceProvider serviceProvider) {
            if (serviceProvider == null) {
                throw new ArgumentNullException("serviceProvider");
            }
            _serviceProvider = serviceProvider;
            _tracer = serviceProvider.GetService<ITracer>();
            // The service manager is requested as required here, because every EditorFactoryHolder
            // created below rejects a null one.
            _serviceManager = serviceProvider.GetService<IServiceManager>(true);
        }

        /// <summary>
        /// Throws InvalidOperationException when the provider has no IDocumentManager. Once found,
        /// the instance is cached until Dispose.
        /// </summary>
        private IDocumentManager DocumentManager {
            get {
                if (_documentManager == null) {
                    _documentManager = _serviceProvider.GetService(typeof(IDocumentManager)) as IDocumentManager;
                    if (_documentManager == null) {
                        throw new InvalidOperationException("The document manager is not initialized.");
                    }
                }
                return _documentManager;
            }
        }

        #region IDataInitialization members

        /// <summary>
        /// Initializes an object with the specified data tree.
        /// </summary>
        /// <param name="dataTree">The data tree object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataTree"/> is <see langword="null"/>.</exception>
        public void Initialize(IDataTree dataTree) {
            if (dataTree == null) {
                throw new ArgumentNullException("dataTree");
            }
            //
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose) {
                _tracer.LogVerbose("Initialize the editor manager.");
            }
            IDataNode editorsNode;
            // A tree without an "Editors" node only logs a debug message, and nothing is
            // registered.
            if (dataTree.TryGetNode(null, "Editors", out editorsNode)) {
                // Groups the generated document types by plugin ID, so each plugin gets one
                // document factory that covers all of its editors.
                Dictionary<string, List<string>> documentTypesByFactory = new Dictionary<string, List<string>>();
                // The type and factory registration methods exist only on the concrete
                // DocumentManager. With any other implementation, editors are still registered but
                // file types are not.
                DocumentManager documentManager = this.DocumentManager as DocumentManager;
                IList<IDataItem> items = editorsNode.Items;
                if (items != null && items.Count > 0) {
                    for (int i = 0; i < items.Count; i++) {
                        IDataItem item = items[i];
                        // Item and value names are matched without regard to case. Unknown items
                        // and unknown value names are logged and skipped.
                        if (string.Equals(item.Name, "Editor", StringComparison.OrdinalIgnoreCase)) {
                            // Read a data item
                            string editorID = null, extension = null, icon = null;
                            foreach (string valueName in item.ValueNames) {
                                if (string.Equals(valueName, "id", StringComparison.OrdinalIgnoreCase)) {
                                    editorID = item.GetValue(valueName);
                                }
                                else if (string.Equals(valueName, "extension", StringComparison.OrdinalIgnoreCase)) {
                                    extension = item.GetValue(valueName);
                                }
                                else if (string.Equals(valueName, "icon", StringComparison.OrdinalIgnoreCase)) {
                                    icon = item.GetValue(valueName);
                                }
                                else {
                                    // Unknown
                                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Warning) {
                                        _tracer.LogWarningFormat("A data item '{0}' has unknown value name '{1}' (Owner:{2}).", item.Name, valueName, item.Owner);
                                    }
                                }
                            }
                            //
                            if (string.IsNullOrEmpty(editorID)) {
                                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error) {
                                    _tracer.LogErrorFormat("A data item '{0}' must have 'ID' value (Owner:{1}).", item.Name, item.Owner);
                                }
                            }
                            else if (string.IsNullOrEmpty(extension)) {
                                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error) {
                                    _tracer.LogErrorFormat("A data item '{0}' must have 'Extension' value (Owner:{1}).", item.Name, item.Owner);
                                }
                            }
                            else if (_editors.ContainsKey(editorID)) {
                                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error) {
                                    _tracer.LogErrorFormat("The editor with ID '{0}' is already registered.", editorID);
                                }
                            }
                            else {
                                // Create a default editor factory
                                string pluginID = item.Owner;
                                // All editors declared by the same plugin share one editor
                                // factory, which is created the first time that plugin appears.
                                // For example, plugin "P" with editors "A" and "B" gives one
                                // factory "GenericEditorFactory-P" and document types
                                // "GenericDocumentType-A" and "GenericDocumentType-B".
                                string factoryID = "GenericEditorFactory-" + pluginID;
                                string documentType = "GenericDocumentType-" + editorID;
                                if (!_factories.ContainsKey(factoryID)) {
                                    _factories.Add(factoryID, new EditorFactoryHolder(factoryID, pluginID, _serviceManager));
                                }
                                // Register an editor
                                _editors.Add(editorID, new DocumentEditorInfo(editorID, factoryID, null, icon, null, null, _serviceProvider.GetService<IStringResourceManager>(true)));
                                // Register a document editor selector
                                _documentEditorSelectors.Add(new GenericDocumentEditorSelector(documentType, editorID));
                                // Register a document type and a document factory
                                if (documentManager != null) {
                                    // The extension is normalized to start with a dot. For
                                    // example, "sql" becomes ".sql", and the detector pattern
                                    // becomes @".*\.sql$", in which the backslash escapes the dot.
                                    if (extension[0] != '.') {
                                        extension = "." + extension;
                                    }
                                    documentManager.RegisterTypeDetector(new GenericDocumentTypeDetector(documentType, @".*\" + extension + "$", true));
                                    //
                                    List<string> documentTypes;
                                    if (!documentTypesByFactory.TryGetValue(pluginID, out documentTypes)) {
                                        documentTypesByFactory.Add(pluginID, documentTypes = new List<string>());
                                    }
                                    documentTypes.Add(documentType);
                                }
                                else {
                                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Warning) {
                                       _tracer.LogWarningFormat("The document manager has unknown implementation. A document type and factory will not be registered for editor '{0}'.", editorID);
                                    }
                                }
                            }
                        }
                        else {
                            // Unknown
                            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Warning) {
                                _tracer.LogWarningFormat("Unknown data item with type '{0}' (Owner:{1}).", item.Name, item.Owner);
                            }
                        }
                    }
                }
                //
                if (documentManager != null) {
                    // Runs after the loop, so each plugin's factory is registered with its full
                    // list of document types. A factory ID that is already registered is left
                    // unchanged, and its list is not extended.
                    foreach (KeyValuePair<string, List<string>> pair in documentTypesByFactory) {
                        string pluginID = pair.Key;
                        List<string> documentTypes = pair.Value;
                        // Register a factory
                        string factoryID = "GenericDocumentFactory-" + pluginID;
                        if (!documentManager.HasFactory(factoryID)) {
                            documentManager.RegisterFactory(factoryID, pluginID, documentTypes);
                        }
                    }
                }
                else {
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Warning) {
                        _tracer.LogWarning("The document manager has unknown implementation. All factories will not be registered.");
                    }
                }
            }
            else {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose) {
                    _tracer.LogVerbose("The 'Editors' node does not exist in the data tree.");
                }
            }
            //
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose) {
                _tracer.LogVerbose("The editor manager initialized.");
            }
        }

        #endregion

        #region Registration methods

        /// <summary>
        /// Registers the specified document editor selector.
        /// </summary>
        /// <param name="selector">The document editor selector to register.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="selector"/> is <see langword="null"/>.</para>
        /// </exception>
        internal void RegisterDocumentEditorSelector(IDocumentEditorSelector selector) {
            if (selector == null) {
                throw new ArgumentNullException("selector");
            }
            // Duplicate selectors are not checked. A selector added twice contributes its editors
            // twice to QueryEditors.
            _documentEditorSelectors.Add(selector);
        }

        /// <summary>
        /// Registers the specified editor factory.
        /// </summary>
        /// <param name="factoryID">The editor factory identifier to associate with the specified factory.</param>
        /// <param name="factory">The editor factory to register.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="factoryID"/> is <see langword="null"/> or empty.</para>
        /// <para>-or-</para>
        /// <para><paramref name="factory"/> is <see langword="null"/>.</para></exception>
        /// <exception cref="ArgumentException">
        /// <para>An editor factory with the same ID already exists.</para>
        /// </exception>
        internal void RegisterEditorFactory(string factoryID, IDocumentEditorFactory factory) {
            if (string.IsNullOrEmpty(factoryID)) {
                throw new ArgumentNullException("factoryID");
            }
            if (factory == null) {
                throw new ArgumentNullException("factory");
            }
            if (_factories.ContainsKey(factoryID)) {
                throw new ArgumentException(string.Format("The editor factory '{0}' is already registered.", factoryID), "factoryID");
            }
            // Wraps a factory instance that already exists, so the holder never has to resolve it
            // from a plugin.
            _factories.Add(factoryID, new EditorFactoryHolder(factoryID, factory, _serviceManager));
        }

        /// <summary>
        /// Registers the specified editor factory.
        /// </summary>
        /// <param name="factoryID">The editor factory identifier to associate with the specified factory.</param>
        /// <param name="pluginID">The plugin identifier to associate with the specified factory.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="factoryID"/> is <see langword="null"/> or an empty.</para>
        /// <para>-or-</para>
        /// <para><paramref name="pluginID"/> is <see langword="null"/> or an empty.</para>
        /// </exception>
        internal void RegisterEditorFactory(string factoryID, string pluginID) {
            if (string.IsNullOrEmpty(factoryID)) {
                throw new ArgumentNullException("factoryID");
            }
            if (string.IsNullOrEmpty(pluginID)) {
                throw new ArgumentNullException("pluginID");
            }
            if (_factories.ContainsKey(factoryID)) {
                throw new ArgumentException(string.Format("The editor factory '{0}' is already registered.", factoryID), "factoryID");
            }
            // The factory is resolved from the plugin only on first access to
            // EditorFactoryHolder.Factory.
            _factories.Add(factoryID, new EditorFactoryHolder(factoryID, pluginID, _serviceManager));
        }

        /// <summary>
        /// Registers the specified editor information.
        /// </summary>
        /// <param name="factoryID">The editor factory identifier to associate with the specified editor.</param>
        /// <param name="editorID">An editor identifier.</param>
        /// <param name="displayName">An editor display name.</param>
        /// <param name="iconResourceName">An editor icon.</param>
        /// <param name="description">An editor description.</param>
        /// <param name="helpTopic">An editor help topic identifier.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="factoryID"/> is <see langword="null"/> or empty.</para>
        /// <para>-or-</para>
        /// <para><paramref name="editorID"/> is <see langword="null"/> or empty.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>The editor factory with the specified name does not exists.</para>
        /// <para>-or-</para>
        /// <para>An editor with the same name already exists.</para>
        /// </exception>
        internal void RegisterEditorInfo(string factoryID, string editorID, string displayName, string iconResourceName, string description, string helpTopic) {
            if (string.IsNullOrEmpty(factoryID)) {
                throw new ArgumentNullException("factoryID");
            }
            if (string.IsNullOrEmpty(editorID)) {
                throw new ArgumentNullException("editorID");
            }
            // The factory must be registered before its editors, which keeps every editor's
            // FactoryID resolvable through GetEditorFactory.
            if (!_factories.ContainsKey(factoryID)) {
                throw new ArgumentException(string.Format("The editor factory '{0}' must be registered.", factoryID), "factoryID");
            }
            if (_editors.ContainsKey(editorID)) {
                throw new ArgumentException(string.Format("The editor '{0}' is already registered.", editorID), "editorID");
            }
            _editors.Add(editorID, new DocumentEditorInfo(editorID, factoryID, displayName, iconResourceName, description, helpTopic, _serviceProvider.GetService<IStringResourceManager>(true)));
        }
        
        #endregion

        #region IDocumentEditorManager members

        IList<EditorInfo> IDocumentEditorManager.QueryEditors(string documentType, string documentMoniker) {
            return QueryEditors(documentType, documentMoniker);
        }

        public IList<EditorInfo> QueryEditors(string documentType, string documentMoniker) {
            // Either argument may be empty but not both. Each selector decides which of the two it
            // uses.
            if (string.IsNullOrEmpty(documentType) && string.IsNullOrEmpty(documentMoniker)) {
                throw new ArgumentNullException("documentType & documentMoniker");
            }
            List<EditorInfo> editors = new List<EditorInfo>();
            // Results from all selectors are concatenated, so one editor can appear more than once
            // if several selectors return it.
            for (int i = 0; i < _documentEditorSelectors.Count; i++) {
                IDocumentEditorSelector selector = _documentEditorSelectors[i];
                IList<EditorInfo> queryEditors = selector.QueryEditors(documentType, documentMoniker);
                if (queryEditors != null && queryEditors.Count > 0) {
                    editors.AddRange(queryEditors);
                }
            }
            // Sorts by descending Priority. List.Sort is unstable, so the order of editors with
            // equal priority is not fixed.
            editors.Sort(CompareEditors);
            return editors;
        }

        /// <summary>
        /// Gets information about the specified editor factory.
        /// </summary>
        /// <param name="factoryID">The factory identifier.</param>
        /// <returns>An <see cref="IDocumentEditorFactory"/> interface.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="factoryID"/> is <see langword="null"/>or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// An editor factory with the specified identifier is not registered.
        /// </exception>
        public IDocumentEditorFactory GetEditorFactory(string factoryID) {
            if (string.IsNullOrEmpty(factoryID)) {
                throw new ArgumentNullException("factoryID");
            }
            EditorFactoryHolder holder;
            if (!_factories.TryGetValue(factoryID, out holder)) {
                throw new ArgumentException(string.Format("The editor factory '{0}' is not registered.", factoryID), "factoryID");
            }
            return holder.Factory;
        }

        /// <summary>
        /// Throws the same exceptions as GetEditorInfo and GetEditorFactory when the editor or its
        /// factory is not registered.
        /// </summary>
        public IDocumentEditorFactory GetEditorFactoryByEditor(string editorID) {
            IDocumentEditorInfo editorInfo = GetEditorInfo(editorID);
            return GetEditorFactory(editorInfo.FactoryID);
        }

        /// <summary>
        /// Gets information about the specified editor.
        /// </summary>
        /// <param name="editorID">An editor identifier.</param>
        /// <returns>An <see cref="IDocumentEditorInfo"/> interface.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="editorID"/> is <see langword="null"/> or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The editor is not registered.
        /// </exception>
        public IDocumentEditorInfo GetEditorInfo(string editorID) {
            if (string.IsNullOrEmpty(editorID)) {
                throw new ArgumentNullException("editorID");
            }
            IDocumentEditorInfo result;
            if (!_editors.TryGetValue(editorID, out result)) {
                throw new ArgumentException(string.Format("The editor '{0}' is not registered.", editorID), "editorID");
            }
            return result;
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// For internal usage.
        /// </summary>
        public void Dispose() {
            // Only drops references; the registered editors, factories and selectors are kept.
            // After this, a first access to DocumentManager throws NullReferenceException.
            _tracer = null;
            _serviceProvider = null;
            _documentManager = null;
            _serviceManager = null;
        }

        #endregion
        
        /// <summary>
        /// Priorities are negated so that higher ones sort first. For example, priorities 1, 5 and
        /// 3 come out as 5, 3, 1.
        /// </summary>
        private static int CompareEditors(EditorInfo x, EditorInfo y) {
            return -x.Priority.CompareTo(y.Priority);
        }
    }
}
