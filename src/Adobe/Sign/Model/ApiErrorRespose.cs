/*
 * Maps the error body the signing service sends with a failed call: a code such as
 * INVALID_ACCESS_TOKEN, which ExceptionUtility maps to a localized message, and the service's own
 * message.
 */
using System.Runtime.Serialization;
using System.Text;
namespace Adobe.Sign.Model
{
    [DataContract]
    public class ApiErrorRespose
    {
        [DataMember(Name = "code")]
        public string Code { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class ApiErrorRespose {\n");
            sb.Append("  Code: ").Append(Code).Append("\n");
            sb.Append("  Message: ").Append(Message).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
