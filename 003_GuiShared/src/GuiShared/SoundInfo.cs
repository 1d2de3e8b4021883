/*
 * Describes one sound request, as published on SoundRequestEvent: the sound, optional text, and
 * how to play it.
 */
using ToolControlSystem.Enums;

namespace GuiShared
{
    //  A sound to play, with the text spoken or shown for it
    public class SoundInfo
    {
        public enum PlayOptions
        {
            None,
            Once,
            ForceNag,
            InterruptAndNag,
            SoundPlayingPriority,

            /// <summary>
            /// An upper-case alias with the same value as None, so both spellings compile.
            /// </summary>
            NONE = None,
        }

        public SoundFiles Sound { get; }
        public string CustomText { get; }
        public PlayOptions Options { get; }

        public SoundInfo(SoundFiles sound, string customText = null, PlayOptions options = PlayOptions.None)
        {
            Sound = sound;
            CustomText = customText;
            Options = options;
        }
    }
}
