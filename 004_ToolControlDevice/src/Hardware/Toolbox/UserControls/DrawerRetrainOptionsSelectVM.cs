/*
 * Overlay that asks which parts of one drawer's retraining to run and reports the choice as
 * DrawerRetrainModes flags, with the drawer number, through the callback. A drawer lacking a
 * stored record with both valid camera and valid signature training can only be fully retrained.
 * The options cascade: full training turns on the other three, and training present turns on the
 * image update.
 */
namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
	using System;
	using GuiShared;
	using ToolControl.Database;
	using ToolControl.Database.Update;
	using ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTraining;
	using ToolControlGUI.Shared;
	using ToolControlSystem.Enums;
	using GuiShared.ViewModels;
	using ToolControlDevice.OverlayControls;

	public class DrawerRetrainOptionsSelectVM : AbstractStandardDeviceOverlayVM
	{
		public DrawerRetrainOptionsSelectVM(int drawerNumber, IDeviceInfo info, Action<DrawerRetrainSelectorMenuVM.DrawerRetrainModes, int> callback)
			: base(string.Format("{0} ({1})", ToolControlSystem.LocalizedText.GUIStrings.SelectDrawerTrainingOptions, drawerNumber), info)
		{
			mCallback = callback;
			mDrawerNumber = drawerNumber;

			using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				connection.Open();
				var dataDbInterface = new DrawerDataDb(connection);
				var data = dataDbInterface.GetByDrawerNumber(drawerNumber);
				// Partial options need an existing record with both kinds of training valid; a
				// missing record forces full training.
				if (data != null && data.ValidCameraTraining && data.ValidSignatureTraining)
				{
					OnlyFullTrainingSupported = false;
				}
				else
				{
					OnlyFullTrainingSupported = true;
					// Going through the setter also ticks the other three options.
					FullTraining = true;
				}
			}
		}

		public bool OnlyFullTrainingSupported { get; }

		public bool FullTraining
		{
			get => mFullTraining;
			set
			{
				mFullTraining = value;
				// Only true cascades; clearing full training leaves the other options as they
				// were.
				if (value)
				{
					TrainAbsent = true;
					TrainPresent = true;
					UpdateTrainingImage = true;
				}

				OnPropertyChanged("FullTraining");
			}
		}

		public bool TrainAbsent
		{
			get => mTrainAbsent;
			set
			{
				mTrainAbsent = value;
				OnPropertyChanged("TrainAbsent");
			}
		}

		public bool TrainPresent
		{
			get => mTrainPresent;
			set
			{
				mTrainPresent = value;
				if (value)
				{
					UpdateTrainingImage = true;
				}
				OnPropertyChanged("TrainPresent");
			}
		}

		public bool UpdateTrainingImage
		{
			get => mUpdateTrainingImage;
			set
			{
				mUpdateTrainingImage = value;
				OnPropertyChanged("UpdateTrainingImage");
			}
		}

		protected override bool FinishCommandCanExecute()
		{
			// At least one option must be ticked before finishing is allowed.
			return FullTraining || TrainAbsent || TrainPresent || UpdateTrainingImage;
		}

		protected override void CancelCommandExecute()
		{
			base.CancelCommandExecute();
			// Cancel still reports to the caller, with None.
			mCallback?.Invoke(DrawerRetrainSelectorMenuVM.DrawerRetrainModes.None, mDrawerNumber);
		}

		protected override void FinishCommandExecute()
		{
			var selectedMode = DrawerRetrainSelectorMenuVM.DrawerRetrainModes.None;
			// Full training sends only Cameras, even though its setter ticked the other options.
			// Otherwise the flags combine, so absent plus image update gives 2 | 8 = 10.
			if (FullTraining)
			{
				selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Cameras;
			}
			else
			{
				if (TrainAbsent)
				{
					selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Absent;
				}

				if (TrainPresent)
				{
					selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Present;
				}

				if (UpdateTrainingImage)
				{
					selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.TrainingImage;
				}
			}

			base.FinishCommandExecute();
			mCallback?.Invoke(selectedMode, mDrawerNumber);
		}

		private readonly Action<DrawerRetrainSelectorMenuVM.DrawerRetrainModes, int> mCallback;
		private readonly int mDrawerNumber;
		private bool mFullTraining;
		private bool mTrainAbsent;
		private bool mTrainPresent;
		private bool mUpdateTrainingImage;
	}
}
