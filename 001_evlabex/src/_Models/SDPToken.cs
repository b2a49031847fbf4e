using Newtonsoft.Json;

namespace evlabex._Models
{
    /// <summary>
    /// Client-credentials response from token_url, in the standard OAuth names. Only
    /// CredentialManager.SetToken reads it.
    /// </summary>
    public class SDPToken
    {
        public SDPToken()
        {
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Lifetime in seconds, counted from the moment the response arrives.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
