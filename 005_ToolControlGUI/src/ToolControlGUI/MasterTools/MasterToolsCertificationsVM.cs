using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Employees.Certifications;
using ToolControlSystem.Enums;

namespace ToolControlGUI.MasterTools
{
    //  The certifications an employee needs for the selected master tool, ticked among all certifications
    public class MasterToolsCertificationsVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        private bool mCanEdit;
        private bool mIsChanged;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public MasterToolsCertificationsVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public ObservableCollection<EmployeeCertificationsEditorVM.CertificationChoice> Certifications { get; } = new ObservableCollection<EmployeeCertificationsEditorVM.CertificationChoice>();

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

        //  The ids of the certifications required, null when unchanged
        public IEnumerable<int> GetUpdate()
        {
            return mIsChanged ? Certifications.Where(c => c.IsSelected).Select(c => c.Certification.Id) : null;
        }

        private void Load(int masterToolId, bool[] permissions)
        {
            CanEdit = permissions != null && permissions[(int)Permissions.MasterToolsEdit];
            Certifications.Clear();
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var required = masterToolId < 0 ? new HashSet<int>()
                    : new HashSet<int>(new MasterTools_CertificationsGetter(dbConnection).FilterByMasterToolId(masterToolId).Select(r => r.Id2));
                foreach (var certification in new WcfCertificationGetter(dbConnection).GetAll().OrderBy(c => c.DisplayName))
                {
                    Certifications.Add(new EmployeeCertificationsEditorVM.CertificationChoice(certification, required.Contains(certification.Id), OnChoiceChanged));
                }
            }
            mIsChanged = false;
        }

        private void OnChoiceChanged()
        {
            mIsChanged = true;
            Changed?.Invoke();
        }
    }
}
