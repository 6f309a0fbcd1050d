/*
 * A document lock holder that also exposes its editor and window.
 */
namespace Devart.AppCore.Contracts
{
  public interface ILockDocumentEdit : IDocumentLockHolder
  {
    IDocumentEditor Editor { get; }


    IWindow Window { get; }
  }
}
