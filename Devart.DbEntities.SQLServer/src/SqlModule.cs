using System;
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents the base of module entities.
/// </summary>
public abstract class SqlModule : SqlObjectBase
{
  // List<string>
  private List<string> events;

  // List<string>
  private List<string> firstEvents;

  // List<string>
  private List<string> lastEvents;

  // Assembly
  private AssemblyEntity clrAssembly;

  // String
  private string assemblyClass;

  // String
  private string assemblyMethod;

  // Kind
  private BoolState? kind;

  // Boolean
  private bool? usesAnsiNulls;

  // Boolean
  private bool? usesQuotedIdentifier;

  // Boolean
  private bool? isEnabled;

  // Boolean
  private bool? isEncrypted;

  // Boolean
  private bool? isSchemaBound;

  // Principal
  private IPrincipal executeAsPrincipal;

  // Definition
  internal object definition;

  // int
  private int clrAssemblyId = -1;

  // int
  private int localId = -1;

  /// <summary>
  /// Only derived module types are created.
  /// </summary>
  protected SqlModule()
  {
  }

  /// <summary>Gets a value indicating whether the entity can be scripted.</summary>
  public override bool IsScriptable
  {
    get
    {
      return false;
    }
  }

  /// <summary>Gets the "ExecuteAsPrincipalRef" property value.</summary>
  /// <value>The "ExecuteAsPrincipalRef" property value.</value>
  public IPrincipal ExecuteAsPrincipal
  {
    get
    {
      // The part name carries the "Ref" suffix; it must match the names used in the part switches.
      return this.GetPartValue(this.executeAsPrincipal, "ExecuteAsPrincipalRef");
    }
  }

  /// <summary>Sets the "ExecuteAsPrincipalRef" property value.</summary>
  /// <param name="executeAsPrincipal">The "ExecuteAsPrincipalRef" property value.</param>
  internal void SetExecuteAsPrincipal(IPrincipal executeAsPrincipal)
  {
    this.executeAsPrincipal = executeAsPrincipal;
  }

  /// <summary>Gets the Definition property value.</summary>
  /// <value>The Definition property value.</value>
  public string Definition
  {
    get
    {
      // Stored as object so the base loader can keep a marker other than the string in it;
      // IsPartValueAvailable decides whether it is really loaded.
      return (string)this.GetPartValue<object>(this.definition, "Definition");
    }
  }

  /// <summary>Sets the "Definition" property value.</summary>
  /// <param name="definition">The "Definition" property value.</param>
  internal void SetDefinition(string definition)
  {
    this.definition = definition;
  }

  /// <summary>Gets the Kind property value.</summary>
  /// <value>The Kind property value.</value>
  public BoolState Kind
  {
    get
    {
      return this.GetPartValue(ref this.kind, "Kind");
    }
  }

  /// <summary>Sets the "Kind" property value.</summary>
  /// <param name="kind">The "Kind" property value.</param>
  internal void SetKind(BoolState kind)
  {
    this.kind = kind;
  }

  /// <summary>Gets the Events property value.</summary>
  /// <value>The Events property value.</value>
  public IList<string> Events
  {
    get
    {
      return this.GetPartValue<List<string>>(this.events, "Events");
    }
  }

  /// <summary>Sets the "Events" property value.</summary>
  /// <param name="events">The "Events" property value.</param>
  internal void SetEvents(IList<string> events)
  {
    // Only a List<string> may be passed in; any other IList implementation makes this cast throw
    // InvalidCastException.
    this.events = (List<string>)events;
  }

  /// <summary>Gets the FirstEvents property value.</summary>
  /// <value>The FirstEvents property value.</value>
  public IList<string> FirstEvents
  {
    get
    {
      return this.GetPartValue<List<string>>(this.firstEvents, "FirstEvents");
    }
  }

  /// <summary>Sets the "FirstEvents" property value.</summary>
  /// <param name="firstEvents">The "FirstEvents" property value.</param>
  internal void SetFirstEvents(IList<string> firstEvents)
  {
    this.firstEvents = (List<string>)firstEvents;
  }

