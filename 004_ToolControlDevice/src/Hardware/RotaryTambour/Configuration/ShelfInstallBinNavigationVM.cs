/*
 * Runs shelf installation on a rotary tambour one column at a time. After a column is fetched, it
 * lights the LEDs of that column's installed shelves and, in auto advance mode, opens the shelf
 * install screen or skips ahead. Auto advance is turned on through user option 1. Three flags
 * carry the mode between fetch completion, the install screen's finish callback and the skip-empty
 * prompt. Cancelling the install screen or finishing the last column clears them all.
 */
using GuiShared.ViewModels;
using System.Collections.Generic;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
  public class ShelfInstallBinNavigationVM : BinNavigationVM
  {
    /// <summary>
    /// Set from the constructor or by confirming user option 1; while true, each completed install
    /// moves on to the next column.
    /// </summary>
    private bool mIsAutoAdvanceMode;
    private bool mSkipEmptyColumnsMode;
    /// <summary>
    /// True once the skip-empty prompt has been answered, so later empty columns reuse that answer
    /// instead of asking again.
    /// </summary>
    private bool mSkipEmptyColumnsModeIsAnswered;

    public ShelfInstallBinNavigationVM(
      IDeviceInfo deviceInfo,
      List<ColumnDisplay> columnDisplays = null,
      string userInstructions = "*TO DO",
      bool isAutoAdvanceMode = false)
      : base(deviceInfo, null, columnDisplays, null, null, userInstructions)
    {
      this.mIsAutoAdvanceMode = isAutoAdvanceMode;
    }

    /// <summary>
    /// Selecting a single bin has no effect here, because work is done per column.
    /// </summary>
    protected override void BinSelectedAction(BinDisplay selectedBin)
    {
    }

    protected override void ColumnFetchCompletedAction()
    {
      List<int> ledAddressesForInstalledShelves = this.SelectedColumnDisplay.GetLedAddressesForInstalledShelves();
      this.mHardware.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, ledAddressesForInstalledShelves));
      if (!this.mIsAutoAdvanceMode)
        return;
      // An empty column is skipped, or opened anyway if the user declined skipping, or triggers
      // the prompt when no answer exists yet.
      if (ledAddressesForInstalledShelves.Count == 0)
      {
        if (this.mSkipEmptyColumnsMode)
        {
          this.AutoAdvanceToNextNonEmptyColumn();
        }
        else
        {
          if (this.mSkipEmptyColumnsModeIsAnswered)
            this.CustomCommand.Execute(null);
          else
            this.PromptUserToSkipEmptyColumns();
        }
      }
      else
        this.CustomCommand.Execute(null);
    }

    public override string CustomActionButtonText => "*Open door for shelf install";

    protected override bool CustomCommandCanExecute() => this.EnableFetchForSelectedColumn;

    protected override void CustomCommandExecute()
    {
      // The finish callback picks the next step: a cancel leaves auto advance entirely and unticks
      // option 1, and any other finish advances only while auto advance is on.
      new ShelfInstallVM(this.SelectedColumnDisplay.StackAddress, this.SelectedColumnDisplay.ColumnAddress, "*Install shelves\nColumn " + WcfCompartment.FormatTambourColumnLikeSticker(this.SelectedColumnDisplay.StackAddress, this.SelectedColumnDisplay.ColumnAddress), this.mDeviceInfo, this.ColumnDisplays, finishType =>
      {
        if (finishType.IsCancelled())
        {
          this.mIsAutoAdvanceMode = false;
          this.mSkipEmptyColumnsMode = false;
          this.mSkipEmptyColumnsModeIsAnswered = false;
          this.UserOption1IsEnabled = false;
          this.OnPropertyChanged("ShowMoveToSelectedOption");
        }
        else
        {
          if (!this.mIsAutoAdvanceMode)
            return;
          this.ExecuteAutoAdvanceToNextColumn();
        }
      }).Launch();
    }

    private void ExecuteAutoAdvanceToNextColumn()
    {
      // On the last column there is nowhere to advance, so a Finished overlay resets the modes and
      // runs the finish command.
      if (this.mSelectedColumnDisplayIndex == this.ColumnDisplays.Count - 1)
        new MessageOverlayVM(GUIStrings.Finished, this.mDeviceInfo, () =>
        {
          this.mIsAutoAdvanceMode = false;
          this.mSkipEmptyColumnsMode = false;
          this.mSkipEmptyColumnsModeIsAnswered = false;
          this.FinishCommand.Execute(null);
        }, 0, true, false).Launch();
      else
        this.NextColumnCommand.Execute(null);
    }

    public override bool SupportsCommands => false;

    public override bool ShowUserOption1 => true;

    protected override void OnUserOption1Changed()
    {
      // Unticking the option does nothing here; auto advance is switched off only by a cancel or
      // by finishing.
      if (!this.UserOption1IsEnabled)
        return;
      new MessageOverlayVM("Auto advance mode will move to the next column and open the door as soon as you complete shelf install and close the door.\nPress cancel on the shelf install screen to exit auto advance mode.", this.mDeviceInfo, () =>
      {
        this.mIsAutoAdvanceMode = true;
        this.OnPropertyChanged("ShowMoveToSelectedOption");
        List<int> ledAddressesForInstalledShelves = this.SelectedColumnDisplay.GetLedAddressesForInstalledShelves();
        this.mHardware.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, ledAddressesForInstalledShelves));
        // An empty starting column always prompts here, even if an earlier answer was recorded.
        if (ledAddressesForInstalledShelves.Count > 0)
          this.CustomCommand.Execute(null);
        else
          this.PromptUserToSkipEmptyColumns();
      }, 0, false, true).Launch();
    }

    private void PromptUserToSkipEmptyColumns()
    {
      new DialogOverlayVM("*There are no shelves defined for this column.  Would you like to auto skip all empty columns?", this.mDeviceInfo, r =>
      {
        // A "no" answer is recorded too, so later empty columns open the door without asking
        // again.
        this.mSkipEmptyColumnsModeIsAnswered = true;
        this.mSkipEmptyColumnsMode = r;
        if (this.mSkipEmptyColumnsMode)
          this.AutoAdvanceToNextNonEmptyColumn();
        else
          this.CustomCommand.Execute(null);
      }, 0, false, 28.0).Launch();
    }

    private void AutoAdvanceToNextNonEmptyColumn()
    {
      bool columnIsEmpty = true;
      // Steps the index past empty columns that follow it. Example: index 2 of 8 columns, with
      // columns 3 and 4 empty and 5 holding shelves, ends at index 4. If every remaining column is
      // empty, the index stops at the last column and the Finished overlay follows.
      while (columnIsEmpty && this.mSelectedColumnDisplayIndex < this.ColumnDisplays.Count - 1)
      {
        columnIsEmpty = this.ColumnDisplays[this.mSelectedColumnDisplayIndex + 1].GetLedAddressesForInstalledShelves().Count == 0;
        if (columnIsEmpty)
          ++this.mSelectedColumnDisplayIndex;
      }
      this.ExecuteAutoAdvanceToNextColumn();
    }

    public override string UserOption1DisplayText => "Enable auto advance mode";

    public override bool ShowLedOption => false;

    public override bool ShowMoveToSelectedOption => false;

    protected override void CancelCommandExecute()
    {
      // With the door open, the cancel waits for the door to close before the base cancel runs.
      // Otherwise the LEDs are switched off first.
      if (this.mDoorMonitor?.DoorIsOpen == true)
      {
        new DoorTransaction(this.mDeviceInfo, this.mDeviceInfo.HardwareLayer?.HardwareInterface as RotaryTambourHardware, result => base.CancelCommandExecute(), "*Please close door to continue").Start();
      }
      else
      {
        this.mHardware?.RotaryControlInterface?.SendCommandToDevice(new LedsOffCommand(null));
        base.CancelCommandExecute();
      }
    }
  }
}
