/*
 * Folds deferred actions into the parent action they follow, editing the list in place.
 * GroupActions picks a Process overload by the parent's kind: a table script takes the run of its
 * child column, default, check, key and foreign-key scripts; a role or schema creation takes one
 * directly following authorization action as its Owner; a column script takes the first later
 * default-constraint script for its column. Absorbed actions leave the list while it is being
 * walked.
 */
using Devart.DbEntities;
using System;
using System.Collections.Generic;

internal sealed class ActionGrouper
{
    internal ActionGrouper()
    {
    }

    public void GroupActions(List<ScriptAction> actions)
    {
        for (int i = 0; i < actions.Count; i++)
        {
            ScriptAction action = actions[i];
            // Only deferred actions can be parents here. The last action is skipped because each
            // handler reads at least the next action.
            if (!action.IsDeferred || (i >= (actions.Count - 1)))
            {
                continue;
            }
            int startIndex = i + 1;
            // A column script removes its one absorbed action itself, so it skips the successor
            // check and the RemoveRange below.
            if (action.Kind == ActionKind.Epilogue)
            {
                this.Process((ColumnScript) action, actions, startIndex);
                continue;
            }
            if (!actions[startIndex].IsDeferred)
            {
                continue;
            }
            int count = startIndex;
            if (action.Kind == ActionKind.Prologue)
            {
                count = this.Process((TableScript) action, actions, startIndex);
            }
            else if (action.Kind == ActionKind.Data)
            {
                count = this.Process((CreateRoleAction) action, actions, startIndex);
            }
            else if (action.Kind == ActionKind.Encoding)
            {
                count = this.Process((CreateSchema) action, actions, startIndex);
            }
            // count is the index just past the consumed run, so a value equal to startIndex means
            // nothing was absorbed.
            if (count > startIndex)
            {
                actions.RemoveRange(startIndex, count - startIndex);
            }
        }
    }

    /// <summary>
    /// Consumes actions while they belong to this table. Children whose Parent is the table fill
    /// its collections; Spacer and Cursor children, and Abort or Server actions on the table
    /// itself, are set aside; anything else ends the run. Set-aside actions are inserted again
    /// after the run so they survive the caller's RemoveRange. Example: [T, C1, D1, X(Server on T),
    /// Y] returns 4 with the list [T, C1, D1, X, X, Y], which the caller cuts to [T, X, Y].
    /// </summary>
    private int Process(TableScript parentOp, List<ScriptAction> actions, int index)
    {
        IDbEntity dbEntity = parentOp.Entity;
        int num = index;
        List<ScriptAction> list = null;
        while (num < actions.Count)
        {
            ScriptAction item = actions[num];
            if (((item.Entity != null) && item.Entity.IsPartSupported("Parent")) && (item.Entity.IsPartAvailable("Parent") && ((object) item.Entity.Parent == (object) dbEntity)))
            {
                if (item.Kind == ActionKind.Epilogue)
                {
                    parentOp.Columns.Add((ColumnScript) item);
                }
                else if (item.Kind == ActionKind.Boundary)
                {
                    parentOp.DefaultConstraints.Add((DefaultConstraintScript) item);
                }
                else if (item.Kind == ActionKind.Terminator)
                {
                    parentOp.CheckConstraints.Add((CheckConstraintScript) item);
                }
                else if (item.Kind == ActionKind.Padding)
                {
                    parentOp.KeyConstraints.Add((KeyConstraintScript) item);
                }
                else if (item.Kind == ActionKind.Trailer)
                {
                    parentOp.ForeignKeys.Add((ForeignKeyScript) item);
                }
                else if ((item.Kind == ActionKind.Spacer) || (item.Kind == ActionKind.Cursor))
                {
                    if (list == null)
                    {
                        list = new List<ScriptAction>();
                    }
                    list.Add(item);
                }
                else
                {
                    break;
                }
            }
            else
            {
                if (((item.Kind != ActionKind.Abort) && (item.Kind != ActionKind.Server)) || (item.Entity != dbEntity))
                {
                    break;
                }
                if (list == null)
                {
                    list = new List<ScriptAction>();
                }
                list.Add(item);
            }
            num++;
        }
        if (list != null)
        {
            actions.InsertRange(num, list);
        }
        return num;
    }

    /// <summary>
    /// Checks only the action at index, which GroupActions guarantees exists. A Server action on
    /// the same entity becomes the Owner and counts as consumed; the CreateSchema overload does the
    /// same.
    /// </summary>
    private int Process(CreateRoleAction schemaAction, List<ScriptAction> actions, int index)
    {
        ScriptAction action = actions[index];
        if ((action.Kind == ActionKind.Server) && (action.Entity == schemaAction.Entity))
        {
            schemaAction.Owner = (AlterAuthorizationAction) action;
            index++;
        }
        return index;
    }

    private int Process(CreateSchema createSchema, List<ScriptAction> actions, int index)
    {
        ScriptAction action = actions[index];
        if ((action.Kind == ActionKind.Server) && (action.Entity == createSchema.Entity))
        {
            createSchema.Owner = (AlterAuthorizationAction) action;
            index++;
        }
        return index;
    }

    /// <summary>
    /// Searches all later actions and takes only the first default-constraint script whose
    /// ColumnRef is this column, removing that action here.
    /// </summary>
    private void Process(ColumnScript parentOp, List<ScriptAction> actions, int startIndex)
    {
        for (int i = startIndex; i < actions.Count; i++)
        {
            ScriptAction action = actions[i];
            if ((action.Kind == ActionKind.Boundary) && ((object) ((DefaultConstraint) action.Entity).ColumnRef() == (object) parentOp.Entity))
            {
                parentOp.DefaultConstraint = (DefaultConstraintScript) action;
                actions.RemoveAt(i);
                return;
            }
        }
    }
}
