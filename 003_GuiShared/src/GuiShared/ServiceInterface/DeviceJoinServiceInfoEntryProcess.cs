/*
 * Runs a chain of touch-screen prompts that fill in one JoinServiceInfo with the credentials and
 * service connection details a device needs to join a service, then reports it through the
 * callback given to Start. Each prompt launches an overlay whose response handler stores the
 * answer in the shared mJoinServiceInfo and launches the next prompt, so control moves through
 * callbacks rather than a loop. The order is: credential type, then badge or user name and
 * password, then connection layer, host, port, optional HTTPS paths, and a time-server check.
 * Every path ends in Finish, which either hands back the filled object or null with a condition
 * code. Subclasses can replace password entry and time-sync handling through the virtual members.
 */
using System;

namespace GuiShared.ServiceInterface
{
    public class DeviceJoinServiceInfoEntryProcess
    {
        /// <summary>
        /// Non-null only while a run is in progress; Start uses it to reject a second start, and
        /// Finish clears it so the same instance can be started again after completing.
        /// </summary>
        private Action<JoinServiceInfo, ToolControlSystem.ConditionInfo> mCallback;
        private readonly IDisplayManagerBase mInfo;
        /// <summary>
        /// Mutated in place by every step and passed as-is to the callback, so a caller-supplied
        /// initialValues object ends up holding the entered values.
        /// </summary>
        private readonly JoinServiceInfo mJoinServiceInfo;
        /// <summary>
        /// Set only by the third connection-layer button; when false, both HTTPS path steps pick
        /// the default without asking.
        /// </summary>
        private bool mHttpsAdvancedMode = false;

        public DeviceJoinServiceInfoEntryProcess(JoinServiceInfo initialValues, IDisplayManagerBase info)
        {
            mInfo = info;
            // Without initial values, prompts start from an empty host and port 59008; otherwise
            // the existing values pre-fill each entry field.
            mJoinServiceInfo = initialValues ?? new JoinServiceInfo(new ToolControlSystem.Wcf.ServiceConnectionParameters("", 59008, false), "");
        }

        public void Start(Action<JoinServiceInfo, ToolControlSystem.ConditionInfo> callback)
        {
            if(mCallback != null)
                throw new ToolControlSystem.ToolControlException(new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.MethodInvokedTwice, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessStart));
            mCallback = callback;
            PromptUserToPickCredentialType();
        }

        private void Finish(JoinServiceInfo results, ToolControlSystem.ConditionInfo reason)
        {
            // A null result means the user backed out or a step failed, and is logged as
            // "cancelled".
            Common.Log.Write("Results: " + (results?.LogInfo() ?? "cancelled"));
            mCallback?.Invoke(results, reason);
            mCallback = null;
        }

        private void PromptUserToPickCredentialType()
        {
            // In auto database recovery mode a recovery notice line is put above the credential
            // question.
            new ViewModels.DialogOverlayVM((mJoinServiceInfo.IsAutoDbRecoveryMode ? ToolControlSystem.LocalizedText.GUIStrings.DbRecoveryMode + "\n" : string.Empty) + ToolControlSystem.LocalizedText.GUIStrings.CredentialTypeSelect, mInfo, OnCredentialTypeResponse, ToolControlSystem.LocalizedText.GUIStrings.Badge, ToolControlSystem.LocalizedText.GUIStrings.UserName + " / " + ToolControlSystem.LocalizedText.GUIStrings.Password).Launch();
        }

        private void OnCredentialTypeResponse(bool useBadge)
        {
            // Clearing the other credential kind's fields keeps the result from carrying both a
            // badge and a user login at once.
            if(useBadge)
            {
                mJoinServiceInfo.CredentialType = ToolControlSystem.Enums.AuthenticationCredentialTypes.BadgeId;
                mJoinServiceInfo.UserNameCredential = null;
                mJoinServiceInfo.HashedUserLogin = null;
                PromptUserForBadgeScan();
            }
            else
            {
                mJoinServiceInfo.CredentialType = ToolControlSystem.Enums.AuthenticationCredentialTypes.UseridPassword;
                mJoinServiceInfo.BadgeCredential = null;
                PromptUserForUserName();
            }
        }

