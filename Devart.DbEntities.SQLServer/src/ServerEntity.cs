/*
 * Holds the SQL Server version info for an entity and exposes it as the "ServerInfo" part through
 * the part-override hooks. SetServerInfo stores a non-null value only after it passes the fixed
 * supported range and then the entity's own range from the virtual min/max methods. The part is
 * always reported as supported, but it is available only while a non-null value is stored.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

public abstract class ServerEntity : DbEntity
{
	private SqlServerVersionInfo serverInfoCore;
	/// <summary>
	/// Gets server info.
	/// </summary>
	public SqlServerVersionInfo GetServerInfo()
	{
		return GetPartValue<SqlServerVersionInfo>(serverInfoCore, "ServerInfo");
	}

	
	internal void SetServerInfo(SqlServerVersionInfo serverInfo)
	{
		if (serverInfo != null)
		{
			// These fixed bounds are checked whatever a subclass returns, so an override can
			// narrow the range but never widen it.
			if (serverInfo.Version < SqlServerVersions.Sql2000Start)
				throw new ArgumentException(string.Format(SqlEntitiesSR.MinServerVersionSupport, serverInfo.Version, SqlServerVersions.Sql2000Start));

			if (serverInfo.Version > SqlServerVersions.Sql2012End)
				throw new ArgumentException(string.Format(SqlEntitiesSR.MaxServerVersionSupport, serverInfo.Version, SqlServerVersions.Sql2012End));

			// If a subclass raises the minimum to a 2005 version, a 2000-era server passes the
			// fixed checks but fails here with the entity-specific message.
			if (!IsServerSupported(serverInfo))
				throw new ArgumentException(string.Format(SqlEntitiesSR.EntityNotSupportedByServer, this.EntityType, serverInfo.Version.ToString(2), serverInfo.Edition.ToString()));
		}
		// Null skips every check and clears the value, which makes the "ServerInfo" part
		// unavailable.
		this.serverInfoCore = serverInfo;
	}

	/// <summary>
	/// Min server version.
	/// </summary>
	protected virtual System.Version GetMinServerVersion()
	{
		return SqlServerVersions.Sql2000Start;
	}

	/// <summary>
	/// Max server version.
	/// </summary>
	protected virtual System.Version GetMaxServerVersion()
	{
		return SqlServerVersions.Sql2012End;
	}

	
	protected virtual bool IsServerSupported(SqlServerVersionInfo serverInfo)
	{
		if (serverInfo.Version < GetMinServerVersion())
			return false;
		if (serverInfo.Version > this.GetMaxServerVersion())
			return false;
		return true;
	}

	/// <summary>
	/// Checks if part is supported.
	/// </summary>
	/// <param name="partName">Part name.</param>
	/// <returns>Returns true if part is supported, else returns false.</returns>
	protected internal override bool OverrideIsPartSupported(string partName)
	{
		switch (partName)
		{
			case "ServerInfo": return true;
		}
		// Part names other than "ServerInfo" go to the base class.
		return base.OverrideIsPartSupported(partName);
	}

	
	protected internal override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "ServerInfo": return this.serverInfoCore != null; 
		}
		return base.OverrideIsPartAvailable(partName);
	}
	
	
	protected internal override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "ServerInfo": return this.serverInfoCore;
		}
		return base.OverrideGetPart(partName);
	}
}
