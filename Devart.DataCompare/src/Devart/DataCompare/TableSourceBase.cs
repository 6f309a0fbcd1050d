/*
 * Abstract row source for one table: it holds a TableDescriptor and exposes Open, a data reader
 * and disposal.
 */
using System;
using System.Data;

namespace Devart.DataCompare
{
	internal abstract class TableSourceBase : IDisposable
	{
		public abstract TableDescriptor Table { get; set; }

		public abstract IDataReader GetReader();

		public abstract void Open();

		public abstract void Dispose();
	}
}
