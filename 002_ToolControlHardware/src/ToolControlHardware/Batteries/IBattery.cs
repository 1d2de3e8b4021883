/*
 * A battery as charging decisions see it: its peripheral id, whether present, and percent charge.
 */
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.Batteries
{
    public interface IBattery
    {
        PeripheralIds Peripheral { get; }

        bool IsPresent { get; }

        //  Relative state of charge, percent
        int ChargeLevel { get; }
    }
}
