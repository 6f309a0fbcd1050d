namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that can hold the document lock.
  /// </summary>
  public interface IDocumentLockHolder
  {
    /// <summary>
    /// Gets a value indicating whether the lock is held.
    /// </summary>
    /// <returns><see langword="true"/> if the lock is held; otherwise, <see langword="false"/>.</returns>
    bool IsLocked();


    /// <summary>
    /// Lock and Unlock change the state that IsLocked reports.
    /// </summary>
    void Lock();


    void Unlock();
  }
}
