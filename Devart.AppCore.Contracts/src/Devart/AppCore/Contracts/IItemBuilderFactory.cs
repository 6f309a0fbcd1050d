namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that creates item builders.
  /// </summary>
  public interface IItemBuilderFactory
  {
    /// <summary>
    /// Creates a new item builder instance.
    /// </summary>
    IItemBuilder CreateItemBuilder(string itemType);
  }
}
