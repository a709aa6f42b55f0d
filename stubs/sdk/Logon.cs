// Stand-in for the SDK's logon. Users come from users.json in the data folder; with no such
// file, user mode is off and only the operating-system user can log on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Thermo.Chromeleon.Sdk.Common;

namespace Thermo.Chromeleon.Sdk.Interfaces.UserManagement
{
    public interface IRole
    {
        string Name { get; }
    }

    public sealed class Role : IRole
    {
        public Role(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class Logon
    {
        private sealed class User
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("password")]
            public string Password { get; set; }

            [JsonProperty("roles")]
            public List<string> Roles { get; set; } = new List<string>();
        }

        private static string UserListPath => Path.Combine(CmSdk.DataFolder, "users.json");

        public bool IsUserModeEnabled => File.Exists(UserListPath);

        public bool IsLoggedOn { get; private set; }

        public IEnumerable<IRole> AvailableRoles => ReadUsers().SelectMany(x => x.Roles).Distinct().Select(x => new Role(x));

        private List<User> ReadUsers()
        {
            return IsUserModeEnabled ? JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(UserListPath)) : new List<User>();
        }

        /// <summary>
        /// A real system shows a logon dialog here; the stand-in logs on as the operating-system
        /// user when user mode is off, and otherwise stays logged off.
        /// </summary>
        public void DoLogon()
        {
            IsLoggedOn = !IsUserModeEnabled;
        }

        public void DoSilentLogon(string username, string password, IRole role)
        {
            var user = ReadUsers().FirstOrDefault(x => x.Name == username);
            if (user == null)
            {
                throw new UnauthorizedAccessException("Unknown user: " + username);
            }
            if ((user.Password ?? string.Empty) != (password ?? string.Empty))
            {
                throw new UnauthorizedAccessException("Wrong password for user: " + username);
            }
            if (role != null && !user.Roles.Contains(role.Name))
            {
                throw new UnauthorizedAccessException("User " + username + " lacks the role: " + role.Name);
            }
            IsLoggedOn = true;
        }

        internal void LogOff()
        {
            IsLoggedOn = false;
        }
    }
}
