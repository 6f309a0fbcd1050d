/*
 * Tracks which documents are held open by lock holders and keeps registries of document factories
 * and type detectors. Each lock holder may hold only one document, while a document may have many
 * holders, and its lock count is the number of its holders. On the first lock the manager
 * subscribes to the document's NameChanged. On the last unlock it unsubscribes, forgets the
 * document and disposes it. Lock state is changed under lockObject, and the lock and unlock events
 * are raised after that lock is released. Factories are looked up by ID, or by document type
 * through typeMap.
 */
using System;
using System.Collections.Generic;
using Devart.AppCore.Contracts;
using Devart.Foundation;
using System.Runtime.CompilerServices;

namespace Devart.AppCore.Wpf {
	internal sealed partial class DocumentManager : IDocumentManager {

		// Fields

		private object lockObject = new object();
		private ITracer tracer;
		private IServiceManager serviceManager;
		/// <summary>
		/// One entry per document that currently has at least one holder, matched by reference; an
		/// entry is removed when its last holder unlocks.
		/// </summary>
		private List<RunningDocument> runningDocuments = new List<RunningDocument>();
		/// <summary>
		/// Maps each holder to the single document it locks, which is how LockDocument rejects a
		/// second lock by the same holder.
		/// </summary>
		private Dictionary<IDocumentLockHolder, IDocument> lockHolders = new Dictionary<IDocumentLockHolder, IDocument>();
		private Dictionary<string, DocumentFactoryHolder> factories = new Dictionary<string, DocumentFactoryHolder>();
		/// <summary>
		/// Each document type maps to the factory holders registered for it, in registration order;
		/// a holder is listed under every type it supports.
		/// </summary>
		private Dictionary<string, List<DocumentFactoryHolder>> typeMap = new Dictionary<string, List<DocumentFactoryHolder>>();
		private List<DocumentTypeDetectorHolder> typeDetectors = new List<DocumentTypeDetectorHolder>();

		// Constructors

		public DocumentManager(ITracer tracer, IServiceManager serviceManager) {
			this.tracer = tracer;
			this.serviceManager = serviceManager;
		}

		// Methods

