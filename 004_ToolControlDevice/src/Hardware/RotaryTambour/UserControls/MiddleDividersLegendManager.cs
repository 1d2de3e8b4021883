/*
 * Builds a two-entry legend for middle-divider work and shows or hides each entry per column,
 * depending on whether that column holds XL bins, non-XL bins or both.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.Compartments;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
public class MiddleDividersLegendManager : AbstractLegendManager
{
    private readonly LegendItem mInstallMiddleDividerLegendItem;
    private readonly LegendItem mRemoveMiddleDividerLegendItem;

    public MiddleDividersLegendManager()
    {
        mInstallMiddleDividerLegendItem = new LegendItem(InstalledMiddleDividerBrush, "*Install divider", true);
        mRemoveMiddleDividerLegendItem = new LegendItem(RemovedMiddleDividerBrush, "*Remove divider", true);
        Legend = new List<LegendItem>() { mInstallMiddleDividerLegendItem, mRemoveMiddleDividerLegendItem };
    }

    /// <summary>
    /// A column with both XL and smaller bins shows both entries, and an empty list hides both.
    /// </summary>
    public override void UpdateLegendForColumn(List<BinDisplay> bins)
    {
        mInstallMiddleDividerLegendItem.IsHidden = !bins.Any(b => b.BinSize != RotaryTambourBinSizes.Xl);
        mRemoveMiddleDividerLegendItem.IsHidden = !bins.Any(b => b.BinSize == RotaryTambourBinSizes.Xl);
    }
}
}
