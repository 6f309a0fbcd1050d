using System;
using Devart.AppCore.Contracts;
using Devart.AppCore.Services;

namespace Devart.AppCore.Wpf {
    /// <summary>
    /// Provides a simple container for an <see cref="IDocumentEditorFactory"/> instance.
    /// </summary>
    internal sealed class EditorFactoryHolder {
        /// <summary>
        /// Holds either a factory instance, or a plugin ID from which the factory is resolved
        /// lazily. Only one of the two constructors is used for each holder.
        /// </summary>
        private string _factoryID;
        private string _pluginID;
        private IDocumentEditorFactory _factory;
        private IServiceManager _serviceManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorFactoryHolder"/> class with the specified factory identifier and the editor factory interface.
        /// </summary>
        /// <param name="factoryID">The factory identifier.</param>
        /// <param name="factory">The <see cref="IDocumentEditorFactory"/> interface.</param>
        /// <param name="serviceManager">The service manager.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="factoryID"/> is <see langword="null"/> or empty.</para>
        /// <para>-or-</para>
        /// <para><paramref name="factory"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="serviceManager"/> is <see langword="null"/>.</para> 
        /// </exception>
        public EditorFactoryHolder(string factoryID, IDocumentEditorFactory factory, IServiceManager serviceManager) {
            // The service manager is required by both constructors, although this one stores a
            // factory that is already resolved.
            if (serviceManager == null) {
                throw new ArgumentNullException("serviceManager");
            }
            if (string.IsNullOrEmpty(factoryID)) {
                throw new ArgumentNullException("factoryID");
            }
            if (factory == null) {
                throw new ArgumentNullException("factory");
            }
            _factoryID = factoryID;
            _factory = factory;
            _serviceManager = serviceManager;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorFactoryHolder"/> class with the specified factory identifier and the plugin identifier.
        /// </summary>
        /// <param name="factoryID">The factory identifier.</param>
        /// <param name="pluginID">The plugin identifier.</param>
        /// <param name="serviceManager">The service manager.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="factoryID"/> is <see langword="null"/> or empty.</para>
        /// <para>-or-</para>
        /// <para><paramref name="pluginID"/> is <see langword="null"/> or empty.</para>
        /// <para>-or-</para>
        /// <para><paramref name="serviceManager"/> is <see langword="null"/>.</para> 
        /// </exception>
        public EditorFactoryHolder(string factoryID, string pluginID, IServiceManager serviceManager) {
            if (serviceManager == null) {
                throw new ArgumentNullException("serviceManager");
            }
            if (string.IsNullOrEmpty(factoryID)) {
                throw new ArgumentNullException("factoryID");
            }
            if (string.IsNullOrEmpty(pluginID)) {
                throw new ArgumentNullException("pluginID");
            }
            // The factory stays null until the Factory getter first asks the service manager for
            // the plugin's IDocumentEditorFactory.
            _factoryID = factoryID;
            _pluginID = pluginID;
            _serviceManager = serviceManager;
        }

        #region Properties

        /// <summary>
        /// Gets the editor factory identifier.
        /// </summary>
        /// <value>
        /// A string that represents the editor factory identifier.
        /// </value>
        public string FactoryID {
            get { return _factoryID; }
        }

        /// <summary>
        /// Gets the <see cref="IDocumentEditorFactory"/> interface.
        /// </summary>
        /// <value>An <see cref="IDocumentEditorFactory"/> interface.</value>
        public IDocumentEditorFactory Factory {
            // Resolves and caches the factory on first access. If the plugin service returns null,
            // nothing is cached and the next access tries again.
            get {
                if (_factory == null) {
                    if (_serviceManager == null) {
                        throw new InvalidOperationException("The service manager is not initialized.");
                    }
                    _factory = _serviceManager.GetPluginService<IDocumentEditorFactory>(_pluginID);
                }
                return _factory;
            }
        }

        #endregion
    }
}
