// Stands in for the Microsoft account signed in on the phone (the identity provider is not rebuilt): the host keeps
// it in its data folder and puts it into the app's MSAL token cache at each start and when the `account` command
// gives it, so the app's own AzureLogin() signs in silently through the real MSAL package, as on a phone that has it.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Identity.Client;
using Newtonsoft.Json;

namespace DroidHost
{
    static class PhoneAccount
    {
        const string Environment = "login.microsoftonline.com";

        static string File(string dataFolder) => Path.Combine(dataFolder, "account.txt");

        /// <summary>Keeps the account (email, given and family name) in the data folder, as the phone keeps it.</summary>
        public static void Save(string dataFolder, string email, string givenName, string familyName)
        {
            System.IO.File.WriteAllText(File(dataFolder), email + " " + givenName + " " + familyName);
        }

        /// <summary>Puts the kept account, if any, into the token cache of the app's MSAL client.</summary>
        public static void PutInto(IPublicClientApplication client, string dataFolder)
        {
            if (!System.IO.File.Exists(File(dataFolder)))
                return;
            var words = System.IO.File.ReadAllText(File(dataFolder)).Split(' ');
            var cache = Encoding.UTF8.GetBytes(CacheJson(client.AppConfig.ClientId, client.AppConfig.TenantId, words[0], words[1], words[2]));
            // Loaded on the first access only: later changes (the app's sign-out) stay in MSAL's own memory.
            var loaded = false;
            client.UserTokenCache.SetBeforeAccess(args =>
            {
                if (loaded)
                    return;
                loaded = true;
                args.TokenCache.DeserializeMsalV3(cache, true);
            });
        }

        /// <summary>The MSAL cache of a signed-in account: account, ID token, access token for the app's scope, refresh token.</summary>
        static string CacheJson(string clientId, string tenantId, string email, string givenName, string familyName)
        {
            var objectId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()))).ToString();
            var home = objectId + "." + tenantId;
            var prefix = (home + "-" + Environment + "-").ToLowerInvariant();
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var expires = (now + 24 * 3600).ToString();
            var idToken = Base64Url(JsonConvert.SerializeObject(new { alg = "none", typ = "JWT" })) + "." + Base64Url(JsonConvert.SerializeObject(new
            {
                aud = clientId, iss = "https://" + Environment + "/" + tenantId + "/v2.0", ver = "2.0", oid = objectId, tid = tenantId,
                preferred_username = email, name = givenName + " " + familyName, given_name = givenName, family_name = familyName,
            })) + ".";
            Dictionary<string, object> Credential(string type, string secret, params (string, object)[] more)
            {
                var credential = new Dictionary<string, object>
                {
                    ["home_account_id"] = home, ["environment"] = Environment, ["credential_type"] = type, ["client_id"] = clientId, ["secret"] = secret,
                };
                foreach (var (name, value) in more)
                    credential[name] = value;
                return credential;
            }
            var accessToken = Credential("AccessToken", Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), ("realm", tenantId),
                ("target", "User.Read"), ("token_type", "Bearer"), ("cached_at", now.ToString()), ("expires_on", expires), ("extended_expires_on", expires));
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["Account"] = new Dictionary<string, object>
                {
                    [prefix + tenantId.ToLowerInvariant()] = new
                    {
                        home_account_id = home, environment = Environment, realm = tenantId, local_account_id = objectId, username = email,
                        authority_type = "MSSTS",
                    },
                },
                ["IdToken"] = new Dictionary<string, object>
                {
                    [(prefix + "idtoken-" + clientId + "-" + tenantId + "-").ToLowerInvariant()] = Credential("IdToken", idToken, ("realm", tenantId)),
                },
                ["AccessToken"] = new Dictionary<string, object>
                {
                    [(prefix + "accesstoken-" + clientId + "-" + tenantId + "-user.read").ToLowerInvariant()] = accessToken,
                },
                ["RefreshToken"] = new Dictionary<string, object>
                {
                    [(prefix + "refreshtoken-" + clientId + "--").ToLowerInvariant()] = Credential("RefreshToken", Convert.ToHexString(RandomNumberGenerator.GetBytes(16))),
                },
            });
        }

        static string Base64Url(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
