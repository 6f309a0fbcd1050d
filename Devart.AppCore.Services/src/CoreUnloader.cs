/*
 * Tears down the services that ApplicationCoreLoader put on the context, in reverse order of
 * loading: the service manager is shut down, the plugin manager terminated, the string resource
 * manager disposed and the data tree released. The tracer is cleared last so every step can still
 * log. If a step throws, the rest are skipped and the error is logged as critical and rethrown.
 * The option manager, exception service and file system are left on the context.
 */
using System;

using Devart.Foundation;
using Devart.AppCore.Contracts;

internal sealed class CoreUnloader
{
   internal void Unload(CoreServiceProvider context, UnloadParams unloadParams)
   {
      try
      {
         if (context.GetTracer() != null && context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            context.GetTracer().LogVerbose("Unload the core.");

         CheckUnloadParams(unloadParams);

         //
         // В обратном загрузке порядке:
         //

         if (context.GetTracer() != null && context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            context.GetTracer().LogVerbose("Unload service manager.");

         ((ServiceManager)context.GetServiceManager()).Shutdown();
         // Each manager is removed from the context right after it is shut down, so later steps
         // cannot reach it.
         context.SetServiceManager(null);

         if (context.GetTracer() != null && context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            context.GetTracer().LogVerbose("Unload plugin manager.");

         ((PluginManager)context.GetPluginManager()).Terminate();
         context.SetPluginManager(null);

         if (context.GetTracer() != null && context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            context.GetTracer().LogVerbose("Dispose SR manager.");

         ((StringResourceManager)context.GetStringResourceManager()).Dispose();
         context.SetStringResourceManager(null);

         if (context.GetTracer() != null && context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            context.GetTracer().LogVerbose("Release data tree.");

         context.SetDataTree(null);

         if (context.GetTracer() != null && context.GetTracer().Level >= Devart.Foundation.TraceLevel.Verbose)
            context.GetTracer().LogVerbose("Application ended.");

         // The tracer is cleared only after the final message; because it is still set during the
         // earlier steps, the catch below can still log their failures.
         context.SetTracer(null);
      }
      catch (Exception err)
      {
         if (context.GetTracer() != null)
            context.GetTracer().TraceCriticalException("Failed to unload the core.", err);

         throw;
      }
   }

   private void CheckUnloadParams(UnloadParams unloadParams)
   {
   }
}
