using Devart.Compare;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class SqlEntityPair : EntityPair<ComparableEntity>, ISyncPair
{
    internal SqlEntityPair(IMapping parent, ComparableEntity source, ComparableEntity target) : base(parent, source, target)
    {
    }

    internal SqlEntityPair(IMapping parent, SqlEntityPair basePair) : base(parent, basePair)
    {
    }

    public override void AddMappings(IList<IMapping> children)
    {
    }

    void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker tracker, EmptyMarker marker)
    {
        // The privilege kind of the source permission alone picks the action; the target is never
        // consulted here.
        ConstraintCode privilege = base.Source.State;
        // Any other kind, including an unrecognised one, adds no action.
        if ((privilege == ConstraintCode.GroupObject) || (privilege == ConstraintCode.WriteObject))
        {
            actions.Add(new CreateObjectAction(base.Source));
        }
        else if (privilege == ConstraintCode.DefaultObject)
        {
            actions.Add(new DropObjectAction(base.Source));
        }
        else if (privilege == ConstraintCode.RuleObject)
        {
            actions.Add(new AlterObjectAction(base.Source));
        }
    }
}
