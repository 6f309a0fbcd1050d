/*
 * Models a tree of named, versioned objects and holds a SQL Server's version and edition,
 * including turning edition strings into enum values. DbObject holds an id, name, parent and
 * version that its internal constructor sets once. DbContainer adds an internal children array,
 * which Children exposes as a list. SqlServerVersionInfo pairs a Version with an edition, and its
 * static parsers match an edition name by prefix and read the processor architecture from a
 * suffix.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Contains common members for named objects and <see cref="DbContainer"/>.
/// </summary>
public class DbObject
{
  private int id;
  private string name;
  private DbContainer parent;
  private Version version;

  internal DbObject(int id, string name, DbContainer parent, Version version)
  {
    this.id = id;
    this.name = name;
    this.parent = parent;
    this.version = version;
  }

  /// <summary>
  /// Returns <b>false</b> for an object that holds no other objects.
  /// </summary>
  public virtual bool IsContainer
  {
    get
    {
      return false;
    }
  }

  internal int Id 
  { 
    get
    {
      return id;
    }
  }

  public string Name
  {
    get
    {
      return name;
    }
  }

  public DbContainer Parent
  {
    get
    {
      return parent;
    }
  }

  public Version Version
  {
    get
    {
      return version;
    }
  }
}

/// <summary>
/// Represents an object that holds other objects.
/// </summary>
public sealed class DbContainer : DbObject
{
  /// <summary>
  /// Stays null until assigned, and until then Children returns null; an array seen as
  /// IList&lt;DbObject&gt; has fixed size, so Add or Remove throw NotSupportedException.
  /// </summary>
  internal DbObject[] children;

  internal DbContainer(int id, string name, DbContainer parent, Version version)
    : base(id, name, parent, version)
  {
  }

  /// <summary>
  /// Returns <b>true</b> always.
  /// </summary>
  public override bool IsContainer
  {
    get
    {
      return true;
    }
  }

  public IList<DbObject> Children
  {
    get
    {
      return children;
    }
  }
}

/// <summary>
/// Holds the version and the edition of a SQL Server.
/// </summary>
public sealed class SqlServerVersionInfo
{
  private Version version;
  private SqlServerEditions edition;

  public SqlServerVersionInfo(Version version, SqlServerEditions edition)
  {
    this.Version = version;
    this.Edition = edition;
  }

  public Version Version
  {
    get
    {
      return version;
    }
    private set
    {
      version = value;
    }
  }

  public SqlServerEditions Edition
  {
    get
    {
      return edition;
    }
    private set
    {
      edition = value;
    }
  }

  /// <summary>
  /// Internal counterpart of the constructor that overwrites both values in place through the
  /// private setters.
  /// </summary>
  internal void SetVersionInfo(Version version, SqlServerEditions edition)
  {
    this.Version = version;
    this.Edition = edition;
  }

  /// <summary>
  /// Discards the architecture and passes throwOnError false, so a null, empty or unknown name
  /// yields Unknown instead of an exception.
  /// </summary>
  public static SqlServerEditions ParseEdition(string editionName)
  {
    ProcessorArchitecture architecture;
    return ParseEditionDetailed(editionName, out architecture, false);
  }

  public static SqlServerEditions ParseEditionDetailed(string editionName,
    out ProcessorArchitecture architecture, bool throwOnError)
  {
    // Stays None only for null or empty input; any other name gets X86 or Amd64 before the edition
    // is matched, even when the edition turns out to be unknown.
    architecture = ProcessorArchitecture.None;

    if (string.IsNullOrEmpty(editionName))
    {
      if (throwOnError)
        throw new ArgumentNullException("editionName");
      return SqlServerEditions.Unknown;
    }

    // Ordinal comparison is case-sensitive. Example: "Standard Edition (64-bit)" gives Amd64 here
    // and then Standard below.
    if (editionName.EndsWith("(64-bit)", StringComparison.Ordinal))
      architecture = ProcessorArchitecture.Amd64;
    else
      architecture = ProcessorArchitecture.X86;

    if (editionName.StartsWith("Desktop Engine", StringComparison.Ordinal))
      return SqlServerEditions.Desktop;
    if (editionName.StartsWith("Developer Edition", StringComparison.Ordinal))
      return SqlServerEditions.Developer;
    if (editionName.StartsWith("Enterprise Edition", StringComparison.Ordinal))
      return SqlServerEditions.Enterprise;
    if (editionName.StartsWith("Evaluation Edition", StringComparison.Ordinal))
      return SqlServerEditions.EnterpriseEvaluation;
    if (editionName.StartsWith("Personal Edition", StringComparison.Ordinal))
      return SqlServerEditions.Personal;
    if (editionName.StartsWith("Standard Edition", StringComparison.Ordinal))
      return SqlServerEditions.Standard;
    // Must stay ahead of the "Express Edition" check, because that string is a prefix of this one
    // and would otherwise return Express.
    if (editionName.StartsWith("Express Edition with Advanced Services", StringComparison.Ordinal))
      return SqlServerEditions.ExpressAdvanced;
    if (editionName.StartsWith("Express Edition", StringComparison.Ordinal))
      return SqlServerEditions.Express;
    if (editionName.StartsWith("Workgroup Edition", StringComparison.Ordinal))
      return SqlServerEditions.Workgroup;
    if (editionName.StartsWith("Windows Embedded SQL", StringComparison.Ordinal))
      return SqlServerEditions.WindowsEmbeddedSQL;
    if (editionName.StartsWith("Web Edition", StringComparison.Ordinal))
      return SqlServerEditions.Web;
    if (editionName.StartsWith("Datacenter Edition", StringComparison.Ordinal))
      return SqlServerEditions.DataCenter;
    if (editionName.StartsWith("Small Bussiness Edition", StringComparison.Ordinal))
      return SqlServerEditions.SmallBussiness;
    if (editionName.StartsWith("SQL Azure", StringComparison.Ordinal))
      return SqlServerEditions.Azure;

    // No prefix matched: throws ArgumentException naming editionName when asked to, and otherwise
    // returns Unknown.
    if (throwOnError)
      throw new ArgumentException(string.Format("The edition '{0}' of SQL Server is unknown.", editionName),
        "editionName");

    return SqlServerEditions.Unknown;
  }
}
