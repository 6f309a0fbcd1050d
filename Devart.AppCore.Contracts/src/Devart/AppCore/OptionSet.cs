using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Devart.AppCore
{
  /// <summary>
  /// One named, typed option of an option set: its default and its current value. OptionType, when
  /// set, is the TypeConverter that turns the value to and from its stored text.
  /// </summary>
  public sealed class ItemSlot
  {
    internal ItemSlot(string name, Type type, object defaultValue, Type optionType)
    {
      this.Name = name;
      this.Type = type;
      this.DefaultValue = defaultValue;
      this.OptionType = optionType;
      this.Value = defaultValue;
    }

    public string Name { get; private set; }
    public Type Type { get; private set; }
    public Type OptionType { get; private set; }
    public object DefaultValue { get; private set; }
    public object Value { get; set; }

    internal TypeConverter GetConverter()
    {
      if (this.OptionType != null && typeof(TypeConverter).IsAssignableFrom(this.OptionType))
        return (TypeConverter)Activator.CreateInstance(this.OptionType);
      return TypeDescriptor.GetConverter(this.Type);
    }
  }

  /// <summary>
  /// A set of named options kept by the option manager. Values are stored in the option's type and
  /// read back as any type they convert to; the option manager stores them as text.
  /// </summary>
  public class OptionSet : ICloneable
  {
    private Dictionary<string, ItemSlot> slots = new Dictionary<string, ItemSlot>(StringComparer.Ordinal);
    private List<string> names = new List<string>();

    /// <summary>
    /// The option names in the order they were added.
    /// </summary>
    public IEnumerable<string> InternalNames
    {
      get { return this.names; }
    }

    /// <summary>
    /// A circular set keeps its values packed in slot order, so a merge also clears the slots the
    /// source leaves empty.
    /// </summary>
    protected virtual bool IsCircular
    {
      get { return false; }
    }

    public ItemSlot AddProperty(string name, Type valueType, object defaultValue, Type optionType)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");
      if (valueType == null)
        throw new ArgumentNullException("valueType");

      ItemSlot slot = new ItemSlot(name, valueType, defaultValue, optionType);
      this.slots.Add(name, slot);
      this.names.Add(name);
      return slot;
    }

    public T GetValue<T>(string name)
    {
      T value;
      TryGetValue<T>(name, out value);
      return value;
    }

    public virtual bool TryGetValue<T>(string name, out T value)
    {
      value = default(T);
      ItemSlot slot;
      if (name == null || !this.slots.TryGetValue(name, out slot))
        return false;
      value = ConvertTo<T>(slot, slot.Value);
      return true;
    }

    public T GetDefaultValue<T>(string name)
    {
      ItemSlot slot;
      if (name == null || !this.slots.TryGetValue(name, out slot))
        return default(T);
      return ConvertTo<T>(slot, slot.DefaultValue);
    }

    /// <summary>
    /// Stores a value converted to the option's type; throws when it does not convert.
    /// </summary>
    public void SetValue(string name, object value)
    {
      ItemSlot slot = GetSlot(name);
      object result = null;
      if (!ConvertOptionValue(slot, value, ref result))
        throw new ArgumentException(string.Format("The value cannot be converted to type '{0}'.", slot.Type.FullName), "value");
      slot.Value = result;
    }

    /// <summary>
    /// Compares two values of the option: true when they are equal, so storing the new value would
    /// change nothing.
    /// </summary>
    public bool SetValue(string name, object oldValue, object newValue)
    {
      ItemSlot slot = GetSlot(name);
      object oldConverted = null, newConverted = null;
      if (!ConvertOptionValue(slot, oldValue, ref oldConverted))
        oldConverted = oldValue;
      if (!ConvertOptionValue(slot, newValue, ref newConverted))
        newConverted = newValue;
      return object.Equals(oldConverted, newConverted);
    }

    /// <summary>
    /// Stores a value (for example text read from the option file) when it converts to the
    /// option's type; an unknown name or a value that does not convert is ignored.
    /// </summary>
    public virtual void SetInternalValue(string name, object value)
    {
      ItemSlot slot;
      if (name == null || !this.slots.TryGetValue(name, out slot))
        return;
      object result = null;
      if (ConvertOptionValue(slot, value, ref result))
        slot.Value = result;
    }

    public void ResetValues()
    {
      foreach (ItemSlot slot in this.slots.Values)
        slot.Value = slot.DefaultValue;
    }

    /// <summary>
    /// Copies this set's values into the target set's options of the same names.
    /// </summary>
    public void Merge(OptionSet target)
    {
      if (target == null)
        throw new ArgumentNullException("target");

      foreach (ItemSlot targetSlot in target.slots.Values)
      {
        ItemSlot slot;
        if (this.slots.TryGetValue(targetSlot.Name, out slot))
          target.SetInternalValue(targetSlot.Name, slot.Value);
        else if (target.IsCircular)
          targetSlot.Value = targetSlot.DefaultValue;
      }
    }

    public object Clone()
    {
      OptionSet copy = CreateCopy();
      this.Merge(copy);
      return copy;
    }

    /// <summary>
    /// Creates a set with the same options as this one; Clone then copies the values into it.
    /// </summary>
    protected virtual OptionSet CreateCopy()
    {
      OptionSet copy = (OptionSet)MemberwiseClone();
      copy.slots = new Dictionary<string, ItemSlot>(StringComparer.Ordinal);
      copy.names = new List<string>();
      foreach (string name in this.names)
      {
        ItemSlot slot = this.slots[name];
        copy.AddProperty(name, slot.Type, slot.DefaultValue, slot.OptionType);
      }
      return copy;
    }

    /// <summary>
    /// Converts a value to the option's type. Returns false when it cannot be converted.
    /// </summary>
    protected bool ConvertOptionValue(ItemSlot slot, object value, ref object result)
    {
      if (value == null)
      {
        if (slot.Type.IsValueType)
          return false;
        result = null;
        return true;
      }
      if (slot.Type.IsInstanceOfType(value))
      {
        result = value;
        return true;
      }
      try
      {
        TypeConverter converter = slot.GetConverter();
        if (value is string && converter != null && converter.CanConvertFrom(typeof(string)))
        {
          if (((string)value).Length == 0 && slot.Type.IsValueType)
            return false;
          result = converter.ConvertFromInvariantString((string)value);
          return true;
        }
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(slot.Type))
        {
          result = Convert.ChangeType(value, slot.Type, CultureInfo.InvariantCulture);
          return true;
        }
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// Tells whether a stored value matches the item being removed from a list of values.
    /// </summary>
    protected virtual bool OnBeforeRemoveItem(ItemSlot slot, object storedValue, object item)
    {
      return object.Equals(storedValue, item);
    }

    private ItemSlot GetSlot(string name)
    {
      ItemSlot slot;
      if (name == null || !this.slots.TryGetValue(name, out slot))
        throw new ArgumentException(string.Format("The option '{0}' does not exist.", name), "name");
      return slot;
    }

    private static T ConvertTo<T>(ItemSlot slot, object value)
    {
      if (value == null)
        return default(T);
      if (value is T)
        return (T)value;
      if (typeof(T) == typeof(string))
        return (T)(object)slot.GetConverter().ConvertToInvariantString(value);
      return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
  }
}
