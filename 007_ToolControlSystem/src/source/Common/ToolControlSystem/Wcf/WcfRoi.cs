using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// ROI database object. ROI is a region of interest inside a camera's field of view.
    /// </summary>
    [Serializable, DataContract]
    public class WcfRoi : ILoggable
    {
        private const int MINIMUM_DEVICE_ROI_DIMENSION = 40;

        /// <summary>
        /// ROI ID.
        /// </summary>
        [DataMember, ExcludeFromUpdateTest]
        public int ID { get; set; }

        /// <summary>
        /// X coordinate of the top left corner.
        /// </summary>
        [DataMember]
        public int X
        {
            get;
            set;
        }

        /// <summary>
        /// Y coordinate of the top left corner.
        /// </summary>
        [DataMember]
        public int Y
        {
            get;
            set;
        }

        /// <summary>
        /// ROI width.
        /// </summary>
        [DataMember]
        public int Width
        {
            get;
            set;
        }

        /// <summary>
        /// ROI height
        /// </summary>
        [DataMember]
        public int Height
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a string representation of the object's data.
        /// </summary>
        /// <returns></returns>
        public string LogInfo()
        {
            return $"ID {this.ID} ULC <{this.X}, {this.Y}> SIZE {this.Width} x {this.Height}";
        }

        /// <summary>
        /// Compares position and size only; ID is ignored.
        /// </summary>
        public bool IsMatch(WcfRoi other)
        {
            return this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;
        }

        /// <summary>
        /// Raises a width or height below 40 to exactly 40. The left or top edge moves back by half
        /// the growth so the region stays roughly centred. For example, X 30 and Width 20 become X
        /// 20 and Width 40. Larger dimensions are left unchanged.
        /// </summary>
        public void ExpandForVisibilityDevice()
        {
            // Visibility device requires a minimum ROI dimension
            if(this.Width < MINIMUM_DEVICE_ROI_DIMENSION)
            {
                int widthDifference = MINIMUM_DEVICE_ROI_DIMENSION - this.Width;
                // Integer division rounds the shift down, so an odd difference of 15 moves X by 7
                // and the extra pixel goes to the right.
                this.X -= widthDifference / 2;
                if(this.X < 0)
                {
                    // Clamping at 0 makes the region grow only to the right. The far edge is not
                    // checked against any image size.
                    this.X = 0;
                }
                this.Width = MINIMUM_DEVICE_ROI_DIMENSION;
            }

            if (this.Height < MINIMUM_DEVICE_ROI_DIMENSION)
            {
                int heightDifference = MINIMUM_DEVICE_ROI_DIMENSION - this.Height;
                this.Y -= heightDifference / 2;
                if (this.Y < 0)
                {
                    this.Y = 0;
                }
                this.Height = MINIMUM_DEVICE_ROI_DIMENSION;
            }
        }
    }

    [DataContract]
    public class WcfRoiRequest
    {
        [DataMember] public int ToolId;
        [DataMember] public DateTime EventTime;
    }
}
