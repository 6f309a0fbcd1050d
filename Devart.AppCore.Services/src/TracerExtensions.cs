/*
 * Writes an exception and its whole InnerException chain as a single error entry, doing nothing
 * when the tracer is null or its level is below Error. Each exception gets its type, message,
 * target site's type and stack trace, indented two spaces deeper per level. For example, an
 * exception with one inner exception gives the header, then four lines indented two spaces and
 * four indented four spaces.
 */
using System;
using System.Text;

using Devart.Foundation;

internal static class TracerExtensions
{
   internal static void TraceCriticalException(this ITracer tracer, string message, Exception exception)
   {
      if (tracer == null || tracer.Level < Devart.Foundation.TraceLevel.Error)
         return;

      StringBuilder sb = new StringBuilder();
      sb.Append("CRITICAL: ").Append(message).AppendLine();
      int level = 0;
      while (exception != null)
      {
         level += 2;
         string prefix = "".PadRight(level);
         sb.Append(prefix).Append("Type: ").Append(exception.GetType().FullName).AppendLine();
         sb.Append(prefix).Append("Message: ").Append(exception.Message).AppendLine();
         // TargetSite is null for an exception that was never thrown, so that line is left out
         // then.
         if (exception.TargetSite != null)
            sb.Append(prefix).Append("Target site: ").Append(exception.TargetSite.ReflectedType.FullName).AppendLine();
         sb.Append(prefix).Append("Stack trace: ").Append(exception.StackTrace).AppendLine();

         exception = exception.InnerException;
      }

      tracer.LogError(sb.ToString());
   }
}
