using System;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.AdminClient
{
    //  The view model of an admin client tab, as TabController asks it about unsaved changes and hot links
    public interface IAdminTabItem : IDisposable
    {
        bool IsChanged { get; }
        bool IsSelected { get; set; }
        bool IsFiltered { get; }

        bool SaveChanges();
        void ClearChanges();
        void ClearFilters();
        void ExecuteHotLink(HotLinkNavigationInfo hotLink);

        //  A tab whose save completes later calls delaySuccessCallback then; a plain tab saves at once
        bool SaveChanges(Action delaySuccessCallback)
        {
            return SaveChanges();
        }

        bool IsChangedWithInfo(out string changeType)
        {
            changeType = null;
            return IsChanged;
        }
    }
}
