/*
 * Overlay view model for creating a notification subscription that runs from a source location to
 * one employee or one group. The constructor resolves the source location, falling back to the
 * current location, and loads the employees and groups that can be chosen for it over one database
 * connection. It then builds the two collection views inside the ThreadHelper delegate.
 * AnswerCommand passes its bool parameter to Answered. On save, Answered builds a
 * WcfNotificationUpdate with no email or text events, validates it against the database, hands it
 * to the callback and finishes the overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class AddNotificationVM : AbstractOverlayVM
    {
        /// <summary>
        /// Receives the validated update. If it is null, saving only validates and then finishes.
        /// </summary>
        private readonly Action<ToolControlSystem.Wcf.WcfNotificationUpdate> mCallback;
        /// <summary>
        /// Null means the current location of Info is the source, both when loading the choices and
        /// when saving.
        /// </summary>
        private readonly WcfLocation mSourceLocation;

        public ICommand AnswerCommand { get; }

        private string mSourceLocationName;
        public string SourceLocationName
        {
            get { return mSourceLocationName; }
            set
            {
                mSourceLocationName = value;
                OnPropertyChanged("SourceLocationName");
            }
        }

        private bool mSendToEmployee;
        public bool SendToEmployee
        {
            get { return mSendToEmployee; }
            set
            {
                // The change is raised only when the value really changes, so setting the same
                // value again raises nothing. SourceLocationName, SelectedEmployee and
                // SelectedGroup raise a change on every set.
                if (value != mSendToEmployee)
                {
                    mSendToEmployee = value;
                    OnPropertyChanged("SendToEmployee");
                }
            }
        }

        private bool mSendToGroup;
        public bool SendToGroup
        {
            get { return mSendToGroup; }
            set
            {
                if (value != mSendToGroup)
                {
                    mSendToGroup = value;
                    OnPropertyChanged("SendToGroup");
                }
            }
        }

        private CollectionViewSource mDestEmployeesCollection;
        public ICollectionView DestEmployeesView { get; private set; }
        private ObjectProfilePicker mSelectedEmployee;
        public ObjectProfilePicker SelectedEmployee
        {
            get { return mSelectedEmployee; }
            set
            {
                mSelectedEmployee = value;
                OnPropertyChanged("SelectedEmployee");
            }
        }

        private CollectionViewSource mDestGroupsCollection;
        public ICollectionView DestGroupsView { get; private set; }
        private ObjectProfilePicker mSelectedGroup;
        public ObjectProfilePicker SelectedGroup
        {
            get { return mSelectedGroup; }
            set
            {
                mSelectedGroup = value;
                OnPropertyChanged("SelectedGroup");
            }
        }

        public AddNotificationVM(IDisplayManagerInfo info, Action<ToolControlSystem.Wcf.WcfNotificationUpdate>
            callback, ToolControlSystem.Wcf.WcfLocation location)
            : base(info)
        {
            List<ObjectProfilePicker> employees, groups;
            mCallback = callback;
            mSourceLocation = location;

            // Uses the same null fallback that Answered uses for SourceLocationId, so the loaded
            // lists and the saved source always match.
            int locationId = location == null ? Info.CurrentLocation.Id : location.Id;
            SourceLocationName = location == null ? Info.CurrentLocation.Name : location.Name;

            // Employee is the default destination. If both flags are false, the update carries
            // neither destination id.
            SendToEmployee = true;
            using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                EmployeeLocationProfilesDb employeeDb = new EmployeeLocationProfilesDb(connection);
                // Both queries take the current employee's id as well as the location. The results
                // are ordered by DisplayName, so the pickers list entries alphabetically.
                employees = employeeDb.GetEmployeesProfilePickerForLocation(locationId, Info.CurrentEmployee.Id).OrderBy(e => e.DisplayName).ToList();

                GroupsLocationsProfilesDb groupDb = new GroupsLocationsProfilesDb(connection);
                groups = groupDb.GetGroupsProfilePickerForLocation(locationId, Info.CurrentEmployee.Id).OrderBy(g => g.DisplayName).ToList();
            }

            // A CollectionViewSource is a WPF DispatcherObject tied to the thread that creates it,
            // so the sources and views are created inside this delegate. The change notifications
            // let bound controls pick up views that did not exist when binding first happened.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mDestEmployeesCollection = new CollectionViewSource() { Source = employees };
                DestEmployeesView = mDestEmployeesCollection.View;
                OnPropertyChanged("DestEmployeesView");

                mDestGroupsCollection = new CollectionViewSource() { Source = groups };
                DestGroupsView = mDestGroupsCollection.View;
                OnPropertyChanged("DestGroupsView");
            });

            // The command parameter must be a boxed bool: true saves and false only finishes. Any
            // other parameter makes the cast throw before Answered runs.
            AnswerCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RadioButton, HandlerType.FirstError)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool)x)
            };
        }

        private void Answered(bool saveNotification)
        {
            if (saveNotification)
            {
                // Only the destination whose flag is set is copied, and a missing selection gives
                // null. For example, SendToEmployee true, SendToGroup false and a SelectedEmployee
                // with ObjectId 7 give DestEmployeeId 7 and DestGroupId null. The event arrays
                // start empty.
                var notification = new ToolControlSystem.Wcf.WcfNotificationUpdate()
                {
                    SourceLocationId = mSourceLocation == null ? Info.CurrentLocation.Id : mSourceLocation.Id,
                    DestEmployeeId = SendToEmployee ? SelectedEmployee?.ObjectId : (int?)null,
                    DestGroupId = SendToGroup ? SelectedGroup?.ObjectId : (int?)null,
                    EmailEvents = new ToolControlSystem.Enums.ToolStatuses[0],
                    TextEvents = new ToolControlSystem.Enums.ToolStatuses[0],
                };

                List<ValidationError> errors;
                using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    connection.Open();
                    errors = WcfNotificationUpdateValidator.Validate(notification, connection);
                }
                // Throwing here skips the callback and OnFinished, so nothing is passed on and the
                // overlay is not finished. The exception propagates into the AdvancedCommand that
                // was built with the same ConditionLocations value.
                if (errors.Count > 0)
                {
                    throw new ToolControlValidationException(ConditionLocations.RadioButton, errors);
                }
                mCallback?.Invoke(notification);
            }

            // Reached both on cancel and after a successful save.
            OnFinished();
        }

        /// <summary>
        /// Always reports a change, whatever the user has done.
        /// </summary>
        public override bool IsChanged
        {
            get { return true; }
        }
    }
}
