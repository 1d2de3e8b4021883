using Common;
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    /// <summary>
    /// Move commands finish in two stages: an echo of the payload that is accepted, then a separate
    /// "MC" line once the motion ends. Until "MC" arrives the command returns false and keeps
    /// reading.
    /// </summary>
    internal abstract class AbstractRotaryTambourMoveCommand : AbstractRotaryTambourCommand
    {
        protected bool mMoveAccepted;
        protected const string MOVE_COMPLETE = "MC";

        protected AbstractRotaryTambourMoveCommand(Action<ConditionCodes, string> callback, bool logSuccessResponse = true, bool logAllResponses = true, int timeoutMillisecs = 14000)
        : base(callback, logSuccessResponse, logAllResponses, timeoutMillisecs)
        {
        }

        protected override bool ProcessResponseInternal(string response)
        {
            // An error response ends the command at once, whichever stage it is in.
            if (IsErrorResponse(response))
            {
                return true;
            }

            if (!mMoveAccepted) // Waiting for -OK response
            {
                if (response.StartsWith(Payload) && IsResponseAccepted(response))
                {
                    mMoveAccepted = true;
                }
            }
            else // After -OK response is accepted, we wait for MC response
            {
                // Only an exact "MC" ends the move. A condition set earlier, such as door open or
                // stuck motor, is kept, because only FTD_COMM_FAILED is replaced with success.
                if (string.Equals(response, MOVE_COMPLETE))
                {
                    // We got the response to indicate that movement is complete
                    if (mConditionResult == ConditionCodes.FTD_COMM_FAILED)
                    {
                        // If no error has been seen, give it a success semaphore
                        mConditionResult = ConditionCodes.TOOL_CONTROL_SUCCESS;
                    }
                    return true;
                }
                else
                {
                    mStatusString += "\n" + response;
                }
            }
            return false;
        }
        protected override bool IsErrorResponse(string response)
        {
            if (response.Contains("-DO-"))
            {
                // Indicates a Door Open condition at time of movement
                mConditionResult = ConditionCodes.DEVICE_FAILED_TO_START_OR_OPEN;
                // Door open with OK in the same line does not end the command: it keeps waiting
                // for MC but holds the door-open code.
                return response.Contains(OK_RESPONSE) ? false : true;
            }

            // A step fault is " s" followed by one digit, e.g. "... s5". A missing or non-digit
            // character throws inside the try, is logged, and leaves MOTOR_FAULT_STUCK.
            int stepIndicator = response.IndexOf(" s");
            if (stepIndicator >= 0)
            {
                // A step fault has occurred
                mConditionResult = ConditionCodes.MOTOR_FAULT_STUCK;
                try
                {
                    if (int.Parse(response.Substring(stepIndicator + 2, 1)) == 5)
                    {
                        // Step 5 of the homing sequence is where the tambour found the door tab and won't move any more - so call it a door open
                        mConditionResult = ConditionCodes.DEVICE_FAILED_TO_START_OR_OPEN;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(Log.Type.ERROR_LOG, "Failed to parse motor stall code from response " + response + "\n" + e.Message);
                }
                // Step faults never end the command by themselves; it keeps waiting for MC or an
                // error response.
                return false;
            }
            return base.IsErrorResponse(response);
        }
    }
}
