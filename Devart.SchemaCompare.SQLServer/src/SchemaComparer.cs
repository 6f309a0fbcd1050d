/*
 * Turns a DatabaseComparison into an ordered list of ScriptActions, all built in one shared
 * ChangeTracker. It indexes dependency links by entity, walks the pair tree to map entities to
 * pairs with one list each, and lets sync pairs emit actions. It then links actions by
 * dependencies, sorts them topologically while reducing loops, and groups them. Finally it inserts
 * setup actions and moves Abort actions last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

internal static class SchemaComparer
{
  /// <summary>
  /// The steps depend on each other: the indexes and pair map must exist before actions are
  /// generated, and dependencies before sorting. Setup is inserted only after the final order is
  /// known.
  /// </summary>
  internal static PairCollection Compare(DatabaseComparison comparison)
  {
    ChangeTracker context = new ChangeTracker();
    if (comparison.sourceObjects != null)
      FillPairIndexes(comparison.sourceObjects, context);
    if (comparison.targetObjects != null)
      FillPairIndexes(comparison.targetObjects, context);

    FillPairNodeMapping(((IMapping)comparison.GetMapping()).ParentPair, context);

    TransformEntityTree(context);
    AddConstraintCheckAndEnable(context);

    bool repeat;
    // ReorderIndexes returns false, so the outer loop repeats only when loops were reduced. The
    // inner loop re-sorts after each reduction until the sort succeeds.
    do
    {
      repeat = ReorderIndexes(context);
      while (!DependencySorter.TopologicalSort(context))
        repeat |= ReduceDependencyLoops(context);
    } while (repeat);

    AddIndexEnable(context);
    AddSetup(context);
    PostProcess(context);

    PairCollection result = new PairCollection(context.statements);
    return result;
  }

  /// <summary>
  /// Groups links by source entity and by target entity, so one link can appear under both; each
  /// new list starts with capacity 1.
  /// </summary>
  private static void FillPairIndexes(IList<DependencyLink> inputRelations, ChangeTracker context)
  {
    for (int i = 0; i < inputRelations.Count; i++)
    {
      DependencyLink inputRelation = inputRelations[i];
      if (inputRelation.Source() != null)
      {
        IList<DependencyLink> pairRelations;
        if (!context.sourceStatements.TryGetValue(inputRelation.Source(), out pairRelations))
        {
          pairRelations = new List<DependencyLink>(1);
          context.sourceStatements[inputRelation.Source()] = pairRelations;
        }
        pairRelations.Add(inputRelation);
      }

      if (inputRelation.Target() != null)
      {
        IList<DependencyLink> pairRelations;
        if (!context.targetStatements.TryGetValue(inputRelation.Target(), out pairRelations))
        {
          pairRelations = new List<DependencyLink>(1);
          context.targetStatements[inputRelation.Target()] = pairRelations;
        }
        pairRelations.Add(inputRelation);
      }
    }
  }

  /// <summary>
  /// Depth-first. Registers the pair under each non-null entity, a later pair with the same entity
  /// replacing an earlier one. It adds a pair's list before its members' lists, so parents precede
  /// children in context.lists.
  /// </summary>
  private static void FillPairNodeMapping(IPair pair, ChangeTracker context)
  {
    if (pair.Source != null)
      context.pairByEntity[pair.Source] = pair;
    if (pair.Target != null)
      context.pairByEntity[pair.Target] = pair;

    PairStatementList node = new PairStatementList(pair);
    context.lists.Add(node);
    context.listByPair[pair] = node;

    List<IMapping> mappings = new List<IMapping>();
    ((IPairInternal)pair).AddMappings(mappings);
    for (int i = 0; i < mappings.Count; i++)
    {
      IMapping mapping = mappings[i];
      for (int j = 0; j < mapping.Count; j++)
      {
        IPair memberPair = mapping.GetPair(j);
        FillPairNodeMapping(memberPair, context);
      }
    }
  }

  /// <summary>
  /// Each pair implementing ISyncPair adds actions to its own list, with one EmptyMarker shared by
  /// all, and the list is then registered; other pairs add nothing.
  /// </summary>
  private static void TransformEntityTree(ChangeTracker context)
  {
    EmptyMarker marker = new EmptyMarker();
    for (int i = 0; i < context.lists.Count; i++)
    {
      PairStatementList node = context.lists[i];
      ISyncPair entityPair = node.Pair() as ISyncPair;
      if (entityPair != null)
      {
        entityPair.ApplyTo(node, context, marker);
        context.Register(node);
      }
    }
  }

  /// <summary>
  /// Adds ordering edges. A Source action gets, for each link from its entity, the first Source
  /// action on the link's target entity within that entity's pair. A Both action gets the first
  /// Source action on its own entity within its own pair, with no link.
  /// </summary>
  private static void AddConstraintCheckAndEnable(ChangeTracker context)
  {
    for (int i = 0; i < context.statements.Count; i++)
    {
      ScriptAction command = context.statements[i];
      IDbEntity dbEntity = command.Entity;
      if (dbEntity != null)
      {
        PairSide commandType = command.Category;
        if (commandType == PairSide.Source)
        {
          IList<DependencyLink> ignoreDependencies;
          if (command.Entity != null && context.sourceStatements.TryGetValue(command.Entity, out ignoreDependencies))
          {
            for (int j = 0; j < ignoreDependencies.Count; j++)
            {
              DependencyLink ignoreDependency = ignoreDependencies[j];
              IPair pair;
              if (ignoreDependency.Target() != null && context.pairByEntity.TryGetValue(ignoreDependency.Target(), out pair))
              {
                // FillPairNodeMapping fills pairByEntity and listByPair together, so this lookup
                // finds a list.
                PairStatementList memberPairNode = context.listByPair[pair];
                for (int k = 0; k < memberPairNode.Count; k++)
                {
                  ScriptAction targetCommand = memberPairNode[k];
                  if (targetCommand.Category == PairSide.Source && targetCommand.Entity == ignoreDependency.Target())
                  {
                    command.AddDependent(targetCommand, ignoreDependency);
                    break;
                  }
                }
              }
            }
          }
        }
        else if (commandType != PairSide.Target && commandType == PairSide.Both &&
          command.Entity != null)
        {
          // The action must be recorded in pairByStatement; otherwise the indexer throws
          // KeyNotFoundException.
          IPair pair = context.pairByStatement[command];
          PairStatementList pairNode = context.listByPair[pair];
          for (int j = 0; j < pairNode.Count; j++)
          {
            ScriptAction identityInsert = pairNode[j];
            if (identityInsert.Category == PairSide.Source && identityInsert.Entity == command.Entity)
            {
              command.AddDependent(identityInsert, null);
              break;
            }
          }
        }
      }
    }
  }

  private static bool ReorderIndexes(ChangeTracker context)
  {
    return false;
  }

  /// <summary>
  /// Iterative depth-first search over Dependents edges. On each loop found, it hands the loop's
  /// edges to DependencyPruner and reports true.
  /// </summary>
  private static bool ReduceDependencyLoops(ChangeTracker context)
  {
    bool found = false;
    List<ScriptAction> chain = new List<ScriptAction>();
    List<int> commandIndexes = new List<int>();
    HashSet<ScriptAction> studied = new HashSet<ScriptAction>();
    Dictionary<ScriptAction, int> enums = new Dictionary<ScriptAction, int>();
    foreach (ScriptAction command in context.statements)
    {
      if (!studied.Contains(command))
      {
        studied.Add(command);
        // An action lacking either dependents or prerequisites cannot lie on a loop, so it starts
        // no search.
        if (command.Dependents == null || command.Dependents.Count == 0 ||
          command.Prerequisites == null || command.Prerequisites.Count == 0)
          continue;

        // chain is the current path, commandIndexes holds the next edge to try for each entry, and
        // enums maps each path entry to its position.
        chain.Add(command);
        enums[command] = 0;
        commandIndexes.Add(0);
        while (chain.Count != 0)
        {
          int index = chain.Count - 1;
          ScriptAction deepestCommand = chain[index];
          int enumIndex = commandIndexes[index];
          IList<ActionDependency> forwardDependencies = deepestCommand.Dependents;
          // All edges tried: the action leaves the path but stays in studied, so it is not entered
          // again.
          if (forwardDependencies == null || enumIndex >= forwardDependencies.Count)
          {
            chain.RemoveAt(index);
            commandIndexes.RemoveAt(index);
            enums.Remove(deepestCommand);
            continue;
          }

          commandIndexes[index] = enumIndex + 1;
          ScriptAction toCommand = forwardDependencies[enumIndex].Second;
          int toIndex;
          if (!enums.TryGetValue(toCommand, out toIndex))
            toIndex = -1;

          if (toIndex == index)
            continue;

          if (toIndex < 0)
          {
            // An action visited earlier but no longer on the path is not entered again.
            if (studied.Contains(toCommand))
              continue;
            else
            {
              studied.Add(toCommand);
              chain.Add(toCommand);
              commandIndexes.Add(0);
              enums[toCommand] = chain.Count - 1;
              continue;
            }
          }

          // The target is on the path at toIndex, closing a loop over chain[toIndex..end]. For a
          // path A, B, C where C leads back to A, toIndex is 0 and the edges collected are A to B,
          // B to C and C to A.
          List<ActionDependency> nestedDependencies = new List<ActionDependency>(chain.Count);
          for (int i = toIndex; i < chain.Count; i++)
          {
            ScriptAction command1 = chain[i];
            // The edge just followed from this entry, merged by Chain with any other edge from the
            // same action to the same target.
            int commandIndex = commandIndexes[i] - 1;
            ActionDependency nestedDependency = command1.Dependents[commandIndex];
            for (int j = 0; j < command1.Dependents.Count; j++)
            {
              if (j != commandIndex)
              {
                ActionDependency toScriptCommandDependency = command1.Dependents[j];
                if (ReferenceEquals(toScriptCommandDependency.Second, nestedDependency.Second))
                  nestedDependency = nestedDependency.Chain(toScriptCommandDependency);
              }
            }
            nestedDependencies.Add(nestedDependency);
          }
          // The search continues from the same place after pruning.
          DependencyPruner.PruneDependencies(nestedDependencies, context);
          found = true;
        }
      }
    }
    return found;
  }

  private static void AddIndexEnable(ChangeTracker context)
  {
    List<ScriptAction> topologicalSortedCommands = context.statements;
    ActionGrouper rebuildIndexChain = new ActionGrouper();
    rebuildIndexChain.GroupActions(topologicalSortedCommands);
  }

  /// <summary>
  /// Finds the first Statement action, treated as the CreateDatabase, and moves one further if the
  /// next action is Server on the same entity. It inserts the rowversion script after that point,
  /// then adds setup for each range. For [X, Create, Server, Y, Z] the split is 2 and the script
  /// goes to 3.
  /// </summary>
  private static void AddSetup(ChangeTracker context)
  {
    int setupInsertPos = 0;
    CreateDatabase change = null;
    for (; setupInsertPos < context.statements.Count; setupInsertPos++)
    {
      if (context.statements[setupInsertPos].Kind == ActionKind.Statement)
      {
        change = (CreateDatabase)context.statements[setupInsertPos];
        if (setupInsertPos + 1 >= context.statements.Count ||
          context.statements[setupInsertPos + 1].Kind != ActionKind.Server ||
          context.statements[setupInsertPos + 1].Entity != change.Entity)
          break;
        setupInsertPos++;
        break;
      }
    }
    // Schema setup is inserted before master setup, because inserting at 0 first would shift the
    // positions it uses.
    context.statements.Insert(setupInsertPos + 1, AddAddRuleXmlSchemaCollectionScriptCommand());
    AddSchemaChangeSetup(context, setupInsertPos + 1, context.statements.Count - 1, change.Entity.Name,
      ScriptTarget.Schema, true);
    AddSchemaChangeSetup(context, 0, setupInsertPos, "master", ScriptTarget.Server, false);
  }

  /// <summary>
  /// Inserts at beginPos a USE, SET LANGUAGE for the current UI culture, and a block of session
  /// options. With requestBodies it also adds SERIALIZABLE and BEGIN TRANSACTION, plus a COMMIT
  /// after endPos shifted by the number of actions inserted.
  /// </summary>
  private static void AddSchemaChangeSetup(ChangeTracker context, int beginPos, int endPos, string schemaName, 
    ScriptTarget scriptOption, bool requestBodies)
  {
    List<ScriptAction> commands = context.statements;
    int insertPos = beginPos;
    SetOptions properties = new SetOptions();
    properties.Options.Add(new SessionOption(SessionOptionNames.AnsiNulls, true));
    properties.Options.Add(new SessionOption(SessionOptionNames.AnsiPadding, true));
    properties.Options.Add(new SessionOption(SessionOptionNames.AnsiWarnings, true));
    properties.Options.Add(new SessionOption(SessionOptionNames.Arithabort, true));
    properties.Options.Add(new SessionOption(SessionOptionNames.ConcatNullYieldsNull, true));
    properties.Options.Add(new SessionOption(SessionOptionNames.NoCount, true));
    properties.Options.Add(new SessionOption(SessionOptionNames.QuotedIdentifier, true));
    properties.Options.Add(new SessionOption(SessionOptionNames.ImplicitTransactions, false));
    properties.Options.Add(new SessionOption(SessionOptionNames.NumericRoundAbort, false));
    properties.Options.Add(new SessionOption(SessionOptionNames.XactAbort, false));
    commands.Insert(insertPos++, new UseDatabase(schemaName, scriptOption));
    commands.Insert(insertPos++, new SetLanguage(CultureInfo.CurrentUICulture.LCID));
    commands.Insert(insertPos++, properties);
    if (requestBodies)
    {
      commands.Insert(insertPos++, new SetOptions(new SessionOption(SessionOptionNames.TransactionIsolationLevel, (string)null,
        IsolationLevelNames.Serializable)));
      commands.Insert(insertPos++, new BeginTransaction());
      // With beginPos 3, endPos 5 and five actions inserted, insertPos is 8, so COMMIT goes to 5 +
      // 1 + 5 = 11, just after the former last action, now at 10.
      commands.Insert(endPos + 1 + (insertPos - beginPos), new CommitTransaction());
    }
  }

  /// <summary>
  /// Moves each Abort action to the end, keeping their order. i shrinks so moved actions are not
  /// seen again, and j steps back to examine the action that shifted into the freed slot.
  /// </summary>
  private static void PostProcess(ChangeTracker context)
  {
    for (int i = context.statements.Count, j = 0; j < i; j++)
    {
      ScriptAction command = context.statements[j];
      if (command.Kind == ActionKind.Abort)
      {
        context.statements.RemoveAt(j);
        context.statements.Add(command);
        i--;
        j--;
      }
    }
  }

  private static SqlScript AddAddRuleXmlSchemaCollectionScriptCommand()
  {
    return new SqlScript("IF (CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) NOT LIKE '%Azure%') BEGIN\r\n" +
      "\tEXEC sp_executesql\r\n" +
      "N'CREATE FUNCTION get_new_rowversion()\r\n" +
      "RETURNS varbinary(8)\r\n" +
      "BEGIN\r\n" +
      "  RETURN CONVERT(varbinary(8), @@DBTS + 1)\r\n" +
      "END'\r\n" +
      "\tEXEC sp_addextendedproperty 'microsoft_database_tools_support', 1, 'Schema', 'dbo', 'Function', 'get_new_rowversion'\r\n" +
      "END");
  }
}
