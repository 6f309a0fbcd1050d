/*
 * Implements a case-insensitive tree of named nodes, each holding an ordered list of child nodes
 * and a list of items. _nodesByIds and _subNodes hold the same children, keyed by lower-cased name
 * for lookup and in insertion order for output, and must always change together. GetOrCreateNode
 * and FindNode resolve slash-separated paths relative to a node. MergeFrom and CopyTo combine
 * manifest trees without sharing objects. ReadNode and WriteNode convert to the XML form used by
 * DataTree.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Devart.AppCore.Contracts;

internal class DataNode : IDataNode
{
   private DataNode _parent;
   private string _name;
   /// <summary>
   /// Built from lower-cased names, for example "/" for the root, "/plugins" for its child and
   /// "/plugins/foo" below that.
   /// </summary>
   private string _path;
   private Dictionary<string, DataNode> _nodesByIds;
   private List<IDataNode> _subNodes;
   /// <summary>
   /// Read-only wrappers over the live lists: callers see later additions but cannot modify the
   /// tree through Children or Items.
   /// </summary>
   private System.Collections.ObjectModel.ReadOnlyCollection<IDataNode> _roNodes;
   private List<IDataItem> _items;
   private System.Collections.ObjectModel.ReadOnlyCollection<IDataItem> _roItems;

   internal DataNode(DataNode parent, string name) :
      this()
   {
      _parent = parent;
      _name = name;

      if (parent != null)
      {
         if (parent._path != "/")
            _path = parent._path + "/" + name.ToLowerInvariant();
         else
            _path = parent._path + name.ToLowerInvariant();
      }
      else
      {
         _path = "/";
      }
   }

   private DataNode()
   {
      _nodesByIds = new Dictionary<string, DataNode>();
      _subNodes = new List<IDataNode>();
      _roNodes = new System.Collections.ObjectModel.ReadOnlyCollection<IDataNode>(_subNodes);
      _items = new List<IDataItem>();
      _roItems = new System.Collections.ObjectModel.ReadOnlyCollection<IDataItem>(_items);
   }

   #region IDataNode interface

   public string Name
   {
      get { return _name; }
   }

   string IDataNode.Name
   {
      get { return this.Name; }
   }

   public string Path
   {
      get { return _path; }
   }

   string IDataNode.Path
   {
      get { return this.Path; }
   }

   public IDataNode Parent
   {
      get { return _parent; }
   }

   IDataNode IDataNode.Parent
   {
      get { return this.Parent; }
   }

   public IList<IDataNode> Children
   {
      get { return _roNodes; }
   }

   IList<IDataNode> IDataNode.Nodes
   {
      get { return this.Children; }
   }

   public IList<IDataItem> Items
   {
      get { return _roItems; }
   }

   IList<IDataItem> IDataNode.Items
   {
      get { return this.Items; }
   }

   #endregion

   #region Methods

   /// <summary>
   /// Appends clones of node's items, even if equal items are already present. Children are matched
   /// by name ignoring case: a match is merged recursively, and a child with no match is
   /// deep-copied in. node itself is never changed or attached.
   /// </summary>
   internal void MergeFrom(DataNode node)
   {
      foreach (DataItem item in node._items)
         _items.Add(item.Clone());

      DataNode pathNode;
      string lowName;

      foreach (DataNode subNode in node._subNodes)
      {
         lowName = subNode._name.ToLowerInvariant();
         if (_nodesByIds.TryGetValue(lowName, out pathNode))
         {
            pathNode.MergeFrom(subNode);
         }
         else
         {
            pathNode = subNode.CopyTo(this);
            _nodesByIds.Add(lowName, pathNode);
            _subNodes.Add(pathNode);
         }
      }
   }

   /// <summary>
   /// Deep copy under newParent: items are cloned, and each child is copied recursively with its
   /// lookup entry rebuilt, so later merges into the copy do not touch the source tree.
   /// </summary>
   internal DataNode CopyTo(DataNode newParent)
   {
      DataNode node = new DataNode();
      node._path = _path;
      node._name = _name;
      node._parent = newParent;

      foreach (DataItem item in _items)
         node._items.Add(item.Clone());

      DataNode subNode;
      foreach (DataNode subNode1 in this._subNodes)
      {
         subNode = subNode1.CopyTo(node);
         node._subNodes.Add(subNode);
         node._nodesByIds.Add(subNode._name.ToLowerInvariant(), subNode);
      }

      return node;
   }

   /// <summary>
   /// Walks each non-empty segment ignoring case; "/" or "//" yields this node. For example,
   /// "plugins/Foo" finds "plugins" and then "foo". On a miss it throws or, when
   /// throwIfPathNotFound is false, returns null, because the failed TryGetValue sets result to
   /// null.
   /// </summary>
   internal DataNode FindNode(string path, bool throwIfPathNotFound)
   {
      if (string.IsNullOrEmpty(path))
         throw new ArgumentNullException("path");

      DataNode result = this;

      //
      // Разделительный символ в имени:
      //

      string[] pathIds = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string pathId in pathIds)
      {
         if (!result._nodesByIds.TryGetValue(pathId.ToLowerInvariant(), out result))
         {
            if (throwIfPathNotFound)
               throw new ArgumentException(string.Format("Node '{0}' is not found.", path));

            break;
         }
      }

      //
      // Вернуть результат:
      //

      return result;
   }

   /// <summary>
   /// Reads one Node element and its content into the node at the element's path, relative to this
   /// node, creating missing nodes. Nested Node elements recurse from that node, and any other
   /// element becomes an item.
   /// </summary>
   protected void ReadNode(XmlTextReader xr)
   {
      //
      // Атрибуты и признак завершения элемента.
      //

      bool lastElemIsEmpty = xr.IsEmptyElement;

      //
      // Путь.
      //

      if (!xr.MoveToAttribute("path"))
         throw new XmlException(string.Format("Element '{0}' has no path attribute.", xr.LocalName), null, xr.LineNumber, xr.LinePosition);

      string path = xr.Value;
      if (string.IsNullOrEmpty(path))
         throw new XmlException(string.Format("Attribute '{0}' is empty.", xr.LocalName), null, xr.LineNumber, xr.LinePosition);

      // The path can span several levels, such as "/plugins/foo", because WriteNode collapses
      // item-less single-child chains into one path.
      DataNode curNode = GetOrCreateNode(path);

      //
      // Если текущий элемент требует закрытия, то предполагается наличие дочерних элементов и их считывание:
      //

      if (!lastElemIsEmpty)
      {
         // The reader is moved back from the path attribute so that Read continues with the
         // element's content.
         xr.MoveToElement();

         while (xr.Read())
         {
            // Встретили конец элемента.

            if (xr.NodeType == XmlNodeType.EndElement &&
                string.Equals(xr.LocalName, DataTree.NodeElement, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(xr.NamespaceURI, DataTree.XmlNamespace, StringComparison.Ordinal))
            {
               // Это правильный закрывающий тэг для <Node path=…> тэга.

               break;
            }

            // Встретили начало дочернего значения.

            if (xr.NodeType == XmlNodeType.Element)
            {
               if (string.Equals(xr.LocalName, DataTree.NodeElement, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(xr.NamespaceURI, DataTree.XmlNamespace, StringComparison.Ordinal))
               {
                  // Это дочерний узел.

                  curNode.ReadNode(xr);
               }
               else
               {
                  // Это свойство узла.

                  curNode._items.Add(DataItem.Read(xr));
               }
            }
         }
      }
   }

   /// <summary>
   /// A node that has no items and exactly one child writes no element of its own; its name is
   /// carried in prevNames to that child. For example, root → plugins → foo, where only foo has
   /// items, gives one &lt;Node path="/plugins/foo"&gt;. The root is always skipped this way and
   /// adds only "/". The children of a written node restart with an empty prefix, so their paths
   /// are relative to it.
   /// </summary>
   protected void WriteNode(XmlWriter xw, string prevNames)
   {
      if ((_items == null || _items.Count == 0) &&
          ((_subNodes != null && _subNodes.Count == 1) || _name == "/"))
      {
         if (_name != "/")
         {
            prevNames += _name;
         }

         prevNames += "/";

         foreach (DataNode node in _subNodes)
            node.WriteNode(xw, prevNames);
      }
      else
      {
         //
         // Добавить путь до текущего узла:
         //

         xw.WriteStartElement(DataTree.NodeElement);
         xw.WriteAttributeString("path", prevNames + _name);

         //
         // Атрибуты:
         //

         foreach (DataItem item in _items)
            item.Write(xw);

         //
         // Дочерние узлы:
         //

         foreach (DataNode subNode in _subNodes)
            subNode.WriteNode(xw, string.Empty); // Выводим без запоминания и учёта предыдущих имён.

         //
         // Завершаем элемент:
         //

         xw.WriteEndElement();
      }
   }

   /// <summary>
   /// Creates any missing segment with its original case as Name, under a lower-cased key. For
   /// example, "Plugins/Foo" on a tree that already has "plugins" reuses that node and adds "Foo"
   /// below it. An empty path throws, and "/" returns this node.
   /// </summary>
   internal DataNode GetOrCreateNode(string path)
   {
      if (string.IsNullOrEmpty(path))
         throw new ArgumentNullException("path");

      DataNode currParent = this;
      DataNode curNode;
      string lowName;

      //
      // Разделительный символ в имени:
      //

      string[] nameIds = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string nameId in nameIds)
      {
         //
         // Найти или создать дочерний узел с указанным именем:
         //

         lowName = nameId.ToLowerInvariant();
         if (!currParent._nodesByIds.TryGetValue(lowName, out curNode))
         {
            curNode = new DataNode(currParent, nameId);
            currParent._nodesByIds.Add(lowName, curNode);
            currParent._subNodes.Add(curNode);
         }

         //
         // Создать иерархическое перечисление узлов:
         //

         currParent = curNode;
      }

      return currParent;
   }

   #endregion
}
