/*
 * Writes SET statements for a list of session options, skipping any that the ScriptContext already
 * records with the same value and state. WriteScript can emit three kinds of output. The first is
 * one SET a, b ON for value-less ON options. The second is one SET ... OFF for value-less OFF
 * options, in a new batch when ON was written. The third is a separate batch for each remaining
 * option.
 */
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

public sealed class SetOptions : ScriptAction
{
  private List<SessionOption> options;

  internal SetOptions()
    : base((IDbEntity) null)
  {
    this.options = new List<SessionOption>(1);
  }

  internal SetOptions(SessionOption option)
    : base((IDbEntity) null)
  {
    this.options = new List<SessionOption>(1);
    this.options.Add(option);
  }

  internal SetOptions(SessionOption option1, SessionOption option2)
    : base((IDbEntity) null)
  {
    this.options = new List<SessionOption>(2);
    this.options.Add(option1);
    this.options.Add(option2);
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Footer;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.None;
    }
  }

  public IList<SessionOption> Options
  {
    get
    {
      return (IList<SessionOption>) this.options;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    List<SessionOption> onOptions = this.options.FindAll(option => option.Value == null && option.State == OptionStates.On && context.RequiresOptionChange(option));
    if (onOptions.Count > 0)
    {
      output.Append("SET ");
      for (int index = 0; index < onOptions.Count; ++index)
      {
        if (index > 0)
          output.Append(", ");
        output.Append(onOptions[index].Name);
        context.RecordOption(onOptions[index]);
      }
      output.Append(" ON");
    }
    // This early exit also covers an empty list, since zero matches equal zero options.
    if (onOptions.Count == this.options.Count)
      return;
    List<SessionOption> offOptions = this.options.FindAll(option => option.Value == null && option.State == OptionStates.Off && context.RequiresOptionChange(option));
    if (offOptions.Count > 0)
    {
      if (onOptions.Count > 0)
        output.BeginBatch();
      output.Append("SET ");
      for (int index = 0; index < offOptions.Count; ++index)
      {
        if (index > 0)
          output.Append(", ");
        output.Append(offOptions[index].Name);
        context.RecordOption(offOptions[index]);
      }
      output.Append(" OFF");
    }
    // Example: ANSI_NULLS ON and QUOTED_IDENTIFIER OFF with nothing recorded write SET ANSI_NULLS
    // ON, a batch break and SET QUOTED_IDENTIFIER OFF, and then return here.
    if (onOptions.Count + offOptions.Count == this.options.Count)
      return;
    // Options written above were just recorded, so RequiresOptionChange now skips them. What
    // remains is written as SET name value state, or as SET name state when Value is empty.
    for (int index = 0; index < this.options.Count; ++index)
    {
      SessionOption option = this.options[index];
      if (context.RequiresOptionChange(option))
      {
        output.BeginBatch();
        output.Append("SET ").Append(option.Name).Append(" ");
        if (!string.IsNullOrEmpty(option.Value))
          output.Append(option.Value).Append(" ");
        output.Append(option.State);
      }
    }
  }
}
