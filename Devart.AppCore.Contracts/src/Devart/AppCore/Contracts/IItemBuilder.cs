namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that builds data tree items.
  /// </summary>
  public interface IItemBuilder
  {
    /// <summary>
    /// Builds an object from the item.
    /// </summary>
    object BuildItem(IDataItem item);
  }
}
