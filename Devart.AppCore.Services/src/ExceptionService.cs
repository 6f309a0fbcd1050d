/*
 * Decides what to do with an unexpected exception and carries it out by consulting a list of error
 * information providers. The providers are kept in one list whose front part holds built-in
 * providers, and changes to it are guarded by a lock on that list. The public entry points work on
 * a snapshot copy taken from Providers. HandleException first has ResolveAction pick a resolution
 * and the provider that chose it. Handle then logs through an ITracer obtained from the service
 * provider, shows a message, or sends a report, trying a provider's own handler before the
 * service-wide one. AttachToDomain routes an AppDomain's unhandled exceptions straight into the
 * report path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Devart.AppCore.Contracts;
using Devart.Foundation;

/// <summary>
/// Represents a service for handling unexpected errors.
/// </summary>
internal sealed class ExceptionService : IExceptionService
{
    /// <summary>
    /// May be null; logging then does nothing, because Log throws and swallows its own error.
    /// </summary>
    private IServiceProvider serviceProvider;
    /// <summary>
    /// Service-wide handler, used when the chosen provider is not itself an IExceptionHandler or as
    /// the fallback when a provider's handler fails; the setter rejects null.
    /// </summary>
    private IExceptionHandler exceptionHandler;

    /// <summary>
    /// Providers here also sit at the front of infoProviders and cannot be removed through
    /// RemoveProvider.
    /// </summary>
    private List<IErrorInfoProvider> builtInProviders;
    /// <summary>
    /// Providers are consulted in reverse of this order, so later entries are asked first and
    /// built-ins last. This list is also the lock object for both lists.
    /// </summary>
    private List<IErrorInfoProvider> infoProviders;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExceptionService"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    public ExceptionService(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
        this.exceptionHandler = new DefaultExceptionHandler();

        this.builtInProviders = new List<IErrorInfoProvider>();
        this.infoProviders = new List<IErrorInfoProvider>();
    }

    internal IExceptionHandler ExceptionHandler
    {
        get
        {
            return exceptionHandler;
        }
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(
                    "value", "The exception handler cannot be NULL.");
            }

            exceptionHandler = value;
        }
    }

    /// <summary>
    /// Registers a built-in error information provider ahead of the other providers.
    /// </summary>
    /// <param name="provider">Error information provider.</param>
    internal void AddProvider(IErrorInfoProvider provider)
    {
        if (provider == null)
        {
            throw new ArgumentNullException("provider");
        }

        // The same lock covers builtInProviders, keeping the two lists consistent with each other.
        lock (this.infoProviders)
        {
            if (this.builtInProviders.Contains(provider))
            {
                return;
            }

            // Inserting at the current built-in count keeps built-ins in registration order ahead
            // of all other providers. With [A, X] where A is built-in, adding B gives [A, B, X].
            this.infoProviders.Insert(this.builtInProviders.Count, provider);
            this.builtInProviders.Add(provider);
        }
    }

    /// <summary>
    /// Gets a list of registered error information providers.
    /// </summary>
    /// <value>A list of registered error information providers.</value>
    public IList<IErrorInfoProvider> Providers
    {
        get
        {
            IList<IErrorInfoProvider> list;
            lock (this.infoProviders)
            {
                // Returns a copy, so callers can enumerate it while other threads register or
                // remove providers.
                list = new List<IErrorInfoProvider>(this.infoProviders);
            }

            return list;
        }
    }

    /// <summary>
    /// Registers a new error information provider.
    /// </summary>
    /// <param name="provider">Error information provider.</param>
    public void RegisterProvider(IErrorInfoProvider provider)
    {
        if (provider == null)
        {
            throw new ArgumentNullException("provider");
        }

        lock (this.infoProviders)
        {
            // A provider already in the list, built-in or not, is not added a second time.
            if (!this.infoProviders.Contains(provider))
            {
                this.infoProviders.Add(provider);
            }
        }
    }

    void IExceptionService.AddInfoProvider(
        IErrorInfoProvider provider)
    {
        RegisterProvider(provider);
    }

    /// <summary>
    /// Removes the registered error information provider.
    /// </summary>
    /// <param name="provider">Error information provider.</param>
    public bool RemoveProvider(IErrorInfoProvider provider)
    {
        if (provider == null)
        {
            throw new ArgumentNullException("provider");
        }

        lock (this.infoProviders)
        {
            // A built-in provider cannot be removed; the attempt throws instead of returning
            // false.
            if (this.builtInProviders.Contains(provider))
            {
                throw new InvalidOperationException(
                    "You cannot remove built-in provider.");
            }

            return this.infoProviders.Remove(provider);
        }
    }

    bool IExceptionService.RemoveInfoProvider(
        IErrorInfoProvider provider)
    {
        return RemoveProvider(provider);
    }

    /// <summary>
    /// Handles an unexpected exception.
    /// </summary>
    /// <param name="exception">The exception to handle.</param>
    /// <param name="item">The error item such as an exception source.</param>
    /// <returns>True if the exception was handled; otherwise, false.</returns>
    public bool HandleException(Exception exception, object item)
    {
        if (exception == null)
        {
            throw new ArgumentNullException("ex");
        }

        // One snapshot is used for the whole call, so resolution and handling see the same
        // providers.
        IList<IErrorInfoProvider> providers = Providers;

        // Null means no preferred provider, so ResolveAction consults the list in plain reverse
        // order.
        IErrorInfoProvider provider = null;
        ErrorResolution action =
            ResolveAction(exception, item, providers, ref provider);

        return Handle(action, exception, item, provider, providers);
    }

    /// <summary>
    /// Logs an unexpected exception with additional details.
    /// </summary>
    /// <param name="details">Additional error information being logged.</param>
    /// <param name="exception">The exception to log.</param>
    /// <param name="item">The error item such as an exception source.</param>
    public void LogException(string details, Exception exception, object item)
    {
        if (exception == null)
        {
            throw new ArgumentNullException("ex");
        }

        Log(details, exception, item, Providers);
    }

    /// <summary>
    /// Attaches an unexpected exception service
    /// to the specified application domain.
    /// </summary>
    /// <param name="domain">Application domain object.</param>
    public void AttachToDomain(AppDomain domain)
    {
        if (domain == null)
        {
            throw new ArgumentNullException("domain");
        }

        // DomainUnload removes both subscriptions again when the domain unloads.
        domain.UnhandledException +=
            this.DomainUnhandledException;
        domain.DomainUnload +=
            this.DomainUnload;
    }

    #region Check and Handle an Exception

    internal static ErrorResolution ResolveAction(
        Exception error, 
        object item,
        IList<IErrorInfoProvider> providers,
        ref IErrorInfoProvider provider)
    {
        // Works on a copy, so the reordering below does not touch the caller's list.
        List<IErrorInfoProvider> l = new List<IErrorInfoProvider>(providers);

        // The preferred provider is moved to the end so the backward loop asks it first; the rest
        // follow from last registered to first. For [A, B, C] with A preferred, the order is A, C,
        // B.
        if(provider != null)
        {
            l.Remove(provider);
            l.Add(provider);
        }

        for (int i = l.Count - 1; i >= 0; --i)
        {
            IErrorInfoProvider currentProvider = l[i];
            
            ErrorResolution action = 
                ErrorResolution.Ignore;

            // A provider that throws counts as Ignore, and the search moves on.
            try
            {
                action = currentProvider.GetErrorKind(error, item);
            }
            catch
            { }

            // Any result other than these four, Ignore included, passes the decision to the next
            // provider.
            if (action == ErrorResolution.Terminate ||
                action == ErrorResolution.Log ||
                action == ErrorResolution.CustomHandle ||
                action == ErrorResolution.DisplayMessage)
            {
                provider = currentProvider;
                return action;
            }
        }

        // When no provider decides, the default is to display a message, with no provider
        // returned.
        provider = null;
        return ErrorResolution.DisplayMessage;
    }

    internal static string ResolveMessage(
        Exception exception,
        object item,
        IList<IErrorInfoProvider> providers,
        ref IErrorInfoProvider provider)
    {
        // Uses the same preferred-first, newest-first order as ResolveAction. The first non-empty
        // message wins, and its provider is returned through the ref parameter.
        List<IErrorInfoProvider> l = new List<IErrorInfoProvider>(providers);

        if (provider != null)
        {
            l.Remove(provider);
            l.Add(provider);
        }

        for (int i = l.Count - 1; i >= 0; --i)
        {
            IErrorInfoProvider currentProvider = l[i];

            string message = null;
            try
            {
                message = currentProvider.GetInnerMessage(exception, item);
            }
            catch
            { }

            if (!string.IsNullOrEmpty(message))
            {
                provider = currentProvider;
                return message;
            }
        }
        provider = null;

        // Without a message from any provider, the exception's own Message is used and provider
        // comes back null.
        return exception.Message;
    }

    internal static IProductInfo ResolveProductInfo(
        Exception exception, 
        object item,
        IList<IErrorInfoProvider> providers, 
        ref IErrorInfoProvider currentProvider)
    {
        List<IErrorInfoProvider> l = new List<IErrorInfoProvider>(providers);

        if (currentProvider != null)
        {
            l.Remove(currentProvider);
            l.Add(currentProvider);
        }

        for (int i = l.Count - 1; i >= 0; --i)
        {
            IProductInfo productInfo = null;
            IErrorInfoProvider provider = l[i];

            try
            {
                productInfo = provider.GetProductInfo(
                    exception, item);
            }
            catch
            { }

            // A null result and a thrown exception both mean the provider has no product
            // information. A null overall result makes Handle give up on the display path.
            if (productInfo != null)
            {
                currentProvider = provider;
                return productInfo;
            }
        }

        currentProvider = null;
        return null;
    }

    /// <summary>
    /// Builds only the exception-details section, without product information, from a fresh
    /// snapshot of the providers.
    /// </summary>
    internal string BuildErrorMessage(Exception exception, object item)
    {
        return ErrorReportBuilder.BuildSection(
            ErrorReportKind.ExceptionDetails,
            Providers,
            exception,
            item,
            null);
    }

    private string GetExceptionText(
        Exception exception,
        object item,
        IList<IErrorInfoProvider> infoProviders)
    {
        // Builds the same section as BuildErrorMessage, but from the snapshot the caller already
        // holds.
        return ErrorReportBuilder.BuildSection(
            ErrorReportKind.ExceptionDetails,
            infoProviders,
            exception,
            item,
            null);
    }

    #endregion

    #region Helpers

    private IExceptionHandler GetHandler(IErrorInfoProvider provider)
    {
        // A provider that implements IExceptionHandler handles its own errors; otherwise the
        // service-wide handler is used.
        if (provider != null)
        {
            IExceptionHandler handler = provider as IExceptionHandler;
            if (handler != null)
            {
                return handler;
            }
        }

        return exceptionHandler;
    }

    private void Log(
        string details, 
        Exception exception, 
        object item, 
        IList<IErrorInfoProvider> providers)
    {
        // Every failure while logging, including a missing service provider, is swallowed, so
        // logging never replaces the exception being handled.
        try
        {
            if (serviceProvider == null)
            {
                throw new InvalidOperationException(
                    "The service provider is not defined.");
            }

            ITracer tracer = ServiceProviderExtensions.GetService<ITracer>(serviceProvider, true);
            // Nothing is built or written when no tracer is available or its level is below Error.
            if (tracer == null || tracer.Level < Devart.Foundation.TraceLevel.Error)
            {
                return;
            }

            // Only the exception-details section is logged; if no provider writes one, nothing is
            // logged at all.
            string text = GetExceptionText(exception, item, providers);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (string.IsNullOrEmpty(details))
            {
                details = "An unexpected exception occurred.";
            }

            tracer.LogError(details 
                + Environment.NewLine 
                + text);
        }
        catch
        { }
    }

    private bool Handle(
        ErrorResolution action,
        Exception exception,
        object item,
        IErrorInfoProvider provider,
        IList<IErrorInfoProvider> infoProviders)
    {
        // Returning false tells the caller the exception was not handled here.
        if (action == ErrorResolution.Ignore)
        {
            return false;
        }

        // Terminate reports the exception as handled without logging or showing anything.
        if(action == ErrorResolution.Terminate)
        {
            return true;
        }

        if (action == ErrorResolution.Log)
        {
            Log(null, exception, item, infoProviders);
            return true;
        }

        if (action == ErrorResolution.CustomHandle)
        {
            IErrorInfoProvider currentProvider = provider;
            // The search starts from the provider that chose CustomHandle. If no provider supplies
            // a message, currentProvider comes back null, and the handler is taken from the
            // deciding provider instead.
            string message = ResolveMessage(
                exception, item, 
                infoProviders, 
                ref currentProvider);

            IExceptionHandler currentHandler = GetHandler(
                currentProvider ?? provider);

            bool result = false;
            // A NotSupportedException or any other exception from the handler leaves result false,
            // so the fallback below runs.
            try
            {
                currentHandler.ShowMessage(message, exception, item);
                result = true;
            }
            catch (NotSupportedException)
            { }
            catch
            { }

            // A failed provider handler gets a second try through the service-wide handler. If
            // that throws too, the exception counts as not handled.
            if (!result &&
                !object.ReferenceEquals(currentHandler, this.exceptionHandler))
            {
                try
                {
                    this.exceptionHandler.ShowMessage(
                        message, exception, item);
                }
                catch
                {
                    return false;
                }
            }
            // A failed service-wide handler has no other to fall back to.
            return result || !object.ReferenceEquals(currentHandler, this.exceptionHandler);
        }

        if (action == ErrorResolution.DisplayMessage)
        {
            // The exception is logged before any report is attempted, so it is recorded even when
            // no product information is found.
            Log(null, exception, item, infoProviders);

            IErrorInfoProvider currentProvider = provider;
            IProductInfo productInfo = ResolveProductInfo(
                exception, item, 
                infoProviders, 
                ref currentProvider);

            // Without product information, no report is built or sent and the exception counts as
            // not handled, although it was already logged.
            if (productInfo == null)
            {
                return false;
            }

            IExceptionHandler currentHandler = GetHandler(
                currentProvider ?? provider);

            // The full report with every area is built once and passed to whichever handler ends
            // up sending it.
            string exceptionInfo =
                ErrorReportBuilder.BuildReport(
                    infoProviders, exception, item, productInfo);

            bool result = false;
            try
            {
                currentHandler.SendReport(
                    exceptionInfo, exception, item, 
                    productInfo, infoProviders);

                result = true;
            }
            catch (NotSupportedException)
            { }
            catch
            { }

            // Same fallback as for CustomHandle: a failed provider handler hands the same report
            // to the service-wide handler.
            if (!result &&
                !object.ReferenceEquals(currentHandler, this.exceptionHandler) )
            {
                try
                {
                    this.exceptionHandler.SendReport(
                        exceptionInfo, exception, item,
                        productInfo, infoProviders);
                }
                catch
                {
                    return false;
                }
            }
            // A failed service-wide handler has no other to fall back to.
            return result || !object.ReferenceEquals(currentHandler, this.exceptionHandler);
        }

        throw new ArgumentException(
            "action",
            string.Format(
                "The value '{0}' is not a valid " +
                "action for an unexpected error.",
                action));
    }

    private void DomainUnhandledException(
        object sender, 
        UnhandledExceptionEventArgs e)
    {
        // Exception objects that are not Exception instances are ignored.
        Exception exception = e.ExceptionObject as Exception;
        if (exception != null)
        {
            // Stores e.IsTerminating under the "IsTerminating" key of the exception's Data, where
            // providers and handlers that receive the exception can read it.
            exception.Data["IsTerminating"] = e.IsTerminating;
            // Unhandled domain exceptions skip ResolveAction and always take the log-and-report
            // path. The service itself is passed as the item, there is no preferred provider, and
            // the result is discarded.
            Handle(
                ErrorResolution.DisplayMessage,
                exception,
                this,
                null,
                Providers);
        }
    }

    private void DomainUnload(object sender, EventArgs e)
    {
        // Uses the sender as the domain and detaches both handlers that AttachToDomain added.
        AppDomain domain = (AppDomain)sender;
        domain.UnhandledException -= this.DomainUnhandledException;
        domain.DomainUnload -= this.DomainUnload;
    }

    #endregion
}
