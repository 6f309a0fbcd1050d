using System;

/// <summary>
/// Encapsulates helper methods to determine min required SQL Server version for certain features.
/// </summary>
public static class SqlServerVersions
{
    
    #region Public fields
    /// <summary>
    /// Represents the minimal SQL Server 2000 version (8.0.0.0).
    /// </summary>
    public static readonly System.Version Sql2000Start = new System.Version(8, 0, 0, 0);
    /// <summary>
    /// Represents the maximal SQL Server 2000 version (8.0.65535.65535).
    /// </summary>
    public static readonly System.Version Sql2000End = new System.Version(8, 0, 65535, 65535);

    /// <summary>
    /// Represents SQL Server 2000 build 8.0.194.0.
    /// </summary>
    public static readonly System.Version Sql2000Build194 = new System.Version(8, 0, 194, 0);
    /// <summary>
    /// Represents SQL Server 2000 build 8.0.384.0.
    /// </summary>
    public static readonly System.Version Sql2000Build384 = new System.Version(8, 0, 384, 0);
    /// <summary>
    /// Represents SQL Server 2000 build 8.0.534.0.
    /// </summary>
    public static readonly System.Version Sql2000Build534 = new System.Version(8, 0, 534, 0);
    /// <summary>
    /// Represents SQL Server 2000 build 8.0.760.0.
    /// </summary>
    public static readonly System.Version Sql2000Build760 = new System.Version(8, 0, 760, 0);
    /// <summary>
    /// Represents SQL Server 2000 build 8.0.2039.0.
    /// </summary>
    public static readonly System.Version Sql2000Build2039 = new System.Version(8, 0, 2039, 0);


    /// <summary>
    /// Represents the minimal SQL Server 2005 version (9.0.0.0).
    /// </summary>
    public static readonly System.Version Sql2005Start = new System.Version(9, 0, 0, 0);
    /// <summary>
    /// Represents the maximal SQL Server 2005 version (9.0.65535.65535).
    /// </summary>
    public static readonly System.Version Sql2005End = new System.Version(9, 0, 65535, 65535);

    /// <summary>
    /// Represents SQL Server 2005 build 9.0.1399.0.
    /// </summary>
    public static readonly System.Version Sql2005Build1399 = new System.Version(9, 0, 1399, 0);
    /// <summary>
    /// Represents SQL Server 2005 build 9.0.2047.0.
    /// </summary>
    public static readonly System.Version Sql2005Build2047 = new System.Version(9, 0, 2047, 0);
    /// <summary>
    /// Represents SQL Server 2005 build 9.0.3042.0.
    /// </summary>
    public static readonly System.Version Sql2005Build3042 = new System.Version(9, 0, 3042, 0);
    /// <summary>
    /// Represents SQL Server 2005 build 9.0.4035.0.
    /// </summary>
    public static readonly System.Version Sql2005Build4035 = new System.Version(9, 0, 4035, 0);


    /// <summary>
    /// Represents the minimal SQL Server 2008 version (10.0.0.0).
    /// </summary>
    public static readonly System.Version Sql2008Start = new System.Version(10, 0, 0, 0);
    /// <summary>
    /// Represents the maximal SQL Server 2008 version (10.0.65535.65535).
    /// </summary>
    public static readonly System.Version Sql2008End = new System.Version(10, 0, 65535, 65535);

    /// <summary>
    /// Represents SQL Server 2008 build 10.0.1600.0.
    /// </summary>
    public static readonly System.Version Sql2008Build1600 = new System.Version(10, 0, 1600, 0);
    /// <summary>
    /// Represents SQL Server 2008 build 10.0.2531.0.
    /// </summary>
    public static readonly System.Version Sql2008Build2531 = new System.Version(10, 0, 2531, 0);
    /// <summary>
    /// Represents the minimal SQL Server 2008 R2 version (10.50.0.0).
    /// </summary>
    public static readonly System.Version Sql2008R2Start = new System.Version(10, 50, 0, 0);
    /// <summary>
    /// Represents the maximal SQL Server 2008 R2 version (10.50.65535.65535).
    /// </summary>
    public static readonly System.Version Sql2008R2End = new System.Version(10, 50, 65535, 65535);

    /// <summary>
    /// Represents SQL Server 2008 R2 build 10.50.1600.1.
    /// </summary>
    public static readonly System.Version Sql2008R2Build1600Rev1 = new System.Version(10, 50, 1600, 1);


    /// <summary>
    /// Represents the minimal SQL Server 2012 version (11.0.0.0).
    /// </summary>
    public static readonly System.Version Sql2012Start = new System.Version(11, 0, 0, 0);
    /// <summary>
    /// Represents SQL Server 2012 build 11.0.1103.9.
    /// </summary>
    public static readonly System.Version Sql2012Build1103 = new System.Version(11, 0, 1103, 9);
    /// <summary>
    /// Represents SQL Server 2012 build 11.0.1440.19.
    /// </summary>
    public static readonly System.Version Sql2012Build1440 = new System.Version(11, 0, 1440, 19);
    /// <summary>
    /// Represents the maximal SQL Server 2012 version (11.0.65535.65535).
    /// </summary>
    public static readonly System.Version Sql2012End = new System.Version(11, 0, 65535, 65535);
    #endregion

