using System;

using Devart.Foundation;
using Devart.AppCore.Contracts;

/// <summary>
/// Releases the core in the reverse order of loading: services, then plugins, then strings, then
/// the data tree, then the tracer.
/// </summary>
internal sealed class CoreUnloader
{
   internal void Unload(ApplicationCore context, UnloadParams unloadParams)
   {
      try
      {
         if (context.Tracer != null && context.Tracer.Level >= Severity.Diagnostic)
            context.Tracer.Diagnostic("Unload the core.");

         CheckUnloadParams(unloadParams);

         //
         // В обратном загрузке порядке:
         //

         if (context.Tracer != null && context.Tracer.Level >= Severity.Diagnostic)
            context.Tracer.Diagnostic("Unload service manager.");

         ((ServiceManager)context.ServiceManager).Shutdown();
         context.ServiceManager = null;

         if (context.Tracer != null && context.Tracer.Level >= Severity.Diagnostic)
            context.Tracer.Diagnostic("Unload plugin manager.");

         ((PluginManager)context.PluginManager).Terminate();
         context.PluginManager = null;

         if (context.Tracer != null && context.Tracer.Level >= Severity.Diagnostic)
            context.Tracer.Diagnostic("Dispose SR manager.");

         ((StringResourceManager)context.StringResourceManager).Dispose();
         context.StringResourceManager = null;

         if (context.Tracer != null && context.Tracer.Level >= Severity.Diagnostic)
            context.Tracer.Diagnostic("Release data tree.");

         context.DataTree = null;

         if (context.Tracer != null && context.Tracer.Level >= Severity.Verbose)
            context.Tracer.Verbose("Application ended.");

         // The tracer is cleared last, so every earlier step can still log.
         context.Tracer = null;
      }
      catch (Exception err)
      {
         // If the tracer was already cleared, the failure is rethrown without being logged.
         if (context.Tracer != null)
            context.Tracer.TraceCriticalException("Failed to unload the core.", err);

         throw;
      }
   }

   private void CheckUnloadParams(UnloadParams unloadParams)
   {
   }
}