  /// <summary>Gets the LastEvents property value.</summary>
  /// <value>The LastEvents property value.</value>
  public IList<string> LastEvents
  {
    get
    {
      return this.GetPartValue<List<string>>(this.lastEvents, "LastEvents");
    }
  }

  /// <summary>Sets the "LastEvents" property value.</summary>
  /// <param name="lastEvents">The "LastEvents" property value.</param>
  internal void SetLastEvents(IList<string> lastEvents)
  {
    this.lastEvents = (List<string>)lastEvents;
  }

  /// <summary>Gets the UsesAnsiNulls property value.</summary>
  /// <value>The UsesAnsiNulls property value.</value>
  public bool UsesAnsiNulls
  {
    get
    {
      return this.GetPartValue(ref this.usesAnsiNulls, "UsesAnsiNulls");
    }
  }

  /// <summary>Sets the "UsesAnsiNulls" property value.</summary>
  /// <param name="usesAnsiNulls">The "UsesAnsiNulls" property value.</param>
  internal void SetUsesAnsiNulls(bool usesAnsiNulls)
  {
    this.usesAnsiNulls = usesAnsiNulls;
  }

  /// <summary>Gets the UsesQuotedIdentifier property value.</summary>
  /// <value>The UsesQuotedIdentifier property value.</value>
  public bool UsesQuotedIdentifier
  {
    get
    {
      return this.GetPartValue(ref this.usesQuotedIdentifier, "UsesQuotedIdentifier");
    }
  }

  /// <summary>Sets the "UsesQuotedIdentifier" property value.</summary>
  /// <param name="usesQuotedIdentifier">The "UsesQuotedIdentifier" property value.</param>
  internal void SetUsesQuotedIdentifier(bool usesQuotedIdentifier)
  {
    this.usesQuotedIdentifier = usesQuotedIdentifier;
  }

  /// <summary>Gets the IsEnabled property value.</summary>
  /// <value>The IsEnabled property value.</value>
  public bool IsEnabled
  {
    get
    {
      return this.GetPartValue(ref this.isEnabled, "IsEnabled");
    }
  }

  /// <summary>Sets the "IsEnabled" property value.</summary>
  /// <param name="isEnabled">The "IsEnabled" property value.</param>
  internal void SetIsEnabled(bool isEnabled)
  {
    this.isEnabled = isEnabled;
  }

  /// <summary>Gets the IsEncrypted property value.</summary>
  /// <value>The IsEncrypted property value.</value>
  public bool IsEncrypted
  {
    get
    {
      return this.GetPartValue(ref this.isEncrypted, "IsEncrypted");
    }
  }

  /// <summary>Sets the "IsEncrypted" property value.</summary>
  /// <param name="isEncrypted">The "IsEncrypted" property value.</param>
  internal void SetIsEncrypted(bool isEncrypted)
  {
    this.isEncrypted = isEncrypted;
  }

  /// <summary>Gets the IsSchemaBound property value.</summary>
  /// <value>The IsSchemaBound property value.</value>
  public bool IsSchemaBound
  {
    get
    {
      return this.GetPartValue(ref this.isSchemaBound, "IsSchemaBound");
    }
  }

  /// <summary>Sets the "IsSchemaBound" property value.</summary>
  /// <param name="isSchemaBound">The "IsSchemaBound" property value.</param>
  internal void SetIsSchemaBound(bool isSchemaBound)
  {
    this.isSchemaBound = isSchemaBound;
  }

