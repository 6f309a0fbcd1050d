/*
 * Roots a schema comparison by wrapping a SchemaPair and exposing the server info of its source
 * and target schemas as the pair's Source and Target. It also owns one LoginMapping and one
 * DatabaseMapping, both built from the same SyncOptions. AddMappings hands those two children to
 * the caller, login first, so walking down from this pair reaches logins and then databases.
 */
using Devart.Compare;
using Devart.DbEntities;

public sealed class CompositePair : IPair, IPairInternal
{
  private SchemaPair schemaPair;
  private LoginMapping schemaMapping;
  private DatabaseMapping targetMapping;

  /// <summary>
  /// Both child mappings are given this object as their pair. If pair is null, GetSourceEntity and
  /// GetTargetEntity throw when they dereference it.
  /// </summary>
  internal CompositePair(SchemaPair pair, SyncOptions options)
  {
    this.schemaPair = pair;
    this.schemaMapping = new LoginMapping(options, this);
    this.targetMapping = new DatabaseMapping(options, this);
  }

  public void AddMappings(System.Collections.Generic.IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.schemaMapping);
    mappings.Add((IMapping) this.targetMapping);
  }

  internal SchemaPair GetSourcePair()
  {
    return this.schemaPair;
  }

  public LoginMapping GetSchemaMapping()
  {
    return this.schemaMapping;
  }

  internal void SetSchemaMapping(LoginMapping mapping)
  {
    this.schemaMapping = mapping;
  }

  public DatabaseMapping GetTargetMapping()
  {
    return this.targetMapping;
  }

  internal void SetTargetMapping(DatabaseMapping mapping)
  {
    this.targetMapping = mapping;
  }

  public SqlServerInfo GetSourceEntity()
  {
    return this.schemaPair.GetSourceSchema().GetInfo();
  }

  public SqlServerInfo GetTargetEntity()
  {
    return this.schemaPair.GetTargetSchema().GetInfo();
  }

  /// <summary>
  /// Returns null because no mapping owns this pair; it sits at the top of the tree.
  /// </summary>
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
      return this.GetSourceEntity();
    }
  }

  IDbEntity IPair.Target
  {
    get
    {
      return this.GetTargetEntity();
    }
  }
}
