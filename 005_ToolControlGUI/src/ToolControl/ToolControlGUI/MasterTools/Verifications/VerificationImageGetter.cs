/*
 * Image getter for a verification's stored image, with no default image. File info is set only
 * when a verification is given and it either has an ImageUpdated time or an override path is
 * supplied; otherwise it stays unset.
 */
using System.Windows.Media;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationImageGetter : AbstractImageGetter
    {
        protected override ImageSource DefaultImage => null;

        public VerificationImageGetter(WcfVerification verification, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride)
        {
            if (verification != null && (verification.ImageUpdated != null || filePathOverride != null))
            {
                // With an override path but no ImageUpdated, the time stamp ticks are 0.
                FileInfo = new WcfFileTransferRequest { Type = FileTypes.VerificationImages, TypeIndex = verification.Id, TimeStampTicks = verification.ImageUpdated?.Ticks ?? 0 };
            }
        }
    }
}
