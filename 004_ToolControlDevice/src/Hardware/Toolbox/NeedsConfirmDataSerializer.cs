/*
 * Converts NeedsConfirmData to and from compact single-line JSON with Newtonsoft.Json. The
 * JsonProperty names shorten the two employee id keys to "SU" and "IU".
 */
using System;
using Newtonsoft.Json;

namespace ToolControlDevice.Hardware.Toolbox
{
    public static class NeedsConfirmDataSerializer
    {
        public static NeedsConfirmData? DeserializeFromString(String serialized)
        {
            // Returns null when the text is the JSON literal null.
            return JsonConvert.DeserializeObject<NeedsConfirmData>(serialized);
        }
        public static String SerializeToString(NeedsConfirmData data)
        {
            return JsonConvert.SerializeObject(data, Formatting.None);
        }
    }

    [Serializable()]
    public class NeedsConfirmData
    {
        [JsonProperty("SU")]
        public Int32 SetForUserEmployeeId { get; set; }

        [JsonProperty("IU")]
        public Int32 IssuedToEmployeeId { get; set; }
    }
}
