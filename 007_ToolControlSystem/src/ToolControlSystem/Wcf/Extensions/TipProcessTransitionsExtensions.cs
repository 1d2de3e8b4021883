/*
 * Classifies tool-in-process transitions: only the three completion values count as complete, and
 * every other value returns false.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf.Extensions
{
    public static class TipProcessTransitionsExtensions
    {
        //  the step ended: the tools in process changed
        public static bool IsComplete(this TipProcessTransitions transition)
        {
            return transition == TipProcessTransitions.DropOffCompleted
                || transition == TipProcessTransitions.DeliveryCompleted
                || transition == TipProcessTransitions.ReceiveCompleted;
        }
    }
}
