/*
 * Exception carrying an ApplicationExceptionCode that names the failure. GetObjectData adds
 * nothing beyond the base Exception's data, so Code is not serialized.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Adobe.Sign.Utils
{
    [Serializable()]
    public class ApplicationException : Exception
    {
        public ApplicationException(ApplicationExceptionCode code)
        {
            Code = code;
        }
        public ApplicationExceptionCode Code { get; set; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
