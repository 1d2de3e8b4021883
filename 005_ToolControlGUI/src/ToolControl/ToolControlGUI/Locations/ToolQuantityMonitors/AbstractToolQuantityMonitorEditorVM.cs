/*
 * Provides the shared view-model for editing the tool quantity monitors that belong to a selected
 * id. Subclasses supply the monitors for an id and the add behaviour. ChangeSelection and
 * CreateNew both run Refresh. Refresh reloads the backing collection, fills each monitor's
 * location path, part number, description and units through per-instance caches, and rebuilds the
 * filtered, sorted view on the UI thread. Add and edit go through overlays, and delete acts on the
 * row directly; each then raises Changed and refreshes the filter. GetUpdate later collects the
 * monitors flagged as changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using System.Data.Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared;
using ToolControlGUI.AdminClient;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using WcfMasterTool = ToolControlSystem.Wcf.WcfMasterTool;
using WcfToolQuantityMonitor = ToolControlSystem.Wcf.WcfToolQuantityMonitor;
using WcfUnit = ToolControlSystem.Wcf.WcfUnit;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public abstract class AbstractToolQuantityMonitorEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI {
        public AbstractToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info) {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
                mQuantityMonitors = new ObservableCollectionRange<WcfToolQuantityMonitor>();
            });
            // With id -1, RefreshShow sets Show to false, so the editor starts hidden until a
            // selection arrives.
            RefreshShow(-1);
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolQuantityMonitorEditor_SaveNew, HandlerType.ShowError) {
                CanExecuteDelegate = x => {
                    return AddCommandCanExecute();
                },
                ExecuteDelegate = x => {
                    AddCommandExecute();
                }
            };
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolQuantityMonitorEditor_SaveExisting, HandlerType.ShowError) {
                CanExecuteDelegate = x => {
                    // The command parameter is the grid row; a null row gives a null LocationID,
                    // which disables both edit and delete.
                    return EditOrDeleteCommandCanExecute(((WcfToolQuantityMonitor)x)?.LocationID);
                },
                ExecuteDelegate = x => {
                    EditCommandExecute((WcfToolQuantityMonitor)x);
                }
            };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolQuantityMonitorEditor_Delete, HandlerType.ShowError) {
                CanExecuteDelegate = x => {
                    return EditOrDeleteCommandCanExecute(((WcfToolQuantityMonitor)x)?.LocationID);
                },
                ExecuteDelegate = x => {
                    DeleteCommandExecute((WcfToolQuantityMonitor)x);
                }
            };
        }

        /// <summary>
        /// Refresh replaces this source and QuantityMonitorView each time it runs, so bindings must
        /// follow the property change rather than keep the old view.
        /// </summary>
        private CollectionViewSource mQuantityMonitorCollection;
        public ICollectionView QuantityMonitorView { get; private set; }

        private ObservableCollectionRange<WcfToolQuantityMonitor> mQuantityMonitors;

        private bool mShow;
        /// <summary>
        /// Change notification is raised on every set, even when the value is the same.
        /// </summary>
        public bool Show
        {
            get { return mShow; }
            set
            {
                mShow = value;
                OnPropertyChanged(nameof(Show));
            }
        }
        private void RefreshShow(int selectedId)
        {
            // The editor shows only with a service interface and a non-negative id; for example,
            // id 5 with a null ServiceInterface still hides it.
            Show = mInfo.ServiceInterface != null && selectedId >= 0;
        }

        protected int mSelectedId = -1;
        public virtual bool ShowMasterToolColumns => true;
        #region Table cache
        /// <summary>
        /// These caches are keyed by location id and master tool id, and nothing in this class
        /// clears them. A path or part detail read once is reused for the life of the instance.
        /// </summary>
        private readonly Dictionary<int, string> mLocationPaths = new Dictionary<int, string>();
        private readonly Dictionary<int, Tuple<string, string>> mMasterToolInfo = new Dictionary<int, Tuple<string, string>>();
        /// <summary>
        /// This may hold null for tools without an issue unit. It is always filled together with
        /// mMasterToolInfo, so the lookup by master tool id finds a key.
        /// </summary>
        private readonly Dictionary<int, string> mUnits = new Dictionary<int, string>();
        #endregion

        public ICommand AddCommand { get; }
        protected abstract void AddCommandExecute();
        protected abstract bool AddCommandCanExecute();

        /// <summary>
        /// Either id being null means the picker was cancelled. Display names are loaded before the
        /// duplicate check so the message can show the part number and the path.
        /// </summary>
        protected void OnNewSelectionPicked(int? locationId, int? masterToolId)
        {
            if (masterToolId == null || locationId == null)
            {
                Log.Write("Cancelled by user");
                return;
            }
            var item = new WcfToolQuantityMonitor { LocationID = locationId.Value, MasterToolID = masterToolId.Value };
            LoadDisplayName(item);
            // A location and master tool pair may appear only once. A duplicate shows a message
            // overlay, and nothing is added.
            if (mQuantityMonitors.Any(qm => qm.LocationID == locationId && qm.MasterToolID == masterToolId))
            {
                var overlay = new MessageOverlayVM($"{GUIStrings.Invalid}: {item.PartNumber} ({item.LocationPath}) \n{GUIStrings.AlreadyInUse}", mInfo);
                overlay.Launch();
            }
            else
            {
                // The item joins the collection only in OnNewComplete, after the overlay finishes
                // without cancel.
                var overlay = new ToolQuantityMonitorOverlayVM(mInfo, item, (wasCancelled) => OnNewComplete(item, wasCancelled));
                overlay.Launch();
            }
        }
        protected void OnNewComplete(WcfToolQuantityMonitor item, bool wasCancelled)
        {
            // Items flagged as deleted are also dropped here, alongside cancelled ones.
            if (!item.IsDeleted && !wasCancelled)
            {
                mQuantityMonitors.Add(item);
                Changed?.Invoke();
                OnFilterRefresh();
            }
            else
            {
                Log.Write("User cancelled");
            }
        }

        public ICommand EditCommand { get; }
        private void EditCommandExecute(WcfToolQuantityMonitor item)
        {
            // The overlay edits the row in place, but it writes values and IsChanged only on save,
            // so cancelling leaves the row as it was.
            var overlay = new ToolQuantityMonitorOverlayVM(mInfo, item, OnEditComplete);
            overlay.Launch();
        }
        private void OnEditComplete(bool wasCancelled)
        {
            if (!wasCancelled)
            {
                Changed?.Invoke();
                OnFilterRefresh();
            }
        }

        public ICommand DeleteCommand { get; }
        private void DeleteCommandExecute(WcfToolQuantityMonitor qtyMonitor)
        {
            // The row is not removed from the collection; the view filter hides it once IsDeleted
            // is set.
            qtyMonitor.Delete();
            Changed?.Invoke();
            OnFilterRefresh();
        }

        /// <summary>
        /// Opens its own connection on each call and returns the EditToolOptions permission result
        /// for the current employee at the monitor's location. A null location returns false
        /// without a query.
        /// </summary>
        protected bool EditOrDeleteCommandCanExecute(int? locationId)
        {
            if (locationId == null)
            {
                return false;
            }
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                return new LocationTreeDb(dbConnection)
                    .PermissionCheck(mInfo.CurrentEmployee.Id, locationId.Value, Permissions.EditToolOptions);
            }
        }


        /// <summary>
        /// The cast has no type check, so the view source must hold only WcfToolQuantityMonitor
        /// items.
        /// </summary>
        private Predicate<object> Filter => (item) =>
        {
            var castItem = (WcfToolQuantityMonitor)item;
            return !castItem.IsDeleted && FilterPredicate(item);
        };

        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// The permissions argument is ignored; only the id drives the reload.
        /// </summary>
        public virtual void ChangeSelection(int id, bool[] permissions)
        {
            Refresh(id);
        }
        private void Refresh(int id)
        {
            RefreshShow(id);
            List<WcfToolQuantityMonitor> items;
            // When nothing is shown, the collection is cleared instead of queried.
            if (id >= 0 && Show)
            {
                items = GetItems(id);
                LoadDisplayNames(items);
            }
            else
            {
                items = new List<WcfToolQuantityMonitor>();
            }
            mQuantityMonitors.ClearAndAddRange(items);
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
                // On the first refresh the view is null, so oldSort is null and the PartNumber
                // ascending sort applies. Later refreshes carry over only the first sort
                // description.
                var oldSort = QuantityMonitorView?.SortDescriptions.FirstOrDefault();
                mQuantityMonitorCollection = new CollectionViewSource() { Source = mQuantityMonitors };
                QuantityMonitorView = mQuantityMonitorCollection.View;
                QuantityMonitorView.Filter = Filter;
                OnPropertyChanged(nameof(QuantityMonitorView));
                if (oldSort != null)
                {
                    QuantityMonitorView.SortDescriptions.Add(oldSort.Value);
                }
                else
                {
                    QuantityMonitorView.SortDescriptions.Add(new SortDescription(nameof(WcfToolQuantityMonitor.PartNumber), ListSortDirection.Ascending));
                }
            });
        }
        /// <summary>
        /// Refresh(-1) empties the collection and sets Show to false.
        /// </summary>
        public virtual void CreateNew(int locationId, bool[] permissions)
        {
            Refresh(-1);
        }

        /// <summary>
        /// Called only with a non-negative id while Show is true.
        /// </summary>
        protected abstract List<WcfToolQuantityMonitor> GetItems(int id);

        private void LoadDisplayName(WcfToolQuantityMonitor item)
        {
            LoadDisplayNames(new List<ToolControlSystem.Wcf.WcfToolQuantityMonitor> { item });
        }
        /// <summary>
        /// All items share one connection, and the database is queried only for ids missing from
        /// the caches.
        /// </summary>
        private void LoadDisplayNames(List<WcfToolQuantityMonitor> items)
        {
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var locationTreeDb = new LocationTreeDb(dbConnection);
                var masterToolGetter = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache);
                var unitGetter = new WcfUnitGetter(dbConnection);
                foreach (var item in items)
                {
                    // Location path
                    if (!mLocationPaths.TryGetValue(item.LocationID, out var locationPath))
                    {
                        // The path is cached by location id alone, so a cached path is reused even
                        // if the current location passed here changes.
                        locationPath = locationTreeDb.GetLocationPath(item.LocationID, mInfo.CurrentLocation.Id);
                        mLocationPaths.Add(item.LocationID, locationPath);
                    }
                    item.LocationPath = locationPath;

                    // Part number / description
                    if (!mMasterToolInfo.TryGetValue(item.MasterToolID, out var partNumDesc))
                    {
                        WcfMasterTool masterTool = masterToolGetter.GetByPrimaryKey(item.MasterToolID);
                        partNumDesc = new Tuple<string, string>(masterTool.PartNumber, masterTool.Description);
                        mMasterToolInfo.Add(item.MasterToolID, partNumDesc);
                        if (masterTool.IssueUnit != null)
                        {
                            // When a tool has no issue unit, null is stored, so the lookup below
                            // still finds the key.
                            mUnits.Add(item.MasterToolID, unitGetter.GetByPrimaryKey(masterTool.IssueUnit.Value).DisplayName);
                        }
                        else
                        {
                            mUnits.Add(item.MasterToolID, null);
                        }
                    }
                    item.PartNumber = partNumDesc.Item1;
                    item.Description = partNumDesc.Item2;
                    item.Units = mUnits[item.MasterToolID];
                }
            }
        }

        public WcfToolQuantityMonitor[] GetUpdate()
        {
            // Returns null rather than an empty array when nothing changed, so callers must check
            // for null.
            var changedItems = mQuantityMonitors.Where((m) => m.IsChanged).ToArray();
            if (changedItems.Length == 0)
            {
                return null;
            }
            return changedItems;
        }

        /// <summary>
        /// The view is refreshed through the UI-thread helper so the filter runs again, for example
        /// after a delete.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            BaseThreadHelper.RefreshOnUIThread(QuantityMonitorView);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
