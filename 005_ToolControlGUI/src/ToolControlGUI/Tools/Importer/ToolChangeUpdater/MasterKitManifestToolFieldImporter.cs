/*
 * Updates tool fields from a master kit manifest sheet, where each row names a foam pocket rather
 * than a tool. Before the import, the user picks an optical toolbox, and its id becomes both the
 * permission location and the device whose pockets are loaded. Each row marked "X" in the
 * ToolInFoam column has its item and drawer numbers parsed. These are matched against that
 * device's pockets, and the tool in the matching pocket is returned to the base class for
 * comparison. A missing pocket lets the user skip the row or cancel the import; a pocket without a
 * tool stops it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Common;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    class MasterKitManifestToolFieldImporter : AbstractToolFieldImporter
    {
        /// <summary>
        /// Location id of the picked optical toolbox, or -1 after a cancelled pick;
        /// SpecificPreLoopPrep loads pockets for it, so GetPermissionLocationId must have set it
        /// first.
        /// </summary>
        int mDeviceLocationId;
        /// <summary>
        /// Column indexes set by SpecificGetColumnIndexes; all three locating columns are required.
        /// </summary>
        int mItemNumberColumn;
        int mDrawerNumberColumn;
        int mToolInFoamColumn;
        /// <summary>
        /// Pockets of the selected device, loaded once before the row loop and searched for every
        /// row.
        /// </summary>
        List<WcfPocket> mPockets;
        protected override string mExpectedSheetName { get; } = "MKM";
        /// <summary>
        /// Literal ids that FindMappedColumn matches against mapped field ids, so they need to
        /// equal the ids PreLaunchProcessingAndProvideFields gives CustomerId and SerialNumber.
        /// </summary>
        protected override int CustomerIdFieldId { get; } = 3;
        protected override int SerialNumberFieldId { get; } = 4;

        public static string DISPLAY_NAME = "Master Kit Manifest: " + GUIStrings.ToolFieldUpdater;
        
        public MasterKitManifestToolFieldImporter(IDisplayManagerInfo info) : base(info, DISPLAY_NAME) { }
        /// <summary>
        /// Shows the toolbox picker and blocks on a ManualResetEvent until its callback reports a
        /// choice, then returns the chosen location id or throws Cancelled.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            mDeviceLocationId = -1;

            using (var resetEvent = new ManualResetEvent(false))
            {
                new OpticalToolBoxLocationPickerVM(mInfo, GUIStrings.Select + ": " + GUIStrings.OpticalToolbox, mInfo.CurrentLocation.Id,
                    GetRequiredPermissions(), selectedDevice =>
                    {
                        // The finally block releases the waiting thread even if building the
                        // warning lines throws, so WaitOne cannot hang on that path.
                        try
                        {
                            if (selectedDevice != null)
                            {
                                mDeviceLocationId = selectedDevice.Id;
                                // Warning lines are set only once a device is known, because the
                                // continue line names it as Name/CustomerId.
                                WarningMessageLines = new List<string>
                                {
                                    GUIStrings.MasterKitManifestToolFieldImporterWarning,
                                    GUIStrings.ImportUpdaterWarning,
                                };
                                WarningContinueLines = new List<string>
                                {
                                    GUIStrings.Update,
                                    selectedDevice.Name + "/" + selectedDevice.CustomerId,
                                };
                            }
                            else
                            {
                                Log.Write("No device selected ... process cancelled.");
                            }
                        }
                        finally
                        {
                            resetEvent.Set();
                        }
                    }).Launch();

                resetEvent.WaitOne();
            }

            // Still -1 means the callback got no device, so the import is cancelled before any
            // columns are read.
            if (mDeviceLocationId == -1)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.Cancelled, ImportExecuteLocation, "User cancelled at device selection"));
            }

            return mDeviceLocationId;
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.ItemNumber, GUIStrings.ItemNumber),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.DrawerNumber, GUIStrings.Drawer),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.ToolInFoam, GUIStrings.ToolInFoam),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.CustomerId, GUIStrings.CustomerId),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.SerialNumber, GUIStrings.SerialNumber),
            };
        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ImportSelectHeaderRowError;
        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ImportHeaderChoiceChangeError;
        public override ConditionLocations ImportExecuteLocation => ConditionLocations.ImportExecuteError;

        protected override void SpecificGetColumnIndexes(NameId[] mappedColumns)
        {
            // Local helper that throws a Conflict naming the missing column, using its display
            // name from Fields when present, otherwise the enum name.
            int GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields field)
            {
                int requiredColumnIndex = FindMappedColumn((int) field, mappedColumns);
                if (requiredColumnIndex < 0)
                {
                    var columnName = Fields.FirstOrDefault(f => f.Id == (int) field)?.DisplayName ?? field.ToString();
                    throw new ToolControlException(
                        new ConditionInfo(ConditionCodes.Conflict, ImportExecuteLocation,
                            "Import/Update must include " + columnName + " column"));
                }

                return requiredColumnIndex;
            }

            // Unlike the optional update columns checked in the base class, all three locating
            // columns must be mapped.
            mItemNumberColumn = GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields.ItemNumber);
            mDrawerNumberColumn = GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields.DrawerNumber);
            mToolInFoamColumn = GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields.ToolInFoam);
        }

        protected override void SpecificPreLoopPrep(DbConnection dbConnection)
        {
            mPockets = new WcfPocketGetter(dbConnection).FilterByDeviceLocation(mDeviceLocationId);
        }

        protected override WcfTool SpecificGetToolToUpdate(DataRow r, WcfToolGetter toolGetter)
        {
            // Only rows whose ToolInFoam value equals "X" exactly are processed; any other value,
            // including lowercase or empty, skips the row.
            if (GetOptionalStringField(r, mToolInFoamColumn) != "X")
                return null;

            // Reads a required cell and parses the text after its last '-': "S-1234" gives 1234
            // and "DRAWER-07" gives 7. Text with no dash, such as "15", is parsed whole, and
            // "S-12A" throws InvalidFormat showing the expected pattern.
            int GetItemNumberInt(int columnIdx, FieldTypes field, ConditionLocations location, string expectedFormat, out string stringToParse)
            {
                stringToParse = GetRequiredStringField(r, columnIdx, field, location);
                if (!int.TryParse(stringToParse.Split(new char[] { '-' }).Last(), out int itemNumber))
                {
                    throw new ToolControlValidationException(ImportExecuteLocation,
                        new List<ValidationError>
                        {
                            new ValidationError(-1,
                                ValidationErrorTypes.InvalidFormat,
                                field,
                                stringToParse,
                                "Expected format = " + expectedFormat + "; Actual=" + stringToParse)
                        });
                }
                return itemNumber;
            }

            int itemNumberInt = GetItemNumberInt(mItemNumberColumn, FieldTypes.ItemNumber, ImportExecuteLocation, "S-####", out string itemNumberText);
            int drawerNumberInt = GetItemNumberInt(mDrawerNumberColumn, FieldTypes.Drawer, ImportExecuteLocation, "DRAWER-##", out string drawerNumberText);

            // A pocket must match both the S-number and the drawer; if several match, the first is
            // used.
            WcfPocket pocket = mPockets.FirstOrDefault(
                p => p.FoamFileSNumber == itemNumberInt &&
                     p.Drawer == drawerNumberInt);

            // No pocket found: the user is asked to skip this row or cancel, and the thread blocks
            // until the dialog answers.
            if (pocket == null)
            {
                var skipIt = false;
                string message = GUIStrings.ItemNotFound + " (" + itemNumberText + "/" + drawerNumberText + ")";
                using (var resetEvent = new ManualResetEvent(false))
                {
                    new DialogOverlayVM(message, mInfo, ans =>
                    {
                        skipIt = ans;
                        resetEvent.Set();
                    }, GUIStrings.Skip + " - " + itemNumberText, GUIStrings.Cancel).Launch();

                    resetEvent.WaitOne();
                }

                // A false answer cancels the whole import; a true one skips the row by returning
                // null.
                if (!skipIt)
                {
                    throw new ToolControlException(
                        new ConditionInfo(ConditionCodes.Cancelled, ImportExecuteLocation, message));
                }

                return null;
            }

            // The pocket exists but holding no tool is treated as an error, not a skip, and stops
            // the import.
            WcfTool tool = toolGetter.GetByPocketId(pocket.ID);

            if (tool == null)
            {
                throw new ToolControlValidationException(ImportExecuteLocation,
                    new List<ValidationError>
                    {
                        new ValidationError(pocket.ID,
                            ValidationErrorTypes.NotFound,
                            FieldTypes.ToolID,
                            itemNumberText + "/" + drawerNumberText,
                            "ToolID not found for pocket " + itemNumberText + "/" + drawerNumberText)
                    });
            }

            return tool;
        }
    }
}
