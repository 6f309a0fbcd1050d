// Plain stand-in for the remote backup/restore service that BackupJob (-bD DS) and
// DatabaseRestorer (remote mode) talk to over TCP with the BinaryMessage format of Devart.
// Usage: BackupService [--port N] [--log FILE]   (port 0 = a free port; prints "listening on PORT")
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BackupServiceStandIn
{
    internal static class Program
    {
        private static string logFile;
        private static readonly object logLock = new object();

        private static int Main(string[] args)
        {
            int port = 13113;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--log" && i + 1 < args.Length)
                    logFile = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: BackupService [--port N] [--log FILE]");
                    return 2;
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                BinaryMessage message = new BinaryMessage();
                Dictionary<Guid, Session> sessions = new Dictionary<Guid, Session>();
                try
                {
                    while (true)
                    {
                        message.Receive(stream);
                        int command = message.SourceId;
                        if (command == 0)
                            return;

                        if (command == 1 || command == 2)
                        {
                            Session session = Session.Decode(message, command);
                            string error = session.Validate();
                            Log(session, error);
                            if (error != null)
                            {
                                message.BeginMessage(-1, 0);
                                message.WriteException(new InvalidOperationException(error));
                            }
                            else
                            {
                                sessions[session.Id] = session;
                                message.BeginMessage(command, session.Flags);
                            }
                        }
                        else if (command == 3 || command == 4)
                        {
                            Session session;
                            if (!sessions.TryGetValue(message.ReadGuid(), out session))
                            {
                                message.BeginMessage(-1, 0);
                                message.WriteException(new InvalidOperationException("The request is not known to the service."));
                            }
                            else if (command == 3 && session.Next < session.Stages.Count)
                                session.WriteProgress(message);
                            else
                            {
                                session.WriteResult(message, command == 4 && session.Next < session.Stages.Count);
                                sessions.Remove(session.Id);
                            }
                        }
                        else
                        {
                            message.BeginMessage(-1, 0);
                            message.WriteException(new InvalidOperationException("Unknown command " + command + "."));
                        }
                        message.Send(stream);
                    }
                }
                catch (EndOfStreamException) { }
                catch (IOException) { }
                catch (Exception e)
                {
                    // A request that cannot be decoded is answered with an error, then the connection ends.
                    try
                    {
                        message.BeginMessage(-1, 0);
                        message.WriteException(e);
                        message.Send(stream);
                    }
                    catch { }
                }
            }
        }

        private static void Log(Session session, string error)
        {
            if (logFile == null)
                return;
            string line = string.Join("\t", new[] { session.Command == 1 ? "backup" : "restore", "flags=" + session.Flags, "id=" + session.Id }
                .Concat(session.Properties.Select(p => p.Key + "=" + p.Value))
                .Concat(new[] { error == null ? "accepted" : "rejected: " + error }));
            lock (logLock)
                File.AppendAllText(logFile, line + Environment.NewLine);
        }
    }

    /// <summary>
    /// One request: its properties (enciphered ones deciphered), the stages it implies, and the
    /// time each stage took between the polls.
    /// </summary>
    internal sealed class Session
    {
        public int Command;
        public int Flags;
        public Guid Id;
        public SortedDictionary<int, string> Properties = new SortedDictionary<int, string>();
        public List<Stage> Stages = new List<Stage>();
        public int Next;
        public DateTime StartedAt;
        private DateTime stageStartedAt;

        internal sealed class Stage
        {
            public int Kind;
            public ProgressContext Context;
            public float Weight;
            public int DoneFlag;
            public TimeSpan Time;
        }

        public static Session Decode(BinaryMessage message, int command)
        {
            Session session = new Session { Command = command, Flags = message.TargetId, Id = message.ReadGuid() };
            while (true)
            {
                byte tag = message.ReadByte();
                if (tag == 0)
                    break;
                switch (tag)
                {
                    // The decoded properties are only stored, checked and logged. No connection to
                    // a server or storage account is ever opened with them in this stub.
                    case 1: case 2: case 4: case 5: case 10: case 11: case 12: case 20:
                        session.Properties[tag] = message.ReadString();
                        break;
                    case 3: case 6: case 21: case 22:
                        session.Properties[tag] = StringCipher.Decrypt(message.ReadString());
                        break;
                    case 7: case 23:
                        session.Properties[tag] = message.ReadByte().ToString();
                        break;
                    default:
                        throw new InvalidOperationException("Unknown request property " + tag + ".");
                }
            }
            return session;
        }

        private bool Has(int tag)
        {
            string value;
            return Properties.TryGetValue(tag, out value) && !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The checks BackupJob.ValidateSettings makes for the service target (backup), and the
        /// server and storage checks DatabaseRestorer leaves to the service (restore). Returns the
        /// error message or null.
        /// </summary>
        public string Validate()
        {
            bool schema = (Flags & 1) != 0, data = (Flags & 2) != 0;
            if (Command == 1)
            {
                if (!Has(1)) return "The SQL Azure server name is not defined.";
                if (!Has(2)) return "The login name for SQL Azure is not defined.";
                if (!Has(4)) return "The SQL Azure database to backup is not defined.";
                if (!Has(20)) return "The BLOB storage account is not defined.";
                if (!Has(21)) return "The BLOB storage access key is not defined.";
                if (!Has(10)) return "The BLOB storage container is not defined.";
                if (!Has(11)) return "The BLOB storage file name is not defined.";
                if (!schema && !data) return "You must choose between backuping up database schema, table data, or schema + data.";
            }
            else
            {
                if (!schema && !data) return "Please select what you want to restore: schema, data, or both.";
                if (!Has(11)) return "The backup name is not defined.";
                if (!Has(1) && !Has(6)) return "The SQL Azure server is not defined.";
                if (!Has(4) && !schema) return "The database name must be defined when restoring table data only.";
                if ((Flags & 4) != 0 && !schema) return "The transaction-safe mode cannot be used when restoring table data only.";
                if (!Has(20)) return "The BLOB storage account is not defined.";
                if (!Has(21)) return "The BLOB storage access key is not defined.";
                if (!Has(10)) return "The BLOB storage container is not defined.";
            }
            PlanStages(schema, data);
            StartedAt = DateTime.UtcNow;
            return null;
        }

        // Stage weights as BackupJob.Backup and DatabaseRestorer weigh them locally; the done
        // flags are the result bits those methods set when a stage finishes.
        private void PlanStages(bool schema, bool data)
        {
            if (Command == 1)
            {
                if ((Flags & 4) != 0) Add((int)ProgressStage.TempCopy, ProgressContext.WaitDatabaseCopied, 100, 0);
                if (schema) Add((int)ProgressStage.SchemaRead, ProgressContext.ReadObjects, 10, 0);
                if (data) Add((int)ProgressStage.DataRead, ProgressContext.CopyData, 1, 0);
                Add((int)ProgressStage.CopyingToCloud, data ? ProgressContext.CreateDataSyncScript : ProgressContext.CreateSchemaSyncScript, (schema ? 1 : 0) + (data ? 210 : 0), 4);
            }
            else
            {
                if (schema) Add((int)ProgressStep.ServerScript, ProgressContext.Idle, 2, 4);
                if (schema) Add((int)ProgressStep.SchemaScript, ProgressContext.Idle, 10, 8);
                if (data) Add((int)ProgressStep.DataScript, ProgressContext.Idle, 1000, 16);
                if ((Flags & 4) != 0) Add((int)ProgressStep.Finalization, ProgressContext.Idle, 10, 32);
            }
            float total = Stages.Sum(s => s.Weight);
            foreach (Stage stage in Stages)
                stage.Weight /= total;
        }

        private void Add(int kind, ProgressContext context, float weight, int doneFlag)
        {
            Stages.Add(new Stage { Kind = kind, Context = context, Weight = weight, DoneFlag = doneFlag });
        }

        // The stage reported at the previous poll counts as finished when the next poll arrives.
        private void FinishStage()
        {
            if (Next > 0)
                Stages[Next - 1].Time = DateTime.UtcNow - stageStartedAt;
        }

        /// <summary>Command 3: the next stage, half done.</summary>
        public void WriteProgress(BinaryMessage message)
        {
            FinishStage();
            Stage stage = Stages[Next];
            float completed = Stages.Take(Next).Sum(s => s.Weight);
            Next++;
            stageStartedAt = DateTime.UtcNow;

            message.BeginMessage(3, 0);
            if (Command == 1)
            {
                // stage, context, completedStageWeight, stageWeight, stageWork, taskProgress, taskWeight
                message.WriteByte((byte)stage.Kind);
                message.WriteByte((byte)stage.Context);
            }
            else
                // step, completedStageWeight, stageWeight, stageWork, stageProgress, stageMultiplier
                message.WriteInt32(stage.Kind);
            message.WriteSingle(completed);
            message.WriteSingle(stage.Weight);
            message.WriteSingle(0);
            // The stage is always reported as half done, and each poll moves on to the next
            // planned stage however much time has passed. Progress here therefore follows the
            // number of polls, not any real work, because this stub copies no database and writes
            // no backup.
            message.WriteSingle(0.5f);
            message.WriteSingle(1);
        }

        /// <summary>
        /// Command 4: the result. Bit 1 completed/succeeded, bit 2 faulted (a stop request), then
        /// the done bits of the finished stages. The clients read the flags byte once per flag
        /// (four times for a backup, six for a restore), so it is written that many times.
        /// </summary>
        public void WriteResult(BinaryMessage message, bool stopped)
        {
            // A stop request leaves the stage in progress unfinished; its time so far still counts.
            FinishStage();
            int finished = stopped ? Math.Max(0, Next - 1) : Next;

            int flags = stopped ? 2 : 1;
            for (int i = 0; i < finished; i++)
                flags |= Stages[i].DoneFlag;

            message.BeginMessage(4, 0);
            for (int i = 0; i < (Command == 1 ? 4 : 6); i++)
                message.WriteByte((byte)flags);
            message.WriteException(null);
            message.WriteDateTime(StartedAt);
            message.WriteDateTime(DateTime.UtcNow);

            // Backup: wait = temp copy, active = schema read, total = data read, pause = copy to
            // cloud, idle = restore to a database (none here). Restore: wait = server script,
            // active = schema, total = data, pause = finalization.
            int[] kinds = Command == 1
                ? new[] { (int)ProgressStage.TempCopy, (int)ProgressStage.SchemaRead, (int)ProgressStage.DataRead, (int)ProgressStage.CopyingToCloud, (int)ProgressStage.BackupToDatabase }
                : new[] { (int)ProgressStep.ServerScript, (int)ProgressStep.SchemaScript, (int)ProgressStep.DataScript, (int)ProgressStep.Finalization };
            foreach (int kind in kinds)
            {
                Stage stage = Stages.FirstOrDefault(s => s.Kind == kind);
                message.WriteTimeSpan(stage == null ? TimeSpan.Zero : stage.Time);
            }
        }
    }
}
