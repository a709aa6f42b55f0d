/*
 * Holds a user name, password and role for the configuration, stored under the keys username and
 * role. JsonIgnore takes precedence over JsonProperty, so the password is never written out.
 */
using Newtonsoft.Json;

namespace ChromeleonDownloader
{
    public sealed class UserCredentials
    {
        public UserCredentials(string username, string password, string role)
        {
            Username = username;
            Password = password;
            Role = role;
        }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password"), JsonIgnore]
        public string Password { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }
    }
}
