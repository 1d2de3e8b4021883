/*
 * Overlay that edits which generic locations belong to a template. All candidates sit in one
 * Children collection, and each item's IsSelected flag decides which of two sorted views shows it.
 * The selected view shows flagged items. The available view shows unflagged items and also narrows
 * them by a filter text. Toggling an item, typing filter text, or a generic update event refreshes
 * both views. Finish passes the flagged items to the callback, and Cancel passes null; both then
 * close the overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;

namespace ToolControlGUI.Locations.Templates
{
    public class TemplateChildrenSelectorOverlayVM : AbstractOverlayVM
    {
        #region Private Variables

        /// <summary>
        /// Receives the chosen generics on Finish, or null on Cancel.
        /// </summary>
        private readonly Action<IList<GenericForTemplateDisplay>> mCallback;
        /// <summary>
        /// Refreshes the views after the delay given at construction, so every keystroke in the
        /// filter does not force a refresh.
        /// </summary>
        private OneShotTimer mFilterDelayTimer;
        private string mNewChildName;
        private CollectionViewSource mSelectedChildren;
        private CollectionViewSource mAvailableChildren;
        /// <summary>
        /// Case-insensitive substring that the available view must contain; blank means no
        /// filtering.
        /// </summary>
        private string mFilterTextAvailable;
        #endregion Private Variables
        #region Public Variables

        public string NewChildName
        {
            get => mNewChildName;
            set 
            {
                mNewChildName = value;
                OnPropertyChanged("NewChildName");
            }
        }
        #endregion Public Variables
        #region Construction and Destruction

        public TemplateChildrenSelectorOverlayVM(int templateId, string templateName, IDisplayManagerInfo info, Action<IList<GenericForTemplateDisplay>> callback)
            : base(info)
        {
            mCallback = callback;
            // Each call to Start from FilterTextChanged sets this timer off, and when it expires
            // it refreshes the views.
            mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);

            TemplateName = templateName;

            ToggleIsSelectedListCommand = new AdvancedCommand(info.ErrorHandlerFactory, 
                ConditionLocations.TEMPLATE_CHILDREN_SELECTOR_VM_TOGGLE_IS_SELECTED_LIST_COMMAND,
                GuiShared.HandlerType.SimpleHandler)
            {
                CanExecuteDelegate = (x) => { return true; },
                ExecuteDelegate = ToggleIsSelectedListCommandExecute
            };

            ToggleIsSelectedCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.TEMPLATE_CHILDREN_SELECTOR_VM_TOGGLE_IS_SELECTED_COMMAND,
                GuiShared.HandlerType.SimpleHandler)
            {
                CanExecuteDelegate = (x) => { return true; },
                ExecuteDelegate = ToggleIsSelectedCommandExecute
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.TEMPLATE_CHILDREN_SELECTOR_VM_CANCEL_COMMAND,
                GuiShared.HandlerType.SimpleHandler)
            {
                CanExecuteDelegate = (x) => { return true; },
                ExecuteDelegate = (x) => { CancelCommandExecute(); }
            };

            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.TEMPLATE_CHILDREN_SELECTOR_VM_FINISH_COMMAND,
                GuiShared.HandlerType.SimpleHandler)
            {
                CanExecuteDelegate = (x) => { return true; },
                ExecuteDelegate = (x) => { FinishCommandExecute(); }
            };

            CreateNewCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.TEMPLATE_CHILDREN_SELECTOR_VM_CREATE_NEW_COMMAND,
                GuiShared.HandlerType.SimpleHandler)
            {
                CanExecuteDelegate = (x) => { return !string.IsNullOrWhiteSpace(NewChildName); },
                ExecuteDelegate = (x) => { CreateNewCommandExecute(); }
            };

            // Keeps Children in step with generics that are created or deactivated elsewhere;
            // Dispose removes this subscription.
            Info.EventManager.GetEvent<LocationGenericUpdateEvent>().Subscribe(OnLocationGenericUpdatedEvent, ThreadOption.BackgroundThread, true);

            List<GenericForTemplateDisplay> items;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // Loads every generic that can be chosen, with IsSelected set for those already in
                // the template.
                items = new LocationGenericDb(dbConnection, false).GetDisplaySelectableListForTemplateId(templateId);
            }

            // Both views share the same Children source, but each has its own filter. So moving an
            // item between lists only flips IsSelected and then refreshes; nothing is added or
            // removed.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(delegate
            {
                Children = new ObservableCollectionRange<GenericForTemplateDisplay>(items);
                mSelectedChildren = new CollectionViewSource() { Source = Children };
                SelectedChildrenView = mSelectedChildren.View;
                SelectedChildrenView.Filter = SelectedChildrenViewFilter;
                SelectedChildrenView.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));

                mAvailableChildren = new CollectionViewSource() { Source = Children };
                AvailableChildrenView = mAvailableChildren.View;
                AvailableChildrenView.Filter = AvailableChildrenViewFilter;
                AvailableChildrenView.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));

            });

            RefreshCollections();
        }

        public string TemplateName { get; }
        /// <summary>
        /// Must be called to stop the timer and unsubscribe; otherwise update events keep reaching
        /// this object.
        /// </summary>
        public void Dispose()
        {
            mFilterDelayTimer?.Dispose();
            mFilterDelayTimer = null;

            Info.EventManager.GetEvent<LocationGenericUpdateEvent>().Unsubscribe(OnLocationGenericUpdatedEvent);
        }
        #endregion Construction and Destruction

        private void OnFilterDelayTimerExpired()
        {
            RefreshCollections();
        }

        private void RefreshCollections()
        {
            // Both views need a refresh after any change to IsSelected or to the filter text,
            // because filters are not re-run on their own.
            ThreadHelper.RefreshOnUIThread(SelectedChildrenView);
            ThreadHelper.RefreshOnUIThread(AvailableChildrenView);
        }

        /// <summary>
        /// Reloads the changed generic. It drops a listed one that is now deactivated, and adds one
        /// not yet listed, unselected, so it appears under available.
        /// </summary>
        private void OnLocationGenericUpdatedEvent(int id)
        {
            WcfLocationGeneric genericFromDb;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                var locationGenericDb = new LocationGenericDb(dbConnection, false);

                genericFromDb = locationGenericDb.GetById(id);
            }

            //Deactivated
            var genericDisplay = Children.FirstOrDefault((c) => { return c.Id == id; });
            if (genericFromDb != null && genericFromDb.Deactivated && genericDisplay != null)
            {
                Children.Remove(genericDisplay);
            }
            if (genericDisplay == null && genericFromDb != null)
            {
                Children.Add(new GenericForTemplateDisplay(genericFromDb.Id, genericFromDb.Name));
            }

            RefreshCollections();
        }

        /// <summary>
        /// Passes only items with IsSelected set; anything that is not a GenericForTemplateDisplay
        /// is hidden.
        /// </summary>
        private bool SelectedChildrenViewFilter(object item)
        {
            var child = item as GenericForTemplateDisplay;
            if (child == null || child.IsSelected == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes unselected items whose DisplayName contains the filter text, ignoring case. For
        /// example, filter "bay" keeps "Tool Bay 2" and hides "Cart".
        /// </summary>
        private bool AvailableChildrenViewFilter(object item)
        {
            var child = item as GenericForTemplateDisplay;
            if (child == null || child.IsSelected == true)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(mFilterTextAvailable) == false)
            {
                if(child.DisplayName.IndexOf(mFilterTextAvailable, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        #region Public Variables

        public System.ComponentModel.ICollectionView SelectedChildrenView { get; private set; }
        public System.ComponentModel.ICollectionView AvailableChildrenView { get; private set; }

        public ObservableCollectionRange<GenericForTemplateDisplay>  Children { get; set; }
        public ICommand ToggleIsSelectedCommand { get; }
        public ICommand ToggleIsSelectedListCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand CreateNewCommand { get; }
        public ICommand DeactivateCommand { get; }

        public string FilterTextAvailable
        {
            get => mFilterTextAvailable;
            set
            {
                // The views are not refreshed here; the delay timer refreshes them later.
                mFilterTextAvailable = value;
                OnPropertyChanged("FilterTextAvailable");
                FilterTextChanged();
            }
        }
        #endregion Public Variables

        protected virtual void FilterTextChanged()
        {
            mFilterDelayTimer.Start();
        }

        #region Command Handlers
        /// <summary>
        /// Flips each item in a multi-selection, so a mixed group swaps sides, then refreshes once.
        /// </summary>
        private void ToggleIsSelectedListCommandExecute(object itemList)
        {
            var items = ((System.Collections.IList)itemList).Cast<GenericForTemplateDisplay>();
            if (items != null)
            {
                foreach (var i in items)
                {
                    i.IsSelected = !i.IsSelected;
                }
                RefreshCollections();
            }
        }

        /// <summary>
        /// Flips one item between the available and selected lists.
        /// </summary>
        private void ToggleIsSelectedCommandExecute(object item)
        {
            var child = (GenericForTemplateDisplay)item;
            if(child != null)
            {
                child.IsSelected = !child.IsSelected;
                RefreshCollections();
            }
        }

        private void CreateNewCommandExecute()
        {
            // -1 asks the service to create a new generic.
            int idToUse = -1;

            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();

                var locationGenericDb = new LocationGenericDb(dbConnection, false);
                int existingId = locationGenericDb.GetIdByName(NewChildName);
                // When a deactivated generic already has this name, its id is used, so the update
                // targets that record instead of a new one.
                if (existingId != -1 && locationGenericDb.GetById(existingId).Deactivated == true)
                {
                    idToUse = existingId;
                }
            }

            var updater = new LocationGenericGuiUpdater(new WcfLocationGeneric(idToUse, NewChildName, LocationGenericTypes.Generic));
            // Validation runs before sending; the name field is cleared only after both steps
            // return.
            updater.ValidateUpdate(Info);
            updater.SendUpdateToService(Info);

            NewChildName = string.Empty;
        }

        private void CancelCommandExecute()
        {
            mCallback?.Invoke(null);
            OnFinished();
        }

        private void FinishCommandExecute()
        {
            // Only the flagged items are returned, in Children order, not in sorted view order.
            mCallback?.Invoke(Children.Where((c) => { return c.IsSelected; }).ToList());

            OnFinished();
        }
        #endregion
    }
}
