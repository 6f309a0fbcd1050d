/*
 * Settings for script generation: server version info, packet sizes, a large-object threshold with
 * an intermediate directory and its reference, and flags for batching, deleting instead of
 * truncating and script formatting.
 */
namespace Devart.DataCompare.SQLServer
{
	using System.Data.SqlTypes;
	using System.Security.Cryptography;


	using System.Data.SqlClient;
	using Devart.DbSources.SQLServer;

	internal struct SqlScriptGeneratorSettings
	{
		public SqlServerVersionInfo ServerInfo;

		public int PacketSize;
		public int MaxPacketSize;
		public long LobThreshold;
		public string IntermediateDirectory;
		public string IntDirReference;

		public bool DoNotCreateLobFiles;
		public bool BatchDelete;
		public bool BatchInsert;
		public bool DeleteInsteadTruncate;
		public bool OmitColumnList;
		public bool NoWhitespace;
		public bool StringWrap;
		public bool QuoteNames;
		public bool FullKeywords;
		public bool NoChunkUpdates;
	}
}
