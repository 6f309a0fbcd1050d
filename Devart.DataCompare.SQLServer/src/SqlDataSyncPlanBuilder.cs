/*
 * Turns a data comparison result into an ordered list of SQL Server synchronization steps, wrapped
 * in a plan. Build works table by table. It picks truncate, delete, update, re-insert and insert
 * steps from the compare counters, then adds index, trigger, constraint, identity and foreign-key
 * steps around them, recording each ordering rule as a dependency between two steps.
 * FindAndSolveFKCycles breaks cycles among foreign keys by cutting keys that must then be dropped
 * and recreated. Sort orders all steps by their dependencies, after which session, backup,
 * transaction, sequence and DDL-trigger steps are placed around them and each step gets a
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using System.Globalization;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Holds no static state besides two constants, so everything a Build call gathers lives in its
    /// own locals.
    /// </summary>
    internal static class SqlDataSyncPlanBuilder
    {
        /// <summary>
        /// Automatic index dropping needs more than this many changed rows, counted as inserts plus
        /// updates plus deletes.
        /// </summary>
        private const long DropIndexMinRows = 1000;
        /// <summary>
        /// Automatic index dropping also needs the rows left after synchronization, divided by the
        /// changed rows, to stay below this ratio; the worked example is where dropIndexes is
        /// computed.
        /// </summary>
        private const double DropIndexMaxRatio = 3;

        /// <summary>
        /// Returns the plan for the first database pair of the project. Dependencies are collected
        /// for every selected table, then one global sort orders them. Throws ArgumentNullException
        /// for a null argument and InvalidOperationException when the collected dependencies form a
        /// cycle. With no work at all, the plan gets an empty list and no session or transaction
        /// steps.
        /// </summary>
        internal static SqlDataSyncPlan Build(SqlDataProject project, DataCompareResult compareResult)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (compareResult == null)
                throw new ArgumentNullException("compareResult");

            // Only the first database pair is planned; its target supplies the edition and version
            // that gate the Azure-specific and version-specific steps below.
            SqlServerVersionInfo serverInfo = project.Mapping[0].Target.GetServerInfo();
            bool isAzure = serverInfo.Edition == SqlServerEditions.Azure;
            SqlDataCompareOptionsStorage optionsStorage = project.Mapping.OptionsStorage;
            SqlDatabasePair databasePair = project.Mapping[0];

            int tableCount = compareResult.Count;
            List<SqlTablePair> allTablePairs = new List<SqlTablePair>(tableCount);
            for (int i = 0; i < compareResult.Count; i++)
            {
                // The result is read by position through its IList view. A pair goes on to
                // planning only if its Sync option, read from the pair's own owner storage, is
                // set.
                TableCompareResult entry = ((IList<TableCompareResult>)compareResult)[i];

                SqlTablePair tablePair = (SqlTablePair)entry.GetPair();
                if (tablePair.Owner.OptionsStorage.Sync.Get(tablePair))
                    allTablePairs.Add(tablePair);
            }

            List<SqlDataSyncStep> syncSteps = new List<SqlDataSyncStep>();
            List<TableSteps> allTableSteps = new List<TableSteps>();
            Dictionary<IDbEntity, TableSteps> targetTableStepsMap = new Dictionary<IDbEntity, TableSteps>();

            // fake steps need to set execution order
            List<Dependency<SqlDataSyncStep>> stepDependencies = new List<Dependency<SqlDataSyncStep>>();
            // Links each re-insert step to its update step, so that at the end the re-insert
            // step's sorted position can be stored on the update step.
            Dictionary<SqlDataSyncStep_ReInsertRows, SqlDataSyncStep_UpdateRows> reInsertToUpdate = new Dictionary<SqlDataSyncStep_ReInsertRows, SqlDataSyncStep_UpdateRows>();
            FakeStep inserts = new FakeStep();
            FakeStep updates = new FakeStep();
            FakeStep reInserts = new FakeStep();
            FakeStep deletes = new FakeStep();
            // Dependency(a, b) makes a come after b once sorted. These three fix the phase markers
            // in the order deletes, updates, reInserts, inserts. Each table's row steps are hooked
            // in between the markers of their phase.
            stepDependencies.Add(new Dependency<SqlDataSyncStep>(updates, deletes));
            stepDependencies.Add(new Dependency<SqlDataSyncStep>(reInserts, updates));
            stepDependencies.Add(new Dependency<SqlDataSyncStep>(inserts, reInserts));

            // Shared by all tables: maps each dropped-and-recreated Index entity to its drop and
            // create steps. Foreign-key resolution looks here to tie a key to the index it
            // references.
            Dictionary<IDbEntity, KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>> dropCreateSteps = new Dictionary<IDbEntity, KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>>();

            for (int i = 0; i < allTablePairs.Count; i++)
            {
                SqlTablePair tablePair = allTablePairs[i];

                TableCompareResult entry = compareResult.GetResult(tablePair);

                TableSyncInfo tableInfo = new TableSyncInfo();

                bool overwrite = optionsStorage.Overwrite.Get(tablePair);
                bool safeAzureSupport = optionsStorage.SafeAzureSupport.Get(tablePair);

                // With overwrite, the table is truncated instead of deleted and updated row by
                // row, so RowsToDelete and RowsToUpdate are not set from the counters.
                if (overwrite)
                {
                    tableInfo.Truncate = true;
                }
                else
                {
                    tableInfo.RowsToDelete = entry.GetStatistics().targetOnlyRowCount;

                    tableInfo.RowsToUpdate = entry.GetStatistics().differentRowCount;
                }

                // Source-only rows are inserted in both modes.
                tableInfo.RowsToInsert = entry.GetStatistics().sourceOnlyRowCount;

                // The existing row count is needed to turn a full delete into a truncate and to
                // size automatic index dropping. Without a target filter it can be worked out from
                // the compare counters: every target row is equal, different or target-only.
                if (entry.targetRowLimit != null)
                {
                    tableInfo.ExistentRows = entry.targetRowLimit;
                }
                else if ((string.IsNullOrEmpty(optionsStorage.TargetWhereClause.Get(tablePair)) && (overwrite == false)))
                {
                    // Example: identical 10, different 5 and target-only 15 give 30. With a target
                    // filter, or with overwrite and no row limit, ExistentRows stays unset. Then
                    // the truncate conversion, the empty-table check and the Auto index sizing
                    // below are all skipped.
                    tableInfo.ExistentRows = entry.GetStatistics().identicalRowCount + entry.GetStatistics().differentRowCount +
                      entry.GetStatistics().targetOnlyRowCount;
                }

                // Deleting every existing row becomes a truncate. Without a row limit, identical
                // 0, different 0 and target-only 15 give ExistentRows 15, equal to RowsToDelete
                // 15, so Truncate is set and RowsToDelete cleared. Any identical or differing row
                // makes ExistentRows larger and keeps the row-by-row delete.
                if ((tableInfo.RowsToDelete > 0) && tableInfo.ExistentRows.HasValue && (tableInfo.ExistentRows.Value == tableInfo.RowsToDelete))
                {
                    tableInfo.Truncate = true;
                    tableInfo.RowsToDelete = 0;
                }

                // A truncate of a table known to be empty is dropped unless ForceTruncate is set.
                // With overwrite this can only happen when a row limit supplied ExistentRows 0,
                // because the counter sum is not used then.
                if ((optionsStorage.ForceTruncate.Get(tablePair) == false) && tableInfo.Truncate && tableInfo.ExistentRows.HasValue && (tableInfo.ExistentRows.Value == 0))
                {
                    tableInfo.Truncate = false;
                }

                // Updates may need re-inserts. That is the case when a synced column (Sync not
                // defined, or true) is an identity in the target and the statistics entry at the
                // same position reports rows. Statistics columns are read by the ColumnMapping
                // index, and the first such column settles the question.
                if (tableInfo.RowsToUpdate > 0)
                {
                    for (int j = 0; j < tablePair.ColumnMapping.Count; j++)
                    {
                        SqlColumnPair columnPair = tablePair.ColumnMapping[j];

                        if (!optionsStorage.Sync.IsDefined(columnPair) || optionsStorage.Sync.Get(columnPair))
                        {
                            if (columnPair.Target.IsIdentity && (entry.GetStatistics().columns[j].Rows > 0))
                            {
                                if (!optionsStorage.Sync.IsDefined(columnPair) || optionsStorage.Sync.Get(columnPair))
                                {
                                    tableInfo.PossibleReInserts = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // A table with nothing to truncate, delete, update or insert gets no TableSteps.
                // Later index, trigger, reseed and foreign-key handling then treats it as
                // untouched.
                if (tableInfo.Truncate || (tableInfo.RowsToDelete != 0) || (tableInfo.RowsToUpdate != 0) || (tableInfo.RowsToInsert != 0))
                {
                    TableSteps tableSteps = new TableSteps();
                    tableSteps.Result = entry;
                    tableSteps.Info = tableInfo;
                    allTableSteps.Add(tableSteps);
                    // Keyed by target table, so foreign-key resolution can find the steps for both
                    // ends of a key. Dictionary.Add throws if two selected pairs share a target.
                    targetTableStepsMap.Add(tablePair.Target, tableSteps);

                    SqlDataSyncStep_TruncateTable truncateStep = null;
                    SqlDataSyncStep_DeleteRows deleteStep = null;
                    SqlDataSyncStep_UpdateRows updateStep = null;
                    SqlDataSyncStep_ReInsertRows reInsertStep = null;
                    SqlDataSyncStep_InsertRows insertStep = null;

                    // A truncate runs before the deletes marker, and so before every delete,
                    // update, re-insert and insert step of every table.
                    if (tableInfo.Truncate)
                    {
                        truncateStep = new SqlDataSyncStep_TruncateTable();
                        truncateStep.Table = tablePair.Target;
                        tableSteps.DeleteStep = truncateStep;
                        tableSteps.Steps.Add(truncateStep);
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(deletes, truncateStep));
                    }
                    else if (tableInfo.RowsToDelete > 0)
                    {
                        // A row delete sits after the deletes marker and before the updates
                        // marker. Its Weight is the number of target-only rows.
                        deleteStep = new SqlDataSyncStep_DeleteRows();
                        deleteStep.Result = entry;
                        deleteStep.Weight = entry.GetStatistics().targetOnlyRowCount;
                        tableSteps.DeleteStep = deleteStep;
                        tableSteps.Steps.Add(deleteStep);
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(deleteStep, deletes));
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(updates, deleteStep));
                    }

                    if (tableInfo.RowsToUpdate > 0)
                    {
                        // Updates sit between the updates and reInserts markers and are weighted
                        // by the number of differing rows.
                        updateStep = new SqlDataSyncStep_UpdateRows();
                        updateStep.Result = entry;
                        updateStep.Weight = entry.GetStatistics().differentRowCount;
                        tableSteps.UpdateStep = updateStep;
                        tableSteps.Steps.Add(updateStep);
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(updateStep, updates));
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(reInserts, updateStep));
                        if (tableInfo.PossibleReInserts)
                        {
                            // Created only together with an update step, and placed between the
                            // reInserts and inserts markers. It has no Weight, and before the plan
                            // is returned it is taken out of the list. Only its position survives,
                            // as the linked update step's ReInsertPriority.
                            reInsertStep = new SqlDataSyncStep_ReInsertRows();
                            reInsertStep.Result = entry;
                            tableSteps.ReInsertStep = reInsertStep;
                            tableSteps.Steps.Add(reInsertStep);
                            stepDependencies.Add(new Dependency<SqlDataSyncStep>(reInsertStep, reInserts));
                            stepDependencies.Add(new Dependency<SqlDataSyncStep>(inserts, reInsertStep));
                            reInsertToUpdate.Add(reInsertStep, updateStep);
                        }
                    }

                    if (tableInfo.RowsToInsert > 0)
                    {
                        // Inserts run after the inserts marker, so after every table's re-inserts,
                        // and are weighted by the number of source-only rows.
                        insertStep = new SqlDataSyncStep_InsertRows();
                        insertStep.Result = entry;
                        insertStep.Weight = entry.GetStatistics().sourceOnlyRowCount;
                        tableSteps.InsertStep = insertStep;
                        tableSteps.Steps.Add(insertStep);
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(insertStep, reInserts));
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(inserts, insertStep));
                    }

                    // These bound the table's data work. Later drop, disable and enable steps are
                    // tied to run before FirstDataStep, and create, enable and reseed steps after
                    // LastDataStep. Both are picked in phase order: truncate or delete, update,
                    // re-insert, insert.
                    tableSteps.FirstDataStep = (SqlDataSyncStep)truncateStep ?? (SqlDataSyncStep)deleteStep ?? (SqlDataSyncStep)updateStep ?? (SqlDataSyncStep)reInsertStep ?? insertStep;
                    tableSteps.LastDataStep = (SqlDataSyncStep)insertStep ?? (SqlDataSyncStep)reInsertStep ?? (SqlDataSyncStep)updateStep ?? (SqlDataSyncStep)deleteStep ?? truncateStep;

                    // resolve indexes

                    if (((IDbEntity)tablePair.Target).IsPartSupported("Indexes") &&
                        ((IDbEntity)tablePair.Target).IsPartAvailable("Indexes"))
                    {
                        IDbEntityCollection indexes = (IDbEntityCollection)((IDbEntity)tablePair.Target).GetPart("Indexes");
                        if (indexes.Count > 0)
                        {
                            // Key columns are the leading run of mapped columns marked IsKey; the
                            // scan stops at the first non-key column. Positions in keyColumns
                            // therefore equal positions in ColumnMapping and in the statistics
                            // columns, which the spatial-index check relies on.
                            List<SqlColumn> keyColumns = new List<SqlColumn>();
                            for (int j = 0; j < tablePair.ColumnMapping.Count; j++)
                            {
                                SqlColumnPair columnPair = tablePair.ColumnMapping[j];

                                if (!optionsStorage.IsKey.GetLocalOrDefault(columnPair))
                                    break;

                                keyColumns.Add(columnPair.Target);
                            }

                            Index keyIndex = null;

                            // A key index is chosen only when rows are deleted or updated.
                            // Otherwise keyIndex stays null and no row step gets a KeyIndex here.
                            if ((tableInfo.RowsToDelete > 0) || (tableInfo.RowsToUpdate > 0))
                            {
                                Index clusteredIndex = null;
                                List<Index> orderedIndexes = null;
                                for (int j = 0; j < indexes.Count; j++)
                                {
                                    Index testIndex = indexes[j] as Index;
                                    if (testIndex == null)
                                        continue;
                                    // Candidates are unique, enabled Index entities; other index
                                    // kinds in the collection are ignored.
                                    if (!testIndex.IsUnique || !testIndex.IsEnabled)
                                        continue;

                                    if (testIndex.IsPrimaryKey)
                                    {
                                        clusteredIndex = testIndex;
                                    }
                                    if (orderedIndexes == null)
                                    {
                                        orderedIndexes = new List<Index>();
                                    }
                                    orderedIndexes.Add(testIndex);
                                }

                                if (orderedIndexes != null)
                                {
                                    // The primary key, held in clusteredIndex, is moved to the
                                    // front so it wins whenever it survives the column filter
                                    // below.
                                    if ((clusteredIndex != null) && (orderedIndexes.Count > 1) && (orderedIndexes[0] != clusteredIndex))
                                    {
                                        orderedIndexes.Remove(clusteredIndex);
                                        orderedIndexes.Insert(0, clusteredIndex);
                                    }

                                    // Walking backwards lets RemoveAt drop a candidate without
                                    // shifting the ones still to check. A candidate is dropped as
                                    // soon as one of its non-included columns is not a key column.
                                    // For example, with only Id as key, (Id, Name) is removed
                                    // while (Id) INCLUDE (Name) stays. Removing the primary key
                                    // also clears clusteredIndex.
                                    for (int j = orderedIndexes.Count - 1; j >= 0; j--)
                                    {
                                        Index testIndex = orderedIndexes[j];
                                        for (int k = 0; k < testIndex.Columns.Count; k++)
                                        {
                                            IndexColumn indexColumn = (IndexColumn)testIndex.Columns[k];
                                            if (!indexColumn.IsIncluded && !keyColumns.Contains(indexColumn.Column))
                                            {
                                                orderedIndexes.RemoveAt(j);
                                                if (testIndex != clusteredIndex)
                                                    break;

                                                clusteredIndex = null;
                                                break;
                                            }
                                        }
                                    }

                                    // The first survivor becomes the key index, which is the
                                    // primary key whenever it qualified. If nothing survives,
                                    // keyIndex stays null.
                                    if (orderedIndexes.Count > 0)
                                    {
                                        keyIndex = orderedIndexes[0];
                                    }
                                }

                                // Every row step present shares the same key index.
                                if (deleteStep != null)
                                {
                                    deleteStep.KeyIndex = keyIndex;
                                }
                                if (updateStep != null)
                                {
                                    updateStep.KeyIndex = keyIndex;
                                }
                                if (insertStep != null)
                                {
                                    insertStep.KeyIndex = keyIndex;
                                }
                            }

                            // drop indexes
                            YesNoAuto dropIndexesOption = optionsStorage.DropIndexes.Get(tablePair);

                            // existentRows stays -1 unless Auto sizing computes it, and only a
                            // positive value gives the create-index steps a weight.
                            bool dropIndexes = false;
                            long existentRows = -1;
                            // No never drops indexes and Yes always does. Auto drops them for a
                            // truncate, and otherwise only when the existing row count is known
                            // and the sizing test passes.
                            if (dropIndexesOption != YesNoAuto.No)
                            {
                                if (dropIndexesOption == YesNoAuto.Yes)
                                {
                                    dropIndexes = true;
                                }
                                else if (dropIndexesOption == YesNoAuto.Auto)
                                {
                                    if (tableInfo.Truncate)
                                    {
                                        dropIndexes = true;
                                    }
                                    else if (tableInfo.ExistentRows.HasValue)
                                    {
                                        // Example: existing 2000, insert 1500, no updates or
                                        // deletes. syncRows 1500 exceeds 1000, and 3500 / 1500 ≈
                                        // 2.33 is below 3, so indexes are dropped. With 5000
                                        // existing rows the ratio is 6500 / 1500 ≈ 4.33, so they
                                        // stay.
                                        long syncRows = tableInfo.RowsToInsert + tableInfo.RowsToUpdate + tableInfo.RowsToDelete;
                                        existentRows = tableInfo.ExistentRows.Value + tableInfo.RowsToInsert - tableInfo.RowsToDelete;
                                        dropIndexes = (syncRows > DropIndexMinRows) && (((double)existentRows / (double)syncRows) < DropIndexMaxRatio);
                                    }
                                }
                            }

                            // Passed to every create and enable index step of this table.
                            bool sortInTempDB = optionsStorage.SortInTempDB.Get(tablePair);

                            Dictionary<FullTextIndex, KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>> dropCreateFullTextSteps = new Dictionary<FullTextIndex, KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>>();
                            List<KeyValuePair<FullTextIndex, KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>>> unresolvedFullTextIndexes = new List<KeyValuePair<FullTextIndex, KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>>>();

                            FullTextIndex fullTextCatalog = null;
                            // Finds the full-text index. Its key index is managed with it and is
                            // not dropped on its own.
                            for (int j = 0; (fullTextCatalog == null) && (j < indexes.Count); fullTextCatalog = indexes[j] as FullTextIndex, j++) ;

                            // Each non-full-text index is either dropped before the data and
                            // recreated after it, or, when indexes are not dropped and it is an
                            // enabled spatial index, surrounded by the index enable and disable
                            // steps below.
                            for (int j = 0; j < indexes.Count; j++)
                            {
                                SqlIndex index = (SqlIndex)indexes[j];

                                if (index.EntityType == "FullTextIndex")
                                    continue;

                                if ((fullTextCatalog != null) && (fullTextCatalog.KeyIndex() == index))
                                    continue;

                                if (dropIndexes)
                                {
                                    Index tableIndex = index as Index;
                                    if (tableIndex != null)
                                    {
                                        // Even when indexes are dropped, the primary key stays
                                        // unless DropClusteredIndexes is set, and unique keys of
                                        // timestamped tables always stay.
                                        if ((tableIndex.IsPrimaryKey && !optionsStorage.DropClusteredIndexes.Get(tablePair)) ||
                                            (tableIndex.IsUniqueKey && ((SqlTable)tableIndex.Parent).IsTimestamped()))
                                            continue;

                                        if (tableIndex.IsUnique && (tableIndex.Columns.Count == 1) && ((IndexColumn)tableIndex.Columns[0]).Column.IsTimestamp())
                                        {
                                            bool timestampNotNull = false;
                                            IDbEntityCollection columns = (IDbEntityCollection)tableIndex.Parent.GetPart("Columns");
                                            for (int k = 0; (k < columns.Count) && (timestampNotNull == false); timestampNotNull = ((SqlColumn)columns[k]).IsTimestamp(), k++) ;
                                            if (timestampNotNull)
                                                continue;
                                        }
                                    }

                                    SqlDataSyncStep_DropIndex dropStep = new SqlDataSyncStep_DropIndex();
                                    dropStep.Index = index;
                                    // The key index is dropped only when rows are inserted or
                                    // re-inserted; otherwise it is neither dropped nor recreated.
                                    // When it is dropped, only the insert and re-insert steps are
                                    // ordered after the drop, and the insert step stops referring
                                    // to it.
                                    if (index == keyIndex)
                                    {
                                        if ((insertStep == null) && (reInsertStep == null))
                                            continue;

                                        tableSteps.Steps.Insert(0, dropStep);
                                        if (insertStep != null)
                                        {
                                            insertStep.KeyIndex = null;
                                            stepDependencies.Add(new Dependency<SqlDataSyncStep>(insertStep, dropStep));
                                        }
                                        if (reInsertStep != null)
                                        {
                                            stepDependencies.Add(new Dependency<SqlDataSyncStep>(reInsertStep, dropStep));
                                        }
                                    }
                                    else
                                    {
                                        // Any other dropped index goes before the table's first
                                        // data step.
                                        tableSteps.Steps.Insert(0, dropStep);
                                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(tableSteps.FirstDataStep, dropStep));
                                    }

                                    SqlDataSyncStep_CreateIndex createStep = new SqlDataSyncStep_CreateIndex();
                                    createStep.Index = index;
                                    createStep.SortInTempDB = sortInTempDB;
                                    // The weight grows with the rows expected after
                                    // synchronization: 3500 rows give 1 + 3500 / 20 = 176 in
                                    // integer division. Without a positive estimate the weight is
                                    // not set here.
                                    if (existentRows > 0)
                                    {
                                        createStep.Weight = 1 + (existentRows / 20);
                                    }
                                    tableSteps.Steps.Add(createStep);
                                    // Recreation waits for the table's last data step.
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(createStep, tableSteps.LastDataStep));

                                    // Only Index entities are recorded, so that a foreign key
                                    // referencing one of them can be dropped before it and
                                    // recreated after it.
                                    if (tableIndex != null)
                                    {
                                        dropCreateSteps.Add(tableIndex, new KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>(dropStep, createStep));
                                    }

                                    FullTextIndex fullTextIndex = index as FullTextIndex;
                                    if (fullTextIndex != null)
                                    {
                                        dropCreateFullTextSteps.Add(fullTextIndex, new KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>(dropStep, createStep));
                                    }
                                    else
                                    {
                                        Index constraint = index as Index;
                                        // System-named unique and primary keys with a KeyReference
                                        // are marked SafeDrop when the SafeDropSystemNamed option
                                        // is on.
                                        if ((constraint != null) && ((constraint.IsUniqueKey || constraint.IsPrimaryKey) &&
                                            (constraint.KeyReference != null && constraint.KeyReference.IsSystemNamed && optionsStorage.SafeDropSystemNamed.Get(tablePair))))
                                        {
                                            dropStep.SafeDrop = true;
                                        }
                                    }
                                }
                                else if (index.IsEnabled && (index.EntityType == "SpatialIndex"))
                                {
                                    bool enableIndex = tableInfo.Truncate || (tableInfo.RowsToDelete > 0) || (tableInfo.RowsToInsert > 0);
                                    if (!enableIndex && (tableInfo.RowsToUpdate > 0))
                                    {
                                        // IndexOf returns -1 when the spatial column is not a key
                                        // column, and the >= 0 test then short-circuits before the
                                        // statistics are read.
                                        int updateIndex = keyColumns.IndexOf(((IndexColumn)index.Columns[0]).Column);
                                        enableIndex = (updateIndex >= 0)
                                            && (entry.GetStatistics().columns[updateIndex].Rows > 0)
                                            && (optionsStorage.Sync.IsDefined(tablePair.ColumnMapping[updateIndex]) == false || optionsStorage.Sync.Get(tablePair.ColumnMapping[updateIndex]));
                                    }
                                    // The SqlDataSyncStep_EnableIndex step is put at the front of
                                    // the table's list and before its first data step. The
                                    // SqlDataSyncStep_DisableIndex step goes at the end and after
                                    // the last data step.
                                    if (enableIndex)
                                    {
                                        SqlDataSyncStep_EnableIndex enableStep = new SqlDataSyncStep_EnableIndex();
                                        enableStep.Index = index;
                                        enableStep.SortInTempDB = sortInTempDB;
                                        tableSteps.Steps.Insert(0, enableStep);
                                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(tableSteps.FirstDataStep, enableStep));

                                        SqlDataSyncStep_DisableIndex disableStep = new SqlDataSyncStep_DisableIndex();
                                        disableStep.Index = index;
                                        tableSteps.Steps.Add(disableStep);
                                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(disableStep, tableSteps.LastDataStep));
                                    }
                                }
                            }

                            if (unresolvedFullTextIndexes.Count > 0)
                            {
                                for (int j = 0; j < unresolvedFullTextIndexes.Count; j++)
                                {
                                    FullTextIndex trackIndex = unresolvedFullTextIndexes[j].Key;
                                    KeyValuePair<SqlDataSyncStep, SqlDataSyncStep> trackSteps = dropCreateFullTextSteps[trackIndex];

                                    KeyValuePair<SqlDataSyncStep, SqlDataSyncStep> steps = unresolvedFullTextIndexes[j].Value;

                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(trackSteps.Key, steps.Key));
                                }
                                for (int j = 0; j < unresolvedFullTextIndexes.Count; j++)
                                {
                                    FullTextIndex trackIndex = unresolvedFullTextIndexes[j].Key;
                                    KeyValuePair<SqlDataSyncStep, SqlDataSyncStep> trackSteps = dropCreateFullTextSteps[trackIndex];

                                    KeyValuePair<SqlDataSyncStep, SqlDataSyncStep> steps = unresolvedFullTextIndexes[j].Value;

                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(steps.Value, trackSteps.Value));
                                }
                            }
                        }
                    }

                    // reseed identity
                    if (((IDbEntity)tablePair.Target).EntityType == "Table")
                    {
                        if ((serverInfo.Edition != SqlServerEditions.Azure) || safeAzureSupport)
                        {
                            YesNoAuto reseedIdentity = optionsStorage.ReseedIdentity.Get(tablePair);
                            if (reseedIdentity != YesNoAuto.No)
                            {
                                // The first identity column of the target table is the one
                                // reseeded; a table without an identity column gets no step.
                                SqlColumn identityColumn = null;
                                IDbEntityCollection tableColumns = (IDbEntityCollection)((IDbEntity)tablePair.Target).GetPart("Columns");
                                for (int j = 0; j < tableColumns.Count; j++)
                                {
                                    SqlColumn column = (SqlColumn)tableColumns[j];
                                    if (column.IsIdentity)
                                    {
                                        identityColumn = column;
                                        break;
                                    }
                                }
                                bool reseed = false;
                                if (identityColumn != null)
                                {
                                    reseed = true;
                                    // Yes reseeds whenever an identity column exists. Auto also
                                    // needs the column to be mapped and synced, and skips the
                                    // reseed for a key identity column when nothing is inserted.
                                    if (reseedIdentity == YesNoAuto.Auto)
                                    {
                                        SqlColumnPair columnPair = tablePair.ColumnMapping.GetPair(identityColumn);
                                        if ((columnPair == null) || (optionsStorage.Sync.GetLocalOrDefault(columnPair) == false))
                                        {  // column to reseed in not to be synchronized
                                            reseed = false;
                                        }
                                        else if ((insertStep == null) && optionsStorage.IsKey.Get(columnPair))
                                        {  // column to reseed in not to be inserted
                                            reseed = false;
                                        }
                                    }
                                }
                                if (reseed)
                                {
                                    SqlDataSyncStep_ReseedIdentity reseedStep = new SqlDataSyncStep_ReseedIdentity();
                                    reseedStep.Table = (SqlTable)tablePair.Target;
                                    reseedStep.SafeAzureSupport = safeAzureSupport;
                                    ReseedMethods reseedMethod = optionsStorage.ReseedMethod.Get(tablePair);
                                    // SourceCopy copies the source's identity value only when the
                                    // source column is itself an identity and that value is
                                    // available. In every other case Value is left unset on the
                                    // step.
                                    if (reseedMethod == ReseedMethods.SourceCopy)
                                    {
                                        SqlColumnPair columnPair = tablePair.ColumnMapping.GetPair(identityColumn);
                                        if ((columnPair != null) && columnPair.Source.IsIdentity && ((IDbEntity)columnPair.Source).IsPartAvailable("IdentityValue"))
                                        {
                                            reseedStep.Value = columnPair.Source.IdentityValue;
                                        } // otherwise it still will go here but check skipped
                                    }
                                    // The reseed runs after the table's last data step.
                                    tableSteps.Steps.Add(reseedStep);
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(reseedStep, tableSteps.LastDataStep));
                                }
                            }
                        }
                    }

                    // disable triggers
                    YesNoAuto disableTriggers = optionsStorage.DisableDMLTriggers.Get(tablePair);
                    // DML triggers are considered when the option is not No and the target exposes
                    // triggers. On Azure, only entities of type Table qualify.
                    if ((disableTriggers != YesNoAuto.No) && ((IDbEntity)tablePair.Target).IsPartSupported("Triggers") &&
                        ((IDbEntity)tablePair.Target).IsPartAvailable("Triggers"))
                    {
                        if (!isAzure || ((IDbEntity)tablePair.Target).EntityType == "Table")
                        {
                            IDbEntityCollection triggers = (IDbEntityCollection)((IDbEntity)tablePair.Target).GetPart("Triggers");
                            List<DmlTrigger> triggersToEdit = null;
                            for (int j = 0; j < triggers.Count; j++)
                            {
                                DmlTrigger trigger = (DmlTrigger)triggers[j];
                                // Yes takes every enabled trigger. Auto takes an enabled trigger
                                // only if it fires on an event the planned work causes: DELETE for
                                // a truncate, row deletes or possible re-inserts; UPDATE for
                                // updates; INSERT for inserts or possible re-inserts. The else-if
                                // chain adds each trigger at most once.
                                if (trigger.IsEnabled)
                                {
                                    if (disableTriggers == YesNoAuto.Yes)
                                    {
                                        if (triggersToEdit == null)
                                        {
                                            triggersToEdit = new List<DmlTrigger>();
                                        }
                                        triggersToEdit.Add(trigger);
                                    }
                                    else if (((tableInfo.Truncate || (tableInfo.RowsToDelete > 0)) || tableInfo.PossibleReInserts) &&
                                        trigger.IsEventSupported(EventTypeCatalog.Delete.Name))
                                    {
                                        if (triggersToEdit == null)
                                        {
                                            triggersToEdit = new List<DmlTrigger>();
                                        }
                                        triggersToEdit.Add(trigger);
                                    }
                                    else if ((tableInfo.RowsToUpdate > 0) && trigger.IsEventSupported(EventTypeCatalog.Update.Name))
                                    {
                                        if (triggersToEdit == null)
                                        {
                                            triggersToEdit = new List<DmlTrigger>();
                                        }
                                        triggersToEdit.Add(trigger);
                                    }
                                    else if (((tableInfo.RowsToInsert > 0) || tableInfo.PossibleReInserts) && trigger.IsEventSupported(EventTypeCatalog.Insert.Name))
                                    {
                                        if (triggersToEdit == null)
                                        {
                                            triggersToEdit = new List<DmlTrigger>();
                                        }
                                        triggersToEdit.Add(trigger);
                                    }
                                }
                            }
                            if (triggersToEdit != null)
                            {
                                for (int j = 0; j < triggersToEdit.Count; j++)
                                {
                                    DmlTrigger trigger = triggersToEdit[j];

                                    // Each trigger's disable step goes at the front of the table's
                                    // list and before its first data step. The matching enable
                                    // step goes at the end and after the last data step.
                                    SqlDataSyncStep_DisableDMLTrigger disableTrigger = new SqlDataSyncStep_DisableDMLTrigger();
                                    disableTrigger.Trigger = trigger;
                                    tableSteps.Steps.Insert(0, disableTrigger);
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(tableSteps.FirstDataStep, disableTrigger));

                                    SqlDataSyncStep_EnableDMLTrigger enableTrigger = new SqlDataSyncStep_EnableDMLTrigger();
                                    enableTrigger.Trigger = trigger;
                                    tableSteps.Steps.Add(enableTrigger);
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(enableTrigger, tableSteps.LastDataStep));
                                }
                            }
                        }
                    }

                    // disable check constraints
                    YesNoAuto disableCheckConstraints = optionsStorage.DisableCheckConstraints.Get(tablePair);
                    // Check constraints are disabled only with Yes; Auto behaves like No here.
                    if ((disableCheckConstraints == YesNoAuto.Yes) && ((IDbEntity)tablePair.Target).IsPartSupported("CheckConstraints") &&
                        ((IDbEntity)tablePair.Target).IsPartAvailable("CheckConstraints"))
                    {
                        IDbEntityCollection constraints = (IDbEntityCollection)((IDbEntity)tablePair.Target).GetPart("CheckConstraints");
                        for (int j = 0; j < constraints.Count; j++)
                        {
                            CheckConstraintEntity constraint = (CheckConstraintEntity)constraints[j];
                            if (constraint.IsEnabled)
                            {
                                SqlDataSyncStep_DisableCheckConstraint disableConstraintStep = new SqlDataSyncStep_DisableCheckConstraint();
                                disableConstraintStep.Constraint = constraint;
                                tableSteps.Steps.Insert(0, disableConstraintStep);
                                stepDependencies.Add(new Dependency<SqlDataSyncStep>(tableSteps.FirstDataStep, disableConstraintStep));

                                SqlDataSyncStep_EnableCheckConstraint enableConstraintStep = new SqlDataSyncStep_EnableCheckConstraint();
                                enableConstraintStep.Constraint = constraint;
                                // WithCheck is always false for re-enabled check constraints. For
                                // recreated foreign keys, by contrast, it comes from the
                                // ReenableWithCheck option.
                                enableConstraintStep.WithCheck = false;
                                tableSteps.Steps.Add(enableConstraintStep);
                                stepDependencies.Add(new Dependency<SqlDataSyncStep>(enableConstraintStep, tableSteps.LastDataStep));
                            }
                        }
                    }
                }
            }

            // Foreign keys of every target table are examined, including tables without steps,
            // because a key that points at a synchronized table can still need ordering or a drop.
            if (((IDbEntity)databasePair.Target).IsPartAvailable("Tables"))
            {
                // resolve foreign keys
                HashSet<SqlForeignKey> unresolvedForeignKeys = new HashSet<SqlForeignKey>();
                List<Dependency<SqlTable>> fkDependencies = new List<Dependency<SqlTable>>();
                // Copied into a list because the cycle search reorders it when its sort succeeds.
                List<SqlTable> tables = new List<SqlTable>(databasePair.Target.Tables.Count);
                foreach (SqlTable table in databasePair.Target.Tables)
                {
                    tables.Add(table);
                }
                for (int i = 0; i < tables.Count; i++)
                {
                    SqlTable table = tables[i];

                    if (((IDbEntity)table).IsPartAvailable("ForeignKeys"))
                    {
                        TableSteps tableSteps;
                        // tableSteps stays null when this table has no planned work.
                        targetTableStepsMap.TryGetValue(table, out tableSteps);

                        SqlTablePair tablePair = databasePair.TableMapping.GetPair(table);

                        // An unmapped table has no pair, so the database pair's option applies.
                        YesNoAuto dropForeignKeysOption = optionsStorage.DropForeignKeys.Get(tablePair ?? (IPair)databasePair);

                        IDbEntityCollection fkeys = ((SqlTable)table).ForeignKeys;

                        for (int j = 0; j < fkeys.Count; j++)
                        {
                            SqlForeignKey fkey = (SqlForeignKey)fkeys[j];

                            SqlTable refTable = null;
                            Index refPrimaryKey = null;
                            // If the referenced table or index cannot be resolved,
                            // DbEntityException leaves refTable and refPrimaryKey null. Then only
                            // the Yes rule can still drop the key, and no table dependency is
                            // recorded for it.
                            try
                            {
                                refTable = fkey.Table;
                                refPrimaryKey = fkey.Index;
                            }
                            catch (DbEntityException)
                            {
                            }

                            TableSteps refTableSteps = null;
                            if (refTable != null)
                            {
                                targetTableStepsMap.TryGetValue(refTable, out refTableSteps);
                            }

                            bool dropFKeyAndCreateAfterData = false;

                            KeyValuePair<SqlDataSyncStep, SqlDataSyncStep> keyIndexSteps = new KeyValuePair<SqlDataSyncStep, SqlDataSyncStep>();
                            // If the referenced index is itself dropped and recreated, the key
                            // must go with it, whatever the option says.
                            if ((refPrimaryKey != null) && dropCreateSteps.TryGetValue(refPrimaryKey, out keyIndexSteps))
                            {
                                dropFKeyAndCreateAfterData = true;
                            }

                            // Yes drops every key owned by a table with steps, and every key that
                            // references such a table.
                            if ((dropFKeyAndCreateAfterData == false) && (dropForeignKeysOption == YesNoAuto.Yes))
                            {
                                if ((tableSteps != null) || (refTableSteps != null))
                                {
                                    dropFKeyAndCreateAfterData = true;
                                }
                            }

                            // In Auto mode a key is dropped when NO ACTION rules would block
                            // updates or deletes in the referenced table, when that table is
                            // emptied by TRUNCATE, which no key allows whatever its rules, and for
                            // a self-reference on any change to the table.
                            if ((dropFKeyAndCreateAfterData == false) && (dropForeignKeysOption == YesNoAuto.Auto) && (fkey.UpdateAction == ReplicationMode.None))
                            {
                                if ((refTable != null) && (refTableSteps != null) && (refTableSteps.Info.RowsToUpdate > 0))
                                {
                                    dropFKeyAndCreateAfterData = true;
                                }
                            }

                            if ((dropFKeyAndCreateAfterData == false) && (dropForeignKeysOption == YesNoAuto.Auto) && (fkey.DeleteAction == ReplicationMode.None))
                            {
                                if ((refTable != null) && (refTableSteps != null))
                                {
                                    if ((refTableSteps.Info.RowsToDelete > 0) || refTableSteps.Info.Truncate)
                                    {
                                        dropFKeyAndCreateAfterData = true;
                                    }
                                }
                            }

                            if ((dropFKeyAndCreateAfterData == false) && (dropForeignKeysOption == YesNoAuto.Auto) && (refTableSteps != null) && refTableSteps.Info.Truncate && !optionsStorage.NoTruncate.Get(databasePair))
                            {
                                dropFKeyAndCreateAfterData = true;
                            }

                            if ((dropFKeyAndCreateAfterData == false) && (dropForeignKeysOption == YesNoAuto.Auto) && ReferenceEquals(table, refTable))
                            {
                                if (tableSteps != null)
                                {
                                    if ((tableSteps.Info.RowsToUpdate > 0) ||
                                        (tableSteps.Info.RowsToInsert > 0) ||
                                        (tableSteps.Info.RowsToDelete > 0))
                                    {
                                        dropFKeyAndCreateAfterData = true;
                                    }
                                }
                            }

                            // A dropped key is recreated with WithCheck taken from
                            // ReenableWithCheck. It is marked SafeDrop when it is system-named and
                            // SafeDropSystemNamed is on.
                            if (dropFKeyAndCreateAfterData)
                            {
                                SqlDataSyncStep_DropForeignKey dropStep = new SqlDataSyncStep_DropForeignKey();
                                dropStep.ForeignKey = fkey;
                                if (fkey.IsSystemNamed && optionsStorage.SafeDropSystemNamed.Get(tablePair ?? (IPair)databasePair))
                                {
                                    dropStep.SafeDrop = true;
                                }
                                SqlDataSyncStep_CreateForeignKey createStep = new SqlDataSyncStep_CreateForeignKey();
                                createStep.ForeignKey = fkey;
                                createStep.WithCheck = optionsStorage.ReenableWithCheck.Get(tablePair ?? (IPair)databasePair);
                                // Both steps go into the owning table's list, else into the
                                // referenced table's list, else straight into syncSteps. In that
                                // last case they sit ahead of all table steps before sorting.
                                if (tableSteps != null)
                                {
                                    tableSteps.Steps.Add(dropStep);
                                    tableSteps.Steps.Add(createStep);
                                }
                                else if (refTableSteps != null)
                                {
                                    refTableSteps.Steps.Add(dropStep);
                                    refTableSteps.Steps.Add(createStep);
                                }
                                else
                                {
                                    syncSteps.Add(dropStep);
                                    syncSteps.Add(createStep);
                                }

                                // The key is dropped before its referenced index is dropped, and
                                // created only after that index is recreated.
                                if (keyIndexSteps.Key != null)
                                {
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(keyIndexSteps.Key, dropStep));
                                }
                                if (keyIndexSteps.Value != null)
                                {
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(createStep, keyIndexSteps.Value));
                                }
                                // The drop is ordered before the first data step, and the create
                                // after the last data step, of each table that has steps.
                                if (refTableSteps != null)
                                {
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(refTableSteps.FirstDataStep, dropStep));
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(createStep, refTableSteps.LastDataStep));
                                }
                                if (tableSteps != null)
                                {
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(tableSteps.FirstDataStep, dropStep));
                                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(createStep, tableSteps.LastDataStep));
                                }
                            }
                            else if ((refTable != null) && (table != refTable))
                            {
                                // A kept key between two different tables becomes a table
                                // dependency, owner after referenced table, used by the cycle
                                // search. It is also kept pending for row-order dependencies.
                                // Self-references are left out here.
                                fkDependencies.Add(new Dependency<SqlTable>(table, refTable, fkey));
                                unresolvedForeignKeys.Add(fkey);
                            }
                        }
                    }
                }

                // resolve cyclic foreign keys

                List<SqlForeignKey> removedFKs = new List<SqlForeignKey>();
                // Ordering alone cannot honour a cycle of kept keys. The cycle search returns the
                // keys it cut in removedFKs, and each of those is then dropped and recreated
                // around the data.
                FindAndSolveFKCycles(tables, fkDependencies, targetTableStepsMap, removedFKs);
                for (int j = 0; j < removedFKs.Count; j++)
                {
                    SqlForeignKey fkey = removedFKs[j];
                    // The cycle search reports only keys whose dependent table is a key of this
                    // map.
                    TableSteps tableSteps = targetTableStepsMap[(SqlTable)((IDbEntity)fkey).Parent];

                    SqlDataSyncStep_DropForeignKey dropStep = new SqlDataSyncStep_DropForeignKey();
                    dropStep.ForeignKey = fkey;
                    if (fkey.IsSystemNamed && optionsStorage.SafeDropSystemNamed.Get(tableSteps.Result.GetPair()))
                    {
                        dropStep.SafeDrop = true;
                    }
                    SqlDataSyncStep_CreateForeignKey createStep = new SqlDataSyncStep_CreateForeignKey();
                    createStep.ForeignKey = fkey;
                    createStep.WithCheck = optionsStorage.ReenableWithCheck.Get(tableSteps.Result.GetPair());
                    tableSteps.Steps.Add(dropStep);
                    tableSteps.Steps.Add(createStep);
                    // As for any dropped key, the data of both tables goes between the drop and the
                    // create.
                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(tableSteps.FirstDataStep, dropStep));
                    stepDependencies.Add(new Dependency<SqlDataSyncStep>(createStep, tableSteps.LastDataStep));
                    TableSteps refTableSteps;
                    if (targetTableStepsMap.TryGetValue((SqlTable)fkey.Table, out refTableSteps))
                    {
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(refTableSteps.FirstDataStep, dropStep));
                        stepDependencies.Add(new Dependency<SqlDataSyncStep>(createStep, refTableSteps.LastDataStep));
                    }

                    // Taking the key out of the pending set keeps row-order dependencies from
                    // being added for a key that is now dropped.
                    unresolvedForeignKeys.Remove(fkey);
                }
                // add remaining dependecies

                foreach (SqlForeignKey fkey in unresolvedForeignKeys)
                {
                    // Row-order dependencies for a pending key are added only when both its owning
                    // and its referenced table have steps.
                    TableSteps parentSteps;
                    targetTableStepsMap.TryGetValue((SqlTable)((IDbEntity)fkey).Parent, out parentSteps);

                    TableSteps refTableSteps;
                    targetTableStepsMap.TryGetValue((SqlTable)fkey.Table, out refTableSteps);

                    if (parentSteps != null && refTableSteps != null)
                    {
                        // Child rows go first on delete: the referenced table's delete step waits
                        // for the owning table's. Either delete step may be a truncate step.
                        if (parentSteps.DeleteStep != null && refTableSteps.DeleteStep != null)
                        {
                            stepDependencies.Add(new Dependency<SqlDataSyncStep>(
                                refTableSteps.DeleteStep, parentSteps.DeleteStep));
                        }
                        // Updates go the other way: the owning table's update waits for the
                        // referenced table's.
                        if (parentSteps.UpdateStep != null && refTableSteps.UpdateStep != null)
                        {
                            stepDependencies.Add(new Dependency<SqlDataSyncStep>(
                                parentSteps.UpdateStep, refTableSteps.UpdateStep));
                        }
                        // Rows of the owning table are re-inserted only after the referenced
                        // table's re-insert and insert steps.
                        if (parentSteps.ReInsertStep != null)
                        {
                            if (refTableSteps.ReInsertStep != null)
                            {
                                stepDependencies.Add(new Dependency<SqlDataSyncStep>(
                                    parentSteps.ReInsertStep, refTableSteps.ReInsertStep));
                            }
                            if (refTableSteps.InsertStep != null)
                            {
                                stepDependencies.Add(new Dependency<SqlDataSyncStep>(
                                    parentSteps.ReInsertStep, refTableSteps.InsertStep));
                            }
                        }
                        // Likewise, the owning table's inserts wait for the referenced table's
                        // re-insert and insert steps.
                        if (parentSteps.InsertStep != null)
                        {
                            if (refTableSteps.ReInsertStep != null)
                            {
                                stepDependencies.Add(new Dependency<SqlDataSyncStep>(
                                    parentSteps.InsertStep, refTableSteps.ReInsertStep));
                            }
                            if (refTableSteps.InsertStep != null)
                            {
                                stepDependencies.Add(new Dependency<SqlDataSyncStep>(
                                    parentSteps.InsertStep, refTableSteps.InsertStep));
                            }
                        }
                    }
                }
            }

            // Table steps are appended in table selection order. This order only matters for steps
            // that dependencies leave unordered relative to each other.
            foreach (TableSteps tableSteps in allTableSteps)
            {
                syncSteps.AddRange(tableSteps.Steps);
            }

            if (syncSteps.Count > 0)
            {
                bool sorted;
                // The four markers must be in the list while sorting, because MakeWrappers looks
                // up both ends of every dependency and throws for a missing one. They are removed
                // right after the sort.
                syncSteps.Add(deletes);
                syncSteps.Add(updates);
                syncSteps.Add(reInserts);
                syncSteps.Add(inserts);
                // A cycle among the step dependencies leaves some step unplaced, and the exception
                // below is thrown.
                sorted = Sort(syncSteps, stepDependencies);
                if (!sorted)
                {
                    throw new InvalidOperationException("Failed to sort synchronization steps due to circular dependencies.");
                }
                syncSteps.Remove(deletes);
                syncSteps.Remove(updates);
                syncSteps.Remove(reInserts);
                syncSteps.Remove(inserts);

                // firstStepIndex marks where steps that must precede the data work are inserted.
                // Each insert advances it, which keeps session setup, backup, transaction begin
                // and DDL-trigger disables in that order.
                int firstStepIndex = 0;
                SqlDataSyncStep_SetupSession setupSessionStep = new SqlDataSyncStep_SetupSession();
                // The session carries the current UI culture's LCID, the target database name and
                // the date-part order of SqlDateTimeFormatter.
                setupSessionStep.LanguageLCID = CultureInfo.CurrentUICulture.LCID;
                setupSessionStep.DatabaseName = ((IDbEntity)databasePair.Target).Name;
                setupSessionStep.DateFormat = SqlDateTimeFormatter.DatePartsSequence;
                setupSessionStep.OnOptions = new List<string>();
                setupSessionStep.OnOptions.Add("ARITHABORT");
                setupSessionStep.OnOptions.Add("ANSI_PADDING");
                setupSessionStep.OnOptions.Add("ANSI_WARNINGS");
                setupSessionStep.OnOptions.Add("QUOTED_IDENTIFIER");
                setupSessionStep.OnOptions.Add("NOCOUNT");
                // CONCAT_NULL_YIELDS_NULL and ANSI_NULLS are switched on only outside Azure.
                if (serverInfo.Edition != SqlServerEditions.Azure)
                {
                    setupSessionStep.OnOptions.Add("CONCAT_NULL_YIELDS_NULL");
                    setupSessionStep.OnOptions.Add("ANSI_NULLS");
                }
                setupSessionStep.OffOptions = new List<string>();
                setupSessionStep.OffOptions.Add("NUMERIC_ROUNDABORT");
                setupSessionStep.OffOptions.Add("IMPLICIT_TRANSACTIONS");
                setupSessionStep.OffOptions.Add("XACT_ABORT");
                syncSteps.Insert(firstStepIndex++, setupSessionStep);

                // backup database

                if (optionsStorage.BackupDatabase.Get(databasePair))
                {
                    // On Azure the backup is a database copy named by BackupName. Other editions
                    // get a backup into BackupDirectory, with environment variables expanded.
                    if (serverInfo.Edition == SqlServerEditions.Azure)
                    {
                        SqlDataSyncStep_CopyDatabase copyStep = new SqlDataSyncStep_CopyDatabase();
                        copyStep.DatabaseName = ((IDbEntity)databasePair.Target).Name;
                        copyStep.TargetNameFormat = optionsStorage.BackupName.Get(databasePair);
                        syncSteps.Insert(firstStepIndex++, copyStep);
                    }
                    else
                    {
                        SqlDataSyncStep_BackupDatabase backupStep = new SqlDataSyncStep_BackupDatabase();
                        backupStep.DatabaseName = ((IDbEntity)databasePair.Target).Name;
                        backupStep.Directory = Environment.ExpandEnvironmentVariables(optionsStorage.BackupDirectory.Get(databasePair));
                        backupStep.NameFormat = optionsStorage.BackupName.Get(databasePair);
                        syncSteps.Insert(firstStepIndex++, backupStep);
                    }
                }

                // The transaction is used unless NoTransaction is set. Its commit is appended at
                // the very end.
                bool useTransaction = (optionsStorage.NoTransaction.Get(databasePair) == false);
                if (useTransaction)
                {
                    SqlDataSyncStep_BeginTransaction beginTransactionStep = new SqlDataSyncStep_BeginTransaction();
                    beginTransactionStep.TransactionIsolationLevel = optionsStorage.TransactionIsolationLevel.Get(databasePair);
                    if (beginTransactionStep.TransactionIsolationLevel != null)
                    {
                        // On Azure, a Snapshot isolation request becomes RepeatableRead; a null
                        // level is passed on unchanged.
                        if (isAzure && (beginTransactionStep.TransactionIsolationLevel.Value == SqlTransactionIsolationLevel.Snapshot))
                        {
                            beginTransactionStep.TransactionIsolationLevel = SqlTransactionIsolationLevel.RepeatableRead;
                        }
                    }

                    syncSteps.Insert(firstStepIndex++, beginTransactionStep);
                }

                // On SQL Server 2012 or later, each sequence pair whose Sync option is set is
                // restarted at the source's current value. These steps are appended after the
                // sorted data steps.
                if (SqlServerVersions.IsSql2012OrLater(serverInfo.Version))
                {
                    for (int i = 0; i < databasePair.SequenceMapping.Count; i++)
                    {
                        SqlSequencePair sequencePair = databasePair.SequenceMapping[i];
                        if (optionsStorage.Sync.Get(sequencePair))
                        {
                            SqlDataSyncStep_RestartSequence restartSeqStep = new SqlDataSyncStep_RestartSequence();
                            restartSeqStep.Sequence = sequencePair.Target;
                            restartSeqStep.Value = sequencePair.Source.CurValue;
                            syncSteps.Add(restartSeqStep);
                        }
                    }
                }

                // disable/enable DDL triggers
                YesNoAuto disableTriggers = optionsStorage.DisableDDLTriggers.Get(databasePair);
                // DDL triggers are handled only outside Azure, and only when the target database
                // exposes its triggers.
                if ((disableTriggers != YesNoAuto.No) && !isAzure && ((IDbEntity)databasePair.Target).IsPartAvailable("Triggers"))
                {
                    HashSet<string> requiredEvents = null;
                    // In Auto mode, the DDL events the planned steps would raise are gathered from
                    // the step types; row, session and transaction steps add none. With Yes,
                    // requiredEvents stays null and every enabled trigger is taken.
                    if (disableTriggers == YesNoAuto.Auto)
                    {
                        requiredEvents = new HashSet<string>();
                        for (int i = 0; i < syncSteps.Count; i++)
                        {
                            SqlDataSyncStep step = syncSteps[i];
                            string requiredEvent = null;
                            switch (step.Type)
                            {
                                case SqlDataSyncStepType.DropForeignKey:
                                case SqlDataSyncStepType.CreateForeignKey:
                                case SqlDataSyncStepType.DisableCheckConstraint:
                                case SqlDataSyncStepType.EnableCheckConstraint:
                                case SqlDataSyncStepType.ReseedIdentity:
                                    requiredEvent = EventTypeCatalog.AlterTable.Name;
                                    break;
                                case SqlDataSyncStepType.DropIndex:
                                    requiredEvent = EventTypeCatalog.DropIndex.Name;
                                    break;
                                case SqlDataSyncStepType.CreateIndex:
                                    switch (((IDbEntity)((SqlDataSyncStep_CreateIndex)step).Index).EntityType)
                                    {
                                        case "Index":
                                            requiredEvent = EventTypeCatalog.CreateIndex.Name;
                                            break;
                                        case "XmlIndex":
                                            requiredEvent = EventTypeCatalog.CreateXmlIndex.Name;
                                            break;
                                        case "SpatialIndex":
                                            requiredEvent = EventTypeCatalog.CreateSpatialIndex.Name;
                                            break;
                                    }
                                    break;
                                case SqlDataSyncStepType.DisableIndex:
                                case SqlDataSyncStepType.EnableIndex:
                                    requiredEvent = EventTypeCatalog.AlterIndex.Name;
                                    break;
                                case SqlDataSyncStepType.DisableDMLTrigger:
                                case SqlDataSyncStepType.EnableDMLTrigger:
                                    requiredEvent = EventTypeCatalog.AlterTrigger.Name;
                                    break;
                                case SqlDataSyncStepType.RestartSequence:
                                    requiredEvent = EventTypeCatalog.AlterSequence.Name;
                                    break;
                            }
                            if (requiredEvent != null && !requiredEvents.Contains(requiredEvent))
                            {
                                requiredEvents.Add(requiredEvent);
                            }
                        }
                    }
                    IDbEntityCollection triggers = databasePair.Target.Triggers;
                    List<DdlTrigger> triggersToEdit = null;
                    for (int j = 0; j < triggers.Count; j++)
                    {
                        DdlTrigger trigger = (DdlTrigger)triggers[j];
                        if (trigger.IsEnabled)
                        {
                            bool includeInEdit = false;
                            if (requiredEvents != null)
                            {
                                // An Auto trigger is taken only if its Events part is available
                                // and one of its events is required. A trigger whose events are
                                // unavailable stays enabled.
                                if (((IDbEntity)trigger).IsPartAvailable("Events"))
                                {
                                    for (int i = 0; i < trigger.Events.Count; i++)
                                    {
                                        if (requiredEvents.Contains(trigger.Events[i]))
                                        {
                                            includeInEdit = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                includeInEdit = true;
                            }
                            if (includeInEdit)
                            {
                                if (triggersToEdit == null)
                                {
                                    triggersToEdit = new List<DdlTrigger>();
                                }
                                if (trigger.IsEventSupported(EventTypeCatalog.AlterTrigger.Name))
                                {
                                    triggersToEdit.Insert(0, trigger); // to be disabled first and enabled last
                                }
                                else
                                {
                                    triggersToEdit.Add(trigger);
                                }
                            }
                        }
                    }
                    if (triggersToEdit != null)
                    {
                        // Disables are inserted right after the transaction begin, in list order.
                        // Enables are appended in reverse, so the trigger disabled first is
                        // enabled last.
                        for (int j = 0; j < triggersToEdit.Count; j++)
                        {
                            DdlTrigger trigger = triggersToEdit[j];

                            SqlDataSyncStep_DisableDDLTrigger step = new SqlDataSyncStep_DisableDDLTrigger();
                            step.Trigger = trigger;
                            syncSteps.Insert(firstStepIndex++, step);
                        }
                        for (int j = triggersToEdit.Count - 1; j >= 0; j--)
                        {
                            DdlTrigger trigger = triggersToEdit[j];

                            SqlDataSyncStep_EnableDDLTrigger step = new SqlDataSyncStep_EnableDDLTrigger();
                            step.Trigger = trigger;
                            syncSteps.Add(step);
                        }
                    }
                }

                // The commit comes last, after the DDL-trigger enables.
                if (useTransaction)
                {
                    SqlDataSyncStep_CommitTransaction commitTransactionStep = new SqlDataSyncStep_CommitTransaction();

                    syncSteps.Add(commitTransactionStep);
                }

                // Walking backwards keeps each recorded index equal to the step's sorted position,
                // since RemoveAt only shifts steps already handled. Re-insert steps leave the
                // list, and their positions go to their update steps as ReInsertPriority. Example:
                // update at 5, re-insert at 6, insert at 7 give update Priority 5,
                // ReInsertPriority 6 and insert Priority 7.
                for (int i = syncSteps.Count - 1; i >= 0; i--)
                {
                    SqlDataSyncStep step = syncSteps[i];
                    if (step.Type == SqlDataSyncStepType.ReInsertRows)
                    {
                        syncSteps.RemoveAt(i);
                        reInsertToUpdate[(SqlDataSyncStep_ReInsertRows)step].ReInsertPriority = i;
                    }
                    else
                    {
                        syncSteps[i].Priority = i;
                    }
                }
            }

            return new SqlDataSyncPlan(syncSteps);
        }

        /// <summary>
        /// Reorders objects in place so that for each Dependency(a, b), a comes after b. Returns
        /// false and leaves objects unchanged when the dependencies contain a cycle.
        /// </summary>
        private static bool Sort<T>(List<T> objects, List<Dependency<T>> dependencies)
            where T : class
        {
            List<ObjectWrapper<T>> objectWrappers = MakeWrappers(objects, dependencies);

            return Sort(objects, objectWrappers);
        }

        /// <summary>
        /// An object is placed once every object depending on it has been placed, that is, when
        /// Counter reaches UsedByCount. Each placed object goes to the front of the result, so
        /// dependencies end up before dependents. Processed and Counter are reset first, so
        /// wrappers can be sorted again. Unconstrained objects come out reversed: [A, B] gives [B,
        /// A].
        /// </summary>
        private static bool Sort<T>(List<T> objects, List<ObjectWrapper<T>> objectWrappers)
            where T : class
        {
            int count = objects.Count;

            for (int i = 0; i < objectWrappers.Count; i++)
            {
                objectWrappers[i].Processed = false;
                objectWrappers[i].Counter = 0;
            }
            // Every wrapper starts in the queue. One that is not ready when dequeued is dropped,
            // and comes back only when a later placement raises its Counter.
            Queue<ObjectWrapper<T>> objectWrapperQueue = new Queue<ObjectWrapper<T>>(objectWrappers);

            List<T> sorted = new List<T>(objects.Count);
            while (objectWrapperQueue.Count > 0)
            {
                ObjectWrapper<T> wrapper = objectWrapperQueue.Dequeue();
                wrapper.Processed = true;

                if (wrapper.Counter == wrapper.UsedByCount)
                {
                    sorted.Insert(0, wrapper.Object);

                    if (wrapper.DependsOn != null)
                    {
                        foreach (Dependency<ObjectWrapper<T>> d in wrapper.DependsOn)
                        {
                            // Ignored edges, cut by the cycle search, neither count nor requeue;
                            // their share of UsedByCount was already removed when they were cut.
                            if (d.Ignore) continue;
                            d.DependsOn.Counter++;
                            // A target still waiting in the queue is not queued twice; only one
                            // already dequeued while unready is put back.
                            if (d.DependsOn.Processed)
                            {
                                d.DependsOn.Processed = false;
                                objectWrapperQueue.Enqueue(d.DependsOn);
                            }
                        }
                    }
                }
            }
            // Wrappers on a cycle never reach their count and are never placed, so fewer objects
            // come out than went in.
            if (sorted.Count != count)
                return false;

            objects.Clear();
            objects.AddRange(sorted);

            return true;
        }

        /// <summary>
        /// Wraps each object and turns each Dependency(a, b) into an edge on a's DependsOn list,
        /// carrying the Tag. Each edge also raises b's UsedByCount. Objects must be distinct and
        /// both ends of every dependency must be among them, or the dictionary calls throw.
        /// </summary>
        private static List<ObjectWrapper<T>> MakeWrappers<T>(List<T> objects, List<Dependency<T>> dependencies)
            where T : class
        {
            List<ObjectWrapper<T>> objectWrappers = new List<ObjectWrapper<T>>(objects.Count);

            Dictionary<T, ObjectWrapper<T>> objWrapperMap = new Dictionary<T, ObjectWrapper<T>>();
            foreach (T obj in objects)
            {
                ObjectWrapper<T> wrapper = new ObjectWrapper<T>();
                wrapper.Object = obj;
                objWrapperMap.Add(obj, wrapper);
                objectWrappers.Add(wrapper);
            }

            foreach (Dependency<T> dependency in dependencies)
            {
                ObjectWrapper<T> owner = objWrapperMap[dependency.Object];
                ObjectWrapper<T> parent = objWrapperMap[dependency.DependsOn];

                if (owner.DependsOn == null)
                {
                    owner.DependsOn = new List<Dependency<ObjectWrapper<T>>>();
                }
                owner.DependsOn.Add(new Dependency<ObjectWrapper<T>>(owner, parent, dependency.Tag));

                parent.UsedByCount++;
            }

            return objectWrappers;
        }

        /// <summary>
        /// Sorts the table dependency graph repeatedly and, while that fails, searches depth-first
        /// for cycles, marking edges Ignore until the graph sorts. In each cycle found, every edge
        /// whose dependent table has steps is cut and its foreign key added to removedFKs. If no
        /// table in the cycle has steps, one edge is cut without a report. A successful sort also
        /// reorders tables.
        /// </summary>
        private static void FindAndSolveFKCycles(List<SqlTable> tables, List<Dependency<SqlTable>> fkDependencies, Dictionary<IDbEntity, TableSteps> tableStepsMap, List<SqlForeignKey> removedFKs) {
            List<ObjectWrapper<SqlTable>> tableWrappers = MakeWrappers(tables, fkDependencies);

            List<ObjectWrapper<SqlTable>> wrapperPath = new List<ObjectWrapper<SqlTable>>();
            List<int> indexPath = new List<int>();

            int cycleCount = 0;
            while (Sort(tables, tableWrappers) == false)
            {
                cycleCount++;

                // Sort leaves Processed set, so it is cleared here and reused as the visited mark
                // of the search. Index holds a wrapper's position on the current path, or -1 when
                // it is not on the path.
                for (int i = 0; i < tableWrappers.Count; i++)
                {
                    ObjectWrapper<SqlTable> wrapper = tableWrappers[i];
                    wrapper.Processed = false;
                    wrapper.Index = -1;
                }
                foreach (ObjectWrapper<SqlTable> wrapper in tableWrappers)
                {
                    if (wrapper.Processed)
                        continue;

                    wrapper.Processed = true;
                    // A table without outgoing or incoming edges cannot lie on a cycle, so it
                    // starts no search.
                    if ((wrapper.DependsOn == null) || (wrapper.DependsOn.Count == 0) ||
                        (wrapper.UsedByCount == 0))
                        continue;
                    
                    wrapperPath.Add(wrapper);
                    indexPath.Add(0);
                    wrapper.Index = 0;

                    // The search is iterative. wrapperPath is the current path, and indexPath
                    // holds the next edge to try for each path entry, so indexPath[j] - 1 is the
                    // edge taken from entry j.
                    while (wrapperPath.Count != 0)
                    {
                        int lastIndex = wrapperPath.Count - 1;
                        ObjectWrapper<SqlTable> testWrapper = wrapperPath[lastIndex];
                        int dependenceIndex = indexPath[lastIndex];
                        List<Dependency<ObjectWrapper<SqlTable>>> dependencies = testWrapper.DependsOn;

                        // Every edge of the top wrapper has been tried, so it is popped and marked
                        // as off the path.
                        if ((dependencies == null) || (dependenceIndex >= dependencies.Count))
                        {
                            // pop
                            wrapperPath.RemoveAt(lastIndex);
                            indexPath.RemoveAt(lastIndex);

                            testWrapper.Index = -1;
                            continue;
                        }
                        else
                        {
                            Dependency<ObjectWrapper<SqlTable>> edge = dependencies[dependenceIndex];
                            indexPath[lastIndex] = dependenceIndex + 1;

                            if (edge.Ignore)
                                continue;

                            ObjectWrapper<SqlTable> dependentWrapper = edge.DependsOn;
                            int wrapperIndex = dependentWrapper.Index;
                            // A target off the path is entered only if not yet visited. A visited
                            // target off the path is not searched again in this pass, so a cycle
                            // missed now is found after the next failed Sort. An edge from the top
                            // wrapper to itself is not treated as a cycle.
                            if ((wrapperIndex < 0) || (wrapperIndex == wrapperPath.Count - 1))
                            {
                                if (dependentWrapper.Processed == false)
                                {
                                    dependentWrapper.Processed = true;

                                    wrapperPath.Add(dependentWrapper);
                                    indexPath.Add(0);
                                    dependentWrapper.Index = wrapperPath.Count - 1;
                                }
                                continue;
                            }

                            // cycle
                            List<Dependency<ObjectWrapper<SqlTable>>> cycle = new List<Dependency<ObjectWrapper<SqlTable>>>();
                            // The cycle is made of the edges taken from the target's path position
                            // up to the top, including the edge just tried, because indexPath was
                            // already advanced past it. Example: path A, B, C with edges A→B and
                            // B→C, plus C→A now, gives those three edges.
                            for (int j = wrapperIndex; j < wrapperPath.Count; j++)
                            {
                                ObjectWrapper<SqlTable> cycleWrapper = wrapperPath[j];
                                int searchIndex = indexPath[j] - 1;
                                cycle.Add(cycleWrapper.DependsOn[searchIndex]);
                            }
                            // A cycle through an edge cut earlier in this pass is already broken.
                            if (cycle.Exists(cycleEdge => cycleEdge.Ignore))
                                continue;

                            int saved = 0;
                            // Cutting an edge also lowers its target's UsedByCount, so the next
                            // Sort counts only the kept edges.
                            for (int j = 0; j < cycle.Count; j++)
                            {
                                Dependency<ObjectWrapper<SqlTable>> cycleEdge = cycle[j];
                                if (tableStepsMap.ContainsKey(cycleEdge.Object.Object))
                                {
                                    removedFKs.Add((SqlForeignKey)cycleEdge.Tag);

                                    cycleEdge.Ignore = true;
                                    cycleEdge.DependsOn.UsedByCount--;
                                    saved++;
                                }
                            }
                            // No table in this cycle has steps, so the first uncut edge is cut
                            // without reporting a key. The cycle only has to disappear for Sort.
                            if (saved == 0)
                            {
                                for (int j = 0; j < cycle.Count; j++)
                                {
                                    Dependency<ObjectWrapper<SqlTable>> cycleEdge = cycle[j];
                                    if (cycleEdge.Ignore == false)
                                    {
                                        cycleEdge.Ignore = true;
                                        cycleEdge.DependsOn.UsedByCount--;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
