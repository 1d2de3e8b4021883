/*
 * Holds the name of the selected object as a CustomTextVM, rebuilt on each selection or new item.
 * The name is read-only unless the permission flags grant the edit permission given at
 * construction. Edits to the text raise Changed, and GetCustomTextUpdate hands back the resulting
 * WcfCustomText for saving.
 */
using System;
using Common;
using ToolControlGUI.CustomText;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    //  The name of the selected object, editable with the edit permission
    public class CustomTextInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        private const int MAX_LENGTH = 255;
        private readonly IDisplayManagerInfo mInfo;
        private readonly Func<int, WcfCustomText> mGetCustomText;
        private readonly Permissions mEditPermission;
        private CustomTextVM mNameText;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public CustomTextInfoEditorVM(IDisplayManagerInfo info, Func<int, WcfCustomText> getCustomText, Permissions editPermission)
        {
            mInfo = info;
            mGetCustomText = getCustomText;
            mEditPermission = editPermission;
        }

        public CustomTextVM NameText
        {
            get => mNameText;
            private set
            {
                // The handler moves from the old text to the new one, so a replaced CustomTextVM
                // no longer raises Changed.
                RemovePropertyChangeHandler(mNameText);
                mNameText = value;
                if (mNameText != null)
                {
                    AddPropertyChangeHandler(mNameText, () => Changed?.Invoke());
                }
                OnPropertyChanged(nameof(NameText));
            }
        }

        public WcfCustomText GetCustomTextUpdate()
        {
            // Null when nothing is selected; the original object while the text is unedited,
            // otherwise a newly built one.
            return mNameText?.GetResult();
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // A negative id, such as ScreenState.NEW_ID, clears the name instead of looking it up.
            NameText = id < 0 ? null : new CustomTextVM(mGetCustomText(id), GUIStrings.Name, mInfo, !CanEdit(permissions), MAX_LENGTH);
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            NameText = new CustomTextVM(null, GUIStrings.Name, mInfo, !CanEdit(permissions), MAX_LENGTH);
        }

        private bool CanEdit(bool[] permissions)
        {
            // The flags are indexed by the Permissions value; a null array means read-only.
            return permissions != null && permissions[(int)mEditPermission];
        }

        public void Dispose()
        {
            RemovePropertyChangeHandler(mNameText);
        }
    }
}
