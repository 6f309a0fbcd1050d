/*
 * Wizard page that runs one backup session and shows its progress and outcome. StartBackup copies
 * the wizard settings into a new BackupJob, switches the page to its busy view and starts the
 * job's asynchronous task, while a 300 ms dispatcher timer polls the job's progress snapshot. When
 * the task finishes, task_Completed turns the job result into a state and message and hands them
 * to LeaveBusyState on the UI thread, which shows the result view and unlocks the wizard. The task
 * field marks a running session for the timer and the Abort button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Devart.AppCore.Contracts;
using Devart.DataCompareSql.Document.Editor;
using Devart.Parallel;
using Devart.Forms;
using Devart.SqlAzureBackupEngine;

namespace Devart.SqlAzureBackup.Document.Editor
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : UserControl, IWizardPage
    {
        private AzureBackupWizard wizard;
        /// <summary>
        /// Set between a successful start and completion; timer_Tick and Abort_Click act only while
        /// it is non-null.
        /// </summary>
        private IAsyncTask task;
        private BackupJob backuper;

        /// <summary>
        /// Last stage whose text was shown; null makes the next tick write a description.
        /// </summary>
        private ProgressStage? currentStage;

        private DispatcherTimer timer;

        public ProgressPage(AzureBackupWizard wizard)
        {
            this.wizard = wizard;
            timer = new DispatcherTimer();
            // Progress is polled, not pushed: every 300 ms the tick reads the job's snapshot on
            // the UI thread.
            timer.Interval = TimeSpan.FromMilliseconds(300);
            timer.Tick += new EventHandler(timer_Tick);

            this.InitializeComponent();
        }

        #region IWizardPage Members

        public bool Validate(ValidationReason reason)
        {
            return true;
        }

        public void OnShow()
        {
            // Locks wizard navigation before the session starts; LeaveBusyState unlocks it when
            // the session ends.
            this.wizard.Lock();
            StartBackup();
        }

        public void OnHide(bool closingWizard)
        {
            // Restores the action caption that LeaveBusyState set to New Session or Backup Again.
            this.wizard.ActionName = EditorStrings.Action_Backup;
            this.wizard.Unlock();
        }

        #endregion

        #region Backup logic

        /// <summary>
        /// Copies the wizard settings into a new BackupJob each run, so Backup Again starts a fresh
        /// session built from the current settings.
        /// </summary>
        internal void StartBackup()
        {
            var settings = wizard.Settings;
            backuper = new BackupJob();
            backuper.Target = settings.BackupTarget;
            backuper.SourceSettings.Label = settings.AzureConnection.ServerName;
            backuper.SourceSettings.Title = settings.AzureConnection.UserName;
            backuper.SourceSettings.Summary = settings.AzureConnection.Password;
            backuper.SourceSettings.Category = settings.AzureConnection.Database;
            // Only the branch for the chosen target fills its destination settings; the source
            // connection and the include flags are set for every target.
            if (settings.BackupTarget == BackupTarget.Script)
            {
                backuper.StorageSettings.SetDatabase(settings.ScriptName);
                backuper.StorageSettings.SetHost(settings.ScriptDirectory);
                backuper.StorageSettings.SetUseEncryption(settings.ZipScript);

            }
            else if (settings.BackupTarget == BackupTarget.Server)
            {
                backuper.TargetSettings.Label = settings.LocalConnection.ServerName;
                // With integrated security no user name or password is copied, so those target
                // fields stay unset on the fresh job.
                if (!settings.LocalConnection.IntegratedSecurity)
                {
                    backuper.TargetSettings.Title = settings.LocalConnection.UserName;
                    backuper.TargetSettings.Summary = settings.LocalConnection.Password;
                }
                backuper.TargetSettings.Category = settings.LocalConnection.Database;
            }
            else if(settings.BackupTarget == BackupTarget.DACService)
            {
                backuper.CloudSettings.SetUserName(settings.StorageSettings.StorageName);
                backuper.CloudSettings.SetRememberMe(settings.StorageSettings.IsPrimaryAccessKey);
                backuper.CloudSettings.SetPassword(settings.StorageSettings.AccessKey);
                backuper.StorageSettings.SetDatabase(settings.StorageSettings.BacpacName);
                backuper.StorageSettings.SetHost(settings.StorageSettings.StorageContainer);
            }
            else if (settings.BackupTarget == BackupTarget.DevartService)
            {
                // This target fills the same storage account and file fields as DACService and
                // adds the service address.
                backuper.ServiceSettings.SetAddress(settings.ServiceName);
                backuper.CloudSettings.SetUserName(settings.StorageSettings.StorageName);
                backuper.CloudSettings.SetRememberMe(settings.StorageSettings.IsPrimaryAccessKey);
                backuper.CloudSettings.SetPassword(settings.StorageSettings.AccessKey);
                backuper.StorageSettings.SetDatabase(settings.StorageSettings.BacpacName);
                backuper.StorageSettings.SetHost(settings.StorageSettings.StorageContainer);
            }
            backuper.IncludeSchema = settings.BackupSchema;
            backuper.IncludeData = settings.BackupData;
            backuper.UseTempCopy = settings.CreateTempDatabase;


            try
            {
                // The busy view is entered before the job starts, so a synchronous failure in
                // StartBackup is still reported by LeaveBusyState, which stops the timer and
                // unlocks the wizard.
                EnterBusyState();
                this.task = this.backuper.StartBackup();
                // task_Completed detaches this handler again when it runs.
                this.task.AddCompletedHandler(new EventHandler(task_Completed));
            }
            catch (Exception ex)
            {
                // A start failure is shown as Faulted with the exception text, and no completion
                // handler is attached.
                LeaveBusyState(TaskState.Faulted, ex.Message);
            }
        }

        /// <summary>
        /// True only when a job has been created and its result reports completion.
        /// </summary>
        internal bool IsLastSessionSucceeded
        {
            get
            {
                try
                {
                    // JobRecord may throw when no session has run, which is reported as not
                    // succeeded.
                    return backuper != null && backuper.GetResult.GetIsCompleted();
                }
                catch
                {
                    return false;
                }
            }
        }

        private void ShowWarning(string message)
        {
            var iservice = ServiceProviderExtensions.GetService<IMessageService>(this.wizard.Site);
            iservice.ShowWarning(message);
        }

        private void EnterBusyState()
        {
            this.wizard.Lock();
            // Swaps the result view for the progress view and clears what a previous run left
            // before the timer starts polling.
            this.resultGrid.Visibility = Visibility.Hidden;
            this.progressGrid.Visibility = Visibility.Visible;

            this.currentStage = null;
            this.progressBar.Value = 0;
            this.descriptionText.Text = null;

            this.timer.Start();
        }

        private void LeaveBusyState(TaskState state, string message)
        {
            this.timer.Stop();
            this.progressBar.Value = 100;
            this.descriptionText.Text = null;

            this.resultGrid.Visibility = Visibility.Visible;
            this.progressGrid.Visibility = Visibility.Hidden;
            // For Faulted, Aborted or Completed only the matching icon shows; the report link is
            // collapsed unless the session faulted, so it takes no layout space.
            this.errorIcon.Visibility = state == TaskState.Faulted ? Visibility.Visible : Visibility.Hidden;
            this.cancelIcon.Visibility = state == TaskState.Aborted ? Visibility.Visible : Visibility.Hidden;
            this.doneIcon.Visibility = state == TaskState.Completed ? Visibility.Visible : Visibility.Hidden;
            this.reportLink.Visibility = state == TaskState.Faulted ? Visibility.Visible : Visibility.Collapsed;

            this.resultText.Text = message;

            // Example: Completed offers New Session; Aborted or Faulted offers Backup Again.
            this.wizard.ActionName = state == TaskState.Completed ? EditorStrings.Action_NewSession : EditorStrings.Action_BackupAgain;

            this.wizard.Unlock();
        }
        #endregion

        #region Event handlers

        private void task_Completed(object sender, EventArgs e)
        {
            // Detached first so this handler does not stay attached to the finished task.
            this.task.RemoveCompletedHandler(task_Completed);

            JobRecord session = backuper.GetResult;
            TaskState state;
            string message = null;
            // The result flags are tested in this order; the first two cases build a message
            // naming the database from SourceSettings.Category, and any other outcome shows the
            // session's error text.
            if (session.GetIsFaulted())
            {
                state = TaskState.Aborted;
                message = string.Format("Backup of the '{0}' database was canceled.", backuper.SourceSettings.Category);
            }
            else if (session.GetIsCompleted())
            {
                state = TaskState.Completed;
                message = string.Format("Backup of the '{0}' database completed successfully.", backuper.SourceSettings.Category);
            }
            else
            {
                state = TaskState.Faulted;
                message = session.GetError().Message;
            }

            // Clearing task stops timer ticks and the Abort button from acting on the finished
            // job.
            this.task = null;

            // Completion may be raised off the UI thread, so the UI update is queued on the page's
            // dispatcher with the state and message as arguments.
            this.Dispatcher.BeginInvoke(new Action<TaskState, string>(delegate(TaskState s, string m)
            {
                LeaveBusyState(s, m);
            }), state, message);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Ticks before the task reports Running or after completion change nothing.
            if (this.task != null && this.task.State == TaskState.Running)
            {
                var args = backuper.ProgressSnapshot;
                // The bar moves on every tick; the description changes only when the stage differs
                // from the last one shown.
                this.progressBar.Value = args.GetTotalPercent();
                if (args.GetStage() != this.currentStage)
                {
                    this.currentStage = args.GetStage();

                    // Stages not listed here leave the previous description in place.
                    switch (args.GetStage())
                    {
                        case ProgressStage.TempCopy:
                            this.descriptionText.Text = "Creating temporary copy...";
                            break;
                        case ProgressStage.SchemaRead:
                            this.descriptionText.Text = "Reading database objects...";
                            break;
                        case ProgressStage.CopyingToCloud:
                            this.descriptionText.Text = "Generating backup script...";
                            break;
                        case ProgressStage.DataReadForRestore:
                            this.descriptionText.Text = "Downloading table data...";
                            break;
                        case ProgressStage.DataRead:
                            this.descriptionText.Text = "Estimating work to do...";
                            break;
                        case ProgressStage.BackupToDatabase:
                            this.descriptionText.Text = "Copying to local server...";
                            break;
                    }
                }
            }
        }

        #endregion

        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only asks the job to stop; the outcome still arrives through task_Completed.
            if (this.task != null && this.task.State == TaskState.Running)
                this.backuper.Cancel();
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            // Send error report appears only after a fault, so JobRecord.Error is set here.
            IExceptionService exceptionService = ServiceProviderExtensions.GetService<IExceptionService>(wizard.Site);
            // The session's error goes first, with the job passed as the second argument.
            exceptionService.HandleException(
                this.backuper.GetResult.GetError(),
                this.backuper);
        }
    }
}