        private void PromptUserForBadgeScan()
        {
            new ViewModels.UserScanRequestVM(ToolControlSystem.LocalizedText.GUIStrings.ScanBadge, OnUserBadgeResponse, mInfo, 10000).Launch();
        }

        private void OnUserBadgeResponse(string badge)
        {
            // A blank or whitespace-only scan ends the whole process rather than asking again.
            if(string.IsNullOrWhiteSpace(badge))
                Finish(null, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.BadgeNotScanned, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessOnUserBadgeResponse));
            else
            {
                mJoinServiceInfo.BadgeCredential = badge;
                PromptUserToPickLayerType();
            }
        }

        private void PromptUserForUserName()
        {
            // The previous user name is offered as the starting text, and the validator keeps a
            // blank name from being accepted.
            new ViewModels.TouchScreenKeyboardOverlayVM(mInfo, ViewModels.TouchScreenKeyboardKeySets.FullKeyboard, ToolControlSystem.LocalizedText.GUIStrings.EnterUserName, mJoinServiceInfo.UserNameCredential, OnUserNameResponse, 55, CannotBeBlankValidator).Launch();
        }

        private bool CannotBeBlankValidator(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        private void OnUserNameResponse(string userName)
        {
            if(userName == null)
                Finish(null, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.NoCredentialReceived, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessOnUserNameResponse));
            else
            {
                mJoinServiceInfo.UserNameCredential = userName;
                PromptUserForPassword(OnPasswordResponse, mInfo);
            }
        }

        /// <summary>
        /// Overridable so a subclass can supply its own password entry; it must eventually call the
        /// callback with the password or null.
        /// </summary>
        protected virtual void PromptUserForPassword(Action<string> callback, IDisplayManagerBase info)
        {
            new ViewModels.TouchScreenKeyboardOverlayVM(info, ViewModels.TouchScreenKeyboardKeySets.FullKeyboard, ToolControlSystem.LocalizedText.GUIStrings.PasswordEnter, string.Empty, callback, true).Launch();
        }

        private void OnPasswordResponse(string pass)
        {
            // Backing out of the password goes back one step to the user name instead of
            // cancelling.
            if(pass == null)
                PromptUserForUserName();
            else
            {
                // Only the salted hash is stored on the join info; the plain password is not kept
                // in any field.
                mJoinServiceInfo.HashedUserLogin = ToolControlSystem.SaltedHasher.GetHash(pass, "<hash-salt-placeholder>");
                PromptUserToPickLayerType();
            }
        }

        private void PromptUserToPickLayerType()
        {
            // Recovery mode reuses the stored connection parameters when they are valid, skipping
            // layer, host, port and path prompts and keeping any stored HTTPS paths unchanged.
            if(mJoinServiceInfo.IsAutoDbRecoveryMode && mJoinServiceInfo.ServiceConnectionParams.IsValid())
            {
                Common.Log.Write("Skipping user prompts to pick layer, url, & port (auto db recovery mode)");
                OnServiceInfoAcquired();
            }
            else
            {
                // Reset on every showing so an earlier Advanced choice does not carry over into a
                // later Normal or TCP choice.
                mHttpsAdvancedMode = false;
                new ViewModels.DialogMultiButtonVM(mInfo, ToolControlSystem.LocalizedText.GUIStrings.Select??"", new System.Collections.Generic.List<ViewModels.ScreenObjectSelectorDisplay>() {
                    new ViewModels.ScreenObjectSelectorDisplay(ToolControlSystem.LocalizedText.GUIStrings.Tcp + " ("+ToolControlSystem.LocalizedText.GUIStrings.Default+")", () => { OnConnectionLayerResponse(true); }, mInfo),
                    new ViewModels.ScreenObjectSelectorDisplay(ToolControlSystem.LocalizedText.GUIStrings.Https + " ("+ToolControlSystem.LocalizedText.GUIStrings.Normal+")", () => { OnConnectionLayerResponse(false); }, mInfo),
                    new ViewModels.ScreenObjectSelectorDisplay(ToolControlSystem.LocalizedText.GUIStrings.Https + " ("+ToolControlSystem.LocalizedText.GUIStrings.AdvancedMode+")", () => { mHttpsAdvancedMode = true; OnConnectionLayerResponse(false); }, mInfo),
                }).Launch();
            }
        }

        private void OnConnectionLayerResponse(bool useTcp)
        {
            // TCP also passes through the HTTPS path steps, where advanced mode is off, so both
            // HTTPS paths are cleared to null.
            mJoinServiceInfo.ServiceConnectionParams.UseHttps = !useTcp;
            PromptUserForServiceHost();
        }

        private void PromptUserForServiceHost()
        {
            new ViewModels.TouchScreenKeyboardOverlayVM(mInfo, ViewModels.TouchScreenKeyboardKeySets.FullKeyboard, ToolControlSystem.LocalizedText.GUIStrings.ServiceHostEnter, mJoinServiceInfo.ServiceConnectionParams.ComputerName, OnServiceHostResponse, 256, ToolControlSystem.Wcf.ServiceConnectionParameters.ComputerNameValidator).Launch();
        }

        private void OnServiceHostResponse(string computerName)
        {
            if(computerName == null)
                Finish(null, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.NoCredentialReceived, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessOnServiceHostResponse));
            else
            {
                mJoinServiceInfo.ServiceConnectionParams.ComputerName = computerName;
                PromptUserForPort();
            }
        }

        private void PromptUserForPort()
        {
            // The current port is converted to text to pre-fill the numeric keypad entry.
            new ViewModels.TouchScreenKeyboardOverlayVM(mInfo, ViewModels.TouchScreenKeyboardKeySets.TenKey, ToolControlSystem.LocalizedText.GUIStrings.ServicePortEnter, mJoinServiceInfo.ServiceConnectionParams.Port.ToString(), OnPortResponse, 5, ToolControlSystem.Wcf.ServiceConnectionParameters.PortValidator).Launch();
        }

        private void OnPortResponse(string port)
        {
            // Backing out of the port returns to the host prompt, which in turn cancels if backed
            // out of.
            if(port == null)
                PromptUserForServiceHost();
            else
            {
                // int.Parse throws on text that is not a whole number within int range.
                mJoinServiceInfo.ServiceConnectionParams.Port = int.Parse(port);
                PromptUserToOverrideHttpsServicePath();
            }
        }

        private void PromptUserToOverrideHttpsServicePath()
        {
            void OnResponse(bool useDefault)
            {
                if(useDefault)
                {
                    // Null here means the default service path is used instead of a custom one.
                    mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath = null;
                    PromptUserToOverrideHttpsStreamingPath();
                }
                else
                    PromptUserForHttpsServicePath();
            }

            if(mHttpsAdvancedMode)
                new ViewModels.DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Select + ": " + ToolControlSystem.LocalizedText.GUIStrings.HttpsServicePath, mInfo, OnResponse, ToolControlSystem.LocalizedText.GUIStrings.Default, ToolControlSystem.LocalizedText.GUIStrings.Custom).Launch();
            else
                OnResponse(true);
        }

        private void PromptUserForHttpsServicePath()
        {
            new ViewModels.TouchScreenKeyboardOverlayVM(mInfo, ViewModels.TouchScreenKeyboardKeySets.FullKeyboard, ToolControlSystem.LocalizedText.GUIStrings.HttpsServicePath, mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath,
                    httpsPath =>
                    {
                        // Backing out of a custom path cancels the whole process, unlike the port
                        // step.
                        if(httpsPath == null)
                            Finish(null, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.NoCredentialReceived, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessPromptUserForHttpsServicePathFinish));
                        else
                        {
                            mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath = httpsPath;
                            PromptUserToOverrideHttpsStreamingPath();
                        }
                    },
                    256, ToolControlSystem.Wcf.ServiceConnectionParameters.HttpsPathValidator).Launch();
        }

        private void PromptUserToOverrideHttpsStreamingPath()
        {
            void OnResponse(bool useDefault)
            {
                if(useDefault)
                {
                    // Clearing to null selects the default streaming path, the same convention as
                    // the service path.
                    mJoinServiceInfo.ServiceConnectionParams.HttpsStreamingPath = null;
                    OnServiceInfoAcquired();
                }
                else
                    PromptUserForHttpsStreamingPath();
            }

            if(mHttpsAdvancedMode)
                new ViewModels.DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Select + ": " + ToolControlSystem.LocalizedText.GUIStrings.HttpsStreamingPath, mInfo, OnResponse, ToolControlSystem.LocalizedText.GUIStrings.Default, ToolControlSystem.LocalizedText.GUIStrings.Custom).Launch();
            else
                OnResponse(true);
        }

        private void PromptUserForHttpsStreamingPath()
        {
            new ViewModels.TouchScreenKeyboardOverlayVM(mInfo, ViewModels.TouchScreenKeyboardKeySets.FullKeyboard, ToolControlSystem.LocalizedText.GUIStrings.HttpsStreamingPath, mJoinServiceInfo.ServiceConnectionParams.HttpsStreamingPath,
                httpsPath =>
                {
                    if(httpsPath == null)
                        Finish(null, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.NoCredentialReceived, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessPromptUserForHttpsStreamingPathFinish));
                    else
                    {
                        mJoinServiceInfo.ServiceConnectionParams.HttpsStreamingPath = httpsPath;
                        OnServiceInfoAcquired();
                    }
                },
                256, streamPath => ToolControlSystem.Wcf.ServiceConnectionParameters.HttpsPathsValidator(mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath, streamPath)).Launch();
        }

        private void OnServiceInfoAcquired()
        {
            PromptForTimeServer();
        }

        private void PromptForTimeServer()
        {
            // A host that is one of this machine's own addresses is not queried as a time server,
            // and the process ends successfully at once.
            if(Common.NetworkHelper.IsLocalIpAddress(mJoinServiceInfo.ServiceConnectionParams.ComputerName))
                Finish(mJoinServiceInfo, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.Success, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessPromptForTimeServer));
            else
            {
                DateTime? serviceTime;
                try
                {
                    // A null return means the host gave no time, which is treated the same as not
                    // being a time server.
                    serviceTime = Common.TimeServerHelper.GetTimeServerTime(mJoinServiceInfo.ServiceConnectionParams.ComputerName);
                }
                catch(Exception e)
                {
                    Common.Log.Write("PromptForTimeServer: GetTimeServerTime returned an unexpected error so assuming the service is not configured as a time server.  " + e.Message);
                    // Time-server failures never fail the join; the entered details are still
                    // returned with Success.
                    Finish(mJoinServiceInfo, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.Success, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessPromptForTimeServer));
                    return;
                }
                if(serviceTime == null)
                    Finish(mJoinServiceInfo, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.Success, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessPromptForTimeServer));
                else if(SupportsTimeSync())
                    new ViewModels.DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.SyncDeviceTimeToService + "\n(🛡" + ToolControlSystem.LocalizedText.GUIStrings.Elevated + ")", mInfo, OnTimeServerResponse).Launch();
                else
                    OnTimeServerResponse(false);
            }
        }

        /// <summary>
        /// Called only when the user agreed to sync time; the base implementation does nothing.
        /// </summary>
        protected virtual void ConfigureTimeSync(JoinServiceInfo joinInfo) { }

        protected virtual bool SupportsTimeSync()
        {
            return false;
        }

        private void OnTimeServerResponse(bool useService)
        {
            if(useService)
                ConfigureTimeSync(mJoinServiceInfo);

            // Every branch of the time-server step finishes with Success at the same condition
            // location, whatever the user answered.
            Finish(mJoinServiceInfo, new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.Success, ToolControlSystem.Enums.ConditionLocations.GuiSharedDeviceJoinServiceInfoEntryProcessPromptForTimeServer));
        }
    }
}
