using System;

namespace ToolControlSystem.Wcf
{
    //  Where the service is: computer, port, and over https the paths of the service and of its streams
    public class ServiceConnectionParameters
    {
        public const string DEFAULT_HTTPS_SERVICE_PATH = "DeviceService";
        public const string DEFAULT_HTTPS_STREAMING_PATH = "FileStreamService";

        public string ComputerName { get; set; }
        public int Port { get; set; }
        public bool UseHttps { get; set; }
        public string HttpsServicePath { get; set; }
        public string HttpsStreamingPath { get; set; }

        public ServiceConnectionParameters(string computerName, int port, bool useHttps)
        {
            ComputerName = computerName;
            Port = port;
            UseHttps = useHttps;
        }

        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(ComputerName) && Port > 0 && Port <= 65535;
        }

        public string DisplayDetails => $"{(UseHttps ? "https" : "net.tcp")}://{ComputerName}:{Port}";

        public string EffectiveHttpsServicePath => string.IsNullOrWhiteSpace(HttpsServicePath) ? DEFAULT_HTTPS_SERVICE_PATH : HttpsServicePath.Trim('/');

        public string EffectiveHttpsStreamingPath => string.IsNullOrWhiteSpace(HttpsStreamingPath) ? DEFAULT_HTTPS_STREAMING_PATH : HttpsStreamingPath.Trim('/');

        public ServiceConnectionParameters Clone()
        {
            return (ServiceConnectionParameters)MemberwiseClone();
        }

        public void ClearValues()
        {
            ComputerName = null;
            Port = 0;
            UseHttps = false;
            HttpsServicePath = null;
            HttpsStreamingPath = null;
        }

        public string LogInfo()
        {
            return $"{DisplayDetails} service path '{HttpsServicePath}' streaming path '{HttpsStreamingPath}'";
        }

        //  A computer name entered for the service: a host name or an IP address
        public static bool ComputerNameValidator(string computerName)
        {
            return !string.IsNullOrWhiteSpace(computerName) && Uri.CheckHostName(computerName) != UriHostNameType.Unknown;
        }

        //  A port entered for the service: 1 to 65535
        public static bool PortValidator(string port)
        {
            return int.TryParse(port, out int value) && value > 0 && value <= 65535;
        }

        //  A path entered for the service: letters, digits and - _ . / only
        public static bool HttpsPathValidator(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            foreach (char c in path)
            {
                if (!char.IsLetterOrDigit(c) && c != '-' && c != '_' && c != '.' && c != '/')
                {
                    return false;
                }
            }
            return true;
        }

        //  The streaming path must be a valid path other than the service path
        public static bool HttpsPathsValidator(string servicePath, string streamingPath)
        {
            return HttpsPathValidator(streamingPath)
                && !string.Equals((servicePath ?? DEFAULT_HTTPS_SERVICE_PATH).Trim('/'), streamingPath.Trim('/'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
