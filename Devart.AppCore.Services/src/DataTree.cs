/*
 * Serves as the root "/" of a data tree and loads and saves it as XML through an IFileSystem. The
 * same format is read for a single plugin manifest (root element Plugin) and for the merged cache
 * (root element ManifestCache), both in XmlNamespace. Nodes are read and written by
 * DataNode.ReadNode and WriteNode. GetNode and TryGetNode resolve paths from the root or from a
 * given node.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using Devart.Foundation;
using Devart.AppCore.Contracts;

internal class DataTree : DataNode, IDataTree
{
   // Имена XML элементов и атрибутов.

   internal const string XmlNamespace = "http://schemas.devart.com/appcore/2010/plugins";
   /// <summary>
   /// Prefix bound to XmlNamespace in saved files, under which DataItem writes the owner attribute.
   /// </summary>
   internal const string ManifestPrefix = "pm";
   internal const string RootElement = "ManifestCache";
   internal const string PluginElement = "Plugin";
   internal const string NodeElement = "Node";
   internal const string PathAttribute = "path";

   private IFileSystem _fs;

   internal DataTree(IFileSystem fs) :
      base(null, "/")
   {
      if (fs == null)
         throw new ArgumentNullException("fs");

      _fs = fs;
   }

   #region IDataTree interface

   public void LoadFile(string file)
   {
      // Opens the file for reading while allowing others to read it too.
      using (Stream stream = _fs.OpenFile(file, FileMode.Open, FileAccess.Read, FileShare.Read))
         Load(stream);
   }

   void IDataTree.Load(string file)
   {
      this.LoadFile(file);
   }

   public void Load(Stream stream)
   {
      using (XmlTextReader xr = new XmlTextReader(stream))
      {
         // With no resolver, external resources referenced by the document are not fetched while
         // reading.
         xr.XmlResolver = null;

         // Переходим на начальный элемент XML потока:

         xr.MoveToContent();

         // Проверяем пространство имён:

         if (!string.Equals(xr.NamespaceURI, DataTree.XmlNamespace, StringComparison.Ordinal))
            throw new XmlException(string.Format("The given XML is not conformant to the following specification: {0}", DataTree.XmlNamespace), null, xr.LineNumber, xr.LinePosition);

         // Проверяем наличие корневого или манифестного элементов:

         if (!string.Equals(xr.LocalName, DataTree.PluginElement, StringComparison.OrdinalIgnoreCase) &&
             !string.Equals(xr.LocalName, DataTree.RootElement, StringComparison.OrdinalIgnoreCase))
            throw new XmlException("The given XML is not a valid plugin manifest.", null, xr.LineNumber, xr.LinePosition);

         // Only the top-level Node elements reach this loop, because ReadNode consumes everything
         // up to each element's own end tag; any other top-level element throws.
         while (xr.Read())
         {
            if (xr.NodeType == XmlNodeType.Element)
            {
               if (!string.Equals(xr.LocalName, DataTree.NodeElement, StringComparison.OrdinalIgnoreCase))
                  throw new XmlException(string.Format("Invalid element '{0}'.", xr.LocalName), null, xr.LineNumber, xr.LinePosition);

               ReadNode(xr);
            }
         }
      }
   }

   void IDataTree.Load(Stream stream)
   {
      this.Load(stream);
   }

   public void SaveFile(string file)
   {
      // FileMode.Create replaces any existing cache file.
      using (Stream stream = _fs.OpenFile(file, FileMode.Create, FileAccess.Write, FileShare.Read))
         Save(stream);
   }

   void IDataTree.Save(string file)
   {
      this.SaveFile(file);
   }

   public void Save(Stream stream)
   {
      using (XmlTextWriter xw = new XmlTextWriter(stream, Encoding.UTF8))
      {
         xw.WriteStartDocument();

         xw.WriteStartElement(DataTree.RootElement);
         // The default namespace and the "pm" prefix are both bound to XmlNamespace, so unprefixed
         // Node and item elements read back in that namespace, and pm:owner lands in it too, where
         // DataItem.Read looks for it.
         xw.WriteAttributeString("xmlns", null, null, DataTree.XmlNamespace);
         xw.WriteAttributeString("xmlns", DataTree.ManifestPrefix, null, DataTree.XmlNamespace);

         // Записываем все дочерние узлы:

         base.WriteNode(xw, string.Empty);

         xw.WriteEndElement();
      }
   }

   void IDataTree.Save(Stream stream)
   {
      this.Save(stream);
   }

   public IDataNode GetNode(IDataNode parent, string path)
   {
      if (parent == null)
         return FindNode(path, true);

      return ((DataNode)parent).FindNode(path, true);
   }

   /// <summary>
   /// Unlike GetNode, a missing path yields false and a null node instead of an exception.
   /// </summary>
   public bool TryGetNode(IDataNode parent, string path, out IDataNode diskNode)
   {
      if (parent == null)
         diskNode = FindNode(path, false);
      else
         diskNode = ((DataNode)parent).FindNode(path, false);

      return diskNode != null;
   }

   #endregion
}
