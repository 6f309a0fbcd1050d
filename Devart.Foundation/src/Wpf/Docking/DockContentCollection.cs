using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Devart.Wpf.Docking
{
    /// <summary>
    /// Represents a collection of docking content objects that can be individually accessed by index.
    /// Provides operations to add, remove and find items in a collection.
    /// </summary>
    /// <remarks>
    /// <see cref="DockContentCollection"/> contains the set of <see cref="DockContent"/> objects associated with a <see cref="DockControl"/>.
    /// </remarks>
    public sealed class DockContentCollection : ReadOnlyObservableCollection<DockContent>, IList
    {
        #region Fields

        /// <summary>
        /// Can be null, and then Add, Remove and Insert change the items without telling any owner.
        /// </summary>
        private DockControl m_DockControl;

        #endregion

        #region .+Constructors

        #region -DockContentCollection()

        /// <summary>
        /// Builds a collection with no owner, so the public IList.Add always throws
        /// NotSupportedException on it.
        /// </summary>
        internal DockContentCollection()
            : this(null)
        {
        }


        #endregion

        #region -DockContentCollection(DockControl)

        internal DockContentCollection(DockControl dockControl)
            : base(new ObservableCollection<DockContent>())
        {
            m_DockControl = dockControl;
        }


        #endregion

        #endregion


        #region .Methods

        #region -Add(Object)

        /// <summary>
        /// This IList.Add lets a designer or XAML parser fill the collection. At run time it throws
        /// once the control is loaded; before loading, and in the designer, it adds the item.
        /// </summary>
        public int Add(object value)
        {
            // only works in design mode
            if (DockControl == null)
                throw new NotSupportedException();
            if (!DesignerProperties.GetIsInDesignMode(DockControl) && DockControl.IsLoaded)
                throw new NotSupportedException();
            // only works before control loaded
            if (DockControl.IsLoaded)
                return -1;
            // ensure value is a DockContent
            DockContent dc = value as DockContent;
            // Duplicates are rejected as well as non-DockContent values, so each content appears
            // at most once.
            if (dc == null || Contains(dc))
                throw new ArgumentException("Invalid value to add. Value must be a DockContent instance.", "value");
            // add dc
            Add(dc);
            // return index of dc
            return Items.Count - 1;
        }


        #endregion

        #region -Add(int, DockContent)

        internal void Add(int index, DockContent dc)
        {
            // The item is inserted before the owner is told, so the handler already sees it in the
            // collection.
            Items.Insert(index, dc);
            if (DockControl != null)
                DockControl.OnDockContentsItemAdded(dc);
        }


        #endregion

        #region -Add(DockContent)

        internal void Add(DockContent dc)
        {
            // add
            Add(Count, dc);
        }


        #endregion

        #region -Remove(DockContent)

        internal void Remove(DockContent dc)
        {
            // The owner is told even when dc was not in the list, since the result of Items.Remove
            // is ignored.
            Items.Remove(dc);
            if (DockControl != null)
                DockControl.OnDockContentsItemRemoved(dc);
        }


        #endregion

        #region -Clear()

        /// <summary>
        /// Throws outside design mode; in the designer the call leaves the items unchanged.
        /// </summary>
        void IList.Clear()
        {
            // only works in design mode
            if (!DesignerProperties.GetIsInDesignMode(m_DockControl))
                throw new NotSupportedException();
        }


        #endregion

        #endregion


        #region .Properties

        #region -DockControl

        private DockControl DockControl
        {
            get { return m_DockControl; }
        }


        #endregion

        #region -IsFixedSize

        /// <summary>
        /// Reported as false together with IsReadOnly below, so XAML and designers treat the
        /// collection as writable and call IList.Add, even though the base type is read-only.
        /// </summary>
        bool IList.IsFixedSize
        {
            get { return false; }
        }


        #endregion

        #region -IsReadOnly

        bool IList.IsReadOnly
        {
            get { return false; }
        }


        #endregion

        #endregion
    }
}
