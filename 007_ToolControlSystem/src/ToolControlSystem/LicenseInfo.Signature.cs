namespace ToolControlSystem
{
    public partial class LicenseInfo
    {
        //  The maker's RSA signature (base64) of the licence written without it; see GuiShared's LicensingHelper
        public string Signature { get; set; }
    }
}
