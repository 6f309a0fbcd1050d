/*
 * Turns schema entities into T-SQL text written to an IScriptOutput. The entities are default
 * constraints, foreign keys, indexes, key constraints, columns, spatial indexes, statistics,
 * tables, triggers, user types and views. Each class overrides WriteScript, which first rejects
 * servers older than SQL Server 2000 with NotImplementedException and then appends the statement
 * piece by piece, with quoting and qualified names from ScriptContext. TableScript holds lists of
 * column, key, foreign key, check and default scripts and calls their body-writing methods to emit
 * inline definitions inside CREATE TABLE. Before writing, it fills each ColumnScript's optional
 * DefaultConstraintScript from its default list. UserTypeScript reuses a TableScript to write the
 * body of table types.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer.Actions;

#region Altering statements

/// <summary>
/// Scripts a default constraint in one of two forms: as a standalone ALTER TABLE ... ADD statement
/// on the constraint's parent table, or, through WriteConstraintBody, as an inline clause inside a
/// column definition.
/// </summary>
internal sealed class DefaultConstraintScript : ScriptAction
{
  internal DefaultConstraintScript(DefaultConstraint parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Boundary; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override bool IsDeferred
  {
    get { return true; }
  }

  /// <summary>
  /// The standalone form passes includeEntityName as true, so the clause ends with FOR and the
  /// quoted column. For example, a named constraint DF_X with expression (0) on column Qty gives
  /// ALTER TABLE, the table, a newline, indentation, then ADD CONSTRAINT &lt;DF_X&gt; DEFAULT (0)
  /// FOR &lt;Qty&gt;.
  /// </summary>
  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    // Targets older than SQL Server 2000 are rejected with NotImplementedException before any text
    // is appended, so the output is left untouched in that case.
    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    output.Append("ALTER TABLE ").Append(settings.QualifiedName(Entity.Parent)).Append(settings.NewLine);
    output.Append(settings.Indentation).Append("ADD ");
    getStatementsAsConstraint(output, settings, true);
  }

  /// <summary>
  /// Inline form, used by ColumnScript.WriteColumnBody. The column is implied by the surrounding
  /// definition, so no FOR clause is written.
  /// </summary>
  internal void WriteConstraintBody(IScriptOutput output, ScriptContext settings)
  {
    getStatementsAsConstraint(output, settings, false);
  }

  private void getStatementsAsConstraint(IScriptOutput output, ScriptContext settings, bool includeEntityName)
  {
    DefaultConstraint constr = (DefaultConstraint)Entity;

    // A system-named constraint gets no CONSTRAINT clause, which leaves the server to generate a
    // name when it creates the constraint.
    if (!constr.IsSystemNamed())
    {
      output.Append("CONSTRAINT ");
      output.Append(settings.QuoteIdentifier(constr.Name));
      output.Append(" ");
    }

    output.Append("DEFAULT ");
    output.Append(constr.Expression());

    if (includeEntityName)
      output.Append(" FOR ").Append(settings.QuoteIdentifier(constr.ColumnRef().Name));
  }
}

/// <summary>
/// Scripts a foreign key either as ALTER TABLE ... ADD on the key's own table or, through
/// getStatementsAsConstraint, as an inline clause that TableScript places inside CREATE TABLE.
/// </summary>
internal sealed class ForeignKeyScript : ScriptAction
{
  internal ForeignKeyScript(SqlForeignKey parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Trailer; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override bool IsDeferred
  {
    get { return true; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    output.Append("ALTER TABLE ").Append(settings.QualifiedName(Entity.Parent)).Append(settings.NewLine);
    output.Append(settings.Indentation).Append("ADD ");
    getStatementsAsConstraint(output, settings);
  }

  /// <summary>
  /// Writes only the constraint clause, with no ALTER TABLE. Both loops walk the same Columns
  /// collection, so the local and referenced column lists stay paired by position. For example, a
  /// key on (A,B) referencing (X,Y) writes FOREIGN KEY (&lt;A&gt;,&lt;B&gt;) REFERENCES
  /// &lt;table&gt; (&lt;X&gt;,&lt;Y&gt;), joined with a bare comma.
  /// </summary>
  internal void getStatementsAsConstraint(IScriptOutput output, ScriptContext settings)
  {
    bool isSqlServer2000 = SqlServerVersions.IsSql2000(settings.ServerVersion.Version);
    SqlForeignKey forKey = (SqlForeignKey)Entity;

    if (!forKey.IsSystemNamed)
    {
      output.Append("CONSTRAINT ");
      output.Append(settings.QuoteIdentifier(forKey.Name));
      output.Append(" ");
    }

    output.Append("FOREIGN KEY ");
    output.Append("(");
    IDbEntityCollection childCols = forKey.Columns;
    for (int i = 0; i < childCols.Count; i++)
    {
      if (i > 0) output.Append(",");
      ForeignKeyColumn keyColumn = (ForeignKeyColumn)childCols[i];
      output.Append(settings.QuoteIdentifier(keyColumn.ParentColumn().Name));
    }
    output.Append(")");

    output.Append(" REFERENCES ");
    // forKey.Table is the table written after REFERENCES. The table the key is added to is
    // Entity.Parent, which WriteScript uses.
    output.Append(settings.QualifiedName(forKey.Table));
    output.Append(" (");
    for (int i = 0; i < childCols.Count; i++)
    {
      if (i > 0) output.Append(",");
      ForeignKeyColumn keyColumn = (ForeignKeyColumn)childCols[i];
      output.Append(settings.QuoteIdentifier(keyColumn.ReferencedColumn().Name));
    }
    output.Append(")");

    // NO ACTION (ReplicationMode.None) is the default and is omitted; every other value must map in
    // FormatReferentialAction or scripting throws.
    if (forKey.DeleteAction != ReplicationMode.None)
    {
      output.Append(" ON DELETE ");
      output.Append(FormatReferentialAction(forKey.DeleteAction));
    }

    if (forKey.UpdateAction != ReplicationMode.None)
    {
      output.Append(" ON UPDATE ");
      output.Append(FormatReferentialAction(forKey.UpdateAction));
    }

    // NOT FOR REPLICATION is suppressed for SQL Server 2000 targets even
    // when the key has the flag.
    if (!isSqlServer2000 && forKey.IsNotForReplication)
    {
      output.Append(" NOT FOR REPLICATION");
    }
  }

  /// <summary>
  /// Only CASCADE, SET NULL and SET DEFAULT are accepted; any other value, including None, throws
  /// InvalidOperationException.
  /// </summary>
  private static string FormatReferentialAction(ReplicationMode action)
  {
    switch (action)
    {
      case ReplicationMode.Snapshot: return "CASCADE";
      case ReplicationMode.Transactional: return "SET NULL";
      case ReplicationMode.Merge: return "SET DEFAULT";
      default: throw new InvalidOperationException(string.Format("Invalid referential action of {0}.", action));
    }
  }
}

/// <summary>
/// Scripts CREATE INDEX for a regular index. The statement covers key columns with DESC where
/// needed, an optional INCLUDE list, an optional WHERE filter and an optional WITH list.
/// </summary>
internal sealed class IndexScript : ScriptAction
{
  internal IndexScript(Index parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Spacer; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    Index indexParent = (Index)Entity;

    // The CLUSTERED or NONCLUSTERED keyword is always written explicitly and is never left to the
    // server default. UNIQUE is added before it only for unique indexes.
    output.Append("CREATE ");

    if (indexParent.IsUnique)
    {
      output.Append("UNIQUE ");
    }

    if (indexParent.IsClustered)
    {
      output.Append("CLUSTERED ");
    }
    else
    {
      output.Append("NONCLUSTERED ");
    }

    // index
    output.Append("INDEX ");
    output.Append(settings.QuoteIdentifier(indexParent.Name));
    output.Append(settings.NewLine);
    output.Append(settings.Indentation);

    // object name
    output.Append("ON ");
    output.Append(settings.QualifiedName(indexParent.Parent));
    output.Append(" (");

    // Columns holds both key and included columns in one list. IsIncluded splits them, over two
    // passes, into the key list and the INCLUDE list.
    IDbEntityCollection columns = ((SqlIndex)indexParent).Columns;

    // The first pass counts included columns in includeColumns. The INCLUDE pass is then skipped
    // entirely when the count is zero, and stops early once every included column has been
    // written.
    int includeColumns = 0;
    int indexColumns = 0;

    for (int i = 0; i < columns.Count; i++)
    {
      IndexColumn column = (IndexColumn)columns[i];

      if (column.IsIncluded)
      {
        includeColumns++;
        continue;
      }

      // indexColumns counts the key columns already written, rather than using i, because skipped
      // included columns would otherwise leave a stray leading comma. For columns A, B (included),
      // C the key list is (<A>, <C>).
      if (indexColumns > 0)
        output.Append(", ");

      output.Append(settings.QuoteIdentifier(column.Column.Name));
      if (column.SortOrder == Devart.DbEntities.SortOrder.Descending)
      {
        output.Append(" DESC");
      }
      indexColumns++;
    }
    output.Append(")");

    // include columns
    if (includeColumns > 0)
    {
      output.Append(settings.NewLine);
      output.Append(settings.Indentation);
      output.Append("INCLUDE (");
      // Reset so the comma logic starts again for the INCLUDE list. With the example above this
      // writes INCLUDE (<B>), and the loop ends as soon as includeColumns reaches zero.
      indexColumns = 0;
      for (int i = 0; i < columns.Count && includeColumns > 0; i++)
      {
        IndexColumn column = (IndexColumn)columns[i];

        if (!column.IsIncluded)
          continue;

        if (indexColumns > 0)
          output.Append(", ");

        output.Append(settings.QuoteIdentifier(column.Column.Name));
        indexColumns++;
        includeColumns--;
      }
      output.Append(")");
    }

    // filter
    if (indexParent.HasFilter)
    {
      output.Append(settings.NewLine);
      output.Append(settings.Indentation);
      output.Append("WHERE ");
      // The filter text is appended as stored, with no brackets or quoting added.
      output.Append(indexParent.Filter);
    }

    // add index properties
    List<string> idxProperties = new List<string>();
    // Options are collected first so that WITH is written only when at least one is on. With both
    // on, the result is WITH (IGNORE_DUP_KEY = ON, STATISTICS_NORECOMPUTE = ON).
    if (indexParent.IgnoreDupKey)
    {
      idxProperties.Add("IGNORE_DUP_KEY = ON");
    }

    if (indexParent.StatisticsNoRecompute)
    {
      idxProperties.Add("STATISTICS_NORECOMPUTE = ON");
    }

    if (idxProperties.Count > 0)
    {
      output.Append(settings.NewLine);
      output.Append(settings.Indentation);
      output.Append("WITH (");
      for (int i = 0; i < idxProperties.Count; i++)
      {
        if (i > 0) output.Append(", ");
        output.Append(idxProperties[i]);
      }
      output.Append(")");
    }
  }
}

/// <summary>
/// Scripts a primary key or unique constraint. The choice between PRIMARY KEY and UNIQUE, and
/// between CLUSTERED and NONCLUSTERED, comes from the index that IndexReference points to, not from
/// the key itself.
/// </summary>
internal sealed class KeyConstraintScript : ScriptAction
{
  internal KeyConstraintScript(UniqueKey parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Padding; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override bool IsDeferred
  {
    get { return true; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    output.Append("ALTER TABLE ").Append(settings.QualifiedName(Entity.Parent)).Append(settings.NewLine);
    output.Append(settings.Indentation).Append("ADD ");
    getStatementsAsConstraint(output, settings);
  }

  /// <summary>
  /// Like the foreign key version, this writes only the constraint clause so that TableScript can
  /// embed it in CREATE TABLE. Columns are joined with a bare comma and keep their DESC sort order.
  /// </summary>
  internal void getStatementsAsConstraint(IScriptOutput output, ScriptContext settings)
  {
    UniqueKey pk = (UniqueKey)Entity;
    Index ind = pk.IndexReference;

    if (!pk.IsSystemNamed)
    {
      output.Append("CONSTRAINT ");
      output.Append(settings.QuoteIdentifier(pk.Name));
      output.Append(" ");
    }

    if (ind.IsPrimaryKey)
    {
      output.Append("PRIMARY KEY ");
    }
    else
    {
      output.Append("UNIQUE ");
    }

    if (ind.IsClustered)
    {
      output.Append("CLUSTERED ");
    }
    else
    {
      output.Append("NONCLUSTERED ");
    }

    output.Append("(");
    IDbEntityCollection columns = pk.Columns;
    for (int i = 0; i < columns.Count; i++)
    {
      if (i > 0) output.Append(",");
      IndexColumn column = (IndexColumn)columns[i];
      output.Append(settings.QuoteIdentifier(column.Column.Name));

      if (column.SortOrder == Devart.DbEntities.SortOrder.Descending)
      {
        output.Append(" DESC");
      }
    }
    output.Append(")");

    // The WITH list is built by hand. Only IGNORE_DUP_KEY gives WITH (IGNORE_DUP_KEY = ON), and
    // only STATISTICS_NORECOMPUTE gives WITH (STATISTICS_NORECOMPUTE = ON). When both are set,
    // they are joined by a comma and a space.
    if (ind.IgnoreDupKey || ind.StatisticsNoRecompute)
    {
      output.Append(" WITH (");
      if (ind.IgnoreDupKey)
        output.Append("IGNORE_DUP_KEY = ON");
      if (ind.StatisticsNoRecompute)
      {
        if (ind.IgnoreDupKey)
          output.Append(", ");
        output.Append("STATISTICS_NORECOMPUTE = ON");
      }
      output.Append(")");
    }
  }
}

/// <summary>
/// Scripts a single column, either as ALTER TABLE ... ADD or as an entry in a CREATE TABLE column
/// list through WriteColumnBody. It can carry an inline default constraint.
/// </summary>
internal sealed class ColumnScript : ScriptAction
{
  /// <summary>
  /// Optional inline default. It is either assigned beforehand or filled in by TableScript from its
  /// DefaultConstraints list when still null. It is written only for regular, non-identity columns.
  /// </summary>
  private DefaultConstraintScript defaultConstraint;

  internal ColumnScript(SqlColumn parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Epilogue; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override bool IsDeferred
  {
    get { return true; }
  }

  internal DefaultConstraintScript DefaultConstraint
  {
    get { return defaultConstraint; }
    set { defaultConstraint = value; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    output.Append("ALTER TABLE ").Append(settings.QualifiedName(Entity.Parent)).Append(settings.NewLine);
    output.Append(settings.Indentation).Append("ADD ");
    WriteColumnBody(output, settings);
  }

  /// <summary>
  /// Writes the column definition without ALTER TABLE, so the same text serves both the standalone
  /// ADD and the column list of CREATE TABLE.
  /// </summary>
  internal void WriteColumnBody(IScriptOutput output, ScriptContext settings)
  {
    SqlColumn column = (SqlColumn)Entity;

    output.Append(settings.QuoteIdentifier(Entity.Name));
    output.Append(" ");

    // Computed columns get no type, collation, identity or default. NOT NULL is added only when
    // the column is persisted, so a non-persisted computed column is written without any
    // nullability keyword.
    if (column.IsComputed)
    {
      // computed column
      output.Append("AS ");
      output.Append(column.Expression);
      if (column.IsPersisted)
      {
        output.Append(" PERSISTED");
        if (!column.IsNullable)
          output.Append(" NOT NULL");
      }
    }
    else
    {
      // regular column
      if (!column.TypeRef.GetIsUserDefined())
      {
        // Built-in types are formatted by SqlFormatter from the data type together with precision,
        // scale and max length. User-defined types are written by qualified name instead.
        output.Append(SqlFormatter.GetSqlTypeName(column.TypeRef.GetDataType(), column.Precision, column.Scale, column.MaxLength));
      }
      else
      {
        // user-defined type as a data type
        output.Append(settings.QualifiedName(column.TypeRef));
      }

      // COLLATE is written only when the column's collation is available, non-empty and different
      // from the parent database's. If the database collation is unavailable, the comparison is
      // against null, so any known column collation is written.
      if (column.IsPartAvailable("CollationName"))
      {
        // add collate
        string collateName = column.CollationName;
        if (!string.IsNullOrEmpty(collateName))
        {
          string databaseCollationName = null;
          SqlDatabase parentDatabase = column.FindParent<SqlDatabase>("Database");
          if (parentDatabase.IsPartAvailable("CollationName"))
            databaseCollationName = parentDatabase.CollationName;
          if (collateName != databaseCollationName)
            output.Append(" COLLATE ").Append(column.CollationName);
        }
      }

      if (column.IsNullable)
      {
        output.Append(" NULL");
      }
      else
      {
        output.Append(" NOT NULL");
      }

      // Identity and default are exclusive here: an identity column never gets its inline DEFAULT,
      // even when a DefaultConstraintScript is attached.
      if (column.IsIdentity)
      {
        // identity
        output.Append(" IDENTITY");
        // The default seed and increment of 1,1 give a bare IDENTITY; any other pair is written
        // whole, e.g. seed 10, step 1 gives "IDENTITY(10,1)" (SQL Server needs both values).
        if (column.IdentitySeed != 1 || column.IdentityIncrement != 1)
        {
          output.Append("(");
          output.Append(column.IdentitySeed.ToString());
          output.Append(",").Append(column.IdentityIncrement.ToString());
          output.Append(")");
        }
      }
      else
      {
        // constraints
        if (defaultConstraint != null)
        {
          // A space separates the nullability keyword from the default clause, giving for example
          // NOT NULL CONSTRAINT <DF_X> DEFAULT (0).
          output.Append(" ");
          defaultConstraint.WriteConstraintBody(output, settings);
        }
      }
    }
  }
}

/// <summary>
/// Scripts CREATE SPATIAL INDEX on a single column. Options are collected into a list, and each one
/// is added only when it differs from the value treated here as needing no clause.
/// </summary>
internal sealed class SpatialIndexScript : ScriptAction
{
  internal SpatialIndexScript(SpatialIndex parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Spacer; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    // isSqlServer2000 is used further down to drop FILLFACTOR and PAD_INDEX for SQL Server 2000
    // targets.
    bool isSqlServer2000 = SqlServerVersions.IsSql2000(settings.ServerVersion.Version);
    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    SpatialIndex si = (SpatialIndex)Entity;

    output.Append("CREATE SPATIAL INDEX ").Append(settings.QuoteIdentifier(si.Name));
    output.Append(settings.NewLine);
    output.Append(settings.Indentation);

    // object name
    output.Append("ON ");
    output.Append(settings.QualifiedName(si.Parent));
    // Only the first entry of Columns is read, because a spatial index is built on exactly one
    // spatial column.
    IndexColumn singleColumn = (IndexColumn)((SqlIndex)si).Columns[0];
    output.Append(" (").Append(settings.QuoteIdentifier(singleColumn.Column.Name)).Append(")");
    output.Append(settings.Indentation);

    // USING clause
    output.Append("USING ").Append(si.TesselationScheme());

    // BOUNDING_BOX clause
    List<string> settingStrings = new List<string>();
    // The bounding box is written in the order xmin, ymin, xmax, ymax, formatted with
    // settings.NumberFormat so that the decimal separator does not depend on the current culture.
    if (si.SpatialType() == EncryptionMode.Enabled)
    {
      StringBuilder boundingBox = new StringBuilder("BOUNDING_BOX = (");
      boundingBox.Append(si.BBoxXMin().ToString((IFormatProvider)settings.NumberFormat)).Append(',');
      boundingBox.Append(si.BBoxYMin().ToString((IFormatProvider)settings.NumberFormat)).Append(',');
      boundingBox.Append(si.BBoxXMax().ToString((IFormatProvider)settings.NumberFormat)).Append(',');
      boundingBox.Append(si.BBoxYMax().ToString((IFormatProvider)settings.NumberFormat)).Append(')');
      settingStrings.Add(boundingBox.ToString());
    }

    // GRIDS clause
    if (si.TesselationScheme() != SpatialGridNames.GeometryAutoGrid && si.TesselationScheme() != SpatialGridNames.GeographyAutoGrid)
    {
      // GRIDS is skipped for the two auto-grid schemes. Otherwise it is written only when some
      // level differs from SchemaBound, and then all four levels are written. For example,
      // Encrypted, SchemaBound, SchemaBound, Replicated gives GRIDS = (LOW,MEDIUM,MEDIUM,HIGH).
      if (si.Density1() != DefinitionFlags.SchemaBound || si.Density2() != DefinitionFlags.SchemaBound ||
        si.Density3() != DefinitionFlags.SchemaBound || si.Density4() != DefinitionFlags.SchemaBound)
      {
        StringBuilder gridSizes = new StringBuilder("GRIDS = (");
        gridSizes.Append(GetGridDensity(si.Density1())).Append(',');
        gridSizes.Append(GetGridDensity(si.Density2())).Append(',');
        gridSizes.Append(GetGridDensity(si.Density3())).Append(',');
        gridSizes.Append(GetGridDensity(si.Density4())).Append(')');
        settingStrings.Add(gridSizes.ToString());
      }
    }

    // CELLS_PER_OBJECT
    if (si.CellsPerObject() != 16)
    {
      // A CellsPerObject value of 16 produces no clause; any other value is written as a plain
      // number.
      settingStrings.Add("CELLS_PER_OBJECT = " + si.CellsPerObject());
    }

    // FILLFACTOR
    if (!isSqlServer2000 && si.FillFactor() > 0)
    {
      // A FillFactor of zero or less is omitted, as is any fill factor for SQL Server 2000.
      settingStrings.Add("FILLFACTOR = " + si.FillFactor());
    }

    // PAD_INDEX
    if (!isSqlServer2000 && si.IsPadded())
    {
      settingStrings.Add("PAD_INDEX = ON");
    }

    // STATISTICS_NORECOMPUTE
    if (si.StatisticsNoRecompute())
    {
      settingStrings.Add("STATISTICS_NORECOMPUTE = ON");
    }

    // output statements
    if (settingStrings.Count > 0)
    {
      // All collected options go into a single WITH list separated by a comma and a space. If
      // nothing was collected, no WITH is written at all.
      output.Append(settings.NewLine);
      output.Append(settings.Indentation);
      output.Append("WITH (");
      for (int i = 0; i < settingStrings.Count; i++)
      {
        if (i > 0) output.Append(", ");
        output.Append(settingStrings[i]);
      }
      output.Append(")");
    }
  }

  /// <summary>
  /// Grid densities are stored as cell counts per level: 16 is LOW, 64 MEDIUM, 256 HIGH.
  /// </summary>
  private static string GetGridDensity(DefinitionFlags density)
  {
    switch (density)
    {
      case DefinitionFlags.Encrypted: return "LOW";
      case DefinitionFlags.SchemaBound: return "MEDIUM";
      case DefinitionFlags.Replicated: return "HIGH";
      default: throw new InvalidOperationException(string.Format("Invalid grid density of {0}.", density));
    }
  }
}

/// <summary>
/// Scripts CREATE STATISTICS with its column list, an optional filter and a WITH clause that always
/// names the sampling method.
/// </summary>
internal sealed class StatisticsScript : ScriptAction
{
  internal StatisticsScript(Statistics parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Flush; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override bool IsDeferred
  {
    get { return true; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    Statistics si = (Statistics)Entity;

    // STATISTICS name
    output.Append("CREATE STATISTICS ");
    output.Append(settings.QuoteIdentifier(Entity.Name));
    output.Append(settings.NewLine).Append(settings.Indentation);

    // ON clause
    output.Append("ON ").Append(settings.QualifiedName(Entity.Parent));
    output.Append(" (");
    // Columns are joined with a bare comma. Sort order is not written for statistics even though
    // the entries are IndexColumn objects.
    IDbEntityCollection columns = si.Columns;
    for (int i = 0; i < columns.Count; i++)
    {
      if (i > 0) output.Append(",");
      IndexColumn colRef = (IndexColumn)columns[i];
      output.Append(settings.QuoteIdentifier(colRef.Column.Name));
    }
    output.Append(")");

    // WHERE clause
    if (si.HasFilter)
    {
      output.Append(settings.NewLine);
      output.Append(settings.Indentation);
      output.Append("WHERE ").Append(si.Filter);
    }

    // WITH clause
    output.Append(settings.NewLine);
    output.Append(settings.Indentation);
    output.Append("WITH ");
    // Automatic with value 100 becomes FULLSCAN, and Automatic with 30 gives SAMPLE 30 PERCENT.
    // Any other kind counts rows, so 5000 gives SAMPLE 5000 ROWS.
    if (si.SampleKind == ActivationMode.Automatic && si.SampleValue == 100)
    {
      output.Append("FULLSCAN");
    }
    else
    {
      output.Append("SAMPLE ").Append(si.SampleValue.ToString());
      if (si.SampleKind == ActivationMode.Automatic)
      {
        output.Append(" PERCENT");
      }
      else
      {
        output.Append(" ROWS");
      }
    }
  }
}

/// <summary>
/// Scripts CREATE TABLE with every column, check, key and foreign key constraint inline. The parts
/// come from the child scripts held in its lists.
/// </summary>
internal sealed class TableScript : ScriptAction
{
  /// <summary>
  /// Each of the five lists stays null until its property is first read. The private writers test
  /// for null, so a table without a given part allocates nothing for it.
  /// </summary>
  private List<ColumnScript> columns;
  private List<KeyConstraintScript> keyConstraints;
  private List<ForeignKeyScript> foreignKeys;
  private List<CheckConstraintScript> checkConstraints;
  private List<DefaultConstraintScript> defaultConstraints;

  internal TableScript(SqlTable parent) : base(parent) { }

  internal override bool IsDeferred
  {
    get { return true; }
  }

  internal override ActionKind Kind
  {
    get { return ActionKind.Prologue; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  /// <summary>
  /// Creates the list on first read, so callers can add to it without a null check.
  /// </summary>
  internal List<ColumnScript> Columns
  {
    get
    {
      if (columns == null)
      {
        columns = new List<ColumnScript>();
      }
      return columns;
    }
  }

  internal List<KeyConstraintScript> KeyConstraints
  {
    get
    {
      if (keyConstraints == null)
      {
        keyConstraints = new List<KeyConstraintScript>();
      }
      return keyConstraints;
    }
  }

  internal List<ForeignKeyScript> ForeignKeys
  {
    get
    {
      if (foreignKeys == null)
      {
        foreignKeys = new List<ForeignKeyScript>();
      }
      return foreignKeys;
    }
  }

  internal List<CheckConstraintScript> CheckConstraints
  {
    get
    {
      if (checkConstraints == null)
      {
        checkConstraints = new List<CheckConstraintScript>();
      }
      return checkConstraints;
    }
  }

  internal List<DefaultConstraintScript> DefaultConstraints
  {
    get
    {
      if (defaultConstraints == null)
      {
        defaultConstraints = new List<DefaultConstraintScript>();
      }
      return defaultConstraints;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    // CREATE TABLE needs at least one column, so an empty or never-read Columns list raises
    // ActionException before any text is written.
    if (columns == null || columns.Count == 0)
      throw new ActionException(this, "'CreateTable' action has no columns to create.");

    SqlTable table = (SqlTable)Entity;

    // The table's ANSI_NULLS setting is passed to SqlFormatter.ExecuteScript before CREATE TABLE
    // is appended.
    SqlFormatter.ExecuteScript(output, settings, new SessionOption[] { new SessionOption(SessionOptionNames.AnsiNulls, table.UsesAnsiNulls) });
    output.Append("CREATE TABLE ").Append(settings.QualifiedName(table)).Append(" (").Append(settings.NewLine);
    WriteConstraints(output, settings);
    output.Append(")");
  }

  /// <summary>
  /// Also called directly by UserTypeScript for table types, a path that does not go through the
  /// column check in WriteScript. The order is columns, check constraints, key constraints, then
  /// foreign keys. Every item after the columns is prefixed with a comma and a newline, so the
  /// separators rely on at least one column being written first.
  /// </summary>
  internal void WriteConstraints(IScriptOutput output, ScriptContext settings)
  {
    getStatementAsColumns(output, settings);

    getStatementsAsCheckConstraints(output, settings);

    getStatementsAsUniqueConstraints(output, settings);

    getStatementsAsForeignKeys(output, settings);
  }

  private void getStatementAsColumns(IScriptOutput output, ScriptContext settings)
  {
    // Maps each default constraint's column to its script, so each column finds its default by
    // lookup. Dictionary.Add throws ArgumentException if two default constraints point to the same
    // column.
    Dictionary<IDbEntity, DefaultConstraintScript> columnToDefaultConstr = null;
    if (defaultConstraints != null && defaultConstraints.Count > 0)
    {
      columnToDefaultConstr = new Dictionary<IDbEntity, DefaultConstraintScript>(defaultConstraints.Count);
      foreach (DefaultConstraintScript action in defaultConstraints)
      {
        DefaultConstraint constr = (DefaultConstraint)action.Entity;

        columnToDefaultConstr.Add(constr.ColumnRef(), action);
      }
    }

    // Columns
    for (int i = 0; i < columns.Count; i++)
    {
      if (i > 0)
        output.Append(",").Append(settings.NewLine);

      ColumnScript action = columns[i];

      output.Append(settings.Indentation);

      DefaultConstraintScript dce = null;
      // Columns with no matching default get null from TryGetValue.
      if (columnToDefaultConstr != null)
        columnToDefaultConstr.TryGetValue(action.Entity, out dce);

      // A default already set on the ColumnScript wins over the one from the list. The assignment
      // stays on the ColumnScript, so later writes of that column reuse it.
      if (action.DefaultConstraint == null)
      {
        action.DefaultConstraint = dce;
      }

      action.WriteColumnBody(output, settings);
    }
  }

  /// <summary>
  /// The check constraint text itself comes from CheckConstraintScript.WriteConstraint; this method
  /// only adds the comma, the newline and the indentation.
  /// </summary>
  private void getStatementsAsCheckConstraints(IScriptOutput output, ScriptContext settings)
  {
    if (checkConstraints != null && checkConstraints.Count > 0)
    {
      foreach (CheckConstraintScript action in checkConstraints)
      {
        output.Append(",").Append(settings.NewLine);
        output.Append(settings.Indentation);
        action.WriteConstraint(output, settings);
      }
    }
  }

  private void getStatementsAsUniqueConstraints(IScriptOutput output, ScriptContext settings)
  {
    if (keyConstraints != null && keyConstraints.Count > 0)
    {
      foreach (KeyConstraintScript action in keyConstraints)
      {
        output.Append(",").Append(settings.NewLine);
        output.Append(settings.Indentation);
        action.getStatementsAsConstraint(output, settings);
      }
    }
  }

  private void getStatementsAsForeignKeys(IScriptOutput output, ScriptContext settings)
  {
    if (foreignKeys != null && foreignKeys.Count > 0)
    {
      foreach (ForeignKeyScript action in foreignKeys)
      {
        output.Append(",").Append(settings.NewLine);
        output.Append(settings.Indentation);
        action.getStatementsAsConstraint(output, settings);
      }
    }
  }
}

/// <summary>
/// Scripts ALTER INDEX name ON table DISABLE for an existing index. Unlike the create scripts, its
/// Category is Both.
/// </summary>
internal sealed class DisableIndexScript : ScriptAction
{
  internal DisableIndexScript(SqlIndex parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Buffer; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Both; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    SqlIndex indexParent = (SqlIndex)Entity;

    output.Append("ALTER INDEX ");
    output.Append(settings.QuoteIdentifier(indexParent.Name));
    output.Append(" ON ");
    output.Append(settings.QualifiedName(indexParent.Parent));
    output.Append(" DISABLE");
  }
}

/// <summary>
/// Scripts a module by writing its stored definition after the session options taken from the
/// module.
/// </summary>
internal sealed class ObjectDefinitionScript : ScriptAction
{
  internal ObjectDefinitionScript(SqlModule parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Locale; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    SqlModule trig = (SqlModule)Entity;

    // CLR triggers cannot be scripted and throw NotImplementedException.
    if (trig.HasClrAssembly)
      throw new NotImplementedException();

    // ANSI_NULLS and QUOTED_IDENTIFIER are set from the trigger's own settings.
    SqlFormatter.ExecuteScript(
      output,
      settings,
      new SessionOption[]
      {
        new SessionOption(SessionOptionNames.AnsiNulls, trig.UsesAnsiNulls),
        new SessionOption(SessionOptionNames.QuotedIdentifier, trig.UsesQuotedIdentifier)
      }
      );
    // The definition is appended unchanged; this method adds no CREATE keyword and no terminator.
    output.Append(trig.Definition);
  }
}

/// <summary>
/// Scripts DISABLE TRIGGER for a module. Modules with a CLR assembly are rejected before any text
/// is written.
/// </summary>
internal sealed class DisableTriggerScript : ScriptAction
{
  internal DisableTriggerScript(SqlModule parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Version; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Both; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    SqlModule st = (SqlModule)Entity;

    if (st.HasClrAssembly)
      throw new NotImplementedException();

    output.Append("DISABLE TRIGGER ");
    output.Append(settings.QuoteIdentifier(st.Name));
    output.Append(" ON ");
    // EntityType is compared with the exact string "DdlTrigger". DDL triggers are disabled ON
    // DATABASE; all others are disabled on their qualified parent object.
    if (st.EntityType == "DdlTrigger")
    {
      output.Append("DATABASE");
    }
    else
    {
      output.Append(settings.QualifiedName(st.Parent));
    }
  }
}

/// <summary>
/// Sets a trigger's First or Last firing position for one statement type by calling
/// sp_settriggerorder.
/// </summary>
internal sealed class TriggerOrderScript : ScriptAction
{
  /// <summary>
  /// isFirst chooses between 'First' and 'Last'. statementType is passed through
  /// SqlFormatter.QuoteString as the third argument.
  /// </summary>
  private bool isFirst;
  private string statementType;

  internal TriggerOrderScript(SqlModule parent, bool isFirst, string statementType) : base(parent)
  {
    this.isFirst = isFirst;
    this.statementType = statementType;
  }

  internal override ActionKind Kind
  {
    get { return ActionKind.Version; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Both; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    SqlModule st = (SqlModule)Entity;

    if (st.HasClrAssembly)
      throw new NotImplementedException();

    // The name and statement type are written as string literals through SqlFormatter.QuoteString, since the procedure
    // takes them as string arguments.
    output.Append("EXEC sp_settriggerorder ").Append(SqlFormatter.QuoteString(st.Name)).Append(", ");
    // The order value is a fixed literal. For example, isFirst true with statementType INSERT on
    // trigger trg writes EXEC sp_settriggerorder, the quoted name, 'First', and the quoted INSERT.
    output.Append(isFirst ?
      "'First'"
      : "'Last'"
    ).Append(", ").Append(SqlFormatter.QuoteString(statementType));
    // A DDL trigger gets a fourth argument, 'DATABASE', as its namespace. Other triggers stop at
    // three arguments.
    if (st.EntityType == "DdlTrigger")
    {
      output.Append(", 'DATABASE'");
    }
  }
}

/// <summary>
/// Scripts CREATE TYPE for a user-defined type. It writes an alias over a primitive base type, or a
/// table type whose body comes from the TableScript it holds.
/// </summary>
internal sealed class UserTypeScript : ScriptAction
{
  /// <summary>
  /// Supplies the column and constraint text for table types. It is dereferenced only in the Table2
  /// branch.
  /// </summary>
  private TableScript tableScript;

  internal UserTypeScript(DataTypeBase parent, TableScript cta) : base(parent)
  {
    this.tableScript = cta;
  }

  internal override ActionKind Kind
  {
    get { return ActionKind.Batch; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal TableScript TableScript
  {
    get { return tableScript; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    DataTypeBase udt = (DataTypeBase)Entity;

    // CLR types cannot be scripted. A kind other than Primitive or Table2 writes only "CREATE
    // TYPE name".
    if (udt.GetTypeCategory() == ColumnRole.Clr)
      throw new NotImplementedException();

    output.Append("CREATE TYPE ").Append(settings.QualifiedName(Entity));
    // Primitive aliases write FROM, then the base type with its precision, scale and max length,
    // then NOT NULL when the type is non-nullable. Nullability is otherwise left implicit.
    if (udt.GetTypeCategory() == ColumnRole.Primitive)
    {
      PrimitiveType dataType = (PrimitiveType)Entity;
      output.Append(" FROM ").Append(SqlFormatter.GetSqlTypeName(((DataTypeBase)dataType).GetBaseDataType(), dataType.Precision, dataType.Scale, dataType.MaxLength));
      if (!dataType.IsNullable)
      {
        output.Append(" NOT NULL");
      }
    }
    else if (udt.GetTypeCategory() == ColumnRole.Table2)
    {
      // Table types reuse TableScript.WriteConstraints for the body, so the lists in that
      // TableScript must already hold the columns and constraints.
      output.Append(" AS TABLE (").Append(settings.NewLine);
      tableScript.WriteConstraints(output, settings);
      output.Append(")");
    }
  }
}

/// <summary>
/// Scripts a view by writing its stored definition after the session options taken from the view.
/// </summary>
internal sealed class RoutineDefinitionScript : ScriptAction
{
  internal RoutineDefinitionScript(ViewEntity parent) : base(parent) { }

  internal override ActionKind Kind
  {
    get { return ActionKind.Separator; }
  }

  internal override PairSide Category
  {
    get { return PairSide.Source; }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext settings)
  {
    _ = settings.ServerVersion.Edition;

    bool isSqlServer = SqlServerVersions.IsSql2000OrLater(settings.ServerVersion.Version);
    if (!isSqlServer)
      throw new NotImplementedException();

    ViewEntity view = (ViewEntity)Entity;

    // Both settings are read from the view, as for triggers.
    SqlFormatter.ExecuteScript(
        output,
        settings,
        new SessionOption[]
        {
          new SessionOption(SessionOptionNames.AnsiNulls, view.UsesAnsiNulls),
          new SessionOption(SessionOptionNames.QuotedIdentifier, view.UsesQuotedIdentifier)
        }
        );
    // As with ObjectDefinitionScript, the definition is appended unchanged, with nothing added
    // before or after it.
    output.Append(view.Definition);
  }
}
#endregion
