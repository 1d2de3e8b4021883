using System;
using System.IO;
using System.Xml.Serialization;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    /// <summary>
    /// Getter for the license file; a license is kept only if its signature verifies.
    /// </summary>
    public class LicenseGetter : IFileGetter
    {
        LicenseInfo mLicenseInfo;

        public IStreamingInfo StreamInfo { get; }
        public WcfFileTransferRequest FileInfo { get; internal set; }
        public bool ExtractFromZip { get; }
        public bool ForceServiceUpdate { get; private set; }
        public bool LocalSaveOverride { get; }

        public bool DownloadedFromService { get; private set; }

        /// <summary>Getter for the file and handles the fall through getting from the service if needed</summary>
        public LicenseInfo LicenseInfo
        {
            get
            {
                // Reset on every read, so it reports only whether this read went to the service; a
                // cached license reads as false.
                DownloadedFromService = false;
                // A null license, whether never loaded or rejected by the signature check, is
                // fetched again on every read.
                if (mLicenseInfo == null)
                {
                    DownloadedFromService = FileGetter.ExecuteGetter(this);
                }
                return mLicenseInfo;
            }
        }

        public LicenseInfo ForceGetFromService()
        {
            // The previous flag is put back so later LicenseInfo reads follow the GUI type's
            // policy again.
            var tmp = ForceServiceUpdate;
            ForceServiceUpdate = true;
            DownloadedFromService = FileGetter.ExecuteGetter(this);
            ForceServiceUpdate = tmp;
            return mLicenseInfo;
        }
        public LicenseGetter(IStreamingInfo streamInfo, GuiTypes guiType)
        {
            this.StreamInfo = streamInfo;
            //based on GUI type decide if you should check local disk first
            switch (guiType)
            {
                // The admin client always reads from the service and never saves the license
                // locally.
                case GuiTypes.AdminClient:
                    //Not currently a desired function to modify the license from the Admin GUI and have it STICK
                    //instead, it will always be overwritten by ToolControlService on reboot
                    ForceServiceUpdate = true;
                    LocalSaveOverride = true;
                    break;

                case GuiTypes.Device:
                case GuiTypes.ToolCrib:
                case GuiTypes.LockerHub:
                case GuiTypes.Portal:
                case GuiTypes.ControlledAccessBox:
                case GuiTypes.RotaryTambour:
                    ForceServiceUpdate = false; //Checks local disk first
                    LocalSaveOverride = false;
                    break;

                // ServiceConfig and any unlisted GUI type are rejected.
                case GuiTypes.ServiceConfig:
                    throw new NotSupportedException(guiType.ToString());

                default:
                    throw new NotSupportedException(guiType.ToString());
            }
            FileInfo = new WcfFileTransferRequest { Type = FileTypes.License };
        }
        /// <returns>Always null, as no alternate stream should be needed to use this getter</returns>
        public Stream GetStream()
        {
            // ExecuteGetter then pulls the file from StreamInfo.
            return null;
        }
        public void ProcessStream(Stream theStream)
        {
            // Rewinds because ExecuteGetter hands over a memory stream left at its end.
            theStream.Seek(0, SeekOrigin.Begin);
            XmlSerializer deser = new XmlSerializer(typeof(LicenseInfo));
            LicenseInfo li = (LicenseInfo)deser.Deserialize(theStream);
            // A license that fails verification also clears any held one, so LicenseInfo returns
            // null.
            if (LicensingHelper.VerifyLicenseSignature(li))
                mLicenseInfo = li;
            else
            {
                Common.Log.Write("Invalid license");
                mLicenseInfo = null;
            }
        }
        /// <summary>
        /// Nothing to remove; ExecuteGetter calls this before saving a download.
        /// </summary>
        public void Cleanup()
        {
        }
    }

}
