using System;
using System.Collections.Generic;
using System.Reflection;
using Devart.AppCore;

namespace Devart.Common
{
  /// <summary>
  /// Marks a property of an <see cref="OptionsBase"/> set as an option and gives its default value.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class OptionDefaultValueAttribute : Attribute
  {
    public object Value { get; set; }
  }

  /// <summary>
  /// An option set whose options are the writable public properties of the derived class that carry
  /// <see cref="OptionDefaultValueAttribute"/>: the option manager reads the values from those
  /// properties and stores the values it loads into them.
  /// </summary>
  public abstract class OptionsBase : OptionSet
  {
    private Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>(StringComparer.Ordinal);

    protected OptionsBase()
    {
      foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
      {
        OptionDefaultValueAttribute attribute = (OptionDefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(OptionDefaultValueAttribute));
        if (attribute == null || !property.CanWrite)
          continue;
        AddProperty(property.Name, property.PropertyType, attribute.Value, null);
        properties.Add(property.Name, property);
      }
    }

    public override bool TryGetValue<T>(string name, out T value)
    {
      PropertyInfo property;
      if (name != null && properties.TryGetValue(name, out property))
        base.SetInternalValue(name, property.GetValue(this, null));
      return base.TryGetValue<T>(name, out value);
    }

    public override void SetInternalValue(string name, object value)
    {
      base.SetInternalValue(name, value);
      PropertyInfo property;
      object stored;
      if (name != null && properties.TryGetValue(name, out property) && base.TryGetValue<object>(name, out stored))
        property.SetValue(this, stored, null);
    }
  }
}
