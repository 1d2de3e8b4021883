/*
 * Holds the state of a password dialog whose Password and ConfirmPassword are set from outside, by
 * the view. SubmitCommand is enabled only by CanSubmit and, like CancelCommand, ends through
 * Finish, which marks the overlay finished before passing the result to the callback.
 */
using System;
using System.Security;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  A new password typed twice (the view hands over its password boxes' SecurePassword), with a user name when the
    //  employee has no login yet; the callback gets the password and the user name (null when not asked), or nulls when cancelled
    public class PasswordChangeOverlayVM : AbstractOverlayVM
    {
        private readonly Action<SecureString, string> mCallback;
        private string mUserName;

        public PasswordChangeOverlayVM(IDisplayManagerInfo info, string prompt, bool requestUserName, Action<SecureString, string> callback)
            : base(info)
        {
            Prompt = prompt;
            RequestUserName = requestUserName;
            mCallback = callback;
            SubmitCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SelectCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => CanSubmit(),
                ExecuteDelegate = x => Finish(Password, RequestUserName ? UserName.Trim() : null)
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Finish(null, null)
            };
        }

        public string Prompt { get; }
        public bool RequestUserName { get; }
        public SecureString Password { get; set; }
        public SecureString ConfirmPassword { get; set; }
        public ICommand SubmitCommand { get; }
        public ICommand CancelCommand { get; }

        public string UserName
        {
            get { return mUserName; }
            set
            {
                mUserName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        private bool CanSubmit()
        {
            // Both entries must be present, non-empty and equal in content, and a non-blank user
            // name is needed only when RequestUserName is set; e.g. abc typed twice with a user
            // name of one space stays disabled when a name is asked for, but is enabled when it is
            // not.
            return Password != null && Password.Length > 0 && ConfirmPassword != null
                && Password.SecureStringToString() == ConfirmPassword.SecureStringToString()
                && (!RequestUserName || !string.IsNullOrWhiteSpace(UserName));
        }

        private void Finish(SecureString password, string userName)
        {
            OnFinished();
            mCallback?.Invoke(password, userName);
        }
    }
}
