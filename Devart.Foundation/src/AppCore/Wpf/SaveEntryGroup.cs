/*
 * Groups SaveEntry records under one document, with one save action and one parameter dictionary
 * for the group.
 */
using System.Collections.Generic;

namespace Devart.AppCore.Wpf
{
  internal sealed class SaveEntryGroup
  {
    public List<SaveEntry> Entries = new List<SaveEntry>();
    public Devart.AppCore.Contracts.IDocument Document;
    public Devart.AppCore.Contracts.SaveAction Action;
    public Dictionary<string, object> SaveParameters;
  }
}
