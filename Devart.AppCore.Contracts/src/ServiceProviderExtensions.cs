/*
 * Adds typed lookups, optionally throwing, on top of IServiceProvider.GetService; both generic
 * overloads route through ResolveService.
 */
using System;

public static class ServiceProviderExtensions
{
  /// <summary>
  /// A null type throws ArgumentNullException when throwException is set and returns null
  /// otherwise; a null service becomes ServiceNotAvailableException only when throwException is
  /// set.
  /// </summary>
  public static object ResolveService(this IServiceProvider serviceProvider, Type serviceType, bool throwException)
  {
    if (serviceType == null)
    {
      if (throwException)
        throw new ArgumentNullException("throwException");
      else
        return null;
    }

    object service = serviceProvider.GetService(serviceType);
    if (service == null)
    {
      if (throwException)
        throw new ServiceNotAvailableException(serviceType);
    }

    return service;
  }


  public static T GetService<T>(this IServiceProvider serviceProvider) where T : class
  {
    // A direct cast, so a null result stays null, while a service object not of type T throws
    // InvalidCastException.
    return (T)ResolveService(serviceProvider, typeof(T), false);
  }


  public static T GetService<T>(this IServiceProvider serviceProvider, bool throwException) where T : class
  {
    return (T)ResolveService(serviceProvider, typeof(T), throwException);
  }
}
