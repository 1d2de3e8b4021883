/*
 * Puts tag editing of an ITagEditSupport owner behind bindable commands and a Tag property; the
 * owner holds the tag and decides whether editing, printing and a new value are allowed. Every
 * change, typed or from a command, goes through ChangeTag, which normalizes the text, validates a
 * non-empty tag against the database, stores it on the owner and raises Tag and CanEditTag. Only
 * Refresh raises those two properties, so a change to the owner made elsewhere shows only after
 * Refresh is called.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControl.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  Edits the tag of an editor's object: typed, cleared, made from the object's id, printed; a tag is set only when valid
    public class TagEditor : NotifyPropertyChangedBase
    {
        private readonly ITagEditSupport mOwner;
        private readonly IDisplayManagerInfo mInfo;
        private readonly ConditionLocations mChangeLocation;

        public TagEditor(ITagEditSupport owner, IDisplayManagerInfo info, ConditionLocations changeLocation, ConditionLocations clearLocation,
            ConditionLocations printLocation, ConditionLocations assignSelfPrefixedLocation, ConditionLocations assignSelfLocation)
        {
            mOwner = owner;
            mInfo = info;
            mChangeLocation = changeLocation;
            // Clear passes null, which skips validation, so clearing is never refused by
            // TagIsValid.
            ClearTagCommand = new AdvancedCommand(info.ErrorHandlerFactory, clearLocation, HandlerType.Standard, true)
            {
                CanExecuteDelegate = x => mOwner.CanEditTag && !string.IsNullOrEmpty(mOwner.GetTag()),
                ExecuteDelegate = x => ChangeTag(null)
            };
            PrintTagCommand = new AdvancedCommand(info.ErrorHandlerFactory, printLocation, HandlerType.Standard, true)
            {
                CanExecuteDelegate = x => !string.IsNullOrWhiteSpace(mOwner.GetTag()),
                ExecuteDelegate = x => mOwner.PrintTag()
            };
            // The two assign commands need a current id of zero or more; with a prefix of "T" and
            // id 42 the prefixed one tries "T42", the other "42".
            AssignSelfPrefixedCommand = new AdvancedCommand(info.ErrorHandlerFactory, assignSelfPrefixedLocation, HandlerType.Standard, true)
            {
                CanExecuteDelegate = x => mOwner.CanEditTag && mOwner.GetCurrentId() >= 0,
                ExecuteDelegate = x => ChangeTag(mOwner.TagGeneratePrefix + mOwner.GetCurrentId())
            };
            AssignSelfCommand = new AdvancedCommand(info.ErrorHandlerFactory, assignSelfLocation, HandlerType.Standard, true)
            {
                CanExecuteDelegate = x => mOwner.CanEditTag && mOwner.GetCurrentId() >= 0,
                ExecuteDelegate = x => ChangeTag(mOwner.GetCurrentId().ToString())
            };
        }

        public ICommand ClearTagCommand { get; }
        public ICommand PrintTagCommand { get; }
        public ICommand AssignSelfPrefixedCommand { get; }
        public ICommand AssignSelfCommand { get; }

        public bool CanEditTag => mOwner.CanEditTag;

        public string Tag
        {
            get => mOwner.GetTag();
            // A typed value runs ChangeTag through the error handler factory with the change
            // location.
            set => mInfo.ErrorHandlerFactory(() => ChangeTag(value), mChangeLocation, HandlerType.Standard);
        }

        public void Refresh()
        {
            OnPropertyChanged(nameof(Tag));
            OnPropertyChanged(nameof(CanEditTag));
        }

        private void ChangeTag(string newTag)
        {
            // Empty or whitespace-only input becomes null, meaning no tag; other input is trimmed,
            // so "  A7 " becomes "A7".
            newTag = string.IsNullOrWhiteSpace(newTag) ? null : newTag.Trim();
            if (newTag != null)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    if (!mOwner.TagIsValid(newTag, dbConnection, out ValidationError error))
                    {
                        // Refreshing before throwing re-reads the owner's unchanged tag, so the
                        // bound box drops the rejected text.
                        Refresh();
                        throw new ToolControlValidationException(mChangeLocation, new List<ValidationError> { error });
                    }
                }
            }
            Log.Write($"Tag changed to {newTag}");
            mOwner.SetTag(newTag);
            Refresh();
        }
    }
}
