/*
 * Holds an LED colour as a hex ARGB string and raises PropertyChanged on every set, so a bound
 * view can follow it. SetColor maps each known colour to its string and throws for any other
 * value.
 */
using Common;
using System;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    public class EmbeddedStatusLedMock : NotifyPropertyChangedBase
    { 
        public EmbeddedStatusLedMock() { }

        /// <summary>
        /// Starts as the same string that SetColor uses for Off.
        /// </summary>
        private string mColor = "#00ffffff";
        public string Color
        {
            get { return mColor; }
            set
            {
                mColor = value;
                OnPropertyChanged("Color");
            }
        }

        public void SetColor(EmbeddedLedColors color)
        {
            switch (color)
            {
                case EmbeddedLedColors.Off:
                    Color = "#00ffffff";
                    break;
                case EmbeddedLedColors.Red:
                    Color = "#ffff0000";
                    break;
                case EmbeddedLedColors.Green:
                    Color = "#ff008000";
                    break;
                case EmbeddedLedColors.Amber:
                    Color = "#ffffa500";
                    break;
                default:
                    throw new NotImplementedException(color.ToString());
            }
        }
    }
}
