/*
 * Script action that holds raw SQL either as one text or as a list of batches. AppendBatch
 * switches to list form, moving any existing text in as the first batch; the Text setter switches
 * back.
 */
using System.Collections.Generic;
using System.Text;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

public sealed class SqlScript : ScriptAction
{
  private string text;
  private List<string> batches;

  internal SqlScript()
    : base((IDbEntity) null)
  {
  }

  public SqlScript(string text)
    : base((IDbEntity) null)
  {
    this.text = text;
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.NoExecOff;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.None;
    }
  }

  public string Text
  {
    get
    {
      // Example: text A followed by AppendBatch(B) gives batches [A, B], and Text then returns A,
      // GO, B, GO on separate lines.
      if (this.batches != null)
      {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (string str in this.batches)
        {
          stringBuilder.AppendLine(str);
          stringBuilder.AppendLine("GO");
        }
        return stringBuilder.ToString();
      }
      return this.text;
    }
    internal set
    {
      this.text = value;
      this.batches = (List<string>) null;
    }
  }

  internal void AppendBatch(string text)
  {
    if (this.batches == null)
      this.batches = new List<string>();
    // Empty or null text is dropped rather than kept as an empty batch.
    if (!string.IsNullOrEmpty(this.text))
    {
      this.batches.Add(this.text);
      this.text = (string) null;
    }
    this.batches.Add(text);
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    if (this.batches != null)
    {
      // Batches are separated by output.EndBatch rather than GO. An empty text writes nothing.
      for (int index = 0; index < this.batches.Count; ++index)
      {
        if (index > 0)
          output.EndBatch();
        output.Append(this.batches[index]);
      }
    }
    else
    {
      if (string.IsNullOrEmpty(this.text))
        return;
      output.Append(this.text);
    }
  }
}
