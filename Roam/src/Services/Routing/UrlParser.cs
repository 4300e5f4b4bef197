using System;
using System.Web;
using Roam.Data;
using Roam.Services.Search;

namespace Roam.Services.Routing
{
    public static class UrlParser
    {
        public static UrlParserResult Parse(
            string url
            , INavigationService navigationService = null
            , IRepository repository = null
            , IDialogService dialogService = null
            , ISearchService searchService = null
            , ITransientRecordService transientRecordService = null)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var newUri) || newUri.Segments.Length != 2)
            {
                return UrlParserResult.Error("Malformed URL: " + url);
            }

            var action = HttpUtility.UrlDecode(newUri.Host);
            var formId = HttpUtility.UrlDecode(newUri.Segments[1]);
            var parameters = HttpUtility.ParseQueryString(newUri.Query);

            RoutingAction actionDefinition;
            switch (action.ToLower())
            {
                case "new":
                    actionDefinition = new RoutingAction.NewAction(formId, parameters, navigationService, repository, dialogService);
                    break;
                case "open":
                    actionDefinition = new RoutingAction.OpenAction(formId, parameters, navigationService, repository, dialogService, searchService, transientRecordService);
                    break;
                default:
                    return UrlParserResult.Error("Action not found URL: " + action + " - " + url);
            }

            // Creating the action already looked the form up, so an unknown form id is reported
            // here and Perform never runs with a null Form.
            if (actionDefinition.Form == null)
            {
                return UrlParserResult.Error("Could not process List: " + formId);
            }

            return UrlParserResult.Success(actionDefinition);
        }
    }

    public class UrlParserResult
    {
        public bool IsSuccess { get; }
        public string ErrorMessage { get; }
        public RoutingAction ActionDefinition { get; }

        public static UrlParserResult Error(string message)
        {
            return new UrlParserResult(message);
        }

        public static UrlParserResult Success(RoutingAction actionDefinition)
        {
            return new UrlParserResult(actionDefinition);
        }

        private UrlParserResult(string errorMessage)
        {
            IsSuccess = false;
            ErrorMessage = errorMessage;
            ActionDefinition = null;
        }

        private UrlParserResult(RoutingAction actionDefinition)
        {
            IsSuccess = true;
            ActionDefinition = actionDefinition;
            ErrorMessage = null;
        }
    }
}
