/*
 * View model for managing the stored wireless network profiles. To read them, it runs elevated
 * netsh to export every profile as XML into a working directory, loads each file as a dynamic
 * object and keeps those that have WLANProfile.name. Deleting asks for confirmation, runs netsh to
 * delete the selected profile by name, then reads the list again. The exported files are cleared
 * before each export and again when the overlay finishes.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using Newtonsoft.Json;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ITNetworking
{
	public class WirelessNetworkVM : AbstractStandardDeviceOverlayVM
	{
		/// <summary>
		/// Working directory for the XML files that netsh exports.
		/// </summary>
		private readonly FileTypesLocator mLocator = new FileTypesLocator(FileTypes.DeviceStates | FileTypes.DeviceConfigurations);
		private object mSelectedProfile;
		private const string FILE_FILTER = "*.xml";

		public object SelectedProfile
		{
			get => mSelectedProfile;
			set
			{
				mSelectedProfile = value;
				OnPropertyChanged(nameof(SelectedProfile));
				// Refreshes the commands' CanExecute so DeleteCommand turns on and off with the
				// selection.
				ThreadHelper.RefreshCommandCanExecute();
			}
		}

		public ObservableCollectionRange<object> WirelessProfiles { get; } =
			new ObservableCollectionRange<object>();

		public ICommand NewCommand { get; }
		public ICommand RefreshCommand { get; }
		public ICommand DeleteCommand { get; }

		public WirelessNetworkVM(IDisplayManagerInfo info) : base(GUIStrings.WirelessNetworkProfiles, info)
		{
			NewCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DQ649XV4I7NYIVSDT0BASD7I5CN78JO81OR56HL89P)
			{
				ExecuteDelegate = x => LaunchNetworkAndSharingCenter(),
				CanExecuteDelegate = x => true
			};

			RefreshCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CPLU3EGET4KLSA79S6J7Z98EX975Y7YFS80Q98X4K8)
			{
				ExecuteDelegate = x => ReadProfiles(),
				CanExecuteDelegate = x => true
			};

			DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HN8C84O5SB22UMMCFOANVN53LK0LX6DL3LBO60H1B)
			{
				ExecuteDelegate = x => DeleteSelectedProfile(),
				CanExecuteDelegate = x => SelectedProfile != null
			};

			// Profiles are loaded as soon as the overlay is built.
			ReadProfiles();
		}

		private void LaunchNetworkAndSharingCenter()
		{
			OperatingSystemProcessHelper.LaunchElevatedProcess("control", "/name Microsoft.NetworkAndSharingCenter");
			// The overlay closes once the system networking panel has been launched.
			OnFinished();
		}

		private void ExportProfiles()
		{
			mLocator.CreateDirectoryIfDoesNotExist();
			// Old XML files are deleted first so that profiles removed since the last export do
			// not show up again.
			DeleteProfileFiles();

			string fullPath = System.IO.Path.GetFullPath(mLocator.Directory);
			ProcessStartInfo process = OperatingSystemProcessHelper.CreateElevatedProcessStartInfo(
				"netsh",
				"wlan export profile folder=\"" + fullPath + "\"",
				ProcessWindowStyle.Hidden);
			OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(ConditionLocations.QARN7DP6XV440HWN6by7Z03CTIT9UVYGY9R8HVDZRRN, () => Process.Start(process));
		}

		private void ReadProfiles()
		{
			ExportProfiles();

			// The whole list is replaced in one call; files that fail validation are left out.
			WirelessProfiles.ClearAndAddRange(
				Directory.GetFiles(mLocator.Directory, FILE_FILTER)
					.Select(f => DeserializeProfileFromFile(f))
					.Where(p => IsValidProfile(p))
					.ToList());
		}

		private dynamic DeserializeProfileFromFile(string path)
		{
			using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				using (XmlReader subReader = XmlReaderSafe.GetReader(fileStream))
				{
					XDocument xml = XDocument.Load(subReader);
					// SerializeXNode turns the root element into a top-level property, so a
					// profile file's WLANProfile root becomes candidate.WLANProfile.
					string json = JsonConvert.SerializeXNode(xml);
					return JsonConvert.DeserializeObject<ExpandoObject>(json);
				}
			}
		}

		private bool IsValidProfile(dynamic candidate)
		{
			try
			{
				// Reading a member that the ExpandoObject lacks throws RuntimeBinderException;
				// that is the test for a usable profile.
				var validationAccess = candidate.WLANProfile.name;
				return true;
			}
			catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
			{
				// Invalid files are logged and left out, and reading the list goes on.
				Log.Write(e);
				return false;
			}
		}

		private void DeleteSelectedProfile()
		{
			var vm = new DialogOverlayVM(GUIStrings.AreYouSureDeleteSelectedItem, Info, Info.ErrorHandlerFactory.Get<bool>(answer =>
			{
				if (answer)
				{
					// A null name becomes an empty string so the quote check below does not fail
					// on null.
					string profileName = Convert.ToString(((dynamic)SelectedProfile).WLANProfile.name) ?? string.Empty;
					// The name goes inside double quotes on the netsh command line, so a name that
					// contains a quote is not deleted at all.
					if (!profileName.Contains("\""))
					{
						var process = OperatingSystemProcessHelper.CreateElevatedProcessStartInfo(
							"netsh",
							string.Format("wlan delete profile \"{0}\"", profileName),
							ProcessWindowStyle.Hidden);
						OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(ConditionLocations.VI8SYE63WJYZKKK4MGAG365L892SXABQ0LGO67YD6, () => Process.Start(process));
					}

					// Runs after any "yes" answer, whether or not netsh was started, so the list
					// is rebuilt from a new export.
					ReadProfiles();
				}
			}, ConditionLocations.VI8SYE63WJYZKKK4MGAG365L892SXABQ0LGO67YD6));

			vm.Launch();
		}

		private void DeleteProfileFiles()
		{
			mLocator.DeleteFilesInDirectory(FILE_FILTER);
		}

		protected override void OnFinished()
		{
			// Removes the exported XML files when the overlay closes, so they do not stay in the
			// working directory.
			DeleteProfileFiles();
			base.OnFinished();
		}
	}
}
