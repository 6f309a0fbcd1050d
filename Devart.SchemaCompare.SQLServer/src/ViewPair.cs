/*
 * Links a pair of views to their ViewsMapping. Initialize creates five child mappings with this
 * pair as parent, and both constructors call it, so copied pairs get fresh children. AddMappings
 * returns the children in construction order, and ApplyTo scripts the source view's definition
 * and, when loaded, its owner. Only the extended-property and permissions children have internal
 * setters; the index, statistics and trigger children stay as built.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbSources.SQLServer;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Pairs a source and target ViewEntity and owns the child mappings for its indexes, statistics,
/// triggers, extended properties and permissions.
/// </summary>
public sealed class ViewPair : EntityPair<ViewEntity>, Devart.SchemaCompare.SQLServer.ISyncPair
{
    private IndexMapping indexMapping;
    private StatisticsMapping statisticsMapping;
    private TriggerMapping triggerMapping;
    private ExtendedPropertyMapping extendedPropertyMapping;
    private PermissionsMapping permissionsMapping;

    internal ViewPair(ViewsMapping owner, ViewEntity source, ViewEntity target)
        : base(owner, source, target)
    {
        this.Initialize(owner);
    }
    internal ViewPair(ViewsMapping owner, ViewPair pair)
        : base(owner, pair)
    {
        this.Initialize(owner);
    }
    private void Initialize(ViewsMapping owner)
    {
        this.indexMapping = new IndexMapping(owner.OptionsStorage, this);
        this.statisticsMapping = new StatisticsMapping(owner.OptionsStorage, this);
        this.triggerMapping = new TriggerMapping(owner.OptionsStorage, this);
        this.extendedPropertyMapping = new ExtendedPropertyMapping(owner.OptionsStorage, this);
        permissionsMapping = new PermissionsMapping(owner.OptionsStorage, this);
    }

    public override void AddMappings(IList<IMapping> mappings)
    {
        mappings.Add(this.indexMapping);
        mappings.Add(this.statisticsMapping);
        mappings.Add(this.triggerMapping);
        mappings.Add(this.extendedPropertyMapping);
        mappings.Add(this.permissionsMapping);
    }

    public ViewsMapping GetOwner()
    {
        return (ViewsMapping)owner;
    }

    internal void SetOwner(ViewsMapping owner)
    {
        this.owner = owner;
    }

    public IndexMapping GetIndexMapping()
    {
        return this.indexMapping;
    }

    /// <summary>
    /// GetKeyMapping returns the statistics mapping, and GetConstraintMapping below returns the
    /// permissions mapping, as their return types state.
    /// </summary>
    public StatisticsMapping GetKeyMapping()
    {
        return this.statisticsMapping;
    }

    public TriggerMapping GetTriggerMapping()
    {
        return this.triggerMapping;
    }

    public ExtendedPropertyMapping GetExtendedPropertyMapping()
    {
        return this.extendedPropertyMapping;
    }

    internal void SetExtendedPropertyMapping(ExtendedPropertyMapping mapping)
    {
        this.extendedPropertyMapping = mapping;
    }

    public PermissionsMapping GetConstraintMapping()
    {
        return this.permissionsMapping;
    }

    internal void SetConstraintMapping(PermissionsMapping mapping)
    {
        this.permissionsMapping = mapping;
    }

    /// <summary>
    /// The tracker and marker arguments are not read. The definition action always comes first, so
    /// any ownership change is scripted after the view it applies to.
    /// </summary>
    void Devart.SchemaCompare.SQLServer.ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker tracker, EmptyMarker marker)
    {
        actions.Add(new RoutineDefinitionScript(base.Source));
        // Checks availability only, not support, before reading the owner through GetOwner().
        if (((DbEntity)base.Source).IsPartAvailable("Owner"))
            actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase)base.Source).GetOwner()));
    }
}
