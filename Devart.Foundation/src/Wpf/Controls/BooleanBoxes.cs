/*
 * Keeps one shared boxed object per bool value, so setting bool dependency properties does not
 * allocate a new box on each assignment.
 */
using System.Diagnostics.CodeAnalysis;

namespace Devart.Wpf.Controls
{
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	internal static class BooleanBoxes
	{
		internal static object FalseBox = false;
		internal static object TrueBox = true;

		internal static object Box(bool value)
		{
			if (!value)
			{
				return FalseBox;
			}
			return TrueBox;
		}
	}
}
