/*
 * Memberless marker; LockerHubHALMock returns itself as DoorStateChangeInterface.
 */
namespace ToolControlDevice.Hardware.LockerHub
{
    public interface IFxDoorStateChangeProvider
    {
    }
}
