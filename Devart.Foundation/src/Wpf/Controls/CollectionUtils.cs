/*
 * Brings a read-only target collection into the order of a source sequence, optionally filtered by
 * a predicate, through caller-supplied insert and remove callbacks. The target must change through
 * those callbacks, because Contains, IndexOf and Count are read again after each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Devart.Wpf.Controls
{
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	internal static class CollectionUtils
	{
		internal static void Synchronize<T>(IEnumerable<T> source, ReadOnlyCollection<T> target, 
			Action<int, T> insertAction, Action<T> removeAction)
		{
			Synchronize(source, null, target, insertAction, removeAction);
		}

		internal static void Synchronize<T>(IEnumerable<T> source, Predicate<T> predicate, ReadOnlyCollection<T> target, 
			Action<int, T> insertAction, Action<T> removeAction)
		{
			// Counts the source items that passed the predicate so far, which is the position each
			// such item should hold in the target.
			int logicalIndex = 0;

			// Добавляем отсутствующие
			foreach( T item in source )
			{
				if( predicate != null && !predicate(item) )
				{
					continue;
				}
				if( !target.Contains(item) )
				{
					insertAction(logicalIndex, item);
				}
				// Удаляем всё, что идёт после, но находится не там, где должно (docked после floating и т.п.)
				else if( target.IndexOf(item) > logicalIndex )
				{
					for( int j = target.IndexOf(item) - 1; j >= logicalIndex; j-- )
					{
						removeAction(target[j]);
					}
				}
				logicalIndex++;
			}
			// Удаляем лишние элементы
			for( int i = target.Count - 1; i >= logicalIndex; i-- )
			{
				removeAction(target[i]);
			}
		}
	}
}
