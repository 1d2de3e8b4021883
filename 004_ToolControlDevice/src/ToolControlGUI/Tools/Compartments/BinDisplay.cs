/*
 * Describes one bin, or one stretch of free or reserved space, in a rotary tambour column for the
 * compartment views: its stack and column, its shelf and bin heights, and its size, type and tool.
 * A real compartment is built from its number, which WcfCompartment.DecodeTambourAddress splits
 * into stack, column and heights, and the number's lowest bit marks a small bin; the other
 * constructors build free, empty-column or reserved entries. Changes to the heights, the type and
 * the brush raise notices, and BackgroundBrush falls back to a colour chosen by type.
 * AddReservedAndXlBackHalfBinsToList adds each extra large bin's back half as a reserved entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Common;
using ToolControl.Database.Validators;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Compartments
{
    //  One bin (or stretch of space) of a rotary tambour column, heights in inches from the column's bottom
    public class BinDisplay : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The only column in which GetBinSize ever gives Xl.
        /// </summary>
        public const int XL_FRONT_COLUMN = 1;
        public const int XL_BACK_COLUMN = 5;

        private RotaryTambourBinTypes mBinType;
        private int mShelfHeight;
        private int mBinHeight;
        private Brush mBackgroundBrush;

        //------------------------------------------------------------------------------------------
        //  A bin of the Compartments table and the tool assigned to it
        public BinDisplay(int compartmentNumber, ToolDisplay tool)
        {
            (int stack, int column, int shelfHeight, int binHeight) = WcfCompartment.DecodeTambourAddress(compartmentNumber);
            StackAddress = stack;
            ColumnAddress = column;
            ShelfHeight = shelfHeight;
            BinHeight = binHeight;
            CompartmentNumber = compartmentNumber;
            Tool = tool;
            // A set lowest bit means a small bin: an odd compartment number gives Small whatever
            // the column, while an even one goes by column and stack.
            BinSize = GetBinSize(stack, column, (compartmentNumber & 1) == 1);
            // Every decoded compartment starts as inventory; callers can change BinType later, for
            // example to NewOrSelected.
            BinType = RotaryTambourBinTypes.Inventory;
        }

        //------------------------------------------------------------------------------------------
        //  A whole empty column
        public BinDisplay(int stackAddress, int columnAddress)
            : this(stackAddress, columnAddress, 0, 60, RotaryTambourBinTypes.FreeSpace, GetBinSize(stackAddress, columnAddress, false))
        {
        }

        //------------------------------------------------------------------------------------------
        //  Free space; useSlotInfo takes the size the column gives a bin, else standard
        public BinDisplay(int stackAddress, int columnAddress, int shelfHeight, int binHeight, bool useSlotInfo)
            : this(stackAddress, columnAddress, shelfHeight, binHeight, RotaryTambourBinTypes.FreeSpace,
                useSlotInfo ? GetBinSize(stackAddress, columnAddress, false) : RotaryTambourBinSizes.Standard)
        {
        }

        //------------------------------------------------------------------------------------------
        public BinDisplay(int stackAddress, int columnAddress, int shelfHeight, int binHeight, RotaryTambourBinTypes binType, RotaryTambourBinSizes binSize)
        {
            // CompartmentNumber and Tool stay null here, so only bins built from a compartment
            // number carry them.
            StackAddress = stackAddress;
            ColumnAddress = columnAddress;
            ShelfHeight = shelfHeight;
            BinHeight = binHeight;
            BinSize = binSize;
            BinType = binType;
        }

        public int StackAddress { get; }
        public int ColumnAddress { get; }
        public int ShelfHeight
        {
            get { return mShelfHeight; }
            set
            {
                mShelfHeight = value;
                OnPropertyChanged(nameof(ShelfHeight));
            }
        }

        public int BinHeight
        {
            get { return mBinHeight; }
            set
            {
                mBinHeight = value;
                OnPropertyChanged(nameof(BinHeight));
            }
        }
        public RotaryTambourBinSizes BinSize { get; }
        public int? CompartmentNumber { get; }
        public ToolDisplay Tool { get; }

        public RotaryTambourBinTypes BinType
        {
            get { return mBinType; }
            set
            {
                mBinType = value;
                OnPropertyChanged(nameof(BinType));
                // BackgroundBrush depends on the type when no brush has been set, so its notice is
                // raised as well.
                OnPropertyChanged(nameof(BackgroundBrush));
            }
        }

        //  Without a brush of its own a bin shows its type's colour
        public Brush BackgroundBrush
        {
            // A Reserved bin with no brush of its own shows ReservedSpaceBrush; setting the brush
            // back to null restores the type's colour.
            get { return mBackgroundBrush ?? GetDefaultBrush(mBinType); }
            set
            {
                mBackgroundBrush = value;
                OnPropertyChanged(nameof(BackgroundBrush));
            }
        }

        //------------------------------------------------------------------------------------------
        //  A bin holds tools on a shelf at its bottom; free and reserved space has none of its own
        public bool ShelfShouldBeInstalledForBin()
        {
            return BinType == RotaryTambourBinTypes.Inventory || BinType == RotaryTambourBinTypes.NewOrSelected;
        }

        //------------------------------------------------------------------------------------------
        //  In a stack with extra large bins a full-depth bin of column 1 is extra large; a small bin is half depth
        public static RotaryTambourBinSizes GetBinSize(int stackAddress, int columnAddress, bool isSmallBin)
        {
            // Small takes precedence: a small bin in column 1 of a stack that supports XL is still
            // Small.
            if (isSmallBin)
            {
                return RotaryTambourBinSizes.Small;
            }
            // Both conditions must hold: column 1 in a stack without XL support, or any other
            // column in an XL stack, gives Standard.
            return columnAddress == XL_FRONT_COLUMN && WcfCompartmentValidator.RotaryTambourStackAddressSupportsExtraLargeBins(stackAddress)
                ? RotaryTambourBinSizes.Xl
                : RotaryTambourBinSizes.Standard;
        }

        //------------------------------------------------------------------------------------------
        //  The back half of each extra large bin takes the same heights of column 5: reserved there
        public static void AddReservedAndXlBackHalfBinsToList(List<BinDisplay> bins)
        {
            // Only inventory XL bins get a back half. The matches are copied first because the
            // loop extends bins, and enumerating the Where query while the list grows would throw.
            List<BinDisplay> xlBins = bins.Where(b => b.BinSize == RotaryTambourBinSizes.Xl && b.BinType == RotaryTambourBinTypes.Inventory).ToList();
            foreach (BinDisplay xlBin in xlBins)
            {
                // Same stack and heights as the front bin, so the back half covers the same span
                // in column 5; calling the method again adds another copy for each XL bin.
                bins.Add(new BinDisplay(xlBin.StackAddress, XL_BACK_COLUMN, xlBin.ShelfHeight, xlBin.BinHeight, RotaryTambourBinTypes.Reserved, RotaryTambourBinSizes.Xl));
            }
        }

        //------------------------------------------------------------------------------------------
        private static Brush GetDefaultBrush(RotaryTambourBinTypes binType)
        {
            switch (binType)
            {
                case RotaryTambourBinTypes.Inventory:
                    return AbstractLegendManager.InventorySpaceBrush;
                case RotaryTambourBinTypes.NewOrSelected:
                    return AbstractLegendManager.NewOrSelectedBrush;
                case RotaryTambourBinTypes.Reserved:
                    return AbstractLegendManager.ReservedSpaceBrush;
                default:
                    // FreeSpace, and any value without a case, uses the free space colour.
                    return AbstractLegendManager.FreeSpaceBrush;
            }
        }
    }
}
