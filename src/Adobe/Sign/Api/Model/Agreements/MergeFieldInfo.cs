/*
 * Pairs a field name with the value to place in that field. A list of these sits in
 * DocumentCreationInfo.MergeFieldInfo, one entry per field.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// Merge Fields.
    /// </summary>
    [DataContract]
    public class MergeFieldInfo
    {
        /// <summary>
        /// Gets or Sets default value
        /// </summary>
        [DataMember(Name = "defaultValue")]
        public string DefaultValue { get; set; }
        /// <summary>
        /// Gets or Sets field name
        /// </summary>
        [DataMember(Name = "fieldName")]
        public string FieldName { get; set; }
        /// <summary>
        /// Writes the keys defaultValue and fieldName, as named in the DataMember attributes.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
