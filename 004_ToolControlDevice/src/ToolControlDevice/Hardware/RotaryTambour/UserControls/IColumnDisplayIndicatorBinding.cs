using System.Collections.Generic;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.Compartments;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    //  What the column display indicator shows: a column, its legend and the selected bin
    public interface IColumnDisplayIndicatorBinding
    {
        ColumnDisplay SelectedColumnDisplay { get; }
        List<LegendItem> Legend { get; }
        BinDisplay SelectedBin { get; set; }
    }
}
