/*
 * Data classes for pocket signature constants, serialized to JSON under short property names. A
 * PocketSignatureConstants holds backing hue limits plus one SignatureConstants set for the absent
 * state and one for the present state. Default() fills both sets with their initializer values.
 */
using Newtonsoft.Json;
using System;

namespace ToolControlGUI.Tools.Pockets
{
    [Serializable]
    public class PocketSignatureConstants
    {
        //The min, max, and default hue for the backing color used to mask out diffuse background pixels we want to ignore
        [JsonProperty(PropertyName = "BH")] public int BackingHueMax { get; set; } = 30;
        [JsonProperty(PropertyName = "BD")] public int BackingHueDefault { get; set; } = 20;
        [JsonProperty(PropertyName = "BL")] public int BackingHueMin { get; set; } = 12;

        /// <summary>
        /// Absent and Present stay null after a plain constructor call or when JSON lacks "A" or
        /// "P"; Default() fills both.
        /// </summary>
        [JsonProperty(PropertyName = "A")] public SignatureConstants Absent { get; set; }
        [JsonProperty(PropertyName = "P")] public SignatureConstants Present { get; set; }

        public static PocketSignatureConstants Default()
        {
            return new PocketSignatureConstants()
            {
                Absent = new SignatureConstants(),
                Present = new SignatureConstants(),
            };
        }
    }

    [Serializable]
    public class SignatureConstants
    {
        /// <summary>
        /// The short JSON names are the stored keys, so renaming one stops older serialized strings
        /// from filling that property.
        /// </summary>
        [JsonProperty(PropertyName = "H")] public double HueZeroPoint { get; set; } = 17.88854381999832;
        [JsonProperty(PropertyName = "S")] public double SaturationZeroPoint { get; set; } = 8.94427190999916;
        [JsonProperty(PropertyName = "I")] public double IntensityZeroPoint { get; set; } = 71.55417527999327;

        [JsonProperty(PropertyName = "AN")] public bool AbsoluteNormalization { get; set; } = false;
        [JsonProperty(PropertyName = "B")] public double BackingZeroPoint { get; set; } = 0;
        [JsonProperty(PropertyName = "BP")] public double BackingPenaltyZeroPoint { get; set; } = 8.94427190999916;
    }
}
