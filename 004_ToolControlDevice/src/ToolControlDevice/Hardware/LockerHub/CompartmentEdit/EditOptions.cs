namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    //  The choices a compartment editor offers for a compartment (the ids of its option buttons)
    public enum EditOptions
    {
        ChangeInventory = 3,
        CompartmentFree = 4,
        CompartmentFreeAndOpenDoorToReturnTool = 5,
    }
}
