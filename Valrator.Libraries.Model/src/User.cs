using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A person of an account, as the cloud sends it with accounts, alerts and audit logs.
    /// </summary>
    [JsonObject]
    public class User : ICloneable
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Token of the avatar image, served under /api/images/{token}.
        /// </summary>
        [JsonProperty("avatarToken")]
        public string AvatarToken { get; set; }

        public User Clone()
        {
            return new User
            {
                FirstName = FirstName,
                LastName = LastName,
                Email = Email,
                Phone = Phone,
                AvatarToken = AvatarToken,
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
