namespace GuiShared
{
    //  The kind of program running: the admin programs and the devices
    public enum GuiTypes
    {
        AdminClient,
        Service,
        ServiceConfig,
        PersonalComputer,
        RepairClient,
        ToolCribManager,
        ToolCribOperator,
        ToolCribLogger,
        ScanStationLogger,
        Device,
        ToolCrib,
        LockerHub,
        Portal,
        ControlledAccessBox,
        RotaryTambour,
        Picker,
        Controller,

        // names used elsewhere for the same programs
        Administration = AdminClient,
        /// <summary>
        /// Each alias equals its target, so ToString may return either name and one switch cannot
        /// list both as cases.
        /// </summary>
        Toolbox = Device,
        ToolCribInstance = ToolCrib,
    }
}
