using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents the Permission entity.
/// </summary>
public sealed class Permission : ServerEntity
{
  // State
  private ConstraintCode? state;

  // Action
  private PermissionAction? action;

  // ClassOfObject
  private SqlTypeCode? classOfObject;

  // Principal
  private IPrincipal grantee;

  // Principal
  private IPrincipal grantor;

  // Entity
  private ServerEntity entity;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "Permission";
    }
  }

  /// <summary>Returns state of permission.</summary>
  public ConstraintCode State
  {
    get
    {
      // The nullable field lets the loader tell an unloaded state apart from the enum's default
      // member.
      return this.GetPartValue(ref this.state, "State");
    }
  }

  /// <summary>Sets the "State" property value.</summary>
  /// <param name="state">The "State" property value.</param>
  internal void SetState(ConstraintCode state)
  {
    this.state = state;
  }

  /// <summary>Returns permission action.</summary>
  public PermissionAction Action
  {
    get
    {
      return this.GetPartValue(ref this.action, "Action");
    }
  }

  /// <summary>Sets the "Action" property value.</summary>
  /// <param name="action">The "Action" property value.</param>
  internal void SetAction(PermissionAction action)
  {
    this.action = action;
  }

  /// <summary>Returns class of object on that permission action is performed.</summary>
  public SqlTypeCode ClassOfObject
  {
    get
    {
      return this.GetPartValue(ref this.classOfObject, "ClassOfObject");
    }
  }

  /// <summary>Sets the "ClassOfObject" property value.</summary>
  /// <param name="classOfObject">The "ClassOfObject" property value.</param>
  internal void SetClassOfObject(SqlTypeCode classOfObject)
  {
    this.classOfObject = classOfObject;
  }

  /// <summary>Gets the "GranteeRef" property value.</summary>
  /// <value>The "GranteeRef" property value.</value>
  public IPrincipal Grantee
  {
    get
    {
      // The part name carries the "Ref" suffix while the property does not; the part switches
      // below use the suffixed names.
      return this.GetPartValue(this.grantee, "GranteeRef");
    }
  }

  /// <summary>Sets the "GranteeRef" property value.</summary>
  /// <param name="grantee">The "GranteeRef" property value.</param>
  internal void SetGrantee(IPrincipal grantee)
  {
    this.grantee = grantee;
  }

  /// <summary>Gets the "GrantorRef" property value.</summary>
  /// <value>The "GrantorRef" property value.</value>
  public IPrincipal Grantor
  {
    get
    {
      return this.GetPartValue(this.grantor, "GrantorRef");
    }
  }

  /// <summary>Sets the "GrantorRef" property value.</summary>
  /// <param name="grantor">The "GrantorRef" property value.</param>
  internal void SetGrantor(IPrincipal grantor)
  {
    this.grantor = grantor;
  }

  /// <summary>Gets the "EntityRef" property value.</summary>
  /// <value>The "EntityRef" property value.</value>
  public ServerEntity Entity
  {
    get
    {
      // Refers to the entity the permission applies to, which may be any server entity type.
      return this.GetPartValue(this.entity, "EntityRef");
    }
  }

  /// <summary>Sets the "EntityRef" property value.</summary>
  /// <param name="entity">The "EntityRef" property value.</param>
  internal void SetEntity(ServerEntity entity)
  {
    this.entity = entity;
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
      case "State":
      case "Action":
      case "ClassOfObject":
      case "GranteeRef":
      case "GrantorRef":
      // A permission has no identity of its own; it is identified by what it refers to.
      case "EntityRef": return true;

      // Entity cannot have ID
      case "ID": return false;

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
      case "State": return this.state.HasValue;
      case "Action": return this.action.HasValue;
      case "ClassOfObject": return this.classOfObject.HasValue;
      case "GranteeRef": return this.grantee != null;
      case "GrantorRef": return this.grantor != null;
      case "EntityRef": return this.entity != null;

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
      case "State": return this.state.Value;
      case "Action": return this.action.Value;
      case "ClassOfObject": return this.classOfObject.Value;
      // The grantee and grantor are handed back as the stored principal objects.
      case "GranteeRef": return this.grantee;
      case "GrantorRef": return this.grantor;
      case "EntityRef": return this.entity;

      default: return base.OverrideGetPart(partName);
    }
  }
}
