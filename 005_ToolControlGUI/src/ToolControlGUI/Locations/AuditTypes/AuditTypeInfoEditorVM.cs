/*
 * Edits the selected audit type: its name, custom text, confirmation and tool types, and the
 * dual-user and assume-confirm flags. ChangeSelection loads the audit type from the database and
 * CreateNew makes a blank one; both go through Show, which resets the editor. Setters write
 * straight into the held WcfAuditType. GetUpdate returns that same object with the edited custom
 * text attached.
 */
using System;
using System.Data.Common;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.CustomText;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.AuditTypes
{
    //  The selected audit type's name, text, confirmation, the tools it covers and its users
    public class AuditTypeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private WcfAuditType mAuditType;
        private CustomTextVM mText;
        private bool mCanEditInfo;
        private bool mIsChanged;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public AuditTypeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        /// <summary>
        /// Every value of each enum, for the view to offer as choices.
        /// </summary>
        public Array ConfirmationTypes { get; } = Enum.GetValues(typeof(AuditConfirmationTypes));
        public Array ToolTypes { get; } = Enum.GetValues(typeof(AuditToolTypes));

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            private set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        public CustomTextVM Text
        {
            get => mText;
            private set
            {
                if (mText != null)
                {
                    RemovePropertyChangeHandler(mText);
                }
                mText = value;
                if (mText != null)
                {
                    // An edit to the text counts as a change of the audit type.
                    AddPropertyChangeHandler(mText, SetChanged);
                }
                OnPropertyChanged(nameof(Text));
            }
        }

        public string Name
        {
            get => mAuditType?.Name;
            set
            {
                mAuditType.Name = value;
                SetChanged();
                OnPropertyChanged(nameof(Name));
            }
        }

        public AuditConfirmationTypes ConfirmationType
        {
            // With no audit type loaded, the getters give the enum's zero value or false.
            get => mAuditType?.ConfirmationType ?? 0;
            set
            {
                mAuditType.ConfirmationType = value;
                SetChanged();
                OnPropertyChanged(nameof(ConfirmationType));
            }
        }

        public AuditToolTypes ToolType
        {
            get => mAuditType?.ToolType ?? 0;
            set
            {
                mAuditType.ToolType = value;
                SetChanged();
                OnPropertyChanged(nameof(ToolType));
            }
        }

        public bool DualUser
        {
            get => mAuditType?.DualUser ?? false;
            set
            {
                mAuditType.DualUser = value;
                SetChanged();
                OnPropertyChanged(nameof(DualUser));
            }
        }

        public bool AssumeConfirm
        {
            get => mAuditType?.AssumeConfirm ?? false;
            set
            {
                mAuditType.AssumeConfirm = value;
                SetChanged();
                OnPropertyChanged(nameof(AssumeConfirm));
            }
        }

        public WcfAuditType GetUpdate()
        {
            // Returns the held object itself, so edits made after this call still reach it.
            mAuditType.CustomText = Text.GetResult();
            return mAuditType;
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // A connection is opened just for this lookup; if the lookup yields null, Show
                // leaves the editor empty and read-only.
                Show(new WcfAuditTypeGetter(conn).GetByPrimaryKey(id), permissions);
            }
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // Id -1 matches ScreenState.NEW_ID, and the empty WcfCustomText gives the name editor
            // a non-null original.
            Show(new WcfAuditType { Id = -1, CustomText = new WcfCustomText() }, permissions);
        }

        private void Show(WcfAuditType auditType, bool[] permissions)
        {
            mAuditType = auditType;
            // Permission flags are indexed by the Permissions value; a null array or a null audit
            // type means read-only.
            CanEditInfo = auditType != null && (permissions?[(int)Permissions.ManageAuditTypes] ?? false);
            Text = auditType == null ? null : new CustomTextVM(auditType.CustomText, GUIStrings.Name, mInfo, !CanEditInfo, 255);
            // An empty property name notifies every property, so all bindings reread the new audit
            // type.
            OnPropertyChanged(string.Empty);
            // Reset last, so the first edit after loading raises Changed again.
            mIsChanged = false;
        }

        private void SetChanged()
        {
            // Changed fires once per loaded audit type, on its first edit.
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        public void Dispose()
        {
            // Assigning null detaches the change handler from the current text.
            Text = null;
        }
    }
}
