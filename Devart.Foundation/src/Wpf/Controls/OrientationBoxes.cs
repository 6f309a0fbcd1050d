/*
 * Keeps one shared boxed object per Orientation value, so assigning orientation dependency
 * properties does not box the value each time.
 */
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Devart.Wpf.Controls
{
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	internal static class OrientationBoxes
	{
		internal static object Box(Orientation value)
		{
			// Any value other than Vertical maps to the horizontal box.
			if (value != Orientation.Vertical)
			{
				return HorizontalBox;
			}
			return VerticalBox;
		}

		internal static object HorizontalBox = Orientation.Horizontal;
		internal static object VerticalBox = Orientation.Vertical;
	}
}