		public void Initialize(IDataTree configuration) {
			if(configuration == null)
				throw new ArgumentNullException("dataTree");
			if(tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				tracer.LogVerbose("The document manager initialized.");
		}

		/// <summary>
		/// Searches by reference. With create false it returns null when the document is not
		/// tracked, and with create true it appends a new entry. Callers in this file call it while
		/// holding lockObject.
		/// </summary>
		private RunningDocument GetRunningDocument(IDocument document, bool create) {
			if(document == null)
				throw new ArgumentNullException("document");
			for(int i=0; i<runningDocuments.Count; i++) {
				RunningDocument runningDocument = runningDocuments[i];
				if(runningDocument.Document == document)
					return runningDocument;
			}
			RunningDocument result = null;
			if(create) {
				result = new RunningDocument(document);
				runningDocuments.Add(result);
			}
			return result;
		}

		/// <summary>
		/// Subscribed only on the first lock and removed on the last unlock, so the manager holds
		/// at most one handler per document; removing with a new delegate works because delegates
		/// compare equal by target and method.
		/// </summary>
		private void AttachToEvents(RunningDocument runningDocument) {
			runningDocument.Document.NameChanged += new DocumentNameChangedHandler(CallDocumentNameChanged);
		}

		private void DetachFromEvents(RunningDocument runningDocument) {
			IDocument document = runningDocument.Document;
			document.NameChanged -= new DocumentNameChangedHandler(CallDocumentNameChanged);
		}

		private void CallDocumentNameChanged(IDocument document, string oldName, string newName) {
			if(DocumentNameChanged != null)
				DocumentNameChanged.Invoke(document, oldName, newName);
		}

		/// <summary>
		/// Only IFileDocument instances get a comparer; any other document throws
		/// NotSupportedException, and GetDocument lets that exception propagate.
		/// </summary>
		private IMonikerEqualityComparer GetMonikerEqualityComparer(IDocument document) {
			if(document == null)
				throw new ArgumentNullException("document");
			IFileDocument fileDocument = document as IFileDocument;
			if(fileDocument != null)
				return FilePathEqualityComparer.Instance;
			throw new NotSupportedException("Non-file documents are not yet supported.");
		}

		internal void RegisterTypeDetector(IDocumentTypeDetector detector) {
			if(detector == null)
				throw new ArgumentNullException("detector");
			typeDetectors.Add(new DocumentTypeDetectorHolder(detector, serviceManager));
		}

		/// <summary>
		/// All arguments and every type name are checked before any state changes, so a rejected
		/// call leaves factories and typeMap untouched. For example, types {"sql","txt"} add the
		/// one holder to both lists.
		/// </summary>
		internal void RegisterFactory(string factoryID, IDocumentFactory factory, IList<string> supportedTypes) {
			if(String.IsNullOrEmpty(factoryID))
				throw new ArgumentNullException("factoryID");
			if(factory == null)
				throw new ArgumentNullException("factory");
			if(supportedTypes == null)
				throw new ArgumentNullException("supportedTypes");
			if(supportedTypes.Count == 0)
				throw new ArgumentException("The factory must support at least one document type.");
			DocumentFactoryHolder holder;
			if(factories.TryGetValue(factoryID, out holder))
				throw new InvalidOperationException(String.Format("The document factory with ID '{0}' is already registered.", factoryID));
			for(int i=0; i<supportedTypes.Count; i++) {
				if(String.IsNullOrEmpty(supportedTypes[i]))
					throw new ArgumentException("A document type cannot be null or empty.", "supportedTypes");
			}
			holder = new DocumentFactoryHolder(factoryID, factory, serviceManager);
			factories.Add(factoryID, holder);
			for(int i=0; i<supportedTypes.Count; i++) {
				string type = supportedTypes[i];
				List<DocumentFactoryHolder> holders;
				if(!typeMap.TryGetValue(type, out holders))
				{
					holders = new List<DocumentFactoryHolder>();
					typeMap.Add(type, holders);
				}
				holders.Add(holder);
			}
		}

		/// <summary>
		/// Same registration as the other overload, except that the holder is built from a plugin
		/// ID instead of a factory instance.
		/// </summary>
		internal void RegisterFactory(string factoryID, string pluginID, IList<string> supportedTypes) {
			if(String.IsNullOrEmpty(factoryID))
				throw new ArgumentNullException("factoryID");
			if(String.IsNullOrEmpty(pluginID))
				throw new ArgumentNullException("pluginID");
			if(supportedTypes == null)
				throw new ArgumentNullException("supportedTypes");
			if(supportedTypes.Count == 0)
				throw new ArgumentException("The factory must support at least one document type.");
			DocumentFactoryHolder holder;
			if(factories.TryGetValue(factoryID, out holder))
				throw new InvalidOperationException(String.Format("The document factory with ID '{0}' is already registered.", factoryID));
			for(int i=0; i<supportedTypes.Count; i++) {
				if(String.IsNullOrEmpty(supportedTypes[i]))
					throw new ArgumentException("A document type cannot be null or empty.", "supportedTypes");
			}
			holder = new DocumentFactoryHolder(factoryID, pluginID, serviceManager);
			factories.Add(factoryID, holder);
			for(int i=0; i<supportedTypes.Count; i++) {
				string type = supportedTypes[i];
				List<DocumentFactoryHolder> holders;
				if(!typeMap.TryGetValue(type, out holders)) {
					holders = new List<DocumentFactoryHolder>();
					typeMap.Add(type, holders);
				}
				holders.Add(holder);
			}
		}

		internal bool HasFactory(string factoryID) {
			if(String.IsNullOrEmpty(factoryID))
				throw new ArgumentNullException("factoryID");
			return factories.ContainsKey(factoryID);
		}

		/// <summary>
		/// Exceptions from Dispose are swallowed, so a failing Dispose in UnlockDocument's finally
		/// block does not stop the remaining cleanup or replace an exception thrown by an event
		/// handler.
		/// </summary>
		private static void DisposeObject(object obj) {
			IDisposable disposable = (obj as IDisposable);
			if(disposable != null) {
				try {
					disposable.Dispose();
				} catch {
				}
			}
		}

		// IDocumentManager

		public IList<string> GetDocumentTypes(string moniker) {
			if(String.IsNullOrEmpty(moniker))
				throw new ArgumentNullException("moniker");
			// Merges every detector's answer in registration order, keeping the first occurrence
			// and skipping null or empty answers; detector A {"sql","txt"} and B {"txt","xml"}
			// give {"sql","txt","xml"}. With no detectors the list is empty.
			List<string> result = new List<string>();
			for(int i=0; i<typeDetectors.Count; i++) {
				IDocumentTypeDetector detector = typeDetectors[i].GetDetector();
				IList<string> detectedTypes = detector.DetectDocumentTypes(moniker);
				if(detectedTypes != null && detectedTypes.Count > 0) {
					for(int j=0; j<detectedTypes.Count; j++) {
						string documentType = detectedTypes[j];
						if(!result.Contains(documentType))
							result.Add(documentType);
					}
				}
			}
			return result;
		}

		IList<string> IDocumentManager.GetDocumentTypes(string moniker) {
			return GetDocumentTypes(moniker);
		}

		public IList<string> GetAvailableFactories(string documentType) {
			if(String.IsNullOrEmpty(documentType))
				throw new ArgumentNullException("documentType");
			List<DocumentFactoryHolder> holders;
			// An unknown type gives null, not an empty list.
			if(!typeMap.TryGetValue(documentType, out holders))
				return null;
			List<string> result = new List<string>();
			for(int i=0; i<holders.Count; i++)
				result.Add(holders[i].FactoryID);
			return result;
		}

		IList<string> IDocumentManager.GetAvailableFactories(string documentType) {
			return GetAvailableFactories(documentType);
		}

		public IDocumentFactory GetFactory(string factoryID) {
			if(String.IsNullOrEmpty(factoryID))
				throw new ArgumentNullException("factoryID");
			DocumentFactoryHolder holder;
			// An unknown ID throws instead of returning null.
			if(!factories.TryGetValue(factoryID, out holder))
				throw new ArgumentException(String.Format("The document factory '{0}' is not registered.", factoryID));
			return holder.GetInstance();
		}

		IDocumentFactory IDocumentManager.GetFactory(string factoryID) {
			return GetFactory(factoryID);
		}

		public IList<IDocument> HeldDocuments {
			get {
				lock(lockObject) {
					// The list is a snapshot copy, so later locks and unlocks do not change it.
					List<IDocument> documents = new List<IDocument>(runningDocuments.Count);
					for(int i=0; i<runningDocuments.Count; i++)
						documents.Add(runningDocuments[i].Document);
					return documents;
				}
			}
		}

		/// <summary>
		/// The same holder locking the same document twice is rejected, as is one holder locking a
		/// second document. The returned lock count is captured inside the lock and then passed to
		/// DocumentLockAcquired.
		/// </summary>
		public void LockDocument(IDocument document, IDocumentLockHolder lockHolder) {
			if(document == null)
				throw new ArgumentNullException("document");
			if(lockHolder == null)
				throw new ArgumentNullException("lockHolder");
			if(String.IsNullOrEmpty(document.Moniker))
				throw new InvalidOperationException("The document moniker cannot be null or empty.");
			int lockCount;
			lock(lockObject) {
				IDocument lockedDocument;
				if(lockHolders.TryGetValue(lockHolder, out lockedDocument)) {
					if(lockedDocument == document)
						throw new InvalidOperationException("The document is already locked by the given lock holder.");
					else
						throw new InvalidOperationException("The lock holder is not allowed to hold multiple documents simultaneously.");
				}
				// GetDocument takes lockObject again, which C# lock allows on the same thread.
				// Matching uses the comparer, so for non-new file documents "C:\a.sql" and
				// "c:\A.SQL" are the same moniker, and a different instance with it is rejected.
				IDocument sameMonikerDocument = GetDocument(document.Moniker);
				if(sameMonikerDocument != null && sameMonikerDocument != document)
					throw new InvalidOperationException(String.Format("An another instance of a document is locked with the same moniker '{0}'.", document.Moniker));
				RunningDocument runningDocument = GetRunningDocument(document, true);
				runningDocument.Holders.Add(lockHolder);
				lockCount = runningDocument.Holders.Count;
				lockHolders.Add(lockHolder, document);
				if(tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					tracer.LogVerboseFormat("A document of type '{0}' with moniker '{1}' is locked by a lock holder of type '{2}'. Total lock count is {3}.", document.GetType().FullName, document.Moniker, lockHolder.GetType().FullName, lockCount);
				if(lockCount == 1)
					AttachToEvents(runningDocument);
			}
			// Raised after leaving the lock, so handlers run without lockObject held.
			if(DocumentLockAcquired != null)
				DocumentLockAcquired.Invoke(document, lockHolder, lockCount);
		}

		public void UnlockDocument(IDocumentLockHolder lockHolder) {
			if(lockHolder == null)
				throw new ArgumentNullException("lockHolder");
			int lockCount;
			IDocument document;
			RunningDocument runningDocument;
			lock(lockObject) {
				if(!lockHolders.TryGetValue(lockHolder, out document))
					throw new ArgumentException("The given lock holder does not hold any document.", "lockHolder");
				// The entry exists, because every holder in lockHolders was added together with
				// its running document.
				runningDocument = GetRunningDocument(document, false);
				runningDocument.Holders.Remove(lockHolder);
				lockCount = runningDocument.Holders.Count;
				lockHolders.Remove(lockHolder);
				if(tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					tracer.LogVerboseFormat("A document of type '{0}' with moniker '{1}' is unlocked by a lock holder of type '{2}'. Total lock count is {3}.", document.GetType().FullName, document.Moniker, lockHolder.GetType().FullName, lockCount);
				// After the last holder goes, GetDocument and HeldDocuments no longer see the
				// document.
				if(lockCount == 0) {
					runningDocuments.Remove(runningDocument);
					DetachFromEvents(runningDocument);
				}
			}
			// Disposal follows DocumentLockReleased, so handlers still see an undisposed document.
			// The finally block still disposes the holder, and the document when no holders
			// remain, even if a handler throws.
			try {
				if(DocumentLockReleased != null)
					DocumentLockReleased.Invoke(document, lockHolder, lockCount);
			}
			finally {
				DisposeObject(lockHolder);
				if(lockCount == 0)
					DisposeObject(document);
			}
		}

		/// <summary>
		/// Only documents with at least one holder are searched, and the first match in
		/// runningDocuments order is returned.
		/// </summary>
		public IDocument GetDocument(string moniker) {
			if(String.IsNullOrEmpty(moniker))
				throw new ArgumentNullException("moniker");
			lock(lockObject) {
				for(int i=0; i<runningDocuments.Count; i++) {
					IDocument document = runningDocuments[i].Document;
					IMonikerEqualityComparer comparer = GetMonikerEqualityComparer(document);
					// The title is passed, but FilePathEqualityComparer compares only the
					// monikers.
					if(comparer.AreEqual(document, document.Name, document.Moniker, moniker))
						return document;
				}
			}
			return null;
		}

		IDocument IDocumentManager.GetDocument(string moniker) {
			return GetDocument(moniker);
		}

		/// <summary>
		/// Returns null when the document has no holders; otherwise it returns a copy of the holder
		/// list.
		/// </summary>
		public IList<IDocumentLockHolder> GetLockHolders(IDocument document) {
			if(document == null)
				throw new ArgumentNullException("document");
			lock(lockObject) {
				RunningDocument runningDocument = GetRunningDocument(document, false);
				if(runningDocument == null)
					return null;
				return new List<IDocumentLockHolder>(runningDocument.Holders);
			}
		}

		IList<IDocumentLockHolder> IDocumentManager.GetLockHolders(IDocument document) {
			return GetLockHolders(document);
		}

		public event DocumentLockedHandler DocumentLockAcquired;

		public event DocumentUnlockedHandler DocumentLockReleased;

		public event DocumentRenamedHandler DocumentNameChanged;

		/// <summary>
		/// The explicit interface event forwards to the public one, so subscribers added through
		/// either share one invocation list.
		/// </summary>
		event DocumentRenamedHandler IDocumentManager.DocumentNameChanged {
			add {
				DocumentNameChanged += value;
			}
			remove {
				DocumentNameChanged -= value;
			}
		}
	}
}
