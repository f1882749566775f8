/*
 * Only wraps FileUploadOptions, adding a sendThroughWebOptions level under InteractiveOptions in
 * the JSON; it has no switches of its own.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// Mobile UI is a wrapper for options that describe the behavior of the signer name form control in an interactive widget.
    /// </summary>
    [DataContract]
    public class SendThroughWebOptions
    {
        /// <summary>
        /// Choose from a configurable set of sources that you want the signer to choose. By default local file allowed.
        /// </summary>
        [DataMember(Name = "fileUploadOptions")]
        public FileUploadOptions FileUploadOptions { get; set; }
        /// <summary>
        /// A null FileUploadOptions is written as fileUploadOptions with a null value.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
