/// <summary>
/// The two State words that a SessionOption built from a bool can hold.
/// </summary>
internal static class OptionStates
{
  public static readonly string On = "ON";
  public static readonly string Off = "OFF";
}
