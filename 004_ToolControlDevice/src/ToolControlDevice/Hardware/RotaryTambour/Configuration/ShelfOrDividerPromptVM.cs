/*
 * An overlay view model that asks the user whether a rotary tambour column should be set up with
 * middle dividers or with shelves, and reports the answer through a callback. The constructor
 * checks the sizes of the target column's bins to pick the instruction text and decide whether to
 * show the column image. Either command stores the choice and finishes the overlay, and OnFinished
 * then passes that choice on; if the overlay finishes without a command, the callback gets null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GuiShared;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration;

public class ShelfOrDividerPromptVM : AbstractStandardDeviceOverlayVM, IColumnDisplayIndicatorBinding
{
    private readonly Action<bool?> mCallback;
    /// <summary>
    /// Null until a command runs; true means dividers were chosen, false means shelves.
    /// </summary>
    private bool? mUserSelectedDividerInstallMode = null;

    public ShelfOrDividerPromptVM(IDisplayManagerInfo info, ColumnDisplay targetColumn, List<LegendItem> legend, Brush panelRemovedBrush,
                                  Brush panelInstalledBrush, Action<bool?> callback)
        : base("*Select an option:", info)
    {
        SelectedColumnDisplay = targetColumn;
        Legend = legend;
        mCallback = callback;
        // Any Small bin counts toward the first flag and any other size toward the second, so bins
        // Small, Small, Large set both and lead to the mixed-column message.
        var hasP2Bins = SelectedColumnDisplay.Bins.Any(b => b.BinSize == RotaryTambourBinSizes.Small);
        var hasP3Bins = SelectedColumnDisplay.Bins.Any(b => b.BinSize != RotaryTambourBinSizes.Small);

        PanelInstalledBrush = panelInstalledBrush;
        PanelRemovedBrush = panelRemovedBrush;

        // A column with no bins sets neither flag and falls through to the install-all-dividers
        // branch.
        if (hasP2Bins)
        {
            if (hasP3Bins)
            {
                DetailString = "There is a mix of large and extra large bins.  Middle column dividers should be installed or removed according to " +
                    "the image.";
                ShowColumnDisplay = true;
            }
            else
            {
                DetailString = "*No extra large bins are configured.  All middle column dividers should be removed.";
                ShowColumnDisplay = false;
            }
        }
        else
        {
            DetailString = "*No extra large bins are configured.  All middle column dividers should be installed.";
            ShowColumnDisplay = false;
        }

        DividerInstallModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RtPeripheralsCodeHandler1, HandlerType.Code)
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x =>
            {
                mUserSelectedDividerInstallMode = true;
                // The choice is stored before finishing because OnFinished reads it.
                FinishCommandExecute();
            }
        };

        ShelfInstallModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RtPeripheralsCodeHandler2, HandlerType.Code)
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x =>
            {
                mUserSelectedDividerInstallMode = false;
                FinishCommandExecute();
            }
        };
    }

    public Brush PanelRemovedBrush { get; }

    public Brush PanelInstalledBrush { get; }

    public ICommand DividerInstallModeCommand { get; }

    public ICommand ShelfInstallModeCommand { get; }

    protected override void OnFinished()
    {
        base.OnFinished();
        // Runs after the base finishing logic, and a null callback is simply skipped.
        mCallback?.Invoke(mUserSelectedDividerInstallMode);
    }

    public string DetailString { get; }

    public bool ShowColumnDisplay { get; }

    public List<LegendItem> Legend { get; }

    public ColumnDisplay SelectedColumnDisplay { get; }

    public BinDisplay SelectedBin { get; set; }
}
