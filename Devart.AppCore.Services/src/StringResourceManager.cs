/*
 * Specializes the base manager for strings read with ResourceManager.GetString. It offers three
 * lookups that differ only in how a missing string is handled: throwing, returning a caller
 * default, or returning the key.
 */
using System;
using System.Globalization;
using System.Resources;
using Devart.AppCore.Contracts;
using Devart.AppCore.Services;
using Devart.Foundation;

internal sealed class StringResourceManager : ResourceManagerBase<string>, IStringResourceManager
{
  #region Construction

  internal StringResourceManager(ITracer tracer)
    : base(tracer, "String Resource Manager", "StringSet", "/Resources/Strings")
  { }

  #endregion

  #region IStringResourceManager Members

  public string Get(string setID, string name)
  {
    return GetResource(setID, name, true);
  }

  public string GetOrDefault(string setID, string name, string defaultString)
  {
    string str = GetResource(setID, name, false);

    if (str == null)
      str = defaultString;

    return str;
  }

  /// <summary>
  /// Hides the base method. A null or empty result falls back to the key itself, so an unknown
  /// 'App.Errors.Title' returns 'App.Errors.Title'.
  /// </summary>
  public new string GetByKey(string fullName)
  {
    string resource = base.GetByKey(fullName);

    if (string.IsNullOrEmpty(resource))
      resource = fullName;

    return resource;
  }

  protected override string LoadValue(ResourceManager resources, string name, CultureInfo culture)
  {
    return resources.GetString(name, culture);
  }

  #endregion
}
