using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Autofac;
using Refit;
using Roam.Infrastructure;
using Roam.Services;
using Roam.View.Pages.Login;
using Serilog;
using Xamarin.Forms;

namespace Roam.Utils
{
    public static class ExceptionExtensions
    {
        private const string PinningFailureMessage = "Certificate pinning failure";

        /// <summary>
        /// The pinning check throws inside the HTTP handler, so the failure may sit anywhere among
        /// the inner exceptions.
        /// </summary>
        public static bool IsPinningFailureException(this Exception exception)
        {
            return exception.SelfAndInner().Any(e => e.Message?.Contains(PinningFailureMessage) ?? false);
        }

        /// <summary>
        /// A 401 from the server, or an OpenID Connect token that can no longer be refreshed.
        /// </summary>
        public static bool IsUnauthorizedException(this Exception exception)
        {
            return exception.SelfAndInner().Any(e =>
                (e is ApiException apiException && apiException.StatusCode == HttpStatusCode.Unauthorized)
                || e is RefreshTokenException);
        }

        /// <summary>
        /// Shows the login page over the current pages so the user can sign in again; the login
        /// handler refreshes the data, pops the page and clears the flag.
        /// </summary>
        public static void HandleUnauthorizedException(this Exception exception)
        {
            if (App.IsReAuthenticating)
            {
                return;
            }

            App.IsReAuthenticating = true;
            Log.Information(exception, "Authorization error, asking the user to log in again");
            Device.BeginInvokeOnMainThread(async () =>
                await App.IocContainer.Resolve<INavigationService>().PushModalPageAsync<LoginPage>());
        }

        private static IEnumerable<Exception> SelfAndInner(this Exception exception)
        {
            if (exception == null)
            {
                yield break;
            }

            yield return exception;

            var inner = (exception as AggregateException)?.InnerExceptions ?? (IEnumerable<Exception>)new[] { exception.InnerException };
            foreach (var e in inner.SelectMany(x => x.SelfAndInner()))
            {
                yield return e;
            }
        }
    }
}
