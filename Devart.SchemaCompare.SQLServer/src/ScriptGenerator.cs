/*
 * Writes a list of script actions to a ScriptWriter, one statement at a time. Generate claims the
 * generator under a lock, copies the actions, routes writer errors to Callback and then emits each
 * action. Complete always releases that state afterward, so the instance can run again. Cancel may
 * be called from another thread and stops the loop between steps. A failing action reports through
 * errorHandler and makes Generate return false.
 */
using System;
using System.Collections.Generic;

internal sealed class ScriptGenerator
{
    private MappingFlags m_flags;
    private List<ScriptAction> m_statementData;
    private ScriptWriter m_output;
    /// <summary>
    /// Volatile because the public Cancel can set it from another thread while Generate loops.
    /// </summary>
    private volatile bool m_cancel;
    public ErrorHandler errorHandler;

    internal ScriptGenerator()
    {
    }

    public bool Generate(IList<ScriptAction> actions, MappingFlags flags, ScriptWriter output)
    {
        if (actions == null)
        {
            throw new ArgumentNullException("actions");
        }
        if (output == null)
        {
            throw new ArgumentNullException("consumer");
        }
        if (actions.Count == 0)
        {
            return true;
        }
        lock (this)
        {
            // Non-null working fields mean a run is in progress, so a second concurrent call
            // throws instead of waiting.
            if ((this.m_statementData != null) || (this.m_output != null))
            {
                throw new InvalidOperationException("The script generator is busy. Simultaneous processing is not allowed.");
            }
            this.m_statementData = new List<ScriptAction>(actions);
            this.m_flags = flags;
            this.m_output = output;
            this.m_output.ErrorHandler = new ErrorHandler(this.Callback);
        }
        try
        {
            ScriptContext outputcontext = new ScriptContext();
            outputcontext.State = new global::ScriptContext();
            outputcontext.State.ServerVersion = flags.ServerVersion;
            this.m_output.BeginSection(this.m_flags.ServerVersion, outputcontext.Finish);
            this.m_output.WriteActions(this.m_statementData);
            // num holds the index of the first action in the open batch, or -1 when no batch is
            // open.
            int num = -1;
            for (int i = 0; (i < this.m_statementData.Count) && !this.m_cancel; i++)
            {
                ScriptAction statementData = this.m_statementData[i];
                try
                {
                    if (num < 0)
                    {
                        this.m_output.EndBatch();
                        num = i;
                    }
                    if (this.m_cancel)
                    {
                        break;
                    }
                    this.StatementActionSqlGenerate(statementData, outputcontext.State);
                    if (this.m_cancel)
                    {
                        break;
                    }
                    // ActionGroupOpen returns false, so each action is flushed as its own batch.
                    if ((i == (this.m_statementData.Count - 1)) || !this.ActionGroupOpen(this.m_statementData, num, i + 1))
                    {
                        this.m_output.FlushBatch();
                        num = -1;
                    }
                }
                catch (Exception exception)
                {
                    if (this.errorHandler != null)
                    {
                        this.errorHandler(null, exception, statementData, false);
                    }
                    // A failure reports with a null sender and returns false. A cancellation that
                    // breaks the loop still returns true.
                    this.Cancel();
                    return false;
                }
            }
        }
        finally
        {
            this.Complete();
        }
        return true;
    }

    public void Cancel()
    {
        // Copied to a local because Complete may set the field to null concurrently.
        ScriptWriter output = this.m_output;
        if (output != null)
        {
            output.Cancel();
        }
        this.m_cancel = true;
    }

    private void Complete()
    {
        lock (this)
        {
            this.m_statementData = null;
            this.m_output.ErrorHandler = null;
            this.m_output = null;
            this.m_cancel = false;
        }
    }

    /// <summary>
    /// Writer calls run in a fixed order around the action's own script: WriteAction, EndStatement,
    /// WriteScript, CompleteStatement, then BeginStatement.
    /// </summary>
    private void StatementActionSqlGenerate(ScriptAction statementData, global::ScriptContext outputcontext)
    {
        if (statementData == null)
        {
            throw new ArgumentNullException("action");
        }
        this.m_output.WriteAction(statementData);
        this.m_output.EndStatement();
        statementData.WriteScript(this.m_output, outputcontext);
        this.m_output.CompleteStatement();
        this.m_output.BeginStatement();
    }

    private bool ActionGroupOpen(IList<ScriptAction> actions, int currentIndex, int nextActionIndex)
    {
        return false;
    }

    /// <summary>
    /// Forwards a writer error to errorHandler, then stops generation unless the writer passed
    /// cancel as true.
    /// </summary>
    private void Callback(ScriptWriter sender, Exception exception, ScriptAction action, bool cancel)
    {
        if (this.errorHandler != null)
        {
            this.errorHandler(sender, exception, action, cancel);
        }
        if (!cancel)
        {
            this.Cancel();
        }
    }

    /// <summary>
    /// Carries the state used while writing. Its Finish method, which clears the state's options,
    /// is handed to BeginSection.
    /// </summary>
    private sealed class ScriptContext
    {
        public global::ScriptContext State;

        public void Finish()
        {
            this.State.ClearOptions();
        }
    }
}
