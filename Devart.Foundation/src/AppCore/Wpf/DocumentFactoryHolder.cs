/*
 * Keeps a document factory under a string ID, either supplied directly or fetched later from a
 * plugin through the service manager. The first constructor stores a ready factory. The second
 * stores only the plugin ID, and GetInstance looks the factory up on demand and caches it.
 */
namespace Devart.AppCore.Wpf
{
	using System;
	using Devart.AppCore.Contracts;

	/// <summary>
	/// Represents a document factory information.
	/// </summary>
	internal sealed class DocumentFactoryHolder
	{
		#region Fields (4)

		private string _factoryID;
		private IDocumentFactory _factory;
		private string _pluginID;
		private IServiceManager _sm;

		#endregion Fields

		#region Constructors (2)

		public DocumentFactoryHolder(string factoryID, IDocumentFactory factory, IServiceManager serviceManager)
		{
			if (serviceManager == null)
				throw new ArgumentNullException("serviceManager");

			// An empty ID is rejected as well as a null one, and both cases throw
			// ArgumentNullException.
			if (string.IsNullOrEmpty(factoryID))
				throw new ArgumentNullException("factoryID");

			if (factory == null)
				throw new ArgumentNullException("factory");

			_sm = serviceManager;
			_factoryID = factoryID;
			_factory = factory;
		}

		public DocumentFactoryHolder(string factoryID, string pluginID, IServiceManager serviceManager)
		{
			if (serviceManager == null)
				throw new ArgumentNullException("serviceManager");

			if (string.IsNullOrEmpty(factoryID))
				throw new ArgumentNullException("factoryID");

			if (string.IsNullOrEmpty(pluginID))
				throw new ArgumentNullException("pluginID");

			_sm = serviceManager;
			_factoryID = factoryID;
			_pluginID = pluginID;
		}

		#endregion Constructors

		#region Methods (1)

		public IDocumentFactory GetInstance()
		{
			// Once the lookup returns a factory, it is cached and later calls skip the service
			// manager; if the lookup returns null, the next call asks again.
			if (_factory == null)
			{
				if (_sm == null)
					throw new InvalidOperationException("The service manager is not initialized.");

				_factory = _sm.GetPluginService<IDocumentFactory>(_pluginID);
			}

			return _factory;
		}

		#endregion Methods

		#region Properties (1)

		public string FactoryID
		{
			get { return _factoryID; }
		}

		#endregion Properties
	}
}
