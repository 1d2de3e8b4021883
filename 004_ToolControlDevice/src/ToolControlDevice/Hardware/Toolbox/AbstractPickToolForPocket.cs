/*
 * Base view model for an overlay in which the user picks one of several candidates for a drawer
 * pocket, shown over a drawer image with the pocket's outline. The constructor fills Items on the
 * UI thread and passes a delegate that sets TopItem to the collection's first item. It then loads
 * the pocket outline from the database and builds the select, show-all and cancel commands. The
 * overlay can start in a single-choice confirm mode with its own message, and the show-all command
 * leaves that mode. Subclasses decide what a selection does and end through Finish, which reports
 * once to the optional callback.
 */
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Rectangle = System.Drawing.Rectangle;

namespace ToolControlDevice.Hardware.Toolbox
{
    public abstract class AbstractPickToolForPocket<T> : AbstractOverlayVM
        where T : IPickToolForPocketInfo
    {
        public ImageSource DrawerImageSource { get; }

        private Boolean mSingleChoiceConfirmMode;
        
        protected readonly IDeviceInfo mInfo;
        
        /// <summary>
        /// Setting the mode swaps UserMessage between the single-choice text and the default text,
        /// so it overwrites any message that was set directly.
        /// </summary>
        public Boolean SingleChoiceConfirmMode
        {
            get { return mSingleChoiceConfirmMode; }
            set
            {
                mSingleChoiceConfirmMode = value;
                UserMessage = value ? mSingleChoiceUserMessage : mDefaultUserMessage;
                OnPropertyChanged("SingleChoiceConfirmMode");
            }
        }
        private Rectangle mRoiOutline;
        private Action<Boolean>? mCallback;
        /// <summary>
        /// Holds the user message when no single-choice message is given, so toggling the mode then
        /// leaves the text unchanged.
        /// </summary>
        private readonly String mSingleChoiceUserMessage;
        private readonly String mDefaultUserMessage;
        private readonly Boolean mDefaultToSingleChoiceMode;
        public Rectangle RoiOutline
        {
            get { return mRoiOutline; }
            set { mRoiOutline = value; OnPropertyChanged("RoiOutline"); }
        }

        /// <summary>
        /// This is assigned only inside the constructor's UI-thread call, which is why it has a
        /// private setter.
        /// </summary>
        public ObservableCollectionRange<T> Items { get; private set;  }

        private IScreenObject? mTopItem;
        public IScreenObject? TopItem
        {
            get { return mTopItem; }
            set
            {
                // Notifies only when the reference changes, so assigning the same item again
                // raises no event.
                if (mTopItem != value)
                {
                    mTopItem = value;
                    OnPropertyChanged("TopItem");
                }
            }
        }
        private String? mUserMessage;
        public String? UserMessage
        {
            get { return mUserMessage; }
            set
            {
                mUserMessage = value;
                OnPropertyChanged("UserMessage");
            }
        }
        public String? CancelButtonText { get; }


        public AbstractPickToolForPocket(List<T> choices, ImageSource drawerImage, IDeviceInfo info, String userMessage, String cancelButtonText, int initialPocketId, Action<Boolean>? callback, Boolean defaultToSingleChoiceMode = false, String? singleChoiceMessage = null) : base(info, 0, null)
        {
            mInfo = info;
            DrawerImageSource = drawerImage;
            mCallback = callback;
            mDefaultToSingleChoiceMode = defaultToSingleChoiceMode;
            mDefaultUserMessage = userMessage;
            mSingleChoiceUserMessage = singleChoiceMessage ?? userMessage;

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Items = new ObservableCollectionRange<T>(choices, items => TopItem = items.FirstOrDefault());
            });

            UserMessage = userMessage;
            // This runs the setter, which picks the message for the starting mode and raises both
            // property changes. That replaces the text assigned just above when single-choice mode
            // is the default.
            SingleChoiceConfirmMode = mDefaultToSingleChoiceMode;
            CancelButtonText = cancelButtonText;

            //retrieve the ROI for the selected pocket
            UpdateRoiForPocket(initialPocketId);

            //note: CanExecute delegate does not block execution, in our case it simply causes the button to appear as disabled
            SelectItemCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.PickToolForPocketSelectItem, HandlerType.Overlay, tryShowEnabled: true)
            {
                ExecuteDelegate = x => SelectItemCommandExecute((T)x),
                CanExecuteDelegate = x => true
            };

            // CanExecute follows SingleChoiceConfirmMode, so this button is active only in confirm
            // mode. Executing it switches to the default mode and the default message.
            ShowMultipleChoicesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.PickToolForPocketShowMultipleChoices, HandlerType.Overlay, tryShowEnabled: true)
            {
                ExecuteDelegate = x => SingleChoiceConfirmMode = false,
                CanExecuteDelegate = x => SingleChoiceConfirmMode
            };
            // CancelCommandCanExecute is virtual, so subclasses can disable the button. Cancelling
            // finishes with false.
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.PickToolForPocketCancelled, HandlerType.Overlay, true)
            {
                CanExecuteDelegate = x => CancelCommandCanExecute,
                ExecuteDelegate = x => CancelExecute()
            };
        }

        /// <summary>
        /// Opens a short-lived connection to read the ROI for the pocket. It widens the ROI with
        /// ExpandForVisibilityDevice before building the outline rectangle. A pocket with no ROI
        /// gets the empty rectangle (0,0,0,0) instead.
        /// </summary>
        protected void UpdateRoiForPocket(int pocketId)
        {
            WcfRoi? roi;
            using (var sqlConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                sqlConnection.Open();
                roi = new WcfRoiGetter(sqlConnection).GetByPocketId(pocketId);
            }
            if(roi != null)
            {
                roi.ExpandForVisibilityDevice();
                RoiOutline = new Rectangle(roi.X, roi.Y, roi.Width, roi.Height);
            }
            else
            {
                RoiOutline = new Rectangle(0,0,0,0);
            }
            
        }

        public virtual Boolean CancelCommandCanExecute
        {
            get { return true; }
        }

        private void CancelExecute()
        {
            Finish(false);
        }

        /// <summary>
        /// OnFinished runs before the callback is invoked. Clearing the callback afterwards makes
        /// any later call to Finish report nothing.
        /// </summary>
        protected virtual void Finish(Boolean successfulFinish)
        {
            OnFinished();
            mCallback?.Invoke(successfulFinish);
            mCallback = null;
        }
        
        public ICommand SelectItemCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ShowMultipleChoicesCommand { get; }
        

        /// <summary>
        /// Receives the command parameter cast to T, so a parameter of another type throws an
        /// invalid cast. The shown subclass ends this through Finish.
        /// </summary>
        protected abstract void SelectItemCommandExecute(T selectedChoice);
    }

}