    #region 8.0
    /// <summary>
    /// Determines whether the specified version represents 8.00.xxxx version of SQL Server (not greater than 8.0.65535.65535).
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2000 SQL Server version (8.0.XXXX); otherwise <b>false</b>.</returns>
    public static bool IsSql2000(System.Version version)
    {
        // Every helper here throws ArgumentNullException on null instead of returning false.
        if (version == null)
            throw new ArgumentNullException("version");
        return version >= SqlServerVersions.Sql2000Start && version <= SqlServerVersions.Sql2000End;
    }
    /// <summary>
    /// Determines whether the specified version represents 8.00.xxxx version of SQL Server or higher.
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2000 SQL Server version (8.0.XXXX) or higher; otherwise <b>false</b>.</returns>
    public static bool IsSql2000OrLater(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        return version >= SqlServerVersions.Sql2000Start;
    }
    #endregion

    #region 9.0
    /// <summary>
    /// Determines whether the specified version represents 9.00.xxxx version of SQL Server (not greater than 9.0.65535.65535).
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2005 SQL Server version (9.0.XXXX); otherwise <b>false</b>.</returns>
    public static bool IsSql2005(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        // Minor version 0 only, so 9.50.x would not count as 2005 even though it is above 9.0.0.0.
        return version >= SqlServerVersions.Sql2005Start && version <= SqlServerVersions.Sql2005End;
    }
    /// <summary>
    /// Determines whether the specified version represents 9.00.xxxx version of SQL Server or higher.
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2005 SQL Server version (9.0.XXXX) or higher; otherwise <b>false</b>.</returns>
    public static bool IsSql2005OrLater(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        return version >= SqlServerVersions.Sql2005Start;
    }
    #endregion

    #region 10.0
    /// <summary>
    /// Determines whether the specified version represents 10.0.xxxx version of SQL Server (not greater than 10.0.65535.65535).
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2008 SQL Server version (10.0.XXXX); otherwise <b>false</b>.</returns>
    public static bool IsSql2008(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        // The upper bound 10.0.65535.65535 leaves out 10.50.x, so 2008 R2 builds such as
        // 10.50.1600.1 return false here.
        return version >= SqlServerVersions.Sql2008Start && version <= SqlServerVersions.Sql2008End;
    }
    /// <summary>
    /// Determines whether the specified version represents 10.0.xxxx version of SQL Server or higher.
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2008 SQL Server version (10.0.XXXX) or higher; otherwise <b>false</b>.</returns>
    public static bool IsSql2008OrLater(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        // Also true for 10.50.x and later, because only the lower bound is tested.
        return version >= SqlServerVersions.Sql2008Start;
    }
    #endregion

    #region 10.50
    /// <summary>
    /// Determines whether the specified version represents 10.50.xxxx version of SQL Server (not greater than 10.50.65535.65535).
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2008 R2 SQL Server version (10.50.XXXX); otherwise <b>false</b>.</returns>
    public static bool IsSql2008R2(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        // Covers minor version 50 only; 10.0.x and 11.x both return false.
        return version >= SqlServerVersions.Sql2008R2Start && version <= SqlServerVersions.Sql2008R2End;
    }
    /// <summary>
    /// Determines whether the specified version represents 10.50.xxxx version of SQL Server or higher.
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2008 R2 SQL Server version (10.50.XXXX) or higher; otherwise <b>false</b>.</returns>
    public static bool IsSql2008R2OrLater(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        return version >= SqlServerVersions.Sql2008R2Start;
    }
    #endregion

    #region 11.0
    /// <summary>
    /// Determines whether the specified version represents 11.00.xxxx version of SQL Server (not greater than 11.0.65535.65535).
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2012 SQL Server version (11.0.XXXX); otherwise <b>false</b>.</returns>
    public static bool IsSql2012(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        return version >= SqlServerVersions.Sql2012Start && version <= SqlServerVersions.Sql2012End;
    }
    /// <summary>
    /// Determines whether the specified version represents 11.00.xxxx version of SQL Server or higher.
    /// </summary>
    /// <param name="version">The version value.</param>
    /// <returns><b>true</b> if the specified version is representing 2012 SQL Server version (11.0.XXXX) or higher; otherwise <b>false</b>.</returns>
    public static bool IsSql2012OrLater(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        return version >= SqlServerVersions.Sql2012Start;
    }
    #endregion

    #region Used by the metadata reader
    /// <summary>The version assumed before a server has been read.</summary>
    public static readonly System.Version DefaultVersion = SqlServerVersions.Sql2012Start;

    /// <summary>SQL Azure (first release) reports version 10.25.x; other servers are told by edition.</summary>
    public static bool IsAzure(System.Version version)
    {
        if (version == null)
            throw new ArgumentNullException("version");
        return version.Major == 10 && version.Minor == 25;
    }

    /// <summary>sys.partitions has data_compression from 2008 on.</summary>
    public static bool LacksDataCompression(System.Version version)
    {
        return !IsSql2008OrLater(version);
    }

    /// <summary>Partition schemes and sys.partitions exist from 2005 on.</summary>
    public static bool SupportsPartitions(System.Version version)
    {
        return IsSql2005OrLater(version);
    }
    #endregion
}
