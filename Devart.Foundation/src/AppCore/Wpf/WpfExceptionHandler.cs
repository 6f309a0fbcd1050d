/*
 * Connects the WPF dispatcher's unhandled exceptions to the exception service and provides the UI
 * side of error handling. SendReport shows an ExceptionBox modally; its Closing handler does the
 * sending. When the user confirms, the handler writes the report, and recent trace events if
 * tracing is on, as gzip files in the temp folder. It mails them first through MAPI and then
 * through a direct mail sender. If the user aborts the MAPI send, or both sends fail, closing is
 * cancelled so the dialog stays open. After the dialog closes, RestartApp may relaunch the process
 * and kill the current one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Devart.AppCore.Contracts;
using Devart.Foundation;
using System.ComponentModel;
using System.Diagnostics;

namespace Devart.AppCore.Wpf
{
    internal sealed class WpfExceptionHandler : IExceptionHandler
    {
        #region Constants

        /// <summary>
        /// A MapiException with this result code is treated as the user cancelling the send rather
        /// than as a failure.
        /// </summary>
        private const int MapiUserAbort = 1;

        #endregion Constants

        #region Fields

        private IServiceProvider m_serviceProvider;

        #endregion Fields

        #region Constructors

        public WpfExceptionHandler(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            m_serviceProvider = serviceProvider;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Must be called for a dispatcher before its exceptions reach the service; both handlers
        /// detach in Dispatcher_ShutdownFinished.
        /// </summary>
        internal void Initialize(Dispatcher dispatcher)
        {
            dispatcher.UnhandledException += Dispatcher_UnhandledException;
            dispatcher.ShutdownFinished += Dispatcher_ShutdownFinished;
        }

        /// <summary>
        /// Uses the registered IMessageService when there is one. Otherwise it falls back to a
        /// MessageBox owned by the main window, if an application exists.
        /// </summary>
        public void ShowMessage(string caption, Exception e, object sender)
        {
            IMessageService messageService = m_serviceProvider.GetService<IMessageService>(false);

            if (messageService != null)
            {
                messageService.ShowMessage(caption);
            }
            else
            {
                Window owner = null;

                if (Application.Current != null)
                    owner = Application.Current.MainWindow;

                MessageBox.Show(owner, caption);
            }
        }

        public void SendReport(string errorReport, Exception e, object sender, IProductInfo productInfo, IList<IErrorInfoProvider> errorInfoProviders)
        {
            object data = e.Data["IsTerminating"];
            // True only when Data holds a boxed boolean true under IsTerminating. A missing entry
            // or any other value counts as false.
            bool isTerminating = (data != null && (data is Boolean) && (bool)data == true);

            IErrorInfoProvider errorInfoProvider = null;
            string errorMessage = ExceptionService.ResolveMessage(e, sender, errorInfoProviders, ref errorInfoProvider);
            DateTime timestamp = DateTime.Now;

            ExceptionBox exceptionBox = new ExceptionBox(productInfo, errorMessage, errorReport, isTerminating, timestamp);

            if (System.Windows.Application.Current != null)
                exceptionBox.Owner = System.Windows.Application.Current.MainWindow;

            // Sending happens in Closing so a failed or aborted send can cancel the close and keep
            // the dialog up.
            exceptionBox.Closing += ExceptionBox_Closing;
            exceptionBox.ShowDialog();

            // Checked only after the modal dialog has returned.
            if (exceptionBox.RestartApp)
            {
                RestartApp();
            }
        }

        /// <summary>
        /// Marks the exception handled only when the service says so; otherwise WPF's default
        /// unhandled-exception processing continues.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            IExceptionService exceptionService = m_serviceProvider.GetService<IExceptionService>(false);
            if (exceptionService != null)
            {
                bool handled = exceptionService.HandleException(e.Exception, this);
                if (handled)
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Detaches both handlers so the shut-down dispatcher no longer references this instance.
        /// </summary>
        private void Dispatcher_ShutdownFinished(object sender, EventArgs e)
        {
            Dispatcher dispatcher = (Dispatcher)sender;
            dispatcher.UnhandledException -= Dispatcher_UnhandledException;
            dispatcher.ShutdownFinished -= Dispatcher_ShutdownFinished;
        }

        private void ExceptionBox_Closing(object sender, CancelEventArgs e)
        {
            ExceptionBox exceptionBox = (ExceptionBox)sender;
            bool? dialogResult = exceptionBox.DialogResult;
            
            // Only a confirmed dialog sends anything; any other close proceeds untouched.
            if (dialogResult != null && exceptionBox.DialogResult == true)
            {
                IProductInfo productInfo = exceptionBox.ProductInfo;

                string userComments = exceptionBox.UserComments;
                string errorReportText = exceptionBox.ErrorReportText;
                DateTime timestamp = exceptionBox.Timestamp;

                // User comments, when present, are placed ahead of the generated report text.
                if (!string.IsNullOrEmpty(userComments))
                {
                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine("Steps to reproduce and comments:");
                    sb.AppendLine(userComments);
                    sb.AppendLine();
                    sb.AppendLine(errorReportText);

                    errorReportText = sb.ToString();
                    sb.Length = 0;
                }


                List<string> attachments = new List<string>();

                // Each attachment is written inside its own try block. A failure just leaves that
                // file out, and the mail is still sent.
                try
                {
                    // Both file names use the dialog's timestamp to the second, so the report and
                    // trace files share a suffix.
                    string errorReportFileName = string.Format("error_report_{0}", timestamp.ToString("yyyy_MM_dd_HH_mm_ss"));
                    string errorReportFile = SaveContentToFile(errorReportText, errorReportFileName);
                    attachments.Add(errorReportFile);
                }
                catch
                {
                }

                try
                {
                    ITracer tracer = m_serviceProvider.GetService<ITracer>(false);
                    // Attaches a trace only when tracing is not Off and the tracer has a file
                    // path. The content saved is LastEvents, not the log file itself.
                    if (tracer != null && tracer.Level != Devart.Foundation.TraceLevel.Off)
                    {
                        string log = tracer.FilePath;
                        if (!string.IsNullOrEmpty(log))
                        {
                            string traceLogContent = tracer.LastEvents;

                            string traceLogFileName = string.Format("events_trace_{0}", timestamp.ToString("yyyy_MM_dd_HH_mm_ss"));
                            string traceLogFile = SaveContentToFile(traceLogContent, traceLogFileName);
                            attachments.Add(traceLogFile);
                        }
                    }
                }
                catch
                {
                }

                string to = "support@vendor.example";
                string toName = "Product Support Team";
                string subject = "Error report for " + productInfo.GetTitle();

                bool isCancelRequest = false;
                bool isException = false;

                // A MAPI success closes the dialog, a user abort keeps it open, and any other
                // error falls through to the direct sender.
                try
                {
                    MapiMailSender.Send(to, toName, subject, errorReportText, attachments, IntPtr.Zero);
                }
                catch (MapiException me)
                {
                    if (me.ResultCode == MapiUserAbort)
                        isCancelRequest = true;
                    else
                        isException = true;
                }
                catch
                {
                    isException = true;
                }

                if (isCancelRequest)
                {
                    e.Cancel = true;
                    return;
                }

                if (!isException)
                    return;


                isCancelRequest = false;
                isException = false;

                try
                {
                    DirectMailSender.Send("mail.vendor.example", 26, to, toName, subject, errorReportText, attachments);
                }
                catch
                {
                    isException = true;
                }

                if (isCancelRequest)
                {
                    e.Cancel = true;
                    return;
                }

                // Both senders failed, so the dialog stays open with its report text and the user
                // is told to send it manually.
                if (isException)
                {
                    e.Cancel = true;
                    Exception newException = new Exception("Failed to send an e-mail. Please, copy the error report content and send it manually to " + to + ". Thank you for the assistance.");
                    this.ShowMessage(newException.Message, newException, this);
                    return;
                }
            }
        }

        /// <summary>
        /// Takes the temp folder from user TMP, then user TEMP, then machine TEMP, ignoring lookup
        /// errors. It writes the content as UTF-8 text, gzip-compressed, to a .txt.gz file and
        /// overwrites any file of that name. Any exception propagates to the caller.
        /// </summary>
        private string SaveContentToFile(string content, string fileName)
        {
            string tempFilePath = string.Empty;
            try
            {
                tempFilePath = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User);
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(tempFilePath))
            {
                try
                {
                    tempFilePath = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User);
                }
                catch
                {
                }
            }

            if (string.IsNullOrEmpty(tempFilePath))
            {
                try
                {
                    tempFilePath = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
                }
                catch
                {
                }
            }

            string file = Path.Combine(Path.GetFullPath(tempFilePath), fileName + ".txt.gz");

            // Disposing the writer first flushes it through the gzip stream into the file, so the
            // archive is complete when the method returns.
            using (FileStream fileStream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                using (GZipStream zipStream = new GZipStream(fileStream, CompressionMode.Compress))
                {
                    using (StreamWriter writer = new StreamWriter(zipStream, Encoding.UTF8))
                    {
                        writer.Write(content);
                    }
                }
            }

            return file;
        }

        private void RestartApp()
        {
            try
            {
                string commandLine = Environment.CommandLine;

                int index;
                // A quoted executable ends at its closing quote; otherwise it ends at the first
                // space. For "app.exe" /x, index is 8, file is app.exe and arguments are " /x".
                // For app.exe /x, file is app.exe and arguments are /x.
                if (commandLine[0] == '"')
                    index = commandLine.IndexOf('"', 1);
                else
                    index = commandLine.IndexOf(' ', 1);

                if (index < 0)
                    index = commandLine.Length;

                string file = commandLine.Substring(0, index).Trim(new char[] { ' ', '"' });
                string arguments = string.Empty;
                if (index != commandLine.Length)
                    arguments = commandLine.Substring(index + 1);

                Process.Start(file, arguments);
            }
            catch
            {
            }

            try
            {
                // Kills the current process whether or not the new one started; failures of either
                // step are ignored.
                Process.GetCurrentProcess().Kill();
            }
            catch
            {
            }
        }
        #endregion Methods
    }
}
