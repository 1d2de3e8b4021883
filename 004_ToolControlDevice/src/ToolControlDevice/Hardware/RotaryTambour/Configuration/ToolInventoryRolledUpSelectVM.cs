/*
 * Lets the user pick one tool from a list grouped by master tool, then narrows the choice to a
 * single ToolDisplay. A group that needs unique resolution goes through a unique-tool picker, and
 * any other group goes through a yes/no confirmation overlay. The chosen tool, or null on cancel
 * or empty selection, is handed to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration;

public class ToolInventoryRolledUpSelectVM : AbstractToolDisplayRollupSelectVM<ToolDisplayRollupSelectCallback>
{
    private readonly Action<ToolDisplay> mCallback;

    public ToolInventoryRolledUpSelectVM(string userInstructions, List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo,
        Action<ToolDisplay> callback, int inactivityTimeoutSeconds) : base(userInstructions, toolDisplays, deviceInfo, inactivityTimeoutSeconds)
    {
        mCallback = callback;
    }

    protected override List<ToolDisplayRollupSelectCallback> BuildOptions(List<ToolDisplay> toolDisplays)
    {
        // One option per master tool Id; for example, three displays sharing an Id become one
        // option labelled "Unassigned Qty: 3".
        return toolDisplays.GroupBy(td => td.MasterTool.Id)
            .Select(g => new ToolDisplayRollupSelectCallback(g.ToList(), mDeviceInfo, SelectCallback,
                $"Unassigned Qty: {g.Count()}")).ToList();
    }

    private void SelectCallback(ToolDisplayRollup selectedItem)
    {
        if (selectedItem != null)
        {
            if (ToolDisplay.SetNeedsUniqueResolution(selectedItem.ToolDisplays))
            {
                new UniqueToolSelectVM("Select specific tool from list", mDeviceInfo, selectedItem,
                    x =>
                    {
                        if (x != null)
                        {
                            // A null pick from the unique picker leaves this view open and calls
                            // nothing.
                            OnFinished();
                            mCallback?.Invoke(x);
                        }
                    })
                    .Launch();
            }
            else
            {
                new ToolChoiceConfirmVM("Confirm selected tool", Info, selectedItem, x =>
                {
                    if (x)
                    {
                        OnFinished();
                        // Without unique resolution, the first display of the group stands for all
                        // of it.
                        mCallback?.Invoke(selectedItem?.ToolDisplays.First());
                    }
                }).Launch();
            }
        }
        else
        {
            OnFinished();
            mCallback?.Invoke(null);
        }
    }

    protected override void CancelCommandExecute()
    {
        base.CancelCommandExecute();
        // Cancel reports null, just as an empty selection does.
        mCallback?.Invoke(null);
    }
}