  /// <summary>Gets the CLR assembly of the module, looked up by its ID when needed.</summary>
  /// <value>The CLR assembly of the module.</value>
  public AssemblyEntity ClrAssembly
  {
    get
    {
      // The cached assembly is reused once it has been looked up or set.
      if (this.clrAssembly != null)
      {
        return this.clrAssembly;
      }

      // -1 is the "no assembly" marker; a module that is not CLR based reports this part as
      // unavailable.
      if (this.clrAssemblyId < 0)
      {
        throw new PartNotAvailableException("AssemblyRef", this);
      }

      // Walks up the parents to the nearest database, because assemblies are listed per database.
      IDbEntity database = this.Parent;
      while (database != null && database.EntityType != "Database")
      {
        database = database.Parent;
      }

      // If no database is found among the ancestors, database is null here and this dereference
      // throws.
      IDbEntityCollection assemblies = (IDbEntityCollection)database.GetPart("Assemblies");
      IDbEntity assembly = assemblies.GetEntityByID(this.clrAssemblyId);
      if (assembly == null)
      {
        // The module points at an assembly ID that is not in the database's list of assemblies.
        throw new DbEntityNotFoundException(
          this.clrAssemblyId,
          string.Format(SqlEntitiesSR.EntityNotFoundByID, "Assembly", this.clrAssemblyId));
      }

      // Cached so that later reads skip the search.
      this.clrAssembly = (AssemblyEntity)assembly;
      return this.clrAssembly;
    }
  }

  /// <summary>Sets the CLR assembly of the module.</summary>
  /// <param name="clrAssembly">The CLR assembly; it must have an ID.</param>
  internal void SetClrAssembly(AssemblyEntity clrAssembly)
  {
    if (clrAssembly != null)
    {
      // The ID is required so that the lookup by ID above can find this assembly again later.
      if (!clrAssembly.IsPartAvailable("ID"))
      {
        throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, clrAssembly.EntityType));
      }

