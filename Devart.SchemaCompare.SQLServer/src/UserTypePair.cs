/*
 * Links a pair of user-defined types to its TypesMapping and creates its extended-property and
 * permissions children in Initialize. ApplyTo branches on the source's type category. A table type
 * is expanded into a full TableScript built from its underlying SqlTable, and any other type is
 * scripted without one. In both cases an ownership action may follow.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two DataTypeBase objects. Table types are scripted with their columns and constraints.
/// </summary>
public sealed class UserTypePair : EntityPair<DataTypeBase>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;
  private PermissionsMapping membersMapping;

  internal UserTypePair(TypesMapping owner, DataTypeBase source, DataTypeBase target)
    : base((IMapping) owner, source, target)
  {
    this.Initialize(owner);
  }

  internal UserTypePair(TypesMapping owner, UserTypePair pair)
    : base((IMapping) owner, (EntityPair<DataTypeBase>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(TypesMapping owner)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
    this.membersMapping = new PermissionsMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
    mappings.Add((IMapping) this.membersMapping);
  }

  public TypesMapping GetOwner()
  {
    return (TypesMapping) this.owner;
  }

  internal void SetOwner(TypesMapping mapping)
  {
    this.owner = (IMapping) mapping;
  }

  public ExtendedPropertyMapping GetExtendedPropertyMapping()
  {
    return this.optionsMapping;
  }

  internal void SetOptionsMapping(ExtendedPropertyMapping mapping)
  {
    this.optionsMapping = mapping;
  }

  public PermissionsMapping GetPermissionsMapping()
  {
    return this.membersMapping;
  }

  internal void SetMembersMapping(PermissionsMapping mapping)
  {
    this.membersMapping = mapping;
  }

  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    // Table2 selects the table-type branch. The cast to TableType throws InvalidCastException for
    // a source in this category that is not a TableType.
    if (base.Source.GetTypeCategory() == ColumnRole.Table2)
    {
      TableType tableType = (TableType) base.Source;
      SqlTable table = tableType.GetTable();
      TableScript tableScript = new TableScript(table);
      // Columns are always copied. Check, default and unique-key constraints are copied only when
      // their part was loaded on the table, so a table type read without those parts scripts its
      // columns only.
      foreach (SqlColumn column in table.Columns)
        tableScript.Columns.Add(new ColumnScript(column));
      if (((DbEntity) table).IsPartAvailable("CheckConstraints"))
      {
        foreach (CheckConstraintEntity constraint in table.CheckConstraints)
          tableScript.CheckConstraints.Add(new CheckConstraintScript(constraint));
      }
      if (((DbEntity) table).IsPartAvailable("DefaultConstraints"))
      {
        foreach (DefaultConstraint constraint in table.DefaultConstraints)
          tableScript.DefaultConstraints.Add(new DefaultConstraintScript(constraint));
      }
      if (((DbEntity) table).IsPartAvailable("UniqueKeys"))
      {
        foreach (UniqueKey key in table.UniqueKeys)
          tableScript.KeyConstraints.Add(new KeyConstraintScript(key));
      }
      // The finished TableScript travels inside the UserTypeScript rather than as a separate
      // action, so one action covers the whole table type.
      actions.Add(new UserTypeScript(tableType, tableScript));
    }
    else
      actions.Add(new UserTypeScript(base.Source, (TableScript) null));
    // This check runs after both branches, so a table type also gets an AlterAuthorizationAction
    // when its Owner part is available.
    if (!((DbEntity) base.Source).IsPartAvailable("Owner"))
      return;
    actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase) base.Source).GetOwner()));
  }
}
