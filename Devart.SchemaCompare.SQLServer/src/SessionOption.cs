/// <summary>
/// Named session setting with an optional Value and an ON/OFF State. Options built from a bool
/// leave Value null, so SetOptions can group them into a shared SET statement.
/// </summary>
public struct SessionOption
{
  public string Name;
  public string Value;
  public string State;

  internal SessionOption(string name, string value, string state)
  {
    this.Name = name;
    this.Value = value;
    this.State = state;
  }

  internal SessionOption(string name, bool enabled)
  {
    this.Name = name;
    this.Value = null;
    this.State = enabled ? OptionStates.On : OptionStates.Off;
  }
}
