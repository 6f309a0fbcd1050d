using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Data;
using Devart.AppCore;

namespace Devart.SqlAzureBackup.Document.Editor
{
	/// <summary> The connection to connect to Windows Azure SQL Database.
	/// </summary>
	public class ConnectionViewModel : DependencyObject, ICloneable
	{
		#region Public fields

		/// <summary> Identifies the ServerName dependency property.
		/// </summary>
		public static DependencyProperty ServerNameProperty =
				DependencyProperty.Register("ServerName", typeof(string), typeof(ConnectionViewModel));

		/// <summary> Identifies the IntegratedSecurity dependency property.
		/// </summary>
		public static DependencyProperty IntegratedSecurityProperty =
				DependencyProperty.Register("IntegratedSecurity", typeof(bool), typeof(ConnectionViewModel),
						new FrameworkPropertyMetadata(true));

		/// <summary> Identifies the UserName dependency property.
		/// </summary>
		public static DependencyProperty UserNameProperty =
				DependencyProperty.Register("UserName", typeof(string), typeof(ConnectionViewModel));

		/// <summary> Identifies the Password dependency property.
		/// </summary>
		public static DependencyProperty PasswordProperty =
				DependencyProperty.Register("Password", typeof(string), typeof(ConnectionViewModel),
						new PropertyMetadata(OnPasswordPropertyChanged));

		/// <summary> Identifies the SavePassword dependency property.
		/// </summary>
		public static DependencyProperty SavePasswordProperty =
				DependencyProperty.Register("SavePassword", typeof(bool), typeof(ConnectionViewModel));

		/// <summary> Identifies the Database dependency property.
		/// </summary>
		public static DependencyProperty DatabaseProperty =
				DependencyProperty.Register("Database", typeof(string), typeof(ConnectionViewModel),
						new PropertyMetadata(OnDatabasePropertyChanged));

		#endregion

		#region Private fields

		private ObservableCollection<DatabaseItem> databases;
		private bool forAzure;
		private bool _showSystemDatabases;

		#endregion

		#region Constructors and destructors

		/// <summary>
		/// Static callback registered in PasswordProperty metadata; it forwards to the instance so
		/// PasswordChanged fires on every value change, including bindings.
		/// </summary>
		private static void OnPasswordPropertyChanged(DependencyObject d,
				DependencyPropertyChangedEventArgs e)
		{
			((ConnectionViewModel)d).OnPasswordChanged();
		}

		private static void OnDatabasePropertyChanged(DependencyObject d,
				DependencyPropertyChangedEventArgs e)
		{
			((ConnectionViewModel)d).OnDatabaseChanged();
		}

		/// <summary> Initializes a new instance of the ConnectionViewModel class.
		/// </summary>
		/// <param name="forAzure">Indicating whether the connection string should configured
		/// to use encryption that is required for Windows Azure SQL Database.</param>
		public ConnectionViewModel(bool forAzure)
		{
			this.forAzure = forAzure;
			this.databases = new ObservableCollection<DatabaseItem>();
			UpdateDatabaseFilter();
		}

		#endregion

		#region Public properties

		/// <summary> Gets the list of databases associated with connection.
		/// </summary>
		public ObservableCollection<DatabaseItem> Databases
		{
			get { return this.databases; }
		}

		/// <summary> Gets or sets a server name to connect to.
		/// </summary>
		public string ServerName
		{
			get { return (string)GetValue(ServerNameProperty); }
			set { SetValue(ServerNameProperty, value); }
		}

		/// <summary> Gets or sets a value indicating whether Windows authentication will be used.
		/// </summary>
		public bool IntegratedSecurity
		{
			get { return (bool)GetValue(IntegratedSecurityProperty); }
			set { SetValue(IntegratedSecurityProperty, value); }
		}

		/// <summary> Gets or sets an user name to connect to SQL Server.
		/// </summary>
		public string UserName
		{
			get { return (string)GetValue(UserNameProperty); }
			set { SetValue(UserNameProperty, value); }
		}

		/// <summary> Gets or sets a password to connect to SQL Server.
		/// </summary>
		public string Password
		{
			get { return (string)GetValue(PasswordProperty); }
			set { SetValue(PasswordProperty, value); }
		}

		/// <summary> Gets or sets a value indicating whether the password should be saved.
		/// </summary>
		public bool SavePassword
		{
			get { return (bool)GetValue(SavePasswordProperty); }
			set { SetValue(SavePasswordProperty, value); }
		}

		/// <summary> Gets or sets a database name to connect to.
		/// </summary>
		public string Database
		{
			get { return (string)GetValue(DatabaseProperty); }
			set { SetValue(DatabaseProperty, value); }
		}

