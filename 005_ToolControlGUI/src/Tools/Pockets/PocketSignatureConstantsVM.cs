/*
 * View model for editing a master tool's pocket signature constants inside an object editor.
 * Selecting an item stores its ID, updates edit permissions and requests a throttled refresh. When
 * the editor is selected and a service is available, that refresh streams the item's master tool
 * data and loads its signature constants into the base class. Key presses, focus loss and override
 * toggles mark it changed, which raises Changed on a background task. GetUpdate serializes the
 * absent and present constants only while an override is active.
 */
using System;
using System.Windows.Input;
using Common;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using GuiShared;
using GuiShared.ServiceInterface;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools.Pockets
{
    public class PocketSignatureConstantsVM : AbstractPocketSignatureConstantsVM, IObjectEditorSubUI
    {
        readonly IDisplayManagerInfo mInfo;

        bool mShow;
        bool mIsSelected;
        bool mIsChanged;
        /// <summary>
        /// The ID of the current item; -1 means a new item or no selection, and it hides the
        /// editor.
        /// </summary>
        int mSelectedItemId;

        public PocketSignatureConstantsVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            ImportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Tools_Pockets__PocketSignatureConstants_ImportCommandExecute, HandlerType.Silent, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ImportCommandExecute(),
            };

            // Starts hidden, since -1 never passes the visibility check.
            RefreshShow(-1);
        }

        public bool Show { get => mShow; set { mShow = value; OnPropertyChanged(); } }

        private void RefreshShow(int selectedId)
        {
            // Visible only with a service interface and a non-negative ID, so CreateNew's -1 hides
            // the editor.
            Show = mInfo.ServiceInterface != null && selectedId >= 0;
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            // Only an actual change of value triggers a refresh, so setting the same value again
            // does not reload.
            set { if (value != mIsSelected) { mIsSelected = value; RefreshRequest(); } }
        }

        public bool IsChanged
        {
            get { return mIsChanged; }
            set
            {
                if (value != mIsChanged)
                {
                    mIsChanged = value;
                    // Only a false-to-true change raises Changed; later edits stay silent until a
                    // refresh clears the flag.
                    if (mIsChanged)
                    {
                        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Tools_Pockets_PocketSignetureConstants_ChangedFireEvent, mInfo, () => Changed?.Invoke());
                    }
                }
            }
        }

        public Throttler RefreshThrottler { get; private set; }

        private void RefreshRequest()
        {
            // Clears the backing field directly, bypassing the setter, so discarding pending edits
            // on reload raises no Changed event.
            mIsChanged = false;

            // The throttler is created once, on first use, and reused afterwards. Its property
            // change tells bindings it now exists.
            if (RefreshThrottler == null)
            {
                RefreshThrottler = new Throttler(() =>
                {
                    // Visibility is re-evaluated when the action runs, so it uses the latest
                    // selected ID even if the selection changed after the request.
                    RefreshShow(mSelectedItemId);
                    if (!mIsSelected || !Show)
                    {
                        return;
                    }

                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Tools_Pockets_PocketSignetureConstants_RefreshRequest, mInfo, () =>
                    {
                        WcfMasterToolData masterToolData = new DbSyncer(mInfo).StreamMasterToolData(mSelectedItemId);

                        // A null result passes null signatures to the base class.
                        this.LoadSignatures(masterToolData?.SignatureConstants);

                    }, null);

                }, 1000);

                OnPropertyChanged(nameof(RefreshThrottler));
            }

            RefreshThrottler.RequestAction(false);
        }


        protected override void IsOverrideSetter_AdditionalAction()
        {
            // Turning the override on or off counts as an edit.
            IsChanged = true;

            base.IsOverrideSetter_AdditionalAction();
        }

        #region ObjectEditor

        public string GetUpdate()
        {
            // Returning null tells the editor nothing differs. When an override is active, the
            // backing hue fields take their initializer values, because only Absent and Present
            // are set.
            if (!IsOverrideActive)
            {
                return null; //no difference
            }

            return SignatureConstantsSerializer.SerializeToString(new PocketSignatureConstants()
            {
                Absent = mSignatureMatchConstants_Absent,
                Present = mSignatureMatchConstants_Present,
            });
        }

        #endregion

        // Subui
        public event Action Changed;

        public event Action ConflictingUpdate;

        public ICommand ImportCommand { get; }

        private void ImportCommandExecute()
        {
            new PocketSignatureConstantsImporter(mInfo).StartImportProcessWithPermissionsCheck(mPermissions);
        }

        public override void KeyPressedInConstant(Key pressedKey)
        {
            IsChanged = true;
        }

        public override void ConstantLostFocus()
        {
            IsChanged = true;
        }

        /// <summary>
        /// The ID must be stored before RefreshRequest, because the throttled action reads it.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedItemId = id;
            UpdateCanEdit(permissions);
            RefreshRequest();
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // A new item selects -1, which hides the editor and skips loading.
            ChangeSelection(-1, permissions);
        }

        public void Dispose()
        {
        }
    }
}
