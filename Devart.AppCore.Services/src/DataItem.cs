/*
 * Holds one named entry of a data-tree node: string values stored under lower-cased names, so
 * lookups ignore case, plus the owner, which is the plugin that supplied the item. Read builds an
 * item from an XML element, taking values from its attributes without a namespace and from the
 * text of its child elements. Write emits every value as an attribute, so child-element values
 * become attributes in the cache file. Clone gives DataNode merges an independent copy.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Devart.AppCore.Contracts;

internal class DataItem : IDataItem
{
   private string _name;
   private string _owner;
   /// <summary>
   /// Keys are always stored lower-cased, by Read and by callers going through TryGetValue.
   /// </summary>
   private Dictionary<string, string> _vals;

   internal DataItem()
   {
      _vals = new Dictionary<string, string>();
   }

   private DataItem(DataItem source)
   {
      _name = source._name;
      _owner = source._owner;
      // The dictionary is copied so that adding values to the clone does not change the source.
      _vals = new Dictionary<string, string>(source._vals);
   }

   #region IDataItem interface

   public string Name
   {
      get { return _name; }
   }

   string IDataItem.Name
   {
      get { return this.Name; }
   }

   public string Owner
   {
      get { return _owner; }
   }

   internal void SetOwner(string owner)
   {
      _owner = owner;
   }

   public ICollection<string> AttributeNames
   {
      get { return _vals.Keys; }
   }

   ICollection<string> IDataItem.ValueNames
   {
      get { return this.AttributeNames; }
   }

   /// <summary>
   /// Throws ArgumentException when the name is missing; use GetValueOrDefault or TryGetValue when
   /// absence is expected.
   /// </summary>
   public string GetValue(string valName)
   {
      string val = null;
      if (!TryGetValue(valName, out val))
         throw new ArgumentException(string.Format("Can't find value '{0}'.", valName));

      return val;
   }

   string IDataItem.GetValue(string valName)
   {
      return this.GetValue(valName);
   }

   /// <summary>
   /// The default is returned only for a missing name; a null or empty name still throws from
   /// TryGetValue.
   /// </summary>
   public string GetValueOrDefault(string valName, string defaultVal)
   {
      string val;
      if (!this.TryGetValue(valName, out val))
         val = defaultVal;

      return val;
   }

   public bool TryGetValue(string valName, out string val)
   {
      if (string.IsNullOrEmpty(valName))
         throw new ArgumentNullException("name");

      // The name is lower-cased to match the stored keys; for example, "Title" and "TITLE" both
      // find "title".
      return _vals.TryGetValue(valName.ToLowerInvariant(), out val);
   }

   #endregion

   #region Methods

   internal DataItem Clone()
   {
      DataItem clone = new DataItem(this);
      return clone;
   }

   #endregion

   #region Methods for internal usage only

   /// <summary>
   /// Expects the reader on the item's start element and leaves it on the item's end tag, or on the
   /// element itself when it is empty. For example, &lt;Item
   /// a="1"&gt;&lt;b&gt;2&lt;/b&gt;&lt;/Item&gt; gives the values a=1 and b=2.
   /// </summary>
   internal static DataItem Read(XmlReader xr)
   {
      DataItem item = new DataItem();

      //
      // Имя элемента.
      //

      item._name = xr.Name;

      //
      // Атрибуты элемента.
      //

      if (xr.HasAttributes)
      {
         // Owner is read from the namespaced attribute; only attributes without a namespace, so
         // neither owner nor xmlns declarations, are copied into the values.
         item._owner = xr.GetAttribute("owner", DataTree.XmlNamespace);

         for (int i = 0; i < xr.AttributeCount; i++)
         {
            xr.MoveToAttribute(i);
            // Attributes in a namespace, such as pm:owner and xmlns declarations, are left out of
            // the values.
            if (string.IsNullOrEmpty(xr.NamespaceURI))
               item._vals[xr.Name.ToLowerInvariant()] = xr.Value;
         }

         // The reader is moved back from the last attribute so that IsEmptyElement and Read below
         // work on the element.
         xr.MoveToElement();
      }

      //
      // Имеет ли элемент значение.
      //

      if (!xr.IsEmptyElement)
      {
         // curLevel counts open child elements, so the loop stops only at the item's own end tag
         // and not at a nested one with the same name.
         int curLevel = 0;
         string lastName = null;
         while (xr.Read())
         {
            // Встретили конец элемента.

            if (xr.NodeType == XmlNodeType.EndElement)
            {
               // The name comparison ignores case, matching how names are looked up elsewhere.
               if (curLevel == 0 && string.Equals(item.Name, xr.LocalName, StringComparison.OrdinalIgnoreCase))
                  break; // Это ссылка на собственные закрываюший тэг!

               curLevel--;
            }

            // Встретили начало дочернего значения.

            else if (xr.NodeType == XmlNodeType.Element)
            {
               lastName = xr.LocalName.ToLowerInvariant();

               curLevel++;
            }

            // Встретили значение у соответствующего элемента.

            else if (xr.NodeType == XmlNodeType.Text && lastName != null)
            {
               // Text that comes before any child element names no value and is skipped.
               item._vals[lastName] = xr.Value;
            }
         }
      }

      //
      // Вернуть результат:
      //

      return item;
   }

   internal void Write(XmlWriter xw)
   {
      //
      // Имя элемента:
      //

      xw.WriteStartElement(_name);

      //
      // Атрибуты:
      //

      if (!string.IsNullOrEmpty(_owner))
         xw.WriteAttributeString(DataTree.ManifestPrefix, "owner", null, _owner);

      // Keys are written as attribute names exactly as stored, that is lower-cased.
      foreach (KeyValuePair<string, string> pair in _vals)
         xw.WriteAttributeString(pair.Key, pair.Value);

      xw.WriteEndElement();
   }

   #endregion
}
