/*
 * Overlay view model for editing which events an existing notification subscription reports. The
 * source and destination are copied from the given update and never change; the constructor only
 * turns their ids into display text. Every status type from the database becomes two independent
 * check items, one for email and one for text, each pre-checked from the update's event arrays. On
 * save, Answered rebuilds a WcfNotificationUpdate from the flags and the checked items, validates
 * it over a fresh connection, passes it to the callback and finishes the overlay.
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
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared;
using ToolControlGUI.Shared;


namespace ToolControlGUI.Subscriptions.Notifications
{
    public class EditNotificationVM : AbstractOverlayVM
    {
        private readonly Action<ToolControlSystem.Wcf.WcfNotificationUpdate> mCallback;

        /// <summary>
        /// Kept as-is from the incoming update and written back unchanged on save, so an edit can
        /// never move the subscription to another source or destination.
        /// </summary>
        private readonly int mSourceLocationId;
        private readonly int? mDestEmployeeId, mDestGroupId;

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

        private string mDestinationLabel;
        public string DestinationLabel
        {
            get { return mDestinationLabel; }
            set
            {
                mDestinationLabel = value;
                OnPropertyChanged("DestinationLabel");
            }
        }

        private string mDestinationName;
        public string DestinationName
        {
            get { return mDestinationName; }
            set
            {
                mDestinationName = value;
                OnPropertyChanged("DestinationName");
            }
        }

        /// <summary>
        /// The four flags here are plain bindable booleans that raise a change on every set. They
        /// are seeded from the update and copied back on save.
        /// </summary>
        private bool mEmailAllStatuses;
        public bool EmailAllStatuses
        {
            get { return mEmailAllStatuses; }
            set
            {
                mEmailAllStatuses = value;
                OnPropertyChanged("EmailAllStatuses");
            }
        }

        private bool mEmailAlerts;
        public bool EmailAlerts
        {
            get { return mEmailAlerts; }
            set
            {
                mEmailAlerts = value;
                OnPropertyChanged("EmailAlerts");
            }
        }

        /// <summary>
        /// Its Source is the List&lt;StatusListItem&gt; built in the constructor, and Answered
        /// reads that list back. The Source must stay a List&lt;StatusListItem&gt;; otherwise the
        /// as-cast yields null and the query over it throws.
        /// </summary>
        private CollectionViewSource mEmailEventsCollection;
        public ICollectionView EmailEventsView { get; private set; }

        private bool mTextAllStatuses;
        public bool TextAllStatuses
        {
            get { return mTextAllStatuses; }
            set
            {
                mTextAllStatuses = value;
                OnPropertyChanged("TextAllStatuses");
            }
        }

        private bool mTextAlerts;
        public bool TextAlerts
        {
            get { return mTextAlerts; }
            set
            {
                mTextAlerts = value;
                OnPropertyChanged("TextAlerts");
            }
        }

        private CollectionViewSource mTextEventsCollection;
        public ICollectionView TextEventsView { get; private set; }

        public EditNotificationVM(IDisplayManagerInfo info, Action<ToolControlSystem.Wcf.WcfNotificationUpdate> callback,
            ToolControlSystem.Wcf.WcfNotificationUpdate update) : base(info)
        {
            mCallback = callback;
            // The update must be non-null, and at least one destination id must be set.
            mSourceLocationId = update.SourceLocationId;
            mDestEmployeeId = update.DestEmployeeId;
            mDestGroupId = update.DestGroupId;

            List<ToolControlSystem.Wcf.WcfStatusType> statuses;
            using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                WcfLocationGetter locationGetter = new WcfLocationGetter(connection);
                SourceLocationName = locationGetter.GetByPrimaryKey(update.SourceLocationId).DisplayName;
                // An employee destination takes precedence when set. Otherwise DestGroupId is
                // expected, and .Value throws InvalidOperationException if it is null as well. The
                // label is the localized Destination text followed by Employee or Group.
                if (update.DestEmployeeId != null)
                {
                    DestinationLabel = ToolControlSystem.LocalizedText.GUIStrings.Destination + ToolControlSystem.LocalizedText.GUIStrings.Employee;
                    DestinationName = new WcfEmployeeGetter(connection).GetByPrimaryKey(update.DestEmployeeId.Value).DisplayName;
                }
                else
                {
                    DestinationLabel = ToolControlSystem.LocalizedText.GUIStrings.Destination + ToolControlSystem.LocalizedText.GUIStrings.Group;
                    DestinationName = new WcfGroupGetter(connection).GetByPrimaryKey(update.DestGroupId.Value).DisplayName;
                }

                // All status types are loaded once, on the same connection as the name lookups.
                statuses = new WcfStatusTypeGetter(connection).GetAll();
            }

            EmailAllStatuses = update.EmailAllStatuses;
            EmailAlerts = update.EmailAlerts;
            TextAllStatuses = update.TextAllStatuses;
            TextAlerts = update.TextAlerts;

            List<StatusListItem> emailStatusItems = new List<StatusListItem>();
            List<StatusListItem> textStatusItems = new List<StatusListItem>();
            // Items are ordered by DisplayName but show NameText. A status id is matched by
            // casting it to ToolStatuses: for status Id 3, the email item is checked only if
            // EmailEvents contains (ToolStatuses)3, regardless of TextEvents. Both event arrays
            // must be non-null for Contains. Separate item objects per list keep email and text
            // checks apart.
            foreach (ToolControlSystem.Wcf.WcfStatusType status in statuses.OrderBy(st => st.DisplayName))
            {
                emailStatusItems.Add(new StatusListItem() { Id = status.Id, DisplayName = status.NameText.ToString(), IsChecked = update.EmailEvents.Contains((ToolControlSystem.Enums.ToolStatuses)status.Id) });
                textStatusItems.Add(new StatusListItem() { Id = status.Id, DisplayName = status.NameText.ToString(), IsChecked = update.TextEvents.Contains((ToolControlSystem.Enums.ToolStatuses)status.Id) });
            }

            // Both CollectionViewSource objects are created inside this delegate because they
            // belong to the thread that creates them. Answered reads their sources back through
            // the same helper.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mEmailEventsCollection = new CollectionViewSource() { Source = emailStatusItems };
                EmailEventsView = mEmailEventsCollection.View;
                mTextEventsCollection = new CollectionViewSource() { Source = textStatusItems };
                TextEventsView = mTextEventsCollection.View;
            });

            // As in the add overlay, the parameter must be a bool. The command itself is tied to
            // ConditionLocations.CheckBox.
            AnswerCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.CheckBox, 
                HandlerType.FirstError, false)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool)x)
            };
        }

        private void Answered(bool saveNotification)
        {
            // Logs the choice before acting on it, for both save and cancel.
            Log.Write($"User input: saveNotification: {saveNotification}");
            if (saveNotification)
            {
                ToolControlSystem.Wcf.WcfNotificationUpdate notification = null;
                // Building, validating and the callback all run inside this handler, keyed to
                // ConditionLocations.SaveButton. A validation exception or a callback failure is
                // therefore thrown into the handler rather than out of the command, and OnFinished
                // runs only if every earlier step succeeded.
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.SaveButton, Info, () =>
                {
                    // The event arrays hold only checked items, in the lists' display-name order.
                    // For example, if the email items with Ids 2 and 5 are checked, EmailEvents
                    // becomes [(ToolStatuses)2, (ToolStatuses)5]. The lists are read through the
                    // ThreadHelper delegate because they are the sources of the
                    // CollectionViewSource objects.
                    notification = new ToolControlSystem.Wcf.WcfNotificationUpdate()
                    {
                        SourceLocationId = mSourceLocationId,
                        DestEmployeeId = mDestEmployeeId,
                        DestGroupId = mDestGroupId,
                        EmailAllStatuses = EmailAllStatuses,
                        EmailAlerts = EmailAlerts,
                        EmailEvents = (from x in ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                            () => mEmailEventsCollection.Source as List<StatusListItem>)
                                       where x.IsChecked
                                       select (ToolControlSystem.Enums.ToolStatuses)x.Id).ToArray(),
                        TextAllStatuses = TextAllStatuses,
                        TextAlerts = TextAlerts,
                        TextEvents = (from x in ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                            () => mTextEventsCollection.Source as List<StatusListItem>)
                                       where x.IsChecked
                                       select (ToolControlSystem.Enums.ToolStatuses)x.Id).ToArray(),
                    };

                    List<ValidationError> errors;
                    using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        connection.Open();
                        errors = WcfNotificationUpdateValidator.Validate(notification, connection);
                    }
                    // Throwing skips the callback and OnFinished, so invalid input leaves the
                    // overlay unfinished.
                    if (errors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocations.SaveButton, errors);
                    }

                    mCallback?.Invoke(notification);
                    OnFinished();
                });
            }
            else
            {
                // Cancel finishes without validating or calling back.
                OnFinished();
            }
        }

        /// <summary>
        /// Always reports a change.
        /// </summary>
        public override bool IsChanged
        {
            get { return true; }
        }
    }
}
