/*
 * Carries the login endpoint's reply; OpenIdConnectService accepts only "successful".
 */
namespace Roam.RestApi
{
    public class LoginResponse
    {
        public string Login { get; set; }
    }
}
