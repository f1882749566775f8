/*
 * Holds the options that shape the interactive page and is shared by agreement and library
 * creation requests. Every switch is a nullable boolean, so each has three states: true, false, or
 * null, which Json.NET writes as null rather than leaving out. Locale is a plain string, and
 * nothing here checks its format.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// Interactive options. Defines the ability and look of the interactive experience.
    /// </summary>
    [DataContract]
    public class InteractiveOptions
    {
        /// <summary>
        /// Removes the header, footer, and bottom bar on the resultant web page
        /// </summary>
        [DataMember(Name = "noChrome")]
        public bool? NoChrome { get; set; }
        /// <summary>
        /// Allows user to bypass the client's IDE or other enhanced signing experience and collect electronic signatures within the host website without having to leave the product.
        /// </summary>
        [DataMember(Name = "sendThroughWeb")]
        public bool? SendThroughWeb { get; set; }
        /// <summary>
        /// ISO 639-2/B locale format
        /// </summary>
        [DataMember(Name = "locale")]
        public string Locale { get; set; }
        /// <summary>
        /// Allows the authoring client to be displayed
        /// </summary>
        [DataMember(Name = "authoringRequested")]
        public bool? AuthoringRequested { get; set; }
        /// <summary>
        /// Allows users who have an account to login automatically
        /// </summary>
        [DataMember(Name = "autoLoginUser")]
        public bool? AutoLoginUser { get; set; }
        /// <summary>
        /// Mobile UI is a wrapper for options that describe the behavior of the signer name form control in an interactive widget.
        /// </summary>
        [DataMember(Name = "sendThroughWebOptions")]
        public SendThroughWebOptions SendThroughWebOptions { get; set; }
        /// <summary>
        /// Also serializes the nested SendThroughWebOptions and its FileUploadOptions, so one call
        /// shows the whole option tree.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

    }
}
