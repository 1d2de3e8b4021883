/*
 * Loads the lock board's network settings. Values come from LockBoardSettings.json in the
 * program's base directory if that file exists, or from the defaults otherwise; each command-line
 * argument then overwrites one property.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace ToolControlHardware.LockBoardPi
{
    //  LockBoardSettings.json beside the program, then NAME=VALUE arguments on the command line
    public class LockBoardSettings
    {
        public const string FILE_NAME = "LockBoardSettings.json";

        //  Where the PC connects
        public string BindAddress { get; set; } = "0.0.0.0";
        public int Port { get; set; } = 50000;

        //  The cameras poll the board on CameraPort and listen for its answer on CameraReplyPort
        public int CameraPort { get; set; } = 11000;
        public int CameraReplyPort { get; set; } = 11000;

        //-----------------------------------------------------------------------------------
        public static LockBoardSettings Load(string[] args)
        {
            // Properties missing from the JSON keep their initializer defaults.
            var path = Path.Combine(AppContext.BaseDirectory, FILE_NAME);
            var settings = File.Exists(path) ? JsonSerializer.Deserialize<LockBoardSettings>(File.ReadAllText(path)) : new LockBoardSettings();
            foreach (var arg in args)
            {
                // Leading dashes are dropped and only the first '=' splits, so --port=50001 and
                // Port=50001 both set Port, and a value may itself contain '='.
                var pair = arg.TrimStart('-').Split('=', 2);
                // The name lookup ignores case. An unknown name, or an argument without '=',
                // throws ArgumentException and stops Load.
                var property = typeof(LockBoardSettings).GetProperty(pair[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || pair.Length != 2)
                {
                    throw new ArgumentException($"Unknown setting '{arg}' (NAME=VALUE, NAME one of {nameof(BindAddress)}, {nameof(Port)}, {nameof(CameraPort)}, {nameof(CameraReplyPort)})");
                }
                // Values are converted with the invariant culture; a value the property type can't
                // take, such as Port=abc, throws from Convert.ChangeType.
                property.SetValue(settings, Convert.ChangeType(pair[1], property.PropertyType, CultureInfo.InvariantCulture));
            }
            return settings;
        }

        //-----------------------------------------------------------------------------------
        public override string ToString() => $"{nameof(BindAddress)}={BindAddress}; {nameof(Port)}={Port}; {nameof(CameraPort)}={CameraPort}; {nameof(CameraReplyPort)}={CameraReplyPort};";
    }
}
