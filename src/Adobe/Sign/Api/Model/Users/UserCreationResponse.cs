    /*
     * Holds the reply to a user-creation call: the new user's id and status, taken from the JSON
     * keys userId and userStatus. ToString gives a multi-line debug form and ToJson an indented
     * JSON form; neither changes the object.
     */
    using System.Runtime.Serialization;
    using System;
    using System.Text;
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;
    namespace Adobe.Sign.Api.Model.Users
    {
        /// <summary>
        /// Response for user creation
        /// </summary>
        [DataContract]
        public class UserCreationResponse
        {
            /// <summary>
            /// userId for newly created user
            /// </summary>
            [DataMember(Name = "userId")]
            public string UserId { get; set; }
            /// <summary>
            /// Gets or Sets UserStatus
            /// </summary>
            [DataMember(Name = "userStatus")]
            public string UserStatus { get; set; }

            /// <summary>
            /// Get the string presentation of the object
            /// </summary>
            /// <returns>String presentation of the object</returns>
            public override string ToString()
            {
                // Each field goes on its own indented line. A null value appends nothing and
                // leaves only the label, so a null UserStatus gives the line "  UserStatus: ".
                var sb = new StringBuilder();
                sb.Append("class UserCreationResponse {\n");
                sb.Append("  UserId: ").Append(UserId).Append("\n");
                sb.Append("  UserStatus: ").Append(UserStatus).Append("\n");
                sb.Append("}\n");
                return sb.ToString();
            }
            /// <summary>
            /// Get the JSON string presentation of the object
            /// </summary>
            /// <returns>JSON string presentation of the object</returns>
            public string ToJson()
            {
                // Json.NET honours the DataContract and DataMember attributes, so the output uses
                // the keys userId and userStatus, indented over several lines.
                return JsonConvert.SerializeObject(this, Formatting.Indented);
            }

        }
    }
