/*
 * Holds the source and target schema sources of one comparison, plus a back-reference to the
 * CompositePair built on it. The constructor does not set that reference, so it stays null until
 * SetComparison is called. All three IPair members return null, so this pair has no owner and no
 * entities of its own. CompositePair reads the schemas through GetSourceSchema and
 * GetTargetSchema.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

internal sealed class SchemaPair : IPair
{
  private ISqlSchemaSource sourceSchema;
  private ISqlSchemaSource targetSchema;
  private CompositePair comparison;

  internal SchemaPair(ISqlSchemaSource source, ISqlSchemaSource target)
  {
    this.sourceSchema = source;
    this.targetSchema = target;
  }

  public ISqlSchemaSource GetSourceSchema()
  {
    return this.sourceSchema;
  }

  internal void SetSourceSchema(ISqlSchemaSource schema)
  {
    this.sourceSchema = schema;
  }

  public ISqlSchemaSource GetTargetSchema()
  {
    return this.targetSchema;
  }

  internal void SetTargetSchema(ISqlSchemaSource schema)
  {
    this.targetSchema = schema;
  }

  public CompositePair GetComparison()
  {
    return this.comparison;
  }

  internal void SetComparison(CompositePair pair)
  {
    this.comparison = pair;
  }

  IMapping IPair.Owner
  {
    get
    {
      return null;
    }
  }

  IDbEntity IPair.Source
  {
    get
    {
      return null;
    }
  }

  IDbEntity IPair.Target
  {
    get
    {
      return null;
    }
  }
}
