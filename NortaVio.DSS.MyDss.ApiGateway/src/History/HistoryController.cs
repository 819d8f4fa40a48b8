/*
 * Exposes a versioned GET endpoint that returns the current caller's transaction history, passing
 * the bound input to HistoryManager and turning its result into an HTTP response. Model validation
 * by ValidateModel runs before the action body.
 */
using System.Threading.Tasks;
using System.Web.Http;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.History.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using Microsoft.Web.Http;


namespace NortaVio.DSS.MyDss.ApiGateway.History
{
  [ApiVersion("1.0")]
  [ValidateModel]
  public class HistoryController : MdagApiController
  {
    private readonly HistoryManager historyManager;

    public HistoryController(HistoryManager historyManager)
    {
      this.historyManager = historyManager;
    }

    /// <summary>
    /// Получить историю транзакций текущего пользователя
    /// </summary>
    [HttpGet]
    [MdagAuthenticate(MyDssResources.Analytics, KeyType = MyDssKeyTypes.Kauth)]
    [MdagRequest]
    [Route("v{version:apiVersion}/history", Name = "v1-history-get")]
    public async Task<IHttpActionResult> GetHistory([MdagRequestInit] GetHistoryInput input)
    {
      var result = await this.historyManager.GetHistoryAsync(input);
      // A successful result sends its Value with 200 OK, and any failed result is turned into an
      // error response by CreateFaultResponse.
      return result.Succeeded ? this.Ok(result.Value) : this.CreateFaultResponse(result);
    }
  }
}
