/*
 * Prompts for employee PIN codes on an on-screen keyboard, either to set a new PIN after
 * validating it or to confirm an entered PIN against a stored salted hash. Both prompts answer
 * through callbacks, not return values.
 */
using System;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database.Validators;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    public static class WcfEmployeePinHelper
    {
        public static void PromptForNewPinCode(IDisplayManagerInfo info, WcfEmployee employee, ConditionLocations conditionLocation, Action<WcfEmployeePin> callback)
        {
            // Inactivity timeout 0 is passed, so setting a new PIN gets no timeout.
            PinCodeEntryLaunch(info, GUIStrings.EnterNewPinCode, 0, response =>
            {
                ExceptionHelper.ExceptionDisplayHandler(conditionLocation, info, () =>
                {
                    // A cancelled prompt gives a null response, and then the callback is never
                    // called.
                    if (response != null)
                    {
                        response = response.Trim();
                        // -1 is used for an employee with no id, such as one being created.
                        var empId = employee?.Id ?? -1;

                        var errors = WcfEmployeePinValidator.ValidateEnteredPin(response, empId);
                        if (errors?.Count > 0)
                        {
                            // Thrown inside the display handler, so the errors are shown to the
                            // user and the callback is skipped.
                            throw new ToolControlValidationException(conditionLocation, errors);
                        }

                        callback(new WcfEmployeePin(empId, response));
                    }
                });
            });
        }

        public static void PromptForPinConfirmation(this WcfEmployeePin employeePin, IDisplayManagerInfo info, Action<bool> callback, int inactivityTimeoutSeconds = 0, string additionalPromptInfo = null)
        {
            var promptStr = GUIStrings.EnterPinCode;
            // The extra text appears in brackets after the standard prompt, for example "Enter PIN
            // (Checkout)".
            if (!string.IsNullOrEmpty(additionalPromptInfo))
            {
                promptStr += $" ({additionalPromptInfo})";
            }

            // The announcement is published before the keyboard opens, so it plays as the prompt
            // appears.
            info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new SoundInfo(ToolControlSystem.Enums.SoundFiles.Announcement_EnterPin));
            PinCodeEntryLaunch(info, promptStr, inactivityTimeoutSeconds, pin =>
            {
                if (pin == null)
                {
                    // User cancelled or timed out
                    Log.Write("User cancelled or prompt timed out");
                    callback(false);
                    return;
                }

                if (!IsCorrectPin(pin))
                {
                    // Wrong PIN, cancel and start over again
                    new MessageOverlayVM(GUIStrings.IncorrectPinCode, info, () => callback(false), inactivityTimeoutSeconds).Launch();
                    return;
                }

                // Confirmed - End process and return true
                callback(true);
            });

            bool IsCorrectPin(string pinToCheck)
            {
                // The entered PIN is hashed with the stored salt and compared to the stored hash;
                // the plain PIN is never stored.
                return employeePin.Hash.Equals(SaltedHasher.GetHash(pinToCheck, employeePin.Salt));
            }
        }

        private static void PinCodeEntryLaunch(IDisplayManagerInfo info, string userPrompt, int inactivityTimeoutSeconds, Action<string> callback)
        {
            // The keyboard shows only the password key set; 8 and the timeout are handed to it
            // unchanged.
            new TouchScreenKeyboardOverlayPwBoxVM(info, userPrompt, callback, GuiShared.ViewModels.TouchScreenKeyboardKeySets.PwOnly, 8, inactivityTimeoutSeconds).Launch();
        }
    }
}
