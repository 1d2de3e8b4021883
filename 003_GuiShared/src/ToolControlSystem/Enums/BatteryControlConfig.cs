namespace ToolControlSystem.Enums
{
    //  How a device's batteries are fitted: which slots it has and which batteries keep it running without AC
    public enum BatteryControlConfig
    {
        None = 0,
        WithUPS,
        NanoFrontPanel,
        FixedUpsOnly,
        FixdExternalOnly,
        HotSwappable,
    }
}
