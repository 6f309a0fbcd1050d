/*
 * Reads command-line switches for a database backup, copies them into a BackupJob, validates and
 * starts the job, then polls it and draws a progress display for each stage on the console. Main
 * works in a fixed order: it checks whether the cursor can be moved, prints a banner, parses and
 * checks the arguments, fills the job settings, validates them, prints a summary, then runs the
 * job and reports the outcome. Static fields share the console geometry, the running job and an
 * event between Main and the Ctrl+C handler. The handler cancels the job and blocks until Main's
 * finally block sets that event. Errors go through WriteError, which sets exit code 1; usage sets
 * 8 and success sets 0.
 */
using System;
using System.IO;
using System.Threading;
using Devart;

static class AzureBackupCommand
{


	static void Main(string[] args)


	{


		// Moving the cursor forward and back and reading BufferWidth throw when there is no
		// console buffer, for example when output is redirected. The catch then turns off in-place
		// progress updates, and width keeps its default of 80.
		try


		{


			Console.CursorLeft++;


			Console.CursorLeft--;


			width = Console.BufferWidth;


		}


		catch


		{


			canMoveCursor = false;


		}







		// The banner is framed by two full-width rules, and WriteDateTime right-aligns the
		// timestamp after the title on the same line.
		WriteHorizontalLine();


		Console.Write("dbForge SQL Azure Backup");


		WriteDateTime();


		WriteHorizontalLine();





		if (args.Length == 0)


		{


			WriteUsage();


			return;


		}





		// Help is looked for in a separate pass before parsing, so "-?" anywhere in the list shows
		// usage even when the parser would have reported an error.
		for (int i = 0; i < args.Length; i++)


		{


			if (args[i] == "-?" || args[i] == "/?" || args[i] == "?")


			{


				WriteUsage();


				return;


			}


		}





		// Every setting starts as null so each case can tell "not given yet" from a given value.
		// The repeated-switch checks rely on this, and later code keeps BackupJob's own defaults
		// for anything omitted.
		BackupTarget? destination = null;


		bool? bdata = null;


		bool? bschema = null;


		bool? useTempCopy = null;


		string server = null;


		string login = null;


		string password = null;


		string database = null;


		string localServer = null;


		string backupName = null;


		string localLogin = null;


		string localPassword = null;


		string localDatabase = null;


		bool? windowsAuthentication = null;


		bool? encrypt = null;


		bool? trustCertificate = null;


		string serviceAddress = null;


		string storageName = null;


		string accessKey = null;


		bool? useSharedKey = null;


		for (int t = 0; t < args.Length; t++)


		{


			string option = args[t];


			// The next argument becomes the value unless it is a recognized switch itself. So "-o
			// -S srv" gives -o a null value and reports that a name is expected, while -lP ""
			// yields an empty string. Cases that consume the value advance t so the value is not
			// parsed as an option.
			string value = t + 1 < args.Length && !IsKeyParameter(args[t + 1]) ? args[t + 1] : null;


			switch (option)


			{


				case "-bD":


				case "-BD":


					{


						if (destination != null)


						{


							WriteError("The parameter -bD must be specified only once.");


							return;


						}


						// Only the four codes are consumed. For any other next argument,
						// destination stays null and t is not advanced, so "-bD XX" leaves "XX" to
						// be read as the next option, and the default case rejects it as unknown.
						if (value == "LS")


						{


							destination = BackupTarget.Server;


							t++;


						}


						else if (value == "DS")


						{


							destination = BackupTarget.DevartService;


							t++;


						}


						else if (value == "AS")


						{


							destination = BackupTarget.DACService;


							t++;


						}


						else if (value == "BF")


						{


							destination = BackupTarget.Script;


							t++;


						}


						break;


					}


				case "-schema":


				case "-Schema":


				case "-SCHEMA":


					{


						// -schema and -data exclude each other: whichever comes second finds the
						// other already set and stops with an error.
						if (bdata != null)


						{


							WriteError("You must specify -schema or -data, but not both.");


							return;


						}


						bschema = true;


						break;


					}


				case "-data":


				case "-Data":


				case "-DATA":


					{


						if (bschema != null)


						{


							WriteError("You must specify -data or -schema, but not both.");


							return;


						}


						bdata = true;


						break;


					}


				case "-t":


				case "-T":


					{


						if (useTempCopy != null)


						{


							WriteError("The parameter -t must be specified only once.");


							return;


						}


						useTempCopy = true;


						break;


					}


				case "-o":


				case "-O":


					{


						if (backupName != null)


						{


							WriteError("The parameter -o must be specified only once.");


							return;


						}


						// The null check catches a missing value, meaning the end of the list or a
						// following switch; the empty check catches an explicit "" argument. The
						// other value options repeat this pattern.
						if (value == null)


						{


							WriteError("The backup name is expected after -o parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The backup name must not be empty.");


							return;


						}


						backupName = value;


						t++;


						break;


					}


				case "-S":


				case "-s":


					{


						if (server != null)


						{


							WriteError("The parameter -S must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The SQL Azure server name is expected after -S parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The SQL Azure server name must not be empty.");


							return;


						}


						server = value;


						t++;


						break;


					}


				case "-U":


				case "-u":


					{


						if (login != null)


						{


							WriteError("The parameter -U must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The SQL Azure login ID is expected after -U parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The SQL Azure login ID must not be empty.");


							return;


						}


						login = value;


						t++;


						break;


					}


				case "-P":


				case "-p":


					{


						if (password != null)


						{


							WriteError("The parameter -P must be specified only once.");


							return;


						}


						// Passwords are only checked for presence, unlike the other value options,
						// so an explicit empty string is accepted.
						if (value == null)


						{


							WriteError("The SQL Azure password is expected after -P parameter.");


							return;


						}


						password = value;


						t++;


						break;


					}


				case "-d":


				case "-D":


					{


						if (database != null)


						{


							WriteError("The parameter -d must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The SQL Azure database name is expected after -d parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The SQL Azure database name must not be empty.");


							return;


						}


						database = value;


						t++;


						break;


					}


				case "-lS":


				case "-ls":


					{


						if (localServer != null)


						{


							WriteError("The parameter -lS must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The local SQL Server name is expected after -lS parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The local SQL Server name must not be empty.");


							return;


						}


						localServer = value;


						t++;


						break;


					}


				case "-lU":


				case "-lu":


					{


						if (localLogin != null)


						{


							WriteError("The parameter -lU must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The local SQL Server login ID is expected after -lU parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The local SQL Server login ID must not be empty.");


							return;


						}


						localLogin = value;


						t++;


						break;


					}


				case "-lP":


				case "-lp":


					{


						if (localPassword != null)


						{


							WriteError("The parameter -lP must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The local SQL Server password is expected after -lP parameter.");


							return;


						}


						localPassword = value;


						t++;


						break;


					}


				case "-lE":


				case "-le":


					{


						if (windowsAuthentication != null)


						{


							WriteError("The parameter -lE must be specified only once.");


							return;


						}


						windowsAuthentication = true;


						break;


					}


				case "-lN":


				case "-ln":


					{


						if (encrypt != null)


						{


							WriteError("The parameter -lN must be specified only once.");


							return;


						}


						encrypt = true;


						break;


					}


				case "-lC":


				case "-lc":


					{


						if (trustCertificate != null)


						{


							WriteError("The parameter -lC must be specified only once.");


							return;


						}


						trustCertificate = true;


						break;


					}


				case "-ld":


				case "-lD":


					{


						if (localDatabase != null)


						{


							WriteError("The parameter -ld must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The local SQL Server database name is expected after -ld parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The local SQL Server database name must not be empty.");


							return;


						}


						localDatabase = value;


						t++;


						break;


					}


				case "-w":


				case "-W":


					{


						if (serviceAddress != null)


						{


							WriteError("The parameter -w must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The Windows Azure service address is expected after -w parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The Windows Azure service address must not be empty.");


							return;


						}


						serviceAddress = value;


						t++;


						break;


					}


				case "-b":


				case "-B":


					{


						if (storageName != null)


						{


							WriteError("The parameter -b must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The BLOB storage name is expected after -b parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The BLOB storage name must not be empty.");


							return;


						}


						storageName = value;


						t++;


						break;


					}


				case "-ak":


				case "-AK":


					{


						if (accessKey != null)


						{


							WriteError("The parameter -ak must be specified only once.");


							return;


						}


						if (value == null)


						{


							WriteError("The BLOB storage access key is expected after -ak parameter.");


							return;


						}


						if (string.IsNullOrEmpty(value))


						{


							WriteError("The BLOB storage access key must not be empty.");


							return;


						}


						accessKey = value;


						t++;


						break;


					}


				case "-sk":


				case "-SK":


					{


						// -sk takes no value; it only replaces the default that is applied to the
						// cloud settings later.
						useSharedKey = true;


						break;


					}


				// Any argument that no case matches, including a value that was not consumed, ends
				// parsing with an "Unknown parameter" error.
				default:


					{


						WriteError(string.Format("Unknown parameter \"{0}\".", option));


						return;


					}


			}


		}





		// job is kept in a static field so OnCancelKeyPress can reach it. Target is assigned only
		// when a destination was given, so the check below can report a missing one.
		job = new BackupJob();


		if (destination != null)


		{


			job.Target = destination.Value;


		}


		job.SourceSettings.Label = server;


		job.SourceSettings.Title = login;


		job.SourceSettings.Summary = password;


		job.SourceSettings.Category = database;


		// The backup name is split into a file name and a directory. For example, "C:\MyDB.zip"
		// gives "MyDB.zip" to SetDatabase and "C:\" to SetHost, and a null name passes null to
		// both.
		job.StorageSettings.SetDatabase(System.IO.Path.GetFileName(backupName));


		job.StorageSettings.SetHost(System.IO.Path.GetDirectoryName(backupName));


		job.StorageSettings.SetUseEncryption(true);


		job.CloudSettings.SetUserName(storageName);


		job.CloudSettings.SetPassword(accessKey);


		// SetRememberMe is set to true first and is replaced by the -sk value only when that
		// switch was given.
		job.CloudSettings.SetRememberMe(true);


		if (useSharedKey != null)


		{


			job.CloudSettings.SetRememberMe(useSharedKey.Value);


		}


		job.TargetSettings.Label = localServer;


		// With -lE, the local login and password are not copied, so TargetSettings.Title and
		// Summary keep whatever BackupJob gave them.
		if (windowsAuthentication == null || !windowsAuthentication.Value)


		{


			job.TargetSettings.Title = localLogin;


			job.TargetSettings.Summary = localPassword;


		}


		job.TargetSettings.Category = localDatabase;


		// The two flags append fragments to the existing Reference in a fixed order. Giving both
		// yields the original text followed by "Encrypt=True;TrustServerCertificate=True;".
		if (encrypt != null && encrypt.Value)


		{


			StringHolder localConnection = job.TargetSettings;


			localConnection.Reference = localConnection.Reference + "Encrypt=True;";


		}


		if (trustCertificate != null && trustCertificate.Value)


		{


			StringHolder localConnection = job.TargetSettings;


			localConnection.Reference = localConnection.Reference + "TrustServerCertificate=True;";


		}


		// The include flags change only when -schema or -data was given; otherwise both keep
		// BackupJob's initial values, and the summary below reports those values.
		if (bschema != null && bschema.Value)


		{


			job.IncludeData = false;


			job.IncludeSchema = true;


		}


		else if (bdata != null && bdata.Value)


		{


			job.IncludeSchema = false;


			job.IncludeData = true;


		}


		job.UseTempCopy = useTempCopy != null && useTempCopy.Value;


		job.ServiceSettings.SetAddress(serviceAddress);


		// A missing destination is raised as an exception inside the same try. It is therefore
		// reported through the same WriteError path, with exit code 1, as failures from
		// ValidateSettings.
		try


		{


			if (destination == null)


			{


				throw new InvalidOperationException("The backup destination type is not defined.");


			}


			job.ValidateSettings();


		}


		catch (Exception exc)


		{


			WriteError("Invalid settings for backuping.", exc);


			return;


		}


		Console.Write("This will backup ");


		if (job.IncludeSchema && job.IncludeData)


		{


			Console.Write("schema and data");


		}


		else if (job.IncludeSchema)


		{


			Console.Write("schema only");


		}


		else if (job.IncludeData)


		{


			Console.Write("table data only");


		}


		Console.WriteLine();


		Console.Write("of the ");


		if (!string.IsNullOrEmpty(database))


		{


			Console.Write(DisplayText.Quote(database));


		}


		else


		{


			Console.Write("target");


		}


		Console.Write(" database");


		Console.WriteLine();


		if (!string.IsNullOrEmpty(server))


		{


			Console.Write("on server ");


			Console.WriteLine(server);


			Console.WriteLine();


		}


		// The outer try makes the closing rule and stopEvent.Set run on every exit after this
		// point, including the early returns for start and backup errors. A Ctrl+C handler blocked
		// in OnCancelKeyPress is therefore released each time.
		try


		{


			try


			{


				job.StartBackup();


			}


			catch (Exception exc)


			{


				WriteError("Failed start backuping.", exc);


				return;


			}


			// The handler is attached only after StartBackup succeeds, so job is already assigned
			// whenever the handler runs.
			Console.CancelKeyPress += OnCancelKeyPress;


			ProgressStage stage = ProgressStage.None;


			int column = 0;


			// Each round calls WaitForCompletion(100) and reads a progress snapshot, until the
			// call returns true.
			while (!job.WaitForCompletion(100))


			{


				var progress = job.ProgressSnapshot;


				// On entering a new stage other than None, the previous stage's percentage at the
				// saved column is overwritten with "OK    ". Its six characters cover a reading
				// such as "100.0%", and the timestamp then closes the line.
				if (progress.GetStage() != stage && progress.GetStage() != ProgressStage.None)


				{


					if (stage != ProgressStage.None)


					{


						if (canMoveCursor)


						{


							Console.CursorLeft = column;


						}


						Console.Write("OK    ");


						WriteDateTime();


					}


					// Every label is 26 characters wide, so the percentage column lines up across
					// stages.
					switch (progress.GetStage())


					{


						case ProgressStage.TempCopy:


							Console.Write("Creating temporary copy:  ");


							break;


						case ProgressStage.SchemaRead:


							Console.Write("Reading database objects: ");


							break;


						case ProgressStage.DataReadForRestore:


							Console.Write("Downloading table data:   ");


							break;


						case ProgressStage.DataRead:


							Console.Write("Estimating work to do:    ");


							break;


						case ProgressStage.CopyingToCloud:


							Console.Write("Generating backup script: ");


							break;


						case ProgressStage.BackupToDatabase:


							Console.Write("Copying to local server:  ");


							break;


					}


					stage = progress.GetStage();


					// column records where the percentage starts; every later update and the final
					// status are written from there.
					column = Console.CursorLeft;


				}


				if (canMoveCursor && stage != ProgressStage.None)


				{


					Console.CursorLeft = column;


					// N1 gives one decimal place, so 42.5 prints as "42.5%". Without cursor
					// movement, no percentages are printed; only the stage labels and results
					// appear.
					Console.Write(progress.GetStagePercent().ToString("N1") + "%");


				}


			}


			JobRecord result = job.GetResult;


			if (stage != ProgressStage.None)


			{


				if (canMoveCursor)


				{


					Console.CursorLeft = column;


				}


				// The last stage's line is finished with the job's outcome in the percentage slot.
				// GetIsFaulted is checked first, then GetIsCompleted, and otherwise "Failed" is
				// written.
				Console.Write(result.GetIsFaulted() ? "Canceled" : (result.GetIsCompleted() ? "OK    " : "Failed"));


				WriteDateTime();


			}


			// A non-null error from the result is printed with its whole inner-exception chain and
			// sets exit code 1; the finally block still runs.
			if (result.GetError() != null)


			{


				WriteError("Backuping failed.", result.GetError());


				return;


			}


			Environment.ExitCode = 0;


		}


		finally


		{


			WriteHorizontalLine();


			stopEvent.Set();


		}


		return;


	}





