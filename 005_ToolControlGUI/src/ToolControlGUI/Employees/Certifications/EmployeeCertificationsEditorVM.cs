using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    //  The certifications the selected employee holds, ticked among all certifications
    public class EmployeeCertificationsEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        private bool mCanEdit;
        private bool mIsChanged;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public EmployeeCertificationsEditorVM(IDisplayManagerInfo info)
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

        //  The ids of the certifications held, null when unchanged
        public IEnumerable<int> GetUpdate()
        {
            return mIsChanged ? Certifications.Where(c => c.IsSelected).Select(c => c.Certification.Id) : null;
        }

        private void Load(int employeeId, bool[] permissions)
        {
            CanEdit = permissions != null && permissions[(int)Permissions.EmployeeInfoEdit];
            Certifications.Clear();
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var held = employeeId < 0 ? new HashSet<int>()
                    : new HashSet<int>(new EmployeeCertificationsGetter(dbConnection).FilterByEmployeeId(employeeId).Select(r => r.Id2));
                foreach (var certification in new WcfCertificationGetter(dbConnection).GetAll().OrderBy(c => c.DisplayName))
                {
                    Certifications.Add(new CertificationChoice(certification, held.Contains(certification.Id), OnChoiceChanged));
                }
            }
            mIsChanged = false;
        }

        private void OnChoiceChanged()
        {
            mIsChanged = true;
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
                        mOnChanged();
                    }
                }
            }
        }
    }
}
