/*
 * Writes CREATE SCHEMA for a source schema on SQL Server 2005 or later, adding AUTHORIZATION when
 * an owner action is attached. IsDeferred returns true, unlike the ScriptAction default.
 */
using System;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

internal sealed class CreateSchema : ScriptAction
{
  private AlterAuthorizationAction owner;

  internal CreateSchema(DatabaseSchema schema)
    : base((IDbEntity) schema)
  {
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Encoding;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.Source;
    }
  }

  internal override bool IsDeferred
  {
    get
    {
      return true;
    }
  }

  /// <summary>
  /// Optional. When it is set, the owner name comes from this action's Owner and is quoted the same
  /// way as the schema name.
  /// </summary>
  internal AlterAuthorizationAction Owner
  {
    get
    {
      return this.owner;
    }
    set
    {
      this.owner = value;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    bool isSquallOrHigher = SqlServerVersions.IsSql2005OrLater(context.ServerVersion.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    output.Append("CREATE SCHEMA ").Append(context.QuoteIdentifier(this.Entity.Name));
    if (this.owner != null)
      output.Append(" AUTHORIZATION ").Append(context.QuoteIdentifier(((IDbEntity) this.owner.Owner).Name));
  }
}
