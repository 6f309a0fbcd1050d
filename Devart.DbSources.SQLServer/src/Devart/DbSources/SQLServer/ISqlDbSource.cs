namespace Devart.DbSources.SQLServer {
    /// <summary>
    /// Implementers must also supply Dispose and Clone, since the interface inherits IDisposable
    /// and ICloneable alongside its connection and lookup members.
    /// </summary>
    public interface ISqlDbSource : System.IDisposable, System.ICloneable {
        void Connect();

        void Disconnect();

        SqlServerInfo GetInfo();

        SqlDatabase FindDatabase(string name);

        System.Collections.Generic.IList<SqlDatabase> GetDatabases();

        Devart.Parallel.IAsyncTask GetLoadTask();

        Devart.Parallel.IAsyncTask GetSaveTask();

        bool IsConnected();

        string ConnectionString { get; set; }
    }

    /// <summary>
    /// Adds XML persistence and state copying used only inside the assembly.
    /// </summary>
    internal partial interface ISqlDbSourceInternal : ISqlDbSource {
        void WriteXml(System.Xml.XmlWriter writer);

        void ReadXml(System.Xml.XmlReader reader);

        bool IsKnown(string name);

        /// <summary>
        /// Accepts the public ISqlDbSource type, so any source can be passed in, not only one that
        /// implements this internal interface.
        /// </summary>
        void CopyFrom(ISqlDbSource source);

        void Reset();
    }
}
