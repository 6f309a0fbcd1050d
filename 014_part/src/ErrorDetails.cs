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
}
