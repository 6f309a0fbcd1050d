/*
 * Pairs a source permission with a target permission and turns the source side into one script
 * action.
 */
using Devart.Compare;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class PermissionPair : EntityPair<Permission>, ISyncPair
{
    internal PermissionPair(IMapping parent, Permission source, Permission target) : base(parent, source, target)
    {
    }

    internal PermissionPair(IMapping parent, PermissionPair basePair) : base(parent, basePair)
    {
    }

    /// <summary>
    /// Adds nothing, so a mapping refresh does not descend below permission pairs.
    /// </summary>
    public override void AddMappings(IList<IMapping> children)
    {
    }

    /// <summary>
    /// Only the source permission's state is read: GroupObject or WriteObject grants, DefaultObject
    /// denies, RuleObject revokes, and any other state adds no action.
    /// </summary>
    void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker tracker, EmptyMarker marker)
    {
        ConstraintCode privilege = base.Source.State;
        if ((privilege == ConstraintCode.GroupObject) || (privilege == ConstraintCode.WriteObject))
        {
            actions.Add(new GrantPermissionAction(base.Source));
        }
        else if (privilege == ConstraintCode.DefaultObject)
        {
            actions.Add(new DenyPermissionAction(base.Source));
        }
        else if (privilege == ConstraintCode.RuleObject)
        {
            actions.Add(new RevokePermissionAction(base.Source));
        }
    }
}
