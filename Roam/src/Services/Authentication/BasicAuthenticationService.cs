/*
 * Implements basic-authentication login. It builds a "Basic" header from the username and
 * password, asks the login API whether the login succeeded, and on success stores the credentials,
 * login status and user id in the repository. The stored credentials are read back later to
 * rebuild the same header for requests, and Logout blanks them. Any exception raised during login
 * is mapped to a status by the authentication response service.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Roam.Data;
using Roam.RestApi;
using Roam.Utils;

namespace Roam.Services.Authentication
{
    public class BasicAuthenticationService : IBasicAuthenticationService
    {
        private readonly IRepository _repository;
        private readonly IRoamLoginApiService _roamLoginApiService;
        private readonly IAuthenticationResponseService _authenticationResponseService;

        public BasicAuthenticationService(IRepository repository, IRoamLoginApiService roamLoginApiService, IAuthenticationResponseService authenticationResponseService)
        {
            _repository = repository;
            _roamLoginApiService = roamLoginApiService;
            _authenticationResponseService = authenticationResponseService;
        }

        public async Task<AuthenticationStatus> Authenticate(string username, string password)
        {
            try
            {
                var authHeader = GetBasicAuthHeader(username, password);
                var isLogin = await LoginViaApi(authHeader);

                if (isLogin)
                {
                    // The previous user id is read before UpdateUserId overwrites it. Ids compare
                    // case-insensitively, so logging in as "Alice" after "alice" keeps the
                    // existing data.
                    var currentUserId = _repository.GetUserId();

                    // Wipe forms and data if logging in as a different user to the one who previously logged in.
                    if(currentUserId.HasValue() && !currentUserId.CaseInsensitiveEquals(username))
                    {
                        _repository.ResetAllData();
                    }

                    // Credentials, login status and user id are written only after the API reports
                    // a successful login.
                    _repository.UpdateCredentials(username, password);
                    _repository.UpdateLoginStatus(true);
                    _repository.UpdateUserId(username);
                }

                return isLogin ? AuthenticationStatus.Ok : AuthenticationStatus.Unauthorized;
            }
            catch (Exception ex)
            {
                return _authenticationResponseService.ProcessAuthenticationError(ex);
            }
        }

        private async Task<bool> LoginViaApi(string authHeader)
        {
            var loginResponse = await _roamLoginApiService.Login(authHeader);
            // Success depends only on the Login field equalling the exact text "successful". Any
            // other value yields Unauthorized, and an exception from the call is handled by the
            // catch in Authenticate.
            return loginResponse.Login == "successful";
        }

        private static string GetBasicAuthHeader(string username, string password)
        {
            // UTF-8 encodes "username:password" and then Base64 encodes it. For example, "a" and
            // "b" give "Basic YTpi".
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            return "Basic " + credentials;
        }

        public string GetAuthorisationHeader()
        {
            // The stored password comes back Base64-encoded, so it is decoded to plain text before
            // the header is rebuilt. Convert.FromBase64String throws FormatException if the stored
            // text is not valid Base64.
            var (username, b64Password) = _repository.GetCredentials();
            byte[] base64EncodedBytes = Convert.FromBase64String(b64Password);
            string password = Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length);
            return GetBasicAuthHeader(username, password);
        }

        public void Logout()
        {
            _repository.UpdateCredentials(string.Empty, string.Empty);
            _repository.UpdateLoginStatus(false);
        }
    }
}
