/*
 * Contract for a combo-box popup: a settable owning ComboBox plus a callback for items-source
 * changes.
 */
using System.Windows.Controls;

namespace Devart.DataCompareSql.Document.Editor
{
    public interface IComboPopupControl
    {
        ComboBox Owner
        {
            get;
            set;
        }

        void OnItemsSourceChanged();
    }
}
