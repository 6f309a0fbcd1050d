/*
 * Holds per-script state for writing actions: the server version, formatting helpers and a record
 * of session options already set. SetOptions calls RequiresOptionChange before writing an option
 * and RecordOption after it, so a repeated SET is skipped until ClearOptions empties the record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Devart.DbEntities;
using Devart.Foundation.SQLServer;

internal sealed class ScriptContext
{
  private const string indentation = "\t";
  private SqlServerVersionInfo serverVersion;
  private NumberFormatInfo numberFormat;
  private Dictionary<string, SessionOption> options = new Dictionary<string, SessionOption>();

  internal ScriptContext()
  {
    // Number format with no group separator, a dot for decimals and 99 decimal digits, the largest
    // value NumberFormatInfo accepts.
    this.numberFormat = new NumberFormatInfo();
    this.numberFormat.NumberGroupSeparator = "";
    this.numberFormat.NumberDecimalSeparator = ".";
    this.numberFormat.NumberDecimalDigits = 99;
  }

  internal void ClearOptions()
  {
    this.options.Clear();
  }

  internal SqlServerVersionInfo ServerVersion
  {
    get
    {
      return this.serverVersion;
    }
    set
    {
      this.serverVersion = value;
    }
  }

  internal NumberFormatInfo NumberFormat
  {
    get
    {
      return this.numberFormat;
    }
  }

  internal string Indentation
  {
    get
    {
      return indentation;
    }
  }

  internal string NewLine
  {
    get
    {
      return Environment.NewLine;
    }
  }

  internal string QuoteIdentifier(string name)
  {
    return SqlIdentifier.Quote(name);
  }

  internal string QualifiedName(IDbEntity entity)
  {
    string name = this.QuoteIdentifier(entity.Name);
    // Only entities that support the SchemaRef part are cast to SchemaObject and prefixed with
    // their quoted schema name and a dot.
    if (entity.IsPartSupported("SchemaRef"))
    {
      SchemaObject schemaObject = (SchemaObject) entity;
      name = this.QuoteIdentifier(schemaObject.GetSchemaName()) + "." + name;
    }
    return name;
  }

  internal bool RequiresOptionChange(SessionOption option)
  {
    SessionOption current;
    // An option that was never recorded always needs writing. Otherwise both Value and State must
    // match; for example, ANSI_NULLS recorded ON and asked for as OFF returns true.
    if (!this.options.TryGetValue(option.Name, out current))
      return true;
    return current.Value != option.Value || current.State != option.State;
  }

  internal void RecordOption(SessionOption option)
  {
    this.options[option.Name] = option;
  }
}
