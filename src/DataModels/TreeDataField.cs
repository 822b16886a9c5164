/*
 * One keyed value with its direction; Value holds whatever Json.NET produced, so nested objects
 * arrive as JObject or JArray.
 */
namespace Torritix.Remediation.Engine.DataModels
{
    public class TreeDataField
    {
        public TreeDataField(InOrOut inOrOut, string key, object value) {
            InputOrOutput = inOrOut;
            Value = value;
            Key = key;
        }
        public InOrOut InputOrOutput { get; set; }
        public string Key { get; set; }
        public object Value { get; set; } // data value
    }
}
