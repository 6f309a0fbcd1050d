using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents the Login entity.
/// </summary>
public sealed class Login : ServerEntity, IPrincipal
{
  // LoginType
  private ObjectCodeLetters? loginType;

  // String
  private string passwordMask;

  // byte[]
  private byte[] passwordHash;

  // byte[]
  private byte[] sid;

  // String
  private string credential;

  // String
  private string certificate;

  // String
  private string asymmetricKey;

  // String
  private string defaultDatabase;

  // String
  private string defaultLanguage;

  // Boolean
  private bool? checkExpiration;

  // Boolean
  private bool? checkPolicy;

  // Boolean
  private bool? isEnabled;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "Login";
    }
  }

  /// <summary>Gets the LoginType property value.</summary>
  /// <value>The LoginType property value.</value>
  public ObjectCodeLetters LoginType
  {
    get
    {
      // Nullable backing field, so a loaded value of the enum's default still counts as loaded.
      return this.GetPartValue(ref this.loginType, "LoginType");
    }
  }

  /// <summary>Sets the "LoginType" property value.</summary>
  /// <param name="loginType">The "LoginType" property value.</param>
  internal void SetLoginType(ObjectCodeLetters loginType)
  {
    this.loginType = loginType;
  }

  /// <summary>Gets the Password property value.</summary>
  /// <value>The Password property value.</value>
  public string Password
  {
    get
    {
      // The part is named "Password", but the field it reads is passwordMask.
      return this.GetPartValue(this.passwordMask, "Password");
    }
  }

  /// <summary>Sets the "Password" property value.</summary>
  /// <param name="passwordMask">The "Password" property value.</param>
  internal void SetPassword(string passwordMask)
  {
    this.passwordMask = passwordMask;
  }

  /// <summary>Gets the PasswordHash property value.</summary>
  /// <value>The PasswordHash property value.</value>
  public byte[] PasswordHash
  {
    get
    {
      // The array is handed back as the field holds it, so callers share it with this entity.
      return this.GetPartValue(this.passwordHash, "PasswordHash");
    }
  }

  /// <summary>Sets the "PasswordHash" property value.</summary>
  /// <param name="passwordHash">The "PasswordHash" property value.</param>
  internal void SetPasswordHash(byte[] passwordHash)
  {
    this.passwordHash = passwordHash;
  }

  /// <summary>Gets the SID property value.</summary>
  /// <value>The SID property value.</value>
  public byte[] Sid
  {
    get
    {
      // The part name is "SID" in capitals, not the property name; the part switches below use the
      // same spelling.
      return this.GetPartValue(this.sid, "SID");
    }
  }

  /// <summary>Sets the "SID" property value.</summary>
  /// <param name="sid">The "SID" property value.</param>
  internal void SetSid(byte[] sid)
  {
    this.sid = sid;
  }

  /// <summary>Gets the Credential property value.</summary>
  /// <value>The Credential property value.</value>
  public string Credential
  {
    get
    {
      return this.GetPartValue(this.credential, "Credential");
    }
  }

  /// <summary>Sets the "Credential" property value.</summary>
  /// <param name="credential">The "Credential" property value.</param>
  internal void SetCredential(string credential)
  {
    this.credential = credential;
  }

  /// <summary>Gets the Certificate property value.</summary>
  /// <value>The Certificate property value.</value>
  public string Certificate
  {
    get
    {
      return this.GetPartValue(this.certificate, "Certificate");
    }
  }

  /// <summary>Sets the "Certificate" property value.</summary>
  /// <param name="certificate">The "Certificate" property value.</param>
  internal void SetCertificate(string certificate)
  {
    this.certificate = certificate;
  }

  /// <summary>Gets the AsymmetricKey property value.</summary>
  /// <value>The AsymmetricKey property value.</value>
  public string AsymmetricKey
  {
    get
    {
      return this.GetPartValue(this.asymmetricKey, "AsymmetricKey");
    }
  }

  /// <summary>Sets the "AsymmetricKey" property value.</summary>
  /// <param name="asymmetricKey">The "AsymmetricKey" property value.</param>
  internal void SetAsymmetricKey(string asymmetricKey)
  {
    this.asymmetricKey = asymmetricKey;
  }

  /// <summary>Gets the DefaultDatabase property value.</summary>
  /// <value>The DefaultDatabase property value.</value>
  public string DefaultDatabase
  {
    get
    {
      return this.GetPartValue(this.defaultDatabase, "DefaultDatabase");
    }
  }

  /// <summary>Sets the "DefaultDatabase" property value.</summary>
  /// <param name="defaultDatabase">The "DefaultDatabase" property value.</param>
  internal void SetDefaultDatabase(string defaultDatabase)
  {
    this.defaultDatabase = defaultDatabase;
  }

  /// <summary>Gets the DefaultLanguage property value.</summary>
  /// <value>The DefaultLanguage property value.</value>
  public string DefaultLanguage
  {
    get
    {
      return this.GetPartValue(this.defaultLanguage, "DefaultLanguage");
    }
  }

  /// <summary>Sets the "DefaultLanguage" property value.</summary>
  /// <param name="defaultLanguage">The "DefaultLanguage" property value.</param>
  internal void SetDefaultLanguage(string defaultLanguage)
  {
    this.defaultLanguage = defaultLanguage;
  }

  /// <summary>Gets the CheckExpiration property value.</summary>
  /// <value>The CheckExpiration property value.</value>
  public bool CheckExpiration
  {
    get
    {
      return this.GetPartValue(ref this.checkExpiration, "CheckExpiration");
    }
  }

  /// <summary>Sets the "CheckExpiration" property value.</summary>
  /// <param name="checkExpiration">The "CheckExpiration" property value.</param>
  internal void SetCheckExpiration(bool checkExpiration)
  {
    this.checkExpiration = checkExpiration;
  }

  /// <summary>Gets the CheckPolicy property value.</summary>
  /// <value>The CheckPolicy property value.</value>
  public bool CheckPolicy
  {
    get
    {
      return this.GetPartValue(ref this.checkPolicy, "CheckPolicy");
    }
  }

  /// <summary>Sets the "CheckPolicy" property value.</summary>
  /// <param name="checkPolicy">The "CheckPolicy" property value.</param>
  internal void SetCheckPolicy(bool checkPolicy)
  {
    this.checkPolicy = checkPolicy;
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
      // Parts that every supported server exposes for a login.
      case "LoginType":
      case "Password":
      case "PasswordHash":
      case "SID":
      case "DefaultDatabase":
      case "DefaultLanguage":
      case "IsEnabled":
        return true;

      // Credential, certificate, asymmetric key and the two policy flags exist only from SQL
      // Server 2005 on, so they report unsupported on older servers.
      case "Credential":
      case "Certificate":
      case "AsymmetricKey":
      case "CheckExpiration":
      case "CheckPolicy":
        // The version is read from the server info each time this is asked, not cached on the
        // entity.
        return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);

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
      // Value-type parts are loaded once their nullable field has a value; reference parts are
      // loaded once they are non-null, so an empty array or string still counts.
      case "LoginType": return this.loginType.HasValue;
      case "Password": return this.passwordMask != null;
      case "PasswordHash": return this.passwordHash != null;
      case "SID": return this.sid != null;
      case "DefaultDatabase": return this.defaultDatabase != null;
      case "DefaultLanguage": return this.defaultLanguage != null;
      case "IsEnabled": return this.isEnabled.HasValue;

      case "Credential": return this.credential != null;
      case "Certificate": return this.certificate != null;
      case "AsymmetricKey": return this.asymmetricKey != null;
      case "CheckExpiration": return this.checkExpiration.HasValue;
      case "CheckPolicy": return this.checkPolicy.HasValue;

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
      // Reading Value throws when the flag is unset, so GetPart must only follow a positive
      // availability check.
      case "IsEnabled": return this.isEnabled.Value;

      case "LoginType": return this.loginType.Value;
      // Returns the stored mask string, not any form of the hash.
      case "Password": return this.passwordMask;
      case "PasswordHash": return this.passwordHash;
      case "SID": return this.sid;
      case "DefaultDatabase": return this.defaultDatabase;
      case "DefaultLanguage": return this.defaultLanguage;

      case "Credential": return this.credential;
      case "Certificate": return this.certificate;
      case "AsymmetricKey": return this.asymmetricKey;
      // These flags are read straight from their fields without a version check; IsPartSupported
      // does that check before this is reached.
      case "CheckExpiration": return this.checkExpiration.Value;
      case "CheckPolicy": return this.checkPolicy.Value;

      default: return base.OverrideGetPart(partName);
    }
  }
}
