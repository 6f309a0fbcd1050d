/*
 * Raises process-wide KeyDown and KeyUp events for keyboard events on any UIElement, including
 * events already marked handled. The class handlers run at every element along a routed event's
 * path. The sender check raises the public event only at the element where the key event
 * originated.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Devart.Wpf.Controls
{
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	static class KeyboardManager
	{
		public static event Action<KeyEventArgs> KeyDown;
		public static event Action<KeyEventArgs> KeyUp;

		/// <summary>
		/// The class handlers are registered on first use of the class, for example the first
		/// subscription, so key events before that are not seen.
		/// </summary>
		static KeyboardManager()
		{
			EventManager.RegisterClassHandler(typeof(UIElement), Keyboard.KeyDownEvent, new KeyEventHandler(OnInternalKeyDown), true);
			EventManager.RegisterClassHandler(typeof(UIElement), Keyboard.KeyUpEvent, new KeyEventHandler(OnInternalKeyUp), true);
		}

		private static void OnInternalKeyDown(object sender, KeyEventArgs e)
		{
			if( sender == e.OriginalSource && KeyDown != null )
			{
				KeyDown(e);
			}
		}

		private static void OnInternalKeyUp(object sender, KeyEventArgs e)
		{
			if( sender == e.OriginalSource && KeyUp != null )
			{
				KeyUp(e);
			}
		}
	}
}
