using System;

/// <summary>
/// Represents the FullTextIndexColumn entity.
/// </summary>
public sealed class FullTextColumn : SqlObjectBase
{
  // int
  private int languageId;

  // int
  private int typeColumnId;

  // int
  private int flags;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "FullTextIndexColumn";
    }
  }

  /// <summary>Gets the minimal server version.</summary>
  protected override Version GetMinServerVersion()
  {
      // The lowest version the model handles, so full-text columns exist on every supported
      // server.
      return SqlServerVersions.Sql2000Start;
  }

  /// <summary>
  /// Not a lazy part: it reads zero until SetLanguageId runs, and zero cannot be told apart from
  /// "not set".
  /// </summary>
  internal int LanguageId
  {
    get
    {
      return languageId;
    }
  }

  /// <summary>Sets the "LanguageId" property value.</summary>
  /// <param name="languageId">The "LanguageId" property value.</param>
  internal void SetLanguageId(int languageId)
  {
    this.languageId = languageId;
  }

  /// <summary>
  /// Same as LanguageId: a plain field that defaults to zero, with no load on demand.
  /// </summary>
  internal int TypeColumnId
  {
    get
    {
      return typeColumnId;
    }
  }

  /// <summary>Sets the "TypeColumnId" property value.</summary>
  /// <param name="typeColumnId">The "TypeColumnId" property value.</param>
  internal void SetTypeColumnId(int typeColumnId)
  {
    this.typeColumnId = typeColumnId;
  }

  /// <summary>
  /// Returned as stored, with no decoding of individual bits here.
  /// </summary>
  internal int Flags
  {
    get
    {
      return flags;
    }
  }

  /// <summary>Sets the "Flags" property value.</summary>
  /// <param name="flags">The "Flags" property value.</param>
  internal void SetFlags(int flags)
  {
    this.flags = flags;
  }
}
