/*
 * Base class for the column legends: subclasses fill Legend in their constructors and toggle entry
 * visibility in UpdateLegendForColumn. It also holds the shared static brushes, which are used
 * both for legend swatches and by ColumnDisplay as bin backgrounds. Each brush is created on first
 * access and then frozen, so every caller gets the same read-only instance. In WPF a frozen brush
 * cannot be changed and can be used from threads other than the one that created it.
 */
using System.Collections.Generic;
using System.Windows.Media;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.Compartments;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
public abstract class AbstractLegendManager
{
    private static Brush mFreeSpaceBrush;
    private static Brush mNewOrSelectedBrush;
    private static Brush mInventorySpaceBrush;
    private static Brush mReservedSpaceBrush;
    private static Brush mInstalledMiddleDividerBrush;
    private static Brush mRemovedMiddleDividerBrush;

    protected AbstractLegendManager()
    {
    }

    /// <summary>
    /// Set by the derived constructor, and never replaced afterwards by either shown subclass, so a
    /// binding to this list keeps seeing the same LegendItem objects while UpdateLegendForColumn
    /// changes their IsHidden flags.
    /// </summary>
    public List<LegendItem> Legend { get; protected set; }

    public static Brush FreeSpaceBrush
    {
        get
        {
            if (mFreeSpaceBrush == null)
            {
                // Freeze must come after construction and before the brush is stored, so no caller
                // ever gets a brush that can still be changed.
                mFreeSpaceBrush = new SolidColorBrush(Colors.DarkGray);
                mFreeSpaceBrush.Freeze();
            }
            return mFreeSpaceBrush;
        }
    }

    public static Brush NewOrSelectedBrush
    {
        get
        {
            if (mNewOrSelectedBrush == null)
            {
                mNewOrSelectedBrush = new SolidColorBrush(Colors.Yellow);
                mNewOrSelectedBrush.Freeze();
            }
            return mNewOrSelectedBrush;
        }
    }

    public static Brush InventorySpaceBrush
    {
        get
        {
            if (mInventorySpaceBrush == null)
            {
                mInventorySpaceBrush = new SolidColorBrush(Colors.LightGreen);
                mInventorySpaceBrush.Freeze();
            }
            return mInventorySpaceBrush;
        }
    }

    public static Brush ReservedSpaceBrush
    {
        get
        {
            if (mReservedSpaceBrush == null)
            {
                mReservedSpaceBrush = new SolidColorBrush(Colors.Black);
                mReservedSpaceBrush.Freeze();
            }
            return mReservedSpaceBrush;
        }
    }

    public static Brush InstalledMiddleDividerBrush
    {
        get
        {
            if (mInstalledMiddleDividerBrush == null)
            {
                mInstalledMiddleDividerBrush = new SolidColorBrush(Color.FromRgb(221, 204, 119));
                mInstalledMiddleDividerBrush.Freeze();
            }
            return mInstalledMiddleDividerBrush;
        }
    }

    public static Brush RemovedMiddleDividerBrush
    {
        get
        {
            if (mRemovedMiddleDividerBrush == null)
            {
                mRemovedMiddleDividerBrush = new SolidColorBrush(Color.FromRgb(99, 202, 184));
                mRemovedMiddleDividerBrush.Freeze();
            }
            return mRemovedMiddleDividerBrush;
        }
    }

    /// <summary>
    /// Receives the bins of one column. Implementations decide visibility only from BinType or
    /// BinSize.
    /// </summary>
    public abstract void UpdateLegendForColumn(List<BinDisplay> bins);
}
}
