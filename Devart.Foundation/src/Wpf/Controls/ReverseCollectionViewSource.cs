/*
 * A CollectionViewSource whose list view shows the items in reverse of their position in the
 * source list. It does this by installing a custom sort whenever a new view is created.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;
using System.Collections;

namespace Devart.Wpf.Controls
{
	public class ReverseCollectionViewSource: CollectionViewSource
	{
		private sealed class ReverseComparer: IComparer
		{
			public ReverseComparer(IList source)
			{
				this.source = source;
			}

			#region Члены IComparer

			public int Compare(object x, object y)
			{
				// Comparing y's index with x's reverses the order. For indexes 0 and 2,
				// 2.CompareTo(0) is 1, so the item at index 0 sorts after the one at index 2. Each
				// comparison makes two linear IndexOf searches.
				return source.IndexOf(y).CompareTo(source.IndexOf(x));
			}

			#endregion

			private readonly IList source;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if ( e.Property == ViewProperty )
			{
				ListCollectionView newView = e.NewValue as ListCollectionView;
				IList source = Source as IList;
				// The reverse sort is applied only when the view is a ListCollectionView and the
				// source implements IList. Otherwise the view keeps the source order.
				if ( newView != null && source != null )
				{
					newView.CustomSort = new ReverseComparer(source);
				}
			}
		}
	}
}
