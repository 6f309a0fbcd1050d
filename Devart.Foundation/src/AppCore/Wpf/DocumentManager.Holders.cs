/*
 * Wraps a document type detector that is either given directly or named by a plugin ID and looked
 * up later. GetDetector returns the given instance, or on its first call asks the service manager
 * for the plugin's detector and keeps it for later calls.
 */
using System;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf {

	internal sealed class DocumentTypeDetectorHolder {

		string pluginID;
		IDocumentTypeDetector detector;
		IServiceManager serviceManager;

		public DocumentTypeDetectorHolder(IDocumentTypeDetector detector, IServiceManager serviceManager) {
			if(serviceManager == null)
				throw new ArgumentNullException("serviceManager");
			if(detector == null)
				throw new ArgumentNullException("detector");
			this.detector = detector;
			this.serviceManager = serviceManager;
		}

		public DocumentTypeDetectorHolder(string pluginID, IServiceManager serviceManager) {
			if(serviceManager == null)
				throw new ArgumentNullException("serviceManager");
			if(String.IsNullOrEmpty(pluginID))
				throw new ArgumentNullException("pluginID");
			this.pluginID = pluginID;
			this.serviceManager = serviceManager;
		}

		/// <summary>
		/// After the first successful lookup the detector field is set, so the service manager is
		/// asked only while the field is still null; a lookup that returns null is tried again on
		/// the next call.
		/// </summary>
		public IDocumentTypeDetector GetDetector() {
			if(detector == null) {
				if(serviceManager == null)
					throw new InvalidOperationException("The service manager is not initialized.");
				detector = serviceManager.GetPluginService<IDocumentTypeDetector>(pluginID);
			}
			return detector;
		}
	}
}