		/// <summary> Gets or sets a value indicating whether to show system databases.
		/// </summary>
		public bool ShowSystemDatabases
		{
			get { return _showSystemDatabases; }
			set
			{
				if (_showSystemDatabases != value)
				{
					_showSystemDatabases = value;
					UpdateDatabaseFilter();
				}
			}
		}

		#endregion

		#region Operations

		private void OnPasswordChanged()
		{
			if (PasswordChanged != null)
				PasswordChanged(this, null);
		}

		private void OnDatabaseChanged()
		{
			if (DatabaseChanged != null)
				DatabaseChanged(this, null);
		}

		/// <summary> Occurs when the Password property value changes.
		/// </summary>
		public event EventHandler PasswordChanged;

		/// <summary> Occurs when the Database property value changes.
		/// </summary>
		public event EventHandler DatabaseChanged;

		/// <summary> Converts the object to connection string.
		/// </summary>
		/// <param name="includeDatabase">Indicating whether the connection string should contain
		/// initial catalog.</param>
		/// <returns>Connection string.</returns>
		public string GetConnectionString(bool includeDatabase)
		{
			var csb = new SqlConnectionStringBuilder();
			CopyToConnectionStringBuilder(csb, includeDatabase);
			return csb.ToString();
		}

		/// <summary> Converts the connection string to connection.
		/// </summary>
		/// <param name="connectionString">Connection string used for converting.</param>
		public void LoadFromConnectionString(string connectionString)
		{
			databases.Clear();

			if (connectionString == null)
				connectionString = "Integrated Security=True";
			var csb = new SqlConnectionStringBuilder(connectionString);
			CopyFromConnectionStringBuilder(csb);
		}

		/// <summary> Copies the member values of the connection to connection string builder.
		/// </summary>
		/// <param name="csb">Target connection string builder.</param>
		/// <param name="includeDatabase">Indicating whether the connection string should contain
		/// initial catalog.</param>
		protected virtual void CopyToConnectionStringBuilder(SqlConnectionStringBuilder csb, bool includeDatabase)
		{
			csb.Encrypt = forAzure;
			if (!string.IsNullOrEmpty(this.ServerName))
				csb.DataSource = this.ServerName;
			csb.IntegratedSecurity = this.IntegratedSecurity;
			if (!csb.IntegratedSecurity)
			{
				if (!string.IsNullOrEmpty(this.UserName))
					csb.UserID = this.UserName;
				if (!string.IsNullOrEmpty(this.Password))
					csb.Password = this.Password;
			}

			// When includeDatabase is false the catalog is left out, so the string identifies just
			// the server and login; the popup compares such strings to detect a changed
			// connection.
			if (includeDatabase && !string.IsNullOrEmpty(this.Database))
				csb.InitialCatalog = this.Database;
		}

		/// <summary> Copies the member values of the connection string builder to connection.
		/// </summary>
		/// <param name="csb">Source connection string builder.</param>
		protected virtual void CopyFromConnectionStringBuilder(SqlConnectionStringBuilder csb)
		{
			this.ServerName = csb.DataSource;
			this.IntegratedSecurity = csb.IntegratedSecurity;
			this.UserName = csb.UserID;
			this.Password = csb.Password;
			this.Database = csb.InitialCatalog;
		}

		/// <summary>
		/// Creates the clone through the parameterless constructor of the runtime type, so a
		/// subclass used here needs one; Databases items are cloned one by one, not shared.
		/// </summary>
		public object Clone()
		{
			var clone = (ConnectionViewModel)Activator.CreateInstance(this.GetType());
            CopyTo(clone);
			return clone;
		}

        /// <summary> Copies the member values of the connection to a given one.
        /// </summary>
        /// <param name="clone">Connection to copy to.</param>
        protected virtual void CopyTo(ConnectionViewModel clone)
        {
			clone.ServerName = this.ServerName;
			clone.IntegratedSecurity = this.IntegratedSecurity;
			clone.UserName = this.UserName;
			clone.Password = this.Password;
			clone.SavePassword = this.SavePassword;
			clone.Database = this.Database;
			foreach (var item in databases)
				clone.Databases.Add(item.Clone());
        }

		/// <summary>
		/// Filters the shared default view of the collection, so every control bound to Databases
		/// without its own view sees the same filter.
		/// </summary>
		private void UpdateDatabaseFilter()
		{
			var cv = (ListCollectionView)CollectionViewSource.GetDefaultView(databases);
			cv.Filter = DatabaseFilterPredicate;
		}

		/// <summary>
		/// Every item is expected to be a DatabaseItem; anything else throws on the cast.
		/// </summary>
		private bool DatabaseFilterPredicate(object obj)
		{
			var item = (DatabaseItem)obj;

			if (!_showSystemDatabases && item.IsSystem)
				return false;

			return true;
		}

		#endregion

	}
}
