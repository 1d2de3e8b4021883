/*
 * Shows every certification as a tick box, ticked where the selected object has it, and reports
 * the ticked ids for saving. Each selection or new item reloads the list from the database through
 * Load. Subclasses supply the edit permission and the object's current ids. Each tick change marks
 * the editor changed and raises Changed, and the flag is reset on reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    //  The certifications of the selected object (held by an employee, required by a master tool), ticked among all certifications
    public abstract class AbstractCertificationsEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        private bool mCanEdit;
        private bool mIsChanged;

        public event Action Changed;
        public event Action ConflictingUpdate;

        protected AbstractCertificationsEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public ObservableCollection<CertificationChoice> Certifications { get; } = new ObservableCollection<CertificationChoice>();

        public bool CanEdit
        {
            get => mCanEdit;
            private set
            {
                mCanEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            Load(id, permissions);
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            Load(-1, permissions);
        }

        protected abstract Permissions EditPermission { get; }

        //  The ids of the object's certifications
        protected abstract IEnumerable<int> GetSelectedIds(DbConnection dbConnection, int id);

        //  The ids of the certifications ticked, null when unchanged
        public IEnumerable<int> GetUpdate()
        {
            // The query is deferred: the ticks are read when the caller enumerates it, not when
            // GetUpdate is called.
            return mIsChanged ? Certifications.Where(c => c.IsSelected).Select(c => c.Certification.Id) : null;
        }

        private void Load(int id, bool[] permissions)
        {
            // The flags are indexed by the Permissions value; a null array disallows editing.
            CanEdit = permissions != null && permissions[(int)EditPermission];
            Certifications.Clear();
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // A negative id, as for a new item, starts with nothing ticked.
                var selected = id < 0 ? new HashSet<int>() : new HashSet<int>(GetSelectedIds(dbConnection, id));
                foreach (var certification in new WcfCertificationGetter(dbConnection).GetAll().OrderBy(c => c.DisplayName))
                {
                    // The initial state goes through the constructor rather than the IsSelected
                    // setter, so loading raises no Changed.
                    Certifications.Add(new CertificationChoice(certification, selected.Contains(certification.Id), OnChoiceChanged));
                }
            }
            // Reset after filling, so the reloaded list counts as unchanged.
            mIsChanged = false;
        }

        private void OnChoiceChanged()
        {
            mIsChanged = true;
            // Raised on every tick change, not only the first.
            Changed?.Invoke();
        }

        public class CertificationChoice : NotifyPropertyChangedBase
        {
            private readonly Action mOnChanged;
            private bool mIsSelected;

            public CertificationChoice(WcfCertification certification, bool isSelected, Action onChanged)
            {
                Certification = certification;
                mIsSelected = isSelected;
                mOnChanged = onChanged;
            }

            public WcfCertification Certification { get; }

            public bool IsSelected
            {
                get => mIsSelected;
                set
                {
                    if (mIsSelected != value)
                    {
                        mIsSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                        // Called only on a real change and after the notification; unticking and
                        // then reticking still leaves the editor marked changed.
                        mOnChanged();
                    }
                }
            }
        }
    }
}
