/// <summary>
/// Server connection settings
/// </summary>
public sealed class ConnectionOptions
{
    /// <summary>
    /// Every field starts as null or false until its setter runs; the setters store values as
    /// given, with no checks, and the class does nothing with them beyond returning them.
    /// </summary>
    private string _host;
    private string _database;
    private string _user;
    private bool _useEncryption;

    public string GetHost()
    {
        return _host;
    }

    public void SetHost(string value)
    {
        _host = value;
    }

    public string GetDatabase()
    {
        return _database;
    }

    public void SetDatabase(string value)
    {
        _database = value;
    }

    public string GetUser()
    {
        return _user;
    }

    public void SetUser(string value)
    {
        _user = value;
    }

    public bool GetUseEncryption()
    {
        return _useEncryption;
    }

    public void SetUseEncryption(bool value)
    {
        _useEncryption = value;
    }

    public ConnectionOptions()
    {
    }
}

/// <summary>
/// Login credentials
/// </summary>
public sealed class LoginCredentials
{
    /// <summary>
    /// As in ConnectionOptions, fields start null or false and the setters store values unchecked.
    /// </summary>
    private string _userName;
    private string _password;
    private bool _rememberMe;
    private string _domain;

    public string GetUserName()
    {
        return _userName;
    }

    public void SetUserName(string value)
    {
        _userName = value;
    }

    public string GetPassword()
    {
        return _password;
    }

    public void SetPassword(string value)
    {
        _password = value;
    }

    public bool GetRememberMe()
    {
        return _rememberMe;
    }

    public void SetRememberMe(bool value)
    {
        _rememberMe = value;
    }

    public string GetDomain()
    {
        return _domain;
    }

    public void SetDomain(string value)
    {
        _domain = value;
    }

    /// <summary>
    /// True when both user name and password are given
    /// </summary>
    public bool HasCredentials()
    {
        // Both values must be non-null and non-empty: user name "a" with password "" gives false.
        // Domain and the remember flag play no part, and a value made only of spaces counts as
        // given.
        return !string.IsNullOrEmpty(GetUserName()) && !string.IsNullOrEmpty(GetPassword());
    }

    public LoginCredentials()
    {
    }
}
