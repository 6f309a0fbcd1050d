namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that can hold the document lock.
  /// </summary>
  public interface IDocumentLockHolder
  {
    /// <summary>
    /// Gets a value indicating whether the holder can release the lock now.
    /// </summary>
    /// <returns><see langword="true"/> if the lock can be released; otherwise, <see langword="false"/>.</returns>
    bool CanUnlock();


    /// <summary>
    /// Activate brings the holder (for example its window) to the front; Unlock releases the lock.
    /// </summary>
    void Activate();


    void Unlock();
  }
}
