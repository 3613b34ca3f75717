/*
 * JSON model of a user account with id, name, password and role, all strings that default to null.
 * It is the Info payload of UserCreateNotify and UserChangeNotify.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class User
    {
        public User() { }
        public User(string id = default, string name = default, string password = default, string role = default)
        {
            Id = id;
            Name = name;
            Password = password;
            Role = role;
        }

        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "Role")]
        public string Role { get; set; }
    }
}
