/*
 * Removes from each dependant action's Dependents the dependency nodes whose option kind is
 * Comment, Extension or Role.
 */
using System.Collections.Generic;

internal static class DependencyPruner
{
    internal static void PruneDependencies(IList<ActionDependency> dependencyNodes, ChangeTracker tracker)
    {
        for (int i = 0; i < dependencyNodes.Count; i++)
        {
            ActionDependency dependencyNode = dependencyNodes[i];
            if (!CheckNode(dependencyNode))
            {
                continue;
            }
            ScriptAction dependant = dependencyNode.First;
            dependant.Dependents.Remove(dependencyNode);
            // For a multi-dependency, its nested nodes are removed from the same Dependents list
            // as well.
            if (!dependencyNode.IsMultiDependency)
            {
                continue;
            }
            for (int j = 0; j < dependencyNode.Dependencies.Count; j++)
            {
                dependant.Dependents.Remove(dependencyNode.Dependencies[j]);
            }
        }
    }

    /// <summary>
    /// A multi-dependency qualifies only when every nested node does, checked recursively, so an
    /// empty one qualifies. A simple node without an Option never qualifies.
    /// </summary>
    private static bool CheckNode(ActionDependency node)
    {
        int num;
        if (node.IsMultiDependency)
        {
            for (num = 0; num < node.Dependencies.Count; num++)
            {
                if (!CheckNode(node.Dependencies[num]))
                {
                    return false;
                }
            }
            return true;
        }
        if (node.Option == null)
        {
            return false;
        }
        ObjectKind2 type = node.Option.Kind();
        return (((type == ObjectKind2.Comment) || (type == ObjectKind2.Extension)) || (type == ObjectKind2.Role));
    }
}
