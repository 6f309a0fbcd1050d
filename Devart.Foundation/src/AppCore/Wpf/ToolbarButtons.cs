/*
 * Provides WPF toolbar buttons built in code rather than from a template. ToolbarButton places an
 * icon presenter and a text block side by side, each bound to the button's own dependency
 * properties, so ShowIcon and ShowText toggle their visibility. The button turns bold while
 * IsChecked is true. Two subclasses add a context menu: one opens it on a left click instead of
 * acting, the other keeps the normal click and opens the menu when the right button is released.
 * Both use one helper that places the menu below the button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// A toolbar button that shows an icon and/or a text and can be shown checked.
  /// </summary>
  internal class ToolbarButton : Button
  {
    public static readonly DependencyProperty IconProperty =
      DependencyProperty.Register("Icon", typeof(object), typeof(ToolbarButton));
    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register("Text", typeof(string), typeof(ToolbarButton));
    /// <summary>
    /// By default the icon is shown and the text hidden, so a new button shows only its icon.
    /// </summary>
    public static readonly DependencyProperty ShowIconProperty =
      DependencyProperty.Register("ShowIcon", typeof(bool), typeof(ToolbarButton), new FrameworkPropertyMetadata(true));
    public static readonly DependencyProperty ShowTextProperty =
      DependencyProperty.Register("ShowText", typeof(bool), typeof(ToolbarButton), new FrameworkPropertyMetadata(false));
    public static readonly DependencyProperty IsCheckedProperty =
      DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToolbarButton), new FrameworkPropertyMetadata(false, OnIsCheckedChanged));

    public ToolbarButton()
    {
      StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
      ContentPresenter icon = new ContentPresenter();
      // With Source set to this, the bindings follow the button's own properties whatever its
      // DataContext is.
      icon.SetBinding(ContentPresenter.ContentProperty, new Binding("Icon") { Source = this });
      // BooleanToVisibilityConverter maps false to Collapsed, so a hidden part takes up no space.
      icon.SetBinding(UIElement.VisibilityProperty, new Binding("ShowIcon") { Source = this, Converter = new BooleanToVisibilityConverter() });
      TextBlock text = new TextBlock { Margin = new Thickness(3, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
      text.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
      text.SetBinding(UIElement.VisibilityProperty, new Binding("ShowText") { Source = this, Converter = new BooleanToVisibilityConverter() });
      panel.Children.Add(icon);
      panel.Children.Add(text);
      this.Content = panel;
    }

    public object Icon
    {
      get { return GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    public bool ShowIcon
    {
      get { return (bool)GetValue(ShowIconProperty); }
      set { SetValue(ShowIconProperty, value); }
    }

    public bool ShowText
    {
      get { return (bool)GetValue(ShowTextProperty); }
      set { SetValue(ShowTextProperty, value); }
    }

    public bool IsChecked
    {
      get { return (bool)GetValue(IsCheckedProperty); }
      set { SetValue(IsCheckedProperty, value); }
    }

    private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ToolbarButton button = (ToolbarButton)d;
      // Font weight is the only visual sign of the checked state.
      button.FontWeight = (bool)e.NewValue ? FontWeights.Bold : FontWeights.Normal;
    }
  }

  /// <summary>
  /// A toolbar button that opens its menu below itself instead of acting on a click.
  /// </summary>
  internal class ToolbarDropDownButton : ToolbarButton
  {
    public ContextMenu DropDownMenu { get; set; }

    /// <summary>
    /// The base OnClick is not called, so the Click event and any bound Command don't run; the
    /// click only opens the menu.
    /// </summary>
    protected override void OnClick()
    {
      OpenMenu(this, this.DropDownMenu);
    }

    internal static void OpenMenu(UIElement target, ContextMenu menu)
    {
      // A null menu does nothing. A menu that is already open is left as it is, so a second click
      // doesn't move it.
      if (menu != null && !menu.IsOpen)
      {
        // Setting the placement target and Bottom placement puts the menu just below the button.
        menu.PlacementTarget = target;
        menu.Placement = PlacementMode.Bottom;
        menu.IsOpen = true;
      }
    }
  }

  /// <summary>
  /// A toolbar button that acts on a click and opens its menu on a right click.
  /// </summary>
  internal class ToolbarSplitButton : ToolbarButton
  {
    public ContextMenu DropDownMenu { get; set; }

    protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
    {
      ToolbarDropDownButton.OpenMenu(this, this.DropDownMenu);
      // Marking the event handled stops it from bubbling to parent elements.
      e.Handled = true;
    }
  }
}
