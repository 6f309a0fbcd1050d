/*
 * Service contract, tagged "ProductNews", that updates news for given product information.
 */
namespace Devart.AppCore.Contracts
{
  [ContractIdAttribute("ProductNews")]
  public interface IProductNewsService
  {
    void UpdateNews(IProductInfo productInfo);
  }
}
