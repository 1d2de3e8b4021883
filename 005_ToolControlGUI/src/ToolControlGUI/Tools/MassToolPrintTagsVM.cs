/*
 * Builds a mass-edit view model that prints barcode tag labels for a set of tools rather than
 * writing changes to them. Each target id becomes an item holding the tool, its master tool and
 * optional header text, and a tag that is missing or longer than nine characters is given a
 * prohibition reason. Before sending, the supported items go to a user prompt along with the
 * user-defined field titles. The prompt's answer replaces those items and records a field type,
 * which the print step later passes along with each tag. Static helpers build the hot-link menu
 * entries that start this edit.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Printer;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using static ToolControlGUI.Printer.BarcodeLabelMaker;

namespace ToolControlGUI.Tools
{
    public class MassToolPrintTagsVM : AbstractMassToolEditVM<HotLinkEditInfo>
    {
        /// <summary>
        /// Both getters are created on the first item and reused for later items, so they keep the
        /// connection passed in on that first call.
        /// </summary>
        private WcfToolGetter mToolGetter;
        private WcfMasterToolGetter mMasterToolGetter;
        /// <summary>
        /// Set only when the user confirms the prompt; otherwise it stays null and is passed to
        /// Print as null.
        /// </summary>
        private FieldTypes? mFieldType;

        public MassToolPrintTagsVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1) : base(editRequest, info, localDeviceId)
        { }

        /// <summary>
        /// Builds a hot-link menu item from the ids, each with home location -1, and uses that
        /// item's edit operation as the request.
        /// </summary>
        public MassToolPrintTagsVM(List<int> toolIds, IDisplayManagerInfo info, int localDeviceId = -1) : 
            this(GetHotLinkMenuItem(toolIds).CommandData.EditOperation, info, localDeviceId)
        { }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            if (mToolGetter == null)
            {
                mToolGetter = new WcfToolGetter(dbConnection, null, null);
            }

            var tool = mToolGetter.GetByPrimaryKey(target.Id);

            if (mMasterToolGetter == null)
            {
                mMasterToolGetter = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache, null, null);
            }

            var masterTool = mMasterToolGetter.GetByPrimaryKey(tool.MasterToolID);

            return new PrintTagMassEditItem(tool, masterTool);
        }

        private class PrintTagMassEditItem : MassEditItem<(WcfTool, WcfMasterTool, string)>
        {
            /// <summary>
            /// The result of IsTagValid goes to the base as the reason the item can't be changed,
            /// or null when the tag is acceptable.
            /// </summary>
            public PrintTagMassEditItem(WcfTool tool, WcfMasterTool masterTool, string headerData = null) : base((tool, masterTool, headerData), IsTagValid(tool, masterTool))
            { }

            private static ChangeProhibitedReasons? IsTagValid(WcfTool tool, WcfMasterTool masterTool)
            {
                var tag = tool.GetTag(masterTool);

                if (tag == null)
                {
                    return ChangeProhibitedReasons.NoTag;
                }

                // For example, a 10-character tag gives InvalidTag, while a 9-character tag
                // passes.
                if (tag.Length > 9)
                {
                    return ChangeProhibitedReasons.InvalidTag;
                }

                return null;
            }

            public string GetTag()
            {
                return Update.Item1.GetTag(Update.Item2);
            }
        }

        protected override bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems)
        {
            // Only supported items are offered for printing. If there are none, the method returns
            // true without showing a prompt.
            var printItems = massEditItems.Where(item => !item.IsUnsupportedRequest).Cast<PrintTagMassEditItem>().ToList();
            if (printItems.Count == 0) { return true; }

            string[] userDefinedFieldTitles = null;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                userDefinedFieldTitles = new ServiceParametersDb(dbConnection).GetUserDefinedFieldTitles();
            }

            var success = false;
            // HandleUserPrompts reports back through callbacks, so this event blocks the thread
            // until either the confirm or the cancel callback signals it; success is read only
            // after that.
            using (var resetEvent = new ManualResetEvent(false))
            {
                HandleUserPrompts(mInfo,
                    printItems.Select(item => (item.Update.Item1, item.Update.Item2)).ToList(),
                    userDefinedFieldTitles,
                    (fieldType, labelData) =>
                    {
                        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MassEditSetToolProperties, mInfo, () =>
                        {
                            try
                            {
                                mFieldType = fieldType;
                                // Supported items are swapped for new ones built from the prompt's
                                // label data, which can carry header text, while unsupported items
                                // stay in the list.
                                massEditItems.RemoveAll(item => !item.IsUnsupportedRequest);
                                massEditItems.AddRange(labelData.Select(ld => new PrintTagMassEditItem(ld.Item1, ld.Item2, ld.Item3)));
                                success = true;
                            }
                            finally
                            {
                                // Signalling in finally keeps WaitOne from blocking forever if the
                                // swap throws; success is then still false.
                                resetEvent.Set();
                            }
                        }, null);
                    },
                    () => { resetEvent.Set(); }
                );
                resetEvent.WaitOne();
            }

            // False when the user cancelled or the swap failed.
            return success;
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // The device id is not used here. Each update becomes a pair of its tag and its header
            // text, printed with the chosen field type.
            Print(mInfo, updates.Cast<PrintTagMassEditItem>().Select(item => (item.GetTag(), item.Update.Item3)).ToList(), mFieldType);
        }

        protected override string GetUserPromptToConfirm()
        {
            return $"{GUIStrings.PrintTags}{base.GetUserPromptToConfirm()}";
        }

        public static HotLinkMenuItemVM GetHotLinkMenuItem(WcfTool tool, WcfMasterTool masterTool)
        {
            string displayText = tool.GetTag(masterTool);
            // A tool without a tag gets no menu entry.
            if (displayText == null) { return null; }

            return GetHotLinkMenuItem(new List<(int, int)>() { (tool.ID, tool.HomeLocationID) }, $"{GUIStrings.PrintTag} {displayText}");
        }

        public static HotLinkMenuItemVM GetHotLinkMenuItem(List<HotLinkOption> hotLinkOptions)
        {
            return GetHotLinkMenuItem(hotLinkOptions.Select(hl => (hl.Id, hl.HomeLocationId)).ToList());
        }

        public static HotLinkMenuItemVM GetHotLinkMenuItem(List<int> toolIds)
        {
            return GetHotLinkMenuItem(toolIds.Select(id => (id, -1)).ToList());
        }

        private static HotLinkMenuItemVM GetHotLinkMenuItem(List<(int, int)> toolInfo, string displayText = null)
        {
            // With three tools and no text given, the label reads PrintTags: (3 Tools), using the
            // localized strings.
            displayText = displayText ?? $"{GUIStrings.PrintTags}: ({toolInfo.Count} {GUIStrings.Tools})";
            return new HotLinkMenuItemVM(displayText, HotLinkMenuGroupTypes.MassEdit, -1, toolInfo.Select(ti => new MassEditTarget(ti.Item1, ti.Item2, -1)).ToList(), true);
        }
    }
}
