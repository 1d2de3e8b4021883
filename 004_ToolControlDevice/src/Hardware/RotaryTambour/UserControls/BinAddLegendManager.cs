/*
 * Builds the four-entry legend shown while bins are being added, and hides each entry when the
 * column being shown contains no bin of the matching kind. The legend items are created once and
 * kept in fields, so each call to UpdateLegendForColumn only flips their IsHidden flags and never
 * rebuilds the Legend list.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.Compartments;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
public class BinAddLegendManager : AbstractLegendManager
{
    private readonly LegendItem mFreeSpaceLegendItem;
    private readonly LegendItem mExistingBinsLegendItem;
    private readonly LegendItem mNewBinsLegendItem;
    private readonly LegendItem mReservedLegendItem;

    public BinAddLegendManager()
    {
        mFreeSpaceLegendItem = new LegendItem(FreeSpaceBrush, "Free space", true);
        mExistingBinsLegendItem = new LegendItem(InventorySpaceBrush, "Existing bins", true);
        mNewBinsLegendItem = new LegendItem(NewOrSelectedBrush, "New bins", true);
        mReservedLegendItem = new LegendItem(ReservedSpaceBrush, "Reserved", true);
        Legend = new List<LegendItem>() { mFreeSpaceLegendItem, mExistingBinsLegendItem, mNewBinsLegendItem, mReservedLegendItem };
    }

    /// <summary>
    /// Each entry is shown only when at least one bin in the list matches it, so an empty list
    /// hides all four entries. "Existing bins" is the catch-all for every bin type other than
    /// Reserved, FreeSpace and New.
    /// </summary>
    public override void UpdateLegendForColumn(List<BinDisplay> bins)
    {
        mReservedLegendItem.IsHidden = !bins.Any(b => b.BinType == RotaryTambourBinTypes.Reserved);
        mFreeSpaceLegendItem.IsHidden = !bins.Any(b => b.BinType == RotaryTambourBinTypes.FreeSpace);
        mNewBinsLegendItem.IsHidden = !bins.Any(b => b.BinType == RotaryTambourBinTypes.New);
        mExistingBinsLegendItem.IsHidden = !bins.Any(b => b.BinType != RotaryTambourBinTypes.Reserved
            && b.BinType != RotaryTambourBinTypes.FreeSpace
            && b.BinType != RotaryTambourBinTypes.New);
    }
}
}
