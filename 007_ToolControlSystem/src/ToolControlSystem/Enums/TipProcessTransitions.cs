namespace ToolControlSystem.Enums
{
    //  A step of a tool in process at a drop-off device: dropped off, picked up for delivery, delivered, received
    public enum TipProcessTransitions
    {
        DropOffStarted,
        DropOffCompleted,
        DeliveryStarted,
        DeliveryCompleted,
        ReceiveStarted,
        ReceiveCompleted,
    }
}
