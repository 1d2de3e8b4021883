/*
 * After toolbox hardware initialization, checks the init result and the additional conditions for
 * cases that need a setup step. Most of these cases show a dialog offering a jump to the matching
 * diagnostics screen. The checks run in a fixed order: camera configuration, lock-board setup,
 * calibration-pin reinit, then camera motor calibration. Only the first match is handled, and the
 * method then returns true; it returns false when none applies. Dialog answers pass through
 * OnStartDiagnosticsResponse, which turns them into condition codes for the result callback.
 */
using GuiShared.Device.Hardware;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI;
using ToolControlGUI.Shared.SelectorButtons;

namespace ToolControlDevice.Hardware.Toolbox
{
    internal static class InitErrorHandlerToolbox
    {
        /// <param name="isLogInAttempt"> Set to true for login, false for normal program start or reinit</param>
        /// <param name="resultCallback"> If set, will be invoked</param>
        /// <returns>True if additional info launch, false otherwise</returns>
        public static Boolean HandleHardwareInitError(ToolboxHardware toolboxHardware, Boolean isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            //Get the temporary continue (log out) button text
            
            String continueOverrideText = isLogInAttempt ? GUIStrings.LogInNoHardwareAccess : GUIStrings.Continue;

            //get the condition code
            var resultCode = toolboxHardware.InitializeResult.Condition;

            //see if we need user confirmation
            if (resultCode == ConditionCodes.CameraTopologyCalibrationInvalidStart
                || resultCode == ConditionCodes.CameraCalibrationDataMissing
                || resultCode == ConditionCodes.CalibrationTemperaturesOutOfDate)
            {
                Common.Log.Write("Camera configuration setup required, showing user option for quick access");
                new DiagnosticsButtonDialogVM(toolboxHardware.Info, toolboxHardware.InitializeResult, GUIStrings.NewCameraHardwareDetected + "\n" + GUIStrings.ConfigurationProcessRequired, GUIStrings.JumpToProcessStartScreen, continueOverrideText, GUIStrings.Cancel, isLogInAttempt, response =>
                {
                    OnStartDiagnosticsResponse(
                        response,
                        ToolboxSystemChangesMenuVM.GetCameraConfigDrawerHeightsButton(toolboxHardware.Info, toolboxHardware),
                        resultCallback);
                }).Launch();
                return true;
            }

            //see if lock is needed
            
            ConditionInfo lockSetupRequired = toolboxHardware.AdditionalConditions.FirstOrDefault(r => r.Condition == ConditionCodes.LockBoardIncompleteSetup);
            if(lockSetupRequired != null)
            {
                // Removes the handled condition and runs this method again, so the next pass skips
                // the lock step and reaches the later checks. The same action is given to the lock
                // diagnostics button.
                Action reinitCallback = () => {
                    //remove the lock condition and reinit the hardware
                    toolboxHardware.AdditionalConditions.Remove(lockSetupRequired);
                    HandleHardwareInitError(toolboxHardware, isLogInAttempt, resultCallback);
                };
                Action? continueCallback = null;
                // Only outside login does Continue trigger the re-run. At login, Continue just
                // reports InitContinueRequested.
                if (isLogInAttempt == false) { continueCallback = reinitCallback; }
                
                Common.Log.Write("Lock timing setup required, showing user option for quick access");

                //show the select dialog
                new DiagnosticsButtonDialogVM(toolboxHardware.Info, lockSetupRequired, GUIStrings.LockBoard + ": " + GUIStrings.ConfigurationProcessRequired, GUIStrings.JumpToProcessStartScreen, continueOverrideText, GUIStrings.Cancel, isLogInAttempt
                    , response =>
                    {
                    //process the response
                    OnStartDiagnosticsResponse(
                            response,
                            ToolboxTroubleshootingMenuVM.GetLockDiagnosticsMenuButton(toolboxHardware.Info, toolboxHardware, reinitCallback),
                            resultCallback,
                            continueCallback);
                    }).Launch();
                return true;
            }
            if (resultCode == ConditionCodes.CalibrationPinNeedsReinit)
            {
                // Needs no dialog: the hardware is secured, and the hardware layer is
                // reinitialized only when that succeeds.
                toolboxHardware.SecureHardware(result =>
                {
                    if (result == ConditionCodes.Success)
                    {
                        toolboxHardware.Info.HardwareLayer.Reinitialize();
                    }
                });
                return true;
            }
            if(resultCode == ConditionCodes.CameraMotorCalibrationInvalidStart)
            {
                Common.Log.Write("Camera calibration required, showing user option for quick access");
                new DiagnosticsButtonDialogVM(toolboxHardware.Info, toolboxHardware.InitializeResult, GUIStrings.CalibrationProcessRequired, GUIStrings.JumpToProcessStartScreen, continueOverrideText, GUIStrings.Cancel, isLogInAttempt, response =>
                {
                    OnStartDiagnosticsResponse(
                        response,
                        ToolboxTroubleshootingMenuVM.GetCameraCalibrationMenuButton(toolboxHardware.Info, toolboxHardware),
                        resultCallback);
                }).Launch();
                return true;
            }

            return false;

        }

        /// <summary>
        /// Mapping: true executes the diagnostics menu command and reports
        /// AdditionalActionsComplete. False reports InitContinueRequested and then runs
        /// continueCallback. Null reports AdditionalActionsComplete without opening diagnostics.
        /// </summary>
        private static void OnStartDiagnosticsResponse(
            Boolean? response, 
            IMenuButtonProvider diagnosticsMenuItem, 
            Action<ConditionCodes> resultCallback, 
            Action? continueCallback = null)
        {
            if (response.HasValue)
            {
                if (response.Value)
                {
                    diagnosticsMenuItem.SelectCommand.Execute(null);
                    if (resultCallback != null)
                    {
                        resultCallback(ConditionCodes.AdditionalActionsComplete);
                    }
                }
                else
                {
                    if (resultCallback != null)
                    {
                        //continue was pushed
                        resultCallback(ConditionCodes.InitContinueRequested);
                    }
                    // Runs after the result callback, so the caller receives InitContinueRequested
                    // before the re-run can show another dialog.
                    if (continueCallback != null)
                    {
                        continueCallback();
                    }
                }
            }
            else if (resultCallback != null)
            {
                resultCallback(ConditionCodes.AdditionalActionsComplete);
            }
        }
    }
}
