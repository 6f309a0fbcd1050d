/*
 * Decides whether a scroll button is visible, using the scroll offset, extent and viewport size
 * passed in that order. The parameter chooses the button, "First" or "Last", in any letter case.
 */
using System;
using System.Windows.Data;
using System.Windows;


namespace Devart.Wpf.Controls
{
	public class ScrollButtonVisibilityConverter: IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double offset = (double)values[0];
			double extent = (double)values[1];
			double viewport = (double)values[2];

			switch( ((string)parameter).ToUpperInvariant() )
			{
				case "FIRST":
					// The button toward the start is shown once the content is scrolled away from
					// offset 0.
					if( offset > 0 )
						return Visibility.Visible;
					else
						return Visibility.Collapsed;
				case "LAST":
					// Example: extent 300 and viewport 100. At offset 150, 250 < 300, so the
					// button is visible. At offset 200 the end is reached and it collapses.
					if( offset + viewport < extent )
						return Visibility.Visible;
					else
						return Visibility.Collapsed;
				default:
					// Any other parameter throws here. A null parameter fails earlier, on
					// ToUpperInvariant.
					throw new ArgumentOutOfRangeException("parameter");
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
