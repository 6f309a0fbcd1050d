/*
 * Ties a source and a target schema source to the DatabaseMapping that pairs their objects. The
 * constructor wraps both sources in a SchemaPair inside a CompositePair and keeps that pair's
 * target mapping. StartMapping refreshes the composite's schema mapping and then this mapping on a
 * background task, and WaitForMapping blocks until that task ends. LoadObjects stores each present
 * side's dependency links in sourceObjects and targetObjects, and Dispose releases both sources.
 */
using Devart.Compare;
using Devart.DbSources.SQLServer;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

public sealed class DatabaseComparison : ICloneable, IDisposable
{
    private ISqlSchemaSource source;
    private ISqlSchemaSource target;
    private DatabaseMapping mapping;
    private SyncOptions options;
    /// <summary>
    /// Stays null until LoadObjects runs with a source database present.
    /// </summary>
    internal IList<DependencyLink> sourceObjects;
    internal IList<DependencyLink> targetObjects;

    public DatabaseComparison(ISqlSchemaSource source, ISqlSchemaSource target)
        : this(source, target, (SyncOptions)null)
    {
    }

    internal DatabaseComparison(ISqlSchemaSource source, ISqlSchemaSource target, SyncOptions context)
    {
        this.options = context ?? new SyncOptions();
        this.source = source;
        this.target = target;
        SchemaPair schemaPair = new SchemaPair(source, target);
        CompositePair comparison = new CompositePair(schemaPair, this.options);
        this.mapping = comparison.GetTargetMapping();
        schemaPair.SetComparison(comparison);
    }

    public ISqlSchemaSource GetSource()
    {
        return this.source;
    }

    public ISqlSchemaSource GetTarget()
    {
        return this.target;
    }

    internal void LoadObjects()
    {
        // Only the first pair is read; Map on DatabaseMapping refuses a second one.
        DatabasePair pair = this.mapping[0];
        if (pair.Source != null)
        {
            DependencyCollector sourceCollector = (DependencyCollector)null;
            // The source must be a SqlSchemaSource or this cast throws. The connection is released
            // in finally even if collection fails, and the collector is disposed only if it was
            // built.
            SqlConnection sourceConnection = ((SqlSchemaSource)this.source).OpenConnection();
            try
            {
                sourceCollector = new DependencyCollector(sourceConnection, pair.Source);
                this.sourceObjects = sourceCollector.CollectLinks();
            }
            finally
            {
                ((SqlServerDbSource)(SqlSchemaSource)this.source).ReleaseConnection(sourceConnection);
                if (sourceCollector != null)
                    sourceCollector.Dispose();
            }
        }
        // With no target database, targetObjects keeps its previous value.
        if (pair.Target == null)
            return;
        DependencyCollector targetCollector = (DependencyCollector)null;
        SqlConnection targetConnection = ((SqlSchemaSource)this.target).OpenConnection();
        try
        {
            targetCollector = new DependencyCollector(targetConnection, pair.Target);
            this.targetObjects = targetCollector.CollectLinks();
        }
        finally
        {
            ((SqlServerDbSource)(SqlSchemaSource)this.target).ReleaseConnection(targetConnection);
            if (targetCollector != null)
                targetCollector.Dispose();
        }
    }

    public DatabaseMapping GetMapping()
    {
        return this.mapping;
    }

    public void WaitForMapping()
    {
        Devart.Parallel.IAsyncTask task = this.StartMapping();
        System.Threading.Thread.Sleep(1);
        // A task that has already finished skips the wait handle.
        if (!task.IsCompleted)
            task.AsyncWaitHandle.WaitOne();
        // A faulted task surfaces as an InvalidOperationException with the task's error as its
        // inner exception.
        if (task.State == Devart.Parallel.TaskState.Faulted)
            throw new InvalidOperationException("Failed to map objects.", task.Error);
    }

    public Devart.Parallel.IAsyncTask StartMapping()
    {
        // Each call builds and starts a new task over the same mapping.
        AsyncTask task = new AsyncTask(new Func<AsyncTask, object>(this.RunMapping), TaskScheduler.GetCoreScheduler());
        task.Start();
        return (Devart.Parallel.IAsyncTask)task;
    }

    private object RunMapping(AsyncTask task)
    {
        // The composite's schema mapping is refreshed with true before this database mapping is
        // refreshed with false.
        this.mapping.GetParent().GetSchemaMapping().RefreshMappings(task, true);
        this.mapping.RefreshMappings(task, false);
        return (object)null;
    }

    internal SyncOptions GetOptions()
    {
        return this.options;
    }

    /// <summary>
    /// Swaps the sources in place and gives both to the SchemaPair above the mapping; no refresh is
    /// started here.
    /// </summary>
    internal void ReplaceSources(ISqlSchemaSource source, ISqlSchemaSource target)
    {
        if (source == null)
            throw new ArgumentNullException("source");
        if (target == null)
            throw new ArgumentNullException("target");
        this.source = source;
        this.target = target;
        SchemaPair schemaPair = (SchemaPair)((IMapping)this.mapping).ParentPair;
        schemaPair.SetSourceSchema(source);
        schemaPair.SetTargetSchema(target);
    }

    /// <summary>
    /// The null checks let Dispose run twice; afterwards GetMapping returns null and Clone throws.
    /// </summary>
    public void Dispose()
    {
        if (this.source != null)
        {
            ((IDisposable)this.source).Dispose();
            this.source = (ISqlSchemaSource)null;
        }
        if (this.target != null)
        {
            ((IDisposable)this.target).Dispose();
            this.target = (ISqlSchemaSource)null;
        }
        this.mapping = (DatabaseMapping)null;
        this.options = (SyncOptions)null;
    }

    /// <summary>
    /// The copy gets cloned sources, default SyncOptions and a freshly built mapping. This
    /// instance's options, loaded objects and pairs are not carried over.
    /// </summary>
    public object Clone()
    {
        ISqlSchemaSource sourceCopy = (ISqlSchemaSource)((ICloneable)this.source).Clone();
        ISqlSchemaSource targetCopy = (ISqlSchemaSource)((ICloneable)this.target).Clone();
        DatabaseComparison comparison = new DatabaseComparison(sourceCopy, targetCopy);
        return (object)comparison;
    }
}
