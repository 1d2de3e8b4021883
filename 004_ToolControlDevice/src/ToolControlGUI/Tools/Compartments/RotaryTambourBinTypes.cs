namespace ToolControlGUI.Tools.Compartments
{
    public enum RotaryTambourBinTypes
    {
        FreeSpace = 0,
        Inventory,
        NewOrSelected,
        New = NewOrSelected,
        Reserved,
        ReservedSpace = Reserved,
    }

    //  Small: a half-depth bin (middle divider installed); Xl: through the middle to the opposite column
    public enum RotaryTambourBinSizes
    {
        Standard = 0,
        Small,
        SmallBin = Small,
        Xl,
    }
}
