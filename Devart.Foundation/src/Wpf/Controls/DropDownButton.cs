/*
 * A Button that opens its DropDown context menu below itself when clicked, and reports through
 * read-only IsDropDownOpen whether that menu is open. The flag is set on click and cleared by the
 * menu's Closed event. It is also reset whenever the DropDown property changes. A mouse press
 * while the menu is open closes the menu, is marked handled and skips the base Button mouse
 * handling.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Devart.Wpf.Controls
{
	public sealed class DropDownButton: Button
	{
		public static readonly DependencyProperty DropDownProperty;
		public static readonly DependencyProperty IsDropDownOpenProperty;
		private static readonly DependencyPropertyKey IsDropDownOpenPropertyKey;

		static DropDownButton()
		{
			DropDownProperty = DependencyProperty.Register("DropDown",
				typeof(ContextMenu), typeof(DropDownButton),
				new FrameworkPropertyMetadata(null, 
					OnDropDownChanged));
			// The default is the shared false box from BooleanBoxes.
			IsDropDownOpenPropertyKey = DependencyProperty.RegisterReadOnly("IsDropDownOpen",
				typeof(bool), typeof(DropDownButton),
				new FrameworkPropertyMetadata(BooleanBoxes.FalseBox));
			IsDropDownOpenProperty = IsDropDownOpenPropertyKey.DependencyProperty;
		}

		public ContextMenu DropDown
		{
			get { return (ContextMenu)GetValue(DropDownProperty); }
			set { SetValue(DropDownProperty, value); }
		}
		
		public bool IsDropDownOpen
		{
			get { return (bool)GetValue(IsDropDownOpenProperty); }
			// Writes through the private key, so only this class can change the flag.
			private set { SetValue(IsDropDownOpenPropertyKey, BooleanBoxes.Box(value)); }
		}

		protected override void OnClick()
		{
			// Does nothing when there is no menu or it is already open, so repeated clicks do not
			// re-run the placement.
			if( DropDown != null && IsDropDownOpen == false )
			{
				DropDown.PlacementTarget = this;
				DropDown.Placement = PlacementMode.Bottom;
				// Opens the menu, then copies the same true into the flag.
				IsDropDownOpen = DropDown.IsOpen = true;
			}
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			// при клике на кнопку, открывающую меню, а не на само меню
			if( DropDown != null && IsDropDownOpen )
			{
				// закроем меню
				// Обработчик OnDropDownClosed тоже сработает, но IsDropDownOpen будет false, так что всё ок
				DropDown.IsOpen = false;
				e.Handled = true;
			}
			else 
				base.OnMouseDown(e);
		}

		private void OnDropDownChanged(ContextMenu oldMenu, ContextMenu newMenu)
		{
			if( oldMenu != null )
			{
				// Moves the Closed handler from the old menu to the new one, so a replaced menu
				// that closes later no longer clears this button's flag.
				oldMenu.Closed -= OnDropDownClosed;
			}
			if( newMenu != null )
			{
				newMenu.Closed += OnDropDownClosed;
			}
			// по умолчанию false, но вдруг в XAML задано иначе
			IsDropDownOpen = false;
		}

		/// <summary>
		/// The static metadata callback forwards to the instance overload with typed old and new
		/// menus.
		/// </summary>
		private static void OnDropDownChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			((DropDownButton)sender).OnDropDownChanged((ContextMenu)e.OldValue, (ContextMenu)e.NewValue);
		}

		private void OnDropDownClosed(object sender, RoutedEventArgs e)
		{
			IsDropDownOpen = false;
		}
	}
}