      // A null assembly leaves the old ID in place, so HasClrAssembly can stay true while the
      // cached assembly is cleared.
      this.clrAssemblyId = (int)clrAssembly.ID;
    }

    this.clrAssembly = clrAssembly;
  }

  internal int ClrAssemblyId
  {
    get
    {
      return this.clrAssemblyId;
    }
  }

  /// <summary>Sets the CLR assembly ID and drops the cached assembly.</summary>
  /// <param name="clrAssemblyId">The CLR assembly ID.</param>
  internal void SetClrAssemblyId(int clrAssemblyId)
  {
    this.clrAssemblyId = clrAssemblyId;
    // Cleared so the next ClrAssembly read looks the assembly up again using the new ID.
    this.clrAssembly = null;
  }

  /// <summary>Gets the AssemblyClass property value.</summary>
  /// <value>The AssemblyClass property value.</value>
  public string AssemblyClass
  {
    get
    {
      return this.GetPartValue(this.assemblyClass, "AssemblyClass");
    }
  }

  /// <summary>Sets the "AssemblyClass" property value.</summary>
  /// <param name="assemblyClass">The "AssemblyClass" property value.</param>
  internal void SetAssemblyClass(string assemblyClass)
  {
    this.assemblyClass = assemblyClass;
  }

  /// <summary>Gets the AssemblyMethod property value.</summary>
  /// <value>The AssemblyMethod property value.</value>
  public string AssemblyMethod
  {
    get
    {
      return this.GetPartValue(this.assemblyMethod, "AssemblyMethod");
    }
  }

  /// <summary>Sets the "AssemblyMethod" property value.</summary>
  /// <param name="assemblyMethod">The "AssemblyMethod" property value.</param>
  internal void SetAssemblyMethod(string assemblyMethod)
  {
    this.assemblyMethod = assemblyMethod;
  }

  /// <summary>Gets a value indicating whether the module refers to a CLR assembly.</summary>
  public bool HasClrAssembly
  {
    get
    {
      // Only -1 marks "no assembly"; any other negative ID counts as present, even though the
      // ClrAssembly getter rejects all negatives.
      return this.clrAssemblyId != -1;
    }
  }

  /// <summary>
  /// Defaults to -1 until set; it is only stored here.
  /// </summary>
  internal int LocalId
  {
    get
    {
      return this.localId;
    }
  }

  /// <summary>Sets the local ID.</summary>
  /// <param name="localId">The local ID.</param>
  internal void SetLocalId(int localId)
  {
    this.localId = localId;
  }

  /// <summary>Determines whether the module fires on the specified event.</summary>
  /// <param name="eventName">The event name.</param>
  /// <returns><c>true</c> if the event is in the events list; otherwise <c>false</c>.</returns>
  public bool HasEvent(string eventName)
  {
    // Returns false when the events were never loaded; this does not trigger a load. The match is
    // exact and case sensitive.
    return this.events != null && this.events.Contains(eventName);
  }

  /// <summary>
  /// Determines whether the given part is available.
  /// </summary>
  /// <param name="partName">The name of the part to check.</param>
  /// <returns>
  ///   <c>true</c> if the part is available; otherwise <c>false</c>.
  /// </returns>
  protected internal override bool OverrideIsPartSupported(string partName)
  {
    switch (partName)
    {
      case "ClrAssembly":
      case "AssemblyClass":
      case "AssemblyMethod":
      case "ExecuteAsPrincipalRef":
      case "IsSchemaBound":
        // CLR modules, EXECUTE AS and schema binding exist only from SQL Server 2005 on.
        return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);

      case "Kind":
      case "Events":
      case "FirstEvents":
      case "LastEvents":
      case "UsesAnsiNulls":
      case "UsesQuotedIdentifier":
      case "IsEnabled":
      case "IsEncrypted":
      case "Definition":
        return true;

      default: return base.OverrideIsPartSupported(partName);
    }
  }

  /// <summary>
  /// Determines whether the given part value is specified
  /// in the current state of the entity and can be retrieved.
  /// </summary>
  /// <param name="partName">The name of the part to check.</param>
  /// <returns>
  ///   <b>true</b> if the part value is specified; otherwise <b>false</b>.
  /// </returns>
  protected internal override bool OverrideIsPartAvailable(string partName)
  {
    switch (partName)
    {
      case "ExecuteAsPrincipalRef": return this.executeAsPrincipal != null;
      // Availability is based on the ID alone, so this can report true while resolving the
      // assembly still fails.
      case "ClrAssembly": return this.clrAssemblyId != -1;
      case "AssemblyClass": return this.assemblyClass != null;
      case "AssemblyMethod": return this.assemblyMethod != null;
      case "Kind": return this.kind.HasValue;
      case "Events": return this.events != null;
      case "FirstEvents": return this.firstEvents != null;
      case "LastEvents": return this.lastEvents != null;
      case "UsesAnsiNulls": return this.usesAnsiNulls.HasValue;
      case "UsesQuotedIdentifier": return this.usesQuotedIdentifier.HasValue;
      case "IsEnabled": return this.isEnabled.HasValue;
      case "IsEncrypted": return this.isEncrypted.HasValue;
      case "Definition": return this.IsPartValueAvailable(this.definition, partName);
      case "IsSchemaBound": return this.isSchemaBound.HasValue;

      default: return base.OverrideIsPartAvailable(partName);
    }
  }

  /// <summary>
  /// Gets the value of the specified entity part.
  /// </summary>
  /// <param name="partName">The name of the part to get the value of.</param>
  /// <returns>The value of the specified part.</returns>
  protected internal override object OverrideGetPart(string partName)
  {
    switch (partName)
    {
      case "ExecuteAsPrincipalRef": return this.executeAsPrincipal;
      // Goes through the property, so this can search the database's assemblies and throw if the
      // ID is not found.
      case "ClrAssembly": return this.ClrAssembly;
      case "AssemblyClass": return this.assemblyClass;
      case "AssemblyMethod": return this.assemblyMethod;
      case "Kind": return this.kind.Value;
      case "Events": return this.events;
      case "FirstEvents": return this.firstEvents;
      case "LastEvents": return this.lastEvents;
      case "UsesAnsiNulls": return this.usesAnsiNulls.Value;
      case "UsesQuotedIdentifier": return this.usesQuotedIdentifier.Value;
      case "IsEnabled": return this.isEnabled.Value;
      case "IsEncrypted": return this.isEncrypted.Value;
      // Goes through the property, so the stored object is passed through the loader and cast to
      // string.
      case "Definition": return this.Definition;
      case "IsSchemaBound": return this.isSchemaBound.Value;

      default: return base.OverrideGetPart(partName);
    }
  }
}
