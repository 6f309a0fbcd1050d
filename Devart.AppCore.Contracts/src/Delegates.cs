/*
 * Delegate signatures for the document, plugin, option, service and command events and callbacks
 * used by the contract interfaces.
 */
using System;
using Devart.AppCore.Contracts;

public delegate void DocumentReloadedHandler(IDocument document);

/// <summary>
/// The reason tells at which point of loading the plugin failed.
/// </summary>
public delegate void PluginLoadFailedHandler(string pluginID, PluginLoadFailureReason reason, Exception exc);

public delegate void DocumentMonikerChangedHandler(IDocument document, string oldMoniker, string newMoniker);

/// <summary>
/// cancel is passed by ref, so each handler sees, and may change, the value left by earlier
/// handlers before the raiser reads it.
/// </summary>
public delegate void PluginUnloadingHandler(string pluginID, IPlugin plugin, ref bool cancel);

public delegate void PluginLoadedHandler(string pluginID, IPlugin plugin);

public delegate void PluginUnloadErrorHandler(string pluginID, Exception exc);

public delegate void DocumentDataChangedHandler(IDocument document, object data);

public delegate void PluginUnloadedHandler(string pluginID);

/// <summary>
/// Passed to IServiceManager.RegisterService&lt;T&gt;; receives an id string and returns the
/// created service as object.
/// </summary>
public delegate object ServiceFactory(string id);

public delegate void DocumentSavedHandler(IDocument document);

public delegate void OptionChangedHandler(string setID, string optionID);

public delegate void DocumentRenamedHandler(IDocument document, string oldName, string newName);

/// <summary>
/// Same shape as ICommandTarget.ProcessCommand and UpdateCommand, so a target's methods can be
/// bound to this and to CommandProcessHandler.
/// </summary>
public delegate bool CommandStateHandler(ICommand command, object parameter, object sender);

public delegate void DocumentLockedHandler(IDocument document, IDocumentLockHolder lockHolder, int lockCount);

public delegate void DocumentNameChangedHandler(IDocument document, string oldName, string newName);

public delegate bool CommandProcessHandler(ICommand command, object parameter, object sender);

public delegate void DocumentUnlockedHandler(IDocument document, IDocumentLockHolder lockHolder, int lockCount);

public delegate void ServiceCreatedHandler(string id, object service);

/// <summary>
/// Like PluginUnloadingHandler, cancel is a ref flag shared across handlers, but only the plugin id
/// is passed.
/// </summary>
public delegate void PluginLoadingHandler(string pluginID, ref bool cancel);