	/// <summary>
	/// Runs on Ctrl+C: it requests cancellation, then blocks until Main's finally block sets
	/// stopEvent. Because e.Cancel stays false, the process ends when this handler returns, so the
	/// wait lets Main print the final status and closing rule first.
	/// </summary>
	static void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)


	{


		job.Cancel();


		stopEvent.WaitOne();


	}


	/// <summary>
	/// Prints the switch help and examples, then sets exit code 8 so callers can tell a usage exit
	/// from success (0) or an error (1).
	/// </summary>
	static void WriteUsage()


	{


		Console.WriteLine("-bD           Backup destination type:");


		Console.WriteLine("              LS - local Sql Server");


		Console.WriteLine("              DS - Contoso Azure Backup service");


		Console.WriteLine("              AS - DAC Azure Export/Import service");


		Console.WriteLine("              BF - Backup file");


		Console.WriteLine("-S <srvr>     SQL Azure server name");


		Console.WriteLine("-U <id>       SQL Azure login ID");


		Console.WriteLine("-P <pwd>      SQL Azure login password");


		Console.WriteLine("-d <name>     SQL Azure database name");


		Console.WriteLine("-schema       backup database schema only");


		Console.WriteLine("-data         backup table data only");


		Console.WriteLine("-t            transaction-safe backup mode");


		Console.WriteLine("-lS <srvr>    local SQL Server name");


		Console.WriteLine("-lU <id>      login ID for local SQL Server");


		Console.WriteLine("-lP <pwd>     login password for local SQL Server (if empty use -lP \"\")");


		Console.WriteLine("-lE           use Windows authentication for local SQL Server");


		Console.WriteLine("-lN           encrypt connection for local SQL Server");


		Console.WriteLine("-lC           trust local SQL Server's certificate");


		Console.WriteLine("-ld <name>    target database name on local SQL Server");


		Console.WriteLine("-B           Windows Azure BLOB storage address");


		Console.WriteLine("-SK          use BLOB storage shared key" +


						  "(primary access key if not defined)");


		Console.WriteLine("-AK          BLOB storage access key");


		Console.WriteLine("-w            Contoso Azure Backup service address");


		Console.WriteLine("-o <path>     backup name");


		Console.WriteLine("-?            show this syntax summary");


		Console.WriteLine();


		Console.WriteLine("Example #1: azbackup.exe  -S myserver.database.example");


		Console.WriteLine("            -U admin@myserver  -P p@sSw0rd  -d AdventureWorks");


		Console.WriteLine("            -o C:\\MyDB.zip  -lS (local)  -lE  -ld AW");


		Console.WriteLine();


		Console.WriteLine(


			"Example #2: azbackup.exe  -d AdventureWorks -o AW-backup-on-demand.zip");


		Console.WriteLine("            -w http://backupservice.example/");


		Environment.ExitCode = 8;


	}





	/// <summary>
	/// Decides whether an argument is a switch rather than a value; Main uses it so an option does
	/// not take the next switch as its value. Matching is exact and case-sensitive, and only the
	/// spellings listed here count.
	/// </summary>
	static bool IsKeyParameter(string s)


	{


		return


			s == "-bd" || s == "-bD" ||


			s == "-schema" || s == "-Schema" || s == "-SCHEMA" ||


			s == "-data" || s == "-Data" || s == "-DATA" ||


			s == "-t" || s == "-T" ||


			s == "-S" || s == "-s" ||


			s == "-U" || s == "-u" ||


			s == "-P" || s == "-p" ||


			s == "-d" || s == "-D" ||


			s == "-lS" || s == "-ls" ||


			s == "-lU" || s == "-lu" ||


			s == "-lP" || s == "-lp" ||


			s == "-lE" || s == "-le" ||


			s == "-lN" || s == "-ln" ||


			s == "-lC" || s == "-lc" ||


			s == "-ld" || s == "-lD" ||


			s == "-b" || s == "-B" ||


			s == "-sk" || s == "-SK" ||


			s == "-ak" || s == "-AK" ||


			s == "-o" || s == "-O" ||


			s == "-w" || s == "-W" ||


			s == "-?";


	}





	static void WriteError(string message)


	{


		Console.WriteLine("ERROR. " + message);


		Environment.ExitCode = 1;


	}





	/// <summary>
	/// Prints the message, then each exception from e down its InnerException chain with its
	/// message, full type name and stack trace. Numbers appear only when there is more than one: a
	/// lone exception prints "Exception: ...", while an outer one with an inner prints "Exception
	/// #1:" and then "Exception #2:".
	/// </summary>
	static void WriteError(string message, Exception e)


	{


		Console.WriteLine("ERROR. " + message);





		int i = 1;


		while (e != null)


		{


			Console.Write("Exception");


			if (e.InnerException != null || i > 1)


			{


				Console.Write(" #");


				Console.Write(i.ToString());


			}


			Console.Write(": ");


			Console.WriteLine(e.Message);


			Console.Write("Type: ");


			Console.WriteLine(e.GetType().FullName);


			Console.Write("Stack: ");


			Console.WriteLine(e.StackTrace);


			e = e.InnerException;


			i++;


		}


		Environment.ExitCode = 1;


	}





	/// <summary>
	/// Writes the current date and time right-aligned by padding to width minus the current column.
	/// For example, width 80 at column 32 pads the text to 48 characters, so it ends at the last
	/// column.
	/// </summary>
	static void WriteDateTime()


	{


		DateTime n = DateTime.Now;


		Console.Write((n.ToShortDateString() + ' ' + DateTime.Now.ToLongTimeString()).


		              PadLeft(width - Console.CursorLeft, ' '));


		// When the cursor can be moved, the write that reaches the last column moves to the next
		// line by itself. Otherwise an explicit newline ends the line.
		if (!canMoveCursor)


		{


			Console.WriteLine();


		}


	}





	/// <summary>
	/// Writes a rule of width dashes and ends the line the same way as WriteDateTime.
	/// </summary>
	static void WriteHorizontalLine()


	{


		Console.Write(new string('-', width));


		if (!canMoveCursor)


		{


			Console.WriteLine();


		}


	}





	/// <summary>
	/// Set to false by the cursor check at the start of Main. It switches off the in-place progress
	/// updates and switches on the explicit newlines after full-width writes.
	/// </summary>
	static bool canMoveCursor = true;


	/// <summary>
	/// Holds the console buffer width when it could be read, otherwise 80. It sets the rule length
	/// and the end column for timestamps.
	/// </summary>
	static int width = 80;


	static BackupJob job;


	/// <summary>
	/// Set once in Main's finally and never reset; OnCancelKeyPress waits on it before letting the
	/// process end.
	/// </summary>
	static ManualResetEvent stopEvent = new ManualResetEvent(false);
}
