/*
 * Pairs an open document with the lock holders on it; the holder list starts empty and callers
 * change it directly.
 */
namespace Devart.AppCore.Wpf
{
	using System.Collections.Generic;
	using Devart.AppCore.Contracts;

	/// <summary>
	/// Represents a running document.
	/// </summary>
	internal sealed class RunningDocument
	{
		public RunningDocument(IDocument document)
		{
			Document = document;
			Holders = new List<IDocumentLockHolder>();
		}

		public IDocument Document;
		public List<IDocumentLockHolder> Holders;
	}
}
