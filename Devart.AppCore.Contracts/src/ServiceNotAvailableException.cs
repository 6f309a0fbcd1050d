/*
 * Thrown when a requested service type is unavailable; the message names the type by its
 * assembly-qualified name, and ServiceType keeps the type itself.
 */
using System;

public sealed class ServiceNotAvailableException : Exception
{
  private static string GetExceptionMessage(Type serviceType)
  {
    return string.Format("The service of type '{0}' is not available.", serviceType.AssemblyQualifiedName);
  }


  public readonly Type ServiceType;

  public ServiceNotAvailableException(Type serviceType)
    : base(GetExceptionMessage(serviceType))
  {
    this.ServiceType = serviceType;
  }
}
