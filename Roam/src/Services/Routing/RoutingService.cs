/*
 * Handles an incoming link. UrlParser turns it into a routing action, which is performed on
 * success; on failure the parser's error message is logged and the user sees only a generic
 * no-results alert.
 */
using System.Threading.Tasks;
using Serilog;

namespace Roam.Services.Routing
{
    public class RoutingService : IRoutingService
    {
        private readonly IDialogService _dialogService;

        public RoutingService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public async Task Route(string url)
        {
            var parserResult = UrlParser.Parse(url);
            if (parserResult.IsSuccess)
            {
                await parserResult.ActionDefinition.Perform();
            }
            else
            {
                Log.Information(parserResult.ErrorMessage);
                await _dialogService.DisplayAlert(AppResources.Info, AppResources.SearchNoResults, AppResources.OK);
            }
        }
    }
}
