using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A rectangular region of a drawer image.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfRoi : ILoggable
    {
        [DataMember] public int Height { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int ID { get; set; }
        [DataMember] public int Width { get; set; }
        [DataMember] public int X { get; set; }
        [DataMember] public int Y { get; set; }

        /// <summary>
        /// Smallest width and height a region is shown with on a low resolution device screen.
        /// </summary>
        public const int MIN_VISIBLE_SIZE_DEVICE = 20;

        /// <summary>
        /// Grows a region smaller than MIN_VISIBLE_SIZE_DEVICE about its center, so it stays visible.
        /// </summary>
        public void ExpandForVisibilityDevice()
        {
            if (Width < MIN_VISIBLE_SIZE_DEVICE)
            {
                X -= (MIN_VISIBLE_SIZE_DEVICE - Width) / 2;
                Width = MIN_VISIBLE_SIZE_DEVICE;
            }
            if (Height < MIN_VISIBLE_SIZE_DEVICE)
            {
                Y -= (MIN_VISIBLE_SIZE_DEVICE - Height) / 2;
                Height = MIN_VISIBLE_SIZE_DEVICE;
            }
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Height)} = {Height}; ");
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(Width)} = {Width}; ");
            sb.Append($"{nameof(X)} = {X}; ");
            sb.Append($"{nameof(Y)} = {Y}; ");
            return sb.ToString();
        }
    }
}
