/*
 * Hosts arbitrary UI inside a combo box drop-down by placing the PopupContent element into a
 * Border found in the control template's PART_Popup. Content is accepted only when it implements
 * IComboPopupControl; that object gets this combo as its Owner and is told when ItemsSource
 * changes. Content may be set before or after the template is applied: SetPopupContent does
 * nothing until the popup part is known, and OnApplyTemplate then puts the stored control into the
 * new template's Border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Devart.DataCompareSql.Document.Editor
{
    /// <summary>
    /// Represents the editor control that displays complex UI within dropdown porion of the combo box.
    /// </summary>
    public sealed class CustomPopupCombo : ComboBox
    {
        static CustomPopupCombo()
        {
            // The change callback routes every new value to OnPopupContentChanged, including null,
            // which detaches the current control.
            PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(UIElement), typeof(CustomPopupCombo),
                new FrameworkPropertyMetadata(null, OnPopupContentPropertyChanged));
        }

        private static void OnPopupContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var combo = (CustomPopupCombo)d;
            combo.OnPopupContentChanged(e.NewValue as UIElement);
        }

        /// <summary>
        /// Gets or sets the editor content.
        /// </summary>
        public UIElement PopupContent
        {
            get { return (UIElement)GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        public static readonly DependencyProperty PopupContentProperty;

        private IComboPopupControl control;
        private Popup dropDownPopup;

        /// <summary>
        /// The do apply template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // A UIElement can have only one parent, so the control is detached from the old
            // template's Border before a re-template inserts it into the new one.
            if (dropDownPopup != null && control != null)
            {
                ((Border)((FrameworkElement)control).Parent).Child = null;
            }

            base.OnApplyTemplate();
            // Find the template components
            this.dropDownPopup = (Popup)this.GetTemplateChild("PART_Popup");
            if (control != null)
            {
                SetPopupContent((UIElement)control);
            }
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            if (control != null)
            {
                control.OnItemsSourceChanged();
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        private void SetPopupContent(UIElement content)
        {
            if (dropDownPopup != null)
            {
                // Expects the template shape Popup, then Decorator, then Border; any other shape
                // makes these casts throw.
                Decorator d = (Decorator)dropDownPopup.Child;
                Border b = (Border)d.Child;
                b.Child = content;
            }
        }

        private void OnPopupContentChanged(UIElement content)
        {
            if (control != null)
            {
                control.Owner = null;
                control = null;

                SetPopupContent(null);
            }

            // Content that does not implement IComboPopupControl leaves control null and is never
            // placed in the popup.
            control = content as IComboPopupControl;
            if (control != null)
            {
                control.Owner = this;
                SetPopupContent(content);
            }
        }
    }
}
