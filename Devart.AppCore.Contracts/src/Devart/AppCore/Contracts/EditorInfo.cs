namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// An editor suggested by a document editor selector: the editor id and its priority (higher
  /// priorities come first).
  /// </summary>
  public sealed class EditorInfo
  {
    public EditorInfo(string name, int priority)
    {
      this.Name = name;
      this.Priority = priority;
    }

    public string Name { get; private set; }
    public int Priority { get; private set; }
  }
}
