/*
 * Models one rotary tambour column as an ordered set of BinDisplay rows and builds the full list
 * of columns for the device. Compartments are loaded from the database, or passed in, and turned
 * into bins with their assigned tools. Gaps are filled with free-space bins, and valid columns
 * that have no compartments are added, so every column appears. The list is then sorted into the
 * fixed display order defined by ColumnOrderList through CompareTo. Further helpers build special
 * columns for middle-divider work and for XL space that is free in both a front and a back column,
 * and work out the LED addresses of shelf edges.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Media;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Validators;
using ToolControlGUI.Tools.Compartments;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
public class ColumnDisplay : Common.NotifyPropertyChangedBase, IComparable
{
    /// <summary>
    /// Display order used by CompareTo. A column's position in this list is its sort key, and stack
    /// 0 columns are placed between the blocks of stacks 1 to 3.
    /// </summary>
    private static readonly List<(int StackAddress, int ColumnAddress)> ColumnOrderList = new List<(int StackAddress, int ColumnAddress)>()
    {
        (0, 3), (0, 15),
        (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (1, 6), (1, 7), (1, 8),
        (0, 10), (0, 1), (0, 11),
        (2, 1), (2, 2), (2, 3), (2, 4), (2, 5), (2, 6), (2, 7), (2, 8),
        (0, 12), (0, 2), (0, 13),
        (3, 1), (3, 2), (3, 3), (3, 4), (3, 5), (3, 6), (3, 7), (3, 8),
        (0, 14)
    };

    public ObservableCollection<BinDisplay> Bins { get; set; }
    public string DisplayName { get; }
    public int StackAddress { get; }
    public int ColumnAddress { get; }

    public ColumnDisplay(int stackAddress, int columnAddress, IEnumerable<BinDisplay> bins)
    {
        StackAddress = stackAddress;
        ColumnAddress = columnAddress;
        Bins = new ObservableCollection<BinDisplay>(bins);
        DisplayName = "Column " + WcfCompartment.FormatTambourColumnLikeSticker(stackAddress, columnAddress);
    }

    /// <summary>
    /// Each bin that needs a shelf gives up to two addresses, each computed as height times two
    /// minus one. For example, ShelfHeight 5 and BinHeight 3 give bottom 5*2-1=9 and top
    /// (5+3)*2-1=15. A bin at ShelfHeight 0 gives no bottom address, and one whose top doubled
    /// reaches 120 or more gives no top address.
    /// </summary>
    public List<int> GetLedAddressesForInstalledShelves()
    {
        List<BinDisplay> binsWithShelves = Bins.Where(b => b.ShelfShouldBeInstalledForBin()).ToList();
        List<int> ledAddresses = new List<int>();
        foreach (BinDisplay bin in binsWithShelves)
        {
            int bottomAddress = bin.ShelfHeight * 2;
            if (bottomAddress != 0)
            {
                bottomAddress--;
                ledAddresses.Add(bottomAddress);
            }
            int topAddress = (bin.ShelfHeight + bin.BinHeight) * 2;
            if (topAddress < 120)
            {
                ledAddresses.Add(topAddress - 1);
            }
        }
        return ledAddresses;
    }

    public static List<ColumnDisplay> RotaryTambourDisplayBuilder(IDisplayManagerBase info, List<ToolDisplay> assignedTools = null)
    {
        List<WcfCompartment> compartments;
        using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
        {
            connection.Open();
            // Flex hub compartment numbers are removed here, so only rotary tambour compartments
            // reach the builder below.
            compartments = new WcfCompartmentGetter(connection, null, null).GetAll()
                .Where(c => !WcfCompartment.IsCompartmentNumberFlexHub(c.CompartmentNumber))
                .ToList();
        }
        return RotaryTambourDisplayBuilder(compartments, assignedTools);
    }

    /// <summary>
    /// Every compartment becomes a bin, with the first tool whose compartment number matches, or
    /// null when none matches or assignedTools is null. Bins are grouped per column and their gaps
    /// filled with FreeSpace.
    /// </summary>
    public static List<ColumnDisplay> RotaryTambourDisplayBuilder(List<WcfCompartment> assignedWcfCompartments, List<ToolDisplay> assignedTools)
    {
        List<ColumnDisplay> columns = new List<ColumnDisplay>();
        List<BinDisplay> bins = assignedWcfCompartments.Select(awc => new BinDisplay(
            awc.CompartmentNumber,
            assignedTools?.FirstOrDefault(at => at.CompartmentInfo?.CompartmentNumber == awc.CompartmentNumber))).ToList();
        BinDisplay.AddReservedAndXlBackHalfBinsToList(bins);

        foreach (IGrouping<(int StackAddress, int ColumnAddress), BinDisplay> group in bins.GroupBy(bd => (bd.StackAddress, bd.ColumnAddress)))
        {
            IEnumerable<BinDisplay> filledBins = FillInBinGaps(group, group.Key.StackAddress, group.Key.ColumnAddress, RotaryTambourBinTypes.FreeSpace,
                BinDisplay.GetBinSize(group.Key.StackAddress, group.Key.ColumnAddress, false), null);
            columns.Add(new ColumnDisplay(group.Key.StackAddress, group.Key.ColumnAddress, filledBins));
        }

        foreach (int stackAddress in WcfCompartmentValidator.GetValidStackAddressesForRotaryTambour())
        {
            foreach (int columnAddress in WcfCompartmentValidator.GetValidColumnsForRotaryTambourStackAddress(stackAddress))
            {
                if (!columns.Any(cd => cd.StackAddress == stackAddress && cd.ColumnAddress == columnAddress))
                {
                    // A valid column with no compartments still gets shown, as a single BinDisplay
                    // built from its address alone.
                    columns.Add(new ColumnDisplay(stackAddress, columnAddress, new List<BinDisplay>() { new BinDisplay(stackAddress, columnAddress) }));
                }
            }
        }

        // Sorting uses CompareTo, so columns missing from ColumnOrderList get index -1 and come
        // first.
        return columns.OrderBy(cd => cd).ToList();
    }

    /// <summary>
    /// Walks the bins from the bottom up and adds a fillType bin for each gap below a bin, plus one
    /// from the last bin's top up to 60. For example, bins at 0–10 and 20–30 give gaps 10–20 and
    /// 30–60. The result comes out highest first, which puts the top of the column first.
    /// </summary>
    private static IEnumerable<BinDisplay> FillInBinGaps(IEnumerable<BinDisplay> bins, int stackAddress, int columnAddress, RotaryTambourBinTypes fillType, RotaryTambourBinSizes binSize, Brush backgroundBrush = null)
    {
        List<BinDisplay> orderedBins = bins.OrderBy(bdg => bdg.ShelfHeight).ToList();
        int nextFreeHeight = 0;
        List<BinDisplay> gapBins = new List<BinDisplay>();
        foreach (BinDisplay bin in orderedBins)
        {
            if (nextFreeHeight < bin.ShelfHeight)
            {
                gapBins.Add(new BinDisplay(stackAddress, columnAddress, nextFreeHeight, bin.ShelfHeight - nextFreeHeight, fillType, binSize) { BackgroundBrush = backgroundBrush });
            }
            nextFreeHeight = bin.BinHeight + bin.ShelfHeight;
        }
        if (nextFreeHeight < 60)
        {
            gapBins.Add(new BinDisplay(stackAddress, columnAddress, nextFreeHeight, 60 - nextFreeHeight, fillType, binSize) { BackgroundBrush = backgroundBrush });
        }
        orderedBins.AddRange(gapBins);
        return orderedBins.OrderByDescending(ob => ob.ShelfHeight);
    }

    /// <summary>
    /// Splits the column into ten equal bins of height 6, starting at heights 0, 6, …, 54, ignoring
    /// any real compartments.
    /// </summary>
    public static ColumnDisplay ConstructMiddleDividerColumnDisplay(int stackAddress, int columnAddress)
    {
        List<BinDisplay> bins = new List<BinDisplay>();
        int binHeight = 6;
        for (int shelfHeight = 0; shelfHeight < 60; shelfHeight += binHeight)
        {
            bins.Add(new BinDisplay(stackAddress, columnAddress, shelfHeight, binHeight, false));
        }
        return new ColumnDisplay(stackAddress, columnAddress, bins);
    }

    /// <summary>
    /// XL space exists only where free space in the front column overlaps free space in the back
    /// column. For example, front free 10–20 and back free 15–30 give bottom 15 and height
    /// min(20,30)-15=5. Overlaps smaller than 2 are dropped, and everything else is filled as
    /// Inventory with the inventory brush. The result takes the front column's address.
    /// </summary>
    public static ColumnDisplay ConstructAvailableXlSpaceColumnDisplay(ColumnDisplay frontColumn, ColumnDisplay backColumn)
    {
        List<BinDisplay> frontBins = frontColumn.Bins.ToList();
        List<BinDisplay> backBins = backColumn.Bins.ToList();
        List<BinDisplay> freeXlBins = new List<BinDisplay>();
        foreach (BinDisplay frontBin in frontBins)
        {
            if (frontBin.BinType != RotaryTambourBinTypes.FreeSpace)
            {
                continue;
            }
            int frontBinTop = frontBin.ShelfHeight + frontBin.BinHeight;
            IEnumerable<BinDisplay> overlappingBackBins = backBins.Where(bb => bb.BinType == RotaryTambourBinTypes.FreeSpace
                && bb.ShelfHeight < frontBinTop
                && bb.ShelfHeight + bb.BinHeight > frontBin.ShelfHeight);
            foreach (BinDisplay backBin in overlappingBackBins)
            {
                int bottom = Math.Max(frontBin.ShelfHeight, backBin.ShelfHeight);
                int height = Math.Min(frontBinTop, backBin.ShelfHeight + backBin.BinHeight) - bottom;
                if (height >= 2)
                {
                    freeXlBins.Add(new BinDisplay(frontColumn.StackAddress, frontColumn.ColumnAddress, bottom, height, RotaryTambourBinTypes.FreeSpace, RotaryTambourBinSizes.Xl) { BackgroundBrush = AbstractLegendManager.FreeSpaceBrush });
                }
            }
        }
        IEnumerable<BinDisplay> filledBins = FillInBinGaps(freeXlBins, frontColumn.StackAddress, frontColumn.ColumnAddress, RotaryTambourBinTypes.Inventory, RotaryTambourBinSizes.Standard, AbstractLegendManager.InventorySpaceBrush);
        return new ColumnDisplay(frontColumn.StackAddress, frontColumn.ColumnAddress, filledBins);
    }

    public int CompareTo(object obj)
    {
        if (obj is ColumnDisplay other)
        {
            int index = ColumnOrderList.IndexOf((StackAddress, ColumnAddress));
            int otherIndex = ColumnOrderList.IndexOf((other.StackAddress, other.ColumnAddress));
            return index.CompareTo(otherIndex);
        }
        // Any object that is not a ColumnDisplay makes this column compare as greater.
        return 1;
    }
}
}
