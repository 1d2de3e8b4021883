/*
 * Base for view models that show and edit a master tool's pocket signature constants for the
 * absent and present cases. Subclasses call LoadSignatures with the stored serialized text to fill
 * both sets and the override flag, and call UpdateCanEdit with the user's permissions. Subclasses
 * handle key presses and focus loss in the constants themselves, and can react to the override
 * switch through IsOverrideSetter_AdditionalAction.
 */
using System.Windows.Input;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Pockets
{
    /// <summary>
    /// The pocket signature constants of a master tool: the defaults, or the absent/present constants the user overrides them with
    /// </summary>
    public abstract class AbstractPocketSignatureConstantsVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Both sets start empty until LoadSignatures replaces them; a reload makes new objects, so
        /// anything holding an earlier Absent or Present reference still holds the old one.
        /// </summary>
        protected SignatureConstants mSignatureMatchConstants_Absent = new SignatureConstants();
        protected SignatureConstants mSignatureMatchConstants_Present = new SignatureConstants();
        protected bool[] mPermissions;

        private bool mIsOverrideActive;
        private bool mCanEdit;

        public SignatureConstants Absent => mSignatureMatchConstants_Absent;

        public SignatureConstants Present => mSignatureMatchConstants_Present;

        public bool IsOverrideActive
        {
            get { return mIsOverrideActive; }
            set
            {
                // Setting the same value does nothing, so the hook runs only on a real change, and
                // after the notification.
                if (value != mIsOverrideActive)
                {
                    mIsOverrideActive = value;
                    OnPropertyChanged();
                    IsOverrideSetter_AdditionalAction();
                }
            }
        }

        public bool CanEdit
        {
            get { return mCanEdit; }
            private set
            {
                mCanEdit = value;
                OnPropertyChanged();
            }
        }

        protected virtual void IsOverrideSetter_AdditionalAction()
        {
        }

        /// <summary>
        /// Shows the stored constants; none stored shows the defaults, not overridden
        /// </summary>
        protected void LoadSignatures(string serialized)
        {
            PocketSignatureConstants constants = SignatureConstantsSerializer.DeserializeFromString(serialized);
            // Written to the field rather than the property, so loading never runs the override
            // hook; the notification is raised by hand below.
            mIsOverrideActive = constants != null;
            // When nothing is deserialized, the defaults are shown with override off; a loaded set
            // missing one side gets an empty set for that side.
            constants = constants ?? PocketSignatureConstants.Default();
            mSignatureMatchConstants_Absent = constants.Absent ?? new SignatureConstants();
            mSignatureMatchConstants_Present = constants.Present ?? new SignatureConstants();
            OnPropertyChanged(nameof(IsOverrideActive));
            OnPropertyChanged(nameof(Absent));
            OnPropertyChanged(nameof(Present));
        }

        protected void UpdateCanEdit(bool[] permissions)
        {
            mPermissions = permissions;
            // Null permissions mean no editing. The array is indexed by the enum's value, so it
            // must be long enough to reach MasterToolsEdit.
            CanEdit = permissions != null && permissions[(int)Permissions.MasterToolsEdit];
        }

        public abstract void KeyPressedInConstant(Key pressedKey);

        public abstract void ConstantLostFocus();
    }
}
