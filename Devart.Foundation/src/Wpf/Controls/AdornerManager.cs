/*
 * Shows an adorner over a FrameworkElement once the AdornerTemplate attached property is set on
 * it. The change callback builds an InternalAdorner from the new value and stores it in a
 * read-only attached property. It then takes the previous adorner out of its layer and initializes
 * the new one. Initialization adds the adorner to the element's adorner layer right away if the
 * element is loaded, and otherwise waits for its Loaded event. Setting the property to null
 * removes the current adorner and creates none.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;

namespace Devart.Wpf.Controls
{
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	internal static class AdornerManager
	{
		public static readonly DependencyProperty AdornerTemplateProperty;
		/// <summary>
		/// Holds the adorner currently built for an element so that the next template change can
		/// find it and clean it up. Only this class can set it, because the key is private.
		/// </summary>
		private static readonly DependencyPropertyKey internalAdornerProperty;
		
		static AdornerManager()
		{
			AdornerTemplateProperty = DependencyProperty.RegisterAttached("AdornerTemplate",
				typeof(DataTemplate), typeof(AdornerManager),
			        new FrameworkPropertyMetadata(null, OnInternalAdornerTemplateChanged));
			internalAdornerProperty = DependencyProperty.RegisterAttachedReadOnly("InternalAdorner", 
                typeof(InternalAdorner), typeof(AdornerManager),
				   new FrameworkPropertyMetadata(null));
		}

		public static void SetAdornerTemplate(FrameworkElement element, DataTemplate dataTemplate)
		{
			element.SetValue(AdornerTemplateProperty, dataTemplate);
		}

		/// <summary>
		/// Returns null for a value that is neither a DataTemplate nor a UIElement, including null,
		/// which leaves the element without an adorner.
		/// </summary>
		private static InternalAdorner CreateAdorner(FrameworkElement element, object value)
		{
			DataTemplate template = value as DataTemplate;
			if( template != null )
			{
				return new InternalAdorner(element, template);
			}
			UIElement ui = value as UIElement;
			if( ui != null )
			{
				return new InternalAdorner(element, ui);
			}
			return null;
		}

		private static void OnInternalAdornerTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if( element != null )
			{
				InternalAdorner oldAdorner = (InternalAdorner)element.GetValue(internalAdornerProperty.DependencyProperty);
				InternalAdorner newAdorner = CreateAdorner(element, e.NewValue);
				
				element.SetValue(internalAdornerProperty, newAdorner);

				// очищаем старый adorner
				if( oldAdorner != null )
				{
					// Cleanup also unhooks a pending Loaded handler, so an old adorner whose
					// element never loaded is not added to the layer later.
					oldAdorner.Cleanup();
				}

				// инициализируем новый adorner
				if( newAdorner != null )
				{
					newAdorner.Init();
				}
			}
		}

		/// <summary>
		/// An adorner with exactly one visual child, arranged to fill the full size given to the
		/// adorner. The child is either a ContentPresenter built from a template or a supplied
		/// element.
		/// </summary>
		private sealed class InternalAdorner : Adorner
		{
			public InternalAdorner(FrameworkElement adornedElement, DataTemplate dataTemplate)
				: base(adornedElement)
			{
				// The adorned element itself is the presenter's content, so bindings inside the
				// template resolve against that element.
				ContentPresenter presenter = new ContentPresenter { Content = adornedElement, ContentTemplate = dataTemplate };
				child = presenter;
				AddLogicalChild(child);
				AddVisualChild(child);
			}

			public InternalAdorner(FrameworkElement adornedElement, UIElement content)
				: base(adornedElement)
			{
				// Makes the adorned element the DataContext, so bindings in the supplied content
				// refer to it.
				DataContext = adornedElement;
				child = content;
				AddVisualChild(child);
			}

			protected override int VisualChildrenCount
			{
				get { return 1; }
			}

			private FrameworkElement Source
			{
				get { return AdornedElement as FrameworkElement; }
			}

			public void Cleanup()
			{
				Source.Loaded -= OnLoaded;
				if( layer != null )
				{
					layer.Remove(this);
					layer = null;
				}
			}

			public void Init()
			{
				// Adding to the layer needs the element to be loaded, so an unloaded element
				// defers the work to its Loaded event.
				if( Source.IsLoaded == false )
				{
					Source.Loaded += OnLoaded;
				}
				else
				{
					InitOnLoaded();
				}
			}

			protected override Size ArrangeOverride(Size finalSize)
			{
				child.Arrange(new Rect(new Point(0, 0), finalSize));
				return finalSize;
			}

			protected override Visual GetVisualChild(int index)
			{
				if( index != 0 )
				{
					throw new ArgumentOutOfRangeException("index");
				}
				return child;
			}

			private void InitOnLoaded()
			{
				// GetAdornerLayer returns null when no adorner layer exists above the element. In
				// that case nothing is shown, and layer stays null so Cleanup skips the removal.
				layer = AdornerLayer.GetAdornerLayer(AdornedElement);
				if( layer != null )
				{
					layer.Add(this);
				}
			}

			private void OnLoaded(object sender, RoutedEventArgs e)
			{
				// Unhooks first so the handler runs only once, even if the element is loaded
				// again.
				Source.Loaded -= OnLoaded;
				InitOnLoaded();
			}

			private AdornerLayer layer;
			private readonly UIElement child;
		}
	}
}
