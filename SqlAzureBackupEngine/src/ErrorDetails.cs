/// <summary>
/// Error code and message of a failed operation
/// </summary>
public sealed class ErrorDetails
{
    private string _message;
    private int _code;

    public ErrorDetails()
    {
        // A new instance starts with this code and a null message, so an unset instance never
        // reads as code zero.
        SetCode(13113);
    }

    public string GetMessage()
    {
        return _message;
    }

    public void SetMessage(string value)
    {
        _message = value;
    }

    public int GetCode()
    {
        return _code;
    }

    public void SetCode(int value)
    {
        _code = value;
    }

    /// <summary>
    /// Takes a service address as "host", "host:port" or a URL such as "http://host:port/" and
    /// keeps the host as the message and the port as the code; without a port the code stays as it
    /// is (13113 on a new instance). Null or empty clears the host.
    /// </summary>
    public void SetAddress(string address)
    {
        if (string.IsNullOrEmpty(address))
        {
            SetMessage(address);
            return;
        }

        System.Uri uri;
        if (address.Contains("://") && System.Uri.TryCreate(address, System.UriKind.Absolute, out uri))
        {
            SetMessage(uri.Host);
            if (!uri.IsDefaultPort)
                SetCode(uri.Port);
            return;
        }

        int port;
        int colon = address.LastIndexOf(':');
        if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port))
        {
            SetMessage(address.Substring(0, colon));
            SetCode(port);
        }
        else
            SetMessage(address);
    }
}
