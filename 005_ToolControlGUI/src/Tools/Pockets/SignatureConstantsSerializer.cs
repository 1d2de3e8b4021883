/*
 * Converts PocketSignatureConstants to and from JSON with Json.NET. A null, empty or whitespace
 * string means no value in both directions.
 */
using Newtonsoft.Json;

namespace ToolControlGUI.Tools.Pockets
{
    public static class SignatureConstantsSerializer
    {
        public static PocketSignatureConstants DeserializeFromString(string serialized)
        {
            // Blank input returns null instead of reaching the JSON parser.
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<PocketSignatureConstants>(serialized);
        }
    

        public static string SerializeToString(PocketSignatureConstants constants)
        {
            string serialized = JsonConvert.SerializeObject(constants, Formatting.None);
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return null;
            }

            return serialized;
        }
    }
}
