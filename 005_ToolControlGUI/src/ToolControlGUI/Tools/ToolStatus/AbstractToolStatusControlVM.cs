/*
 * Derived classes supply the status collection, the add and diagnostics commands, which status
 * types they support and what choosing one does. This class builds the shared command that
 * forwards the chosen screen object to OnStatusTypeSelected. It also wraps the statuses and the
 * status types in collection views, filtering the type view through IsStatusTypeSupported. Refresh
 * does nothing until the Create methods have built the views.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolStatus
{
    //  The statuses of a tool and the status types that can be set on it: choosing a type sets, clears or undoes it
    public abstract class AbstractToolStatusControlVM : NotifyPropertyChangedBase
    {
        protected readonly IDisplayManagerInfo mInfo;
        protected readonly List<WcfStatusType> mStatusTypes;
        /// <summary>
        /// Read by offset from StatusAdd; when null, every status permission reads false.
        /// </summary>
        protected bool[] mPermissions;

        protected AbstractToolStatusControlVM(IDisplayManagerInfo info, List<WcfStatusType> statusTypes)
        {
            mInfo = info;
            // Null becomes an empty list, so the filtered view has nothing to show instead of
            // failing.
            mStatusTypes = statusTypes ?? new List<WcfStatusType>();

            StatusTypeSelectedCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolStatusControl_StatusTypeSelectedCommand,
                HandlerType.Feedback,
                true)
            {
                ExecuteDelegate = x => OnStatusTypeSelected(x as IScreenObject)
            };
        }

        public abstract ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; }

        public ICollectionView ToolStatusesCollectionView { get; private set; }

        public ICollectionView AvailableStatusTypesCollectionView { get; private set; }

        public ICommand StatusTypeSelectedCommand { get; }

        public abstract ICommand AddStatusCommand { get; }

        public abstract ICommand DiagnosticsCommand { get; }

        public void Refresh()
        {
            // Views not yet created are skipped.
            ToolStatusesCollectionView?.Refresh();
            AvailableStatusTypesCollectionView?.Refresh();
        }

        protected abstract bool IsStatusTypeSupported(WcfStatusType statusType);

        protected abstract void OnStatusTypeSelected(IScreenObject screenObjectDisplay);

        protected void CreateToolStatusesCollectionViewSource()
        {
            // Reads the abstract property, so call this only once the derived class can supply it;
            // a null collection leaves no view.
            ToolStatusesCollectionView = ToolStatusesCollection == null ? null : new CollectionViewSource { Source = ToolStatusesCollection }.View;
        }

        protected void CreateAvailableStatusTypesCollectionView()
        {
            AvailableStatusTypesCollectionView = new CollectionViewSource { Source = mStatusTypes }.View;
            // The filter is re-run on Refresh, so support that depends on the tool's state shows
            // up after a refresh.
            AvailableStatusTypesCollectionView.Filter = x => IsStatusTypeSupported((WcfStatusType)x);
        }

        /// <summary>
        /// Whether the user may set and clear statuses of the type: the StatusAdd permission of that status type
        /// </summary>
        protected (bool set, bool clear) GetStatusPermissions(int statusTypeId)
        {
            // Each status type has its own flag at offset StatusAdd + id - 1: type 1 reads the
            // StatusAdd slot itself and type 3 reads the slot two past it. An index outside the
            // array, or a null array, gives false.
            bool allowed = mPermissions?.ElementAtOrDefault((int)Permissions.StatusAdd + statusTypeId - 1) ?? false;
            // The same flag governs both setting and clearing.
            return (allowed, allowed);
        }
    }
}
