/*
 * Reorders the tracker's statements so each action comes after the actions it waits on, using a
 * work queue rather than recursion.
 */
using System.Collections.Generic;

internal static class DependencySorter
{
    // Methods
    internal static bool TopologicalSort(ChangeTracker tracker)
    {
        List<ScriptAction> actions = tracker.statements;
        Dictionary<ScriptAction, SortState> dictionary = new Dictionary<ScriptAction, SortState>(actions.Count);
        int count = actions.Count;
        for (int i = 0; i < actions.Count; i++)
        {
            ScriptAction key = actions[i];
            SortState item = new SortState();
            dictionary[key] = item;
        }
        LinkedList<ScriptAction> list2 = new LinkedList<ScriptAction>(actions);
        List<ScriptAction> list3 = new List<ScriptAction>(actions.Count);
        while (list2.Count > 0)
        {
            ScriptAction sourceAction = list2.First.Value;
            list2.RemoveFirst();
            SortState item2 = dictionary[sourceAction];
            item2.IsVisited = true;
            if ((sourceAction.Dependents != null) && (item2.ResolvedCount != sourceAction.Dependents.Count))
            {
                continue;
            }
            list3.Add(sourceAction);
            if (sourceAction.Prerequisites != null)
            {
                for (int j = 0; j < sourceAction.Prerequisites.Count; j++)
                {
                    ActionDependency node = sourceAction.Prerequisites[j];
                    ScriptAction action2 = node.First;
                    SortState item3 = dictionary[action2];
                    item3.ResolvedCount++;
                    // Queuing only visited actions again, and clearing the flag, keeps an action
                    // from being in the queue twice.
                    if (item3.IsVisited)
                    {
                        item3.IsVisited = false;
                        list2.AddLast(action2);
                    }
                }
            }
        }
        if (list3.Count != count)
        {
            return false;
        }
        actions.Clear();
        actions.AddRange(list3);
        return true;
    }

    // Nested Types
    private sealed class SortState
    {
        // Fields
        public bool IsVisited;
        public int ResolvedCount;
    }
}
