/*
 * Runs a spreadsheet import as an overlay, in steps that must come in order.
 * StartImportProcessWithPermissionsCheck, in a background task, checks permissions, gets the
 * fields from the subclass, asks the user to accept any warning, picks a CSV file, parses it into
 * mTable and launches the overlay. The user then picks the header row, which maps each column to a
 * field by its heading, may change the mappings, and runs ImportCommand. That command passes the
 * table, the first data row and the mapping to the subclass's ExecuteImport. The Get…Field helpers
 * read and validate single cells for that subclass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.Importers
{
    //  Imports the rows of a spreadsheet: after the permission check the user picks the file, the row that holds the
    //  column headings and the field each column fills; ExecuteImport then checks the rows and sends them
    public abstract class AbstractImporter : AbstractStandardDeviceOverlayBaseVM
    {
        /// <summary>
        /// Kept for the subclasses and for the dialogs, database reads and commands made here.
        /// </summary>
        protected readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// The parsed file, null until StartImportProcessWithPermissionsCheck has read one; its
        /// columns carry DataTable's default names.
        /// </summary>
        private DataTable mTable;
        /// <summary>
        /// -1 means no header row has been chosen yet.
        /// </summary>
        private int mHeaderRow = -1;

        protected AbstractImporter(IDisplayManagerInfo info) : base(GUIStrings.Import, info)
        {
            mInfo = info;
            SelectHeaderRowCommand = info.CommandFactory.Create(SelectHeaderRowCommandExecute, SelectHeaderRowCommandLocation, HandlerType.DisplayOverlay, true, true, true);
            HeaderChoiceChangeCommand = info.CommandFactory.Create(HeaderChoiceChangeCommandExecute, HeaderChoiceChangeCommandLocation, HandlerType.DisplayOverlay, false, true, true);
            // The import command runs in the background and watches HeaderRow, enabling itself
            // only once a row of index 0 or more is chosen.
            ImportCommand = info.CommandFactory.Create(x => ImportCommandExecute(), this, vm => vm.HeaderRow, row => row >= 0, ImportExecuteLocation, HandlerType.DisplayOverlay_Background, true);
        }

        public abstract ConditionLocations SelectHeaderRowCommandLocation { get; }
        public abstract ConditionLocations HeaderChoiceChangeCommandLocation { get; }
        public abstract ConditionLocations ImportExecuteLocation { get; }
        public abstract string DisplayName { get; }

        protected abstract int? GetPermissionLocationId();
        protected abstract List<Permissions> GetImporterSpecificRequiredPermissions();
        protected abstract IEnumerable<NameId> PreLaunchProcessingAndProvideFields();
        protected abstract void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns);

        /// <summary>The sheet of a workbook the rows are read from; null for the first</summary>
        protected virtual string mExpectedSheetName { get; } = null;

        /// <summary>Shown for the user to accept before the file is picked; null for none</summary>
        protected List<string> WarningMessageLines { get; set; }
        protected List<string> WarningContinueLines { get; set; }

        public List<NameId> Fields { get; private set; }
        public DataView Rows => mTable?.DefaultView;
        public List<ImportColumn> Columns { get; private set; }
        public int HeaderRow => mHeaderRow;

        public ICommand SelectHeaderRowCommand { get; }
        public ICommand HeaderChoiceChangeCommand { get; }
        public ICommand ImportCommand { get; }

        public List<Permissions> GetRequiredPermissions()
        {
            return GetImporterSpecificRequiredPermissions();
        }

        /// <param name="permissions">the user's permissions, indexed by Permissions; null to read them at the importer's location</param>
        public void StartImportProcessWithPermissionsCheck(bool[] permissions = null)
        {
            // All steps run inside one background task whose errors are handled at
            // ImportExecuteLocation, so the permission error thrown below ends the whole start.
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ImportExecuteLocation, mInfo, () =>
            {
                int? locationId = GetPermissionLocationId();
                if (permissions == null)
                {
                    // When no permissions are given, they are read from the database for the
                    // subclass's location or, if it gives none, the current one.
                    using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connection.Open();
                        permissions = new ProfileDb(connection).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, locationId ?? mInfo.CurrentLocation.Id);
                    }
                }

                // A required permission counts as missing when the array is too short to hold it
                // or holds false there; e.g. an array of length 5 misses every permission whose
                // value is 5 or more.
                var missing = GetRequiredPermissions().Where(p => (int)p >= permissions.Length || !permissions[(int)p]).ToList();
                if (missing.Count > 0)
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidPermissions, ImportExecuteLocation,
                        GUIStrings.InsufficientPermissions + ": " + string.Join(", ", missing)));
                }

                // Fields are got before the warning and the file dialog, so the subclass's
                // preparation runs even if the user then cancels.
                Fields = PreLaunchProcessingAndProvideFields().ToList();

                // Cancelling at the warning or at the file dialog ends the start with a log line
                // and no overlay.
                if (!UserAcceptsWarning())
                {
                    Log.Write($"{DisplayName}: import cancelled at the warning");
                    return;
                }

                string fileName = AskForFileName();
                if (fileName == null)
                {
                    Log.Write($"{DisplayName}: no file chosen");
                    return;
                }

                Log.Write($"{DisplayName}: importing {fileName}");
                // A file that is not .csv throws here, before any property is announced or the
                // overlay is launched.
                mTable = ReadTable(fileName);
                OnPropertyChanged(nameof(Fields));
                OnPropertyChanged(nameof(Rows));
                // Launch shows the overlay only after the table and fields are announced.
                Launch();
            });
        }

        private bool UserAcceptsWarning()
        {
            if (WarningMessageLines == null)
            {
                return true;
            }

            bool accepted = false;
            // The dialog answers through a callback, so the calling thread waits on the event
            // until the answer is set.
            using (var resetEvent = new ManualResetEvent(false))
            {
                new DialogOverlayVM(string.Join("\n", WarningMessageLines), mInfo, answer =>
                {
                    accepted = answer;
                    resetEvent.Set();
                }, WarningContinueLines == null ? GUIStrings.Continue : string.Join(": ", WarningContinueLines), GUIStrings.Cancel).Launch();
                resetEvent.WaitOne();
            }
            return accepted;
        }

        private string AskForFileName()
        {
            string fileName = null;
            // The file dialog is shown on the UI thread; Invoke waits for it, so fileName is set
            // before it is returned.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = GUIStrings.Import + ": " + DisplayName,
                    Filter = "CSV (*.csv)|*.csv|*.*|*.*",
                };
                if (dialog.ShowDialog() == true)
                {
                    fileName = dialog.FileName;
                }
            });
            return fileName;
        }

        /// <summary>Reads a comma separated file: a quoted value may hold commas, line breaks and doubled quotes</summary>
        private DataTable ReadTable(string fileName)
        {
            // Only the .csv extension is accepted, in any letter case.
            if (!string.Equals(Path.GetExtension(fileName), ".csv", StringComparison.OrdinalIgnoreCase))
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.FileTypeNotSupported, ImportExecuteLocation, fileName));
            }

            var rows = new List<List<string>>();
            var row = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            string text = File.ReadAllText(fileName);
            // One pass with one quoted flag: outside quotes, commas end a value and line breaks
            // end a row; inside quotes, everything is kept and a doubled quote gives one quote.
            // E.g. a,"b,""c""" then CR LF then d yields the rows a and b,"c" (two values), then d.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        value.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        value.Append(c);
                    }
                }
                else if (c == '"')
                {
                    // A quote anywhere in an unquoted value starts quoting there, so ab"c,d"e
                    // reads as the single value abc,de.
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(value.ToString());
                    value.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    // CR LF counts as one break; a lone CR or LF also ends a row, and an empty
                    // line becomes a row with one empty value.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(value.ToString());
                    value.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    value.Append(c);
                }
            }
            // Keeps a last row that has no line break after it; a file ending in a break adds no
            // empty row.
            if (value.Length > 0 || row.Count > 0)
            {
                row.Add(value.ToString());
                rows.Add(row);
            }

            // The table is named by mExpectedSheetName when a subclass sets one, otherwise by the
            // file name.
            var table = new DataTable(mExpectedSheetName ?? Path.GetFileNameWithoutExtension(fileName));
            // The widest row sets the column count; in shorter rows, Rows.Add fills the missing
            // cells with DBNull.
            int columnCount = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
            for (int c = 0; c < columnCount; c++)
            {
                table.Columns.Add();
            }
            foreach (var values in rows)
            {
                table.Rows.Add(values.Cast<object>().ToArray());
            }
            return table;
        }

        private void SelectHeaderRowCommandExecute(object rowIndex)
        {
            // rowIndex is the index in mTable of the row the user marked as headings.
            mHeaderRow = Convert.ToInt32(rowIndex);
            DataRow headerRow = mTable.Rows[mHeaderRow];
            // Each column gets the first field whose DisplayName equals its trimmed heading,
            // ignoring case; e.g. the heading " Serial No " matches a field named serial no, while
            // an unmatched or missing heading leaves the field null.
            Columns = mTable.Columns.Cast<DataColumn>().Select(c =>
            {
                string header = headerRow[c] as string ?? string.Empty;
                return new ImportColumn(c.Ordinal, header,
                    Fields.FirstOrDefault(f => string.Equals(f.DisplayName, header.Trim(), StringComparison.OrdinalIgnoreCase)));
            }).ToList();
            OnPropertyChanged(nameof(HeaderRow));
            OnPropertyChanged(nameof(Columns));
        }

        /// <summary>A field fills one column only: choosing it for a column clears it from the others</summary>
        private void HeaderChoiceChangeCommandExecute(object changedColumn)
        {
            var column = (ImportColumn)changedColumn;
            // Clearing a column's field needs no change to the other columns.
            if (column.SelectedField == null)
            {
                return;
            }
            // Fields are compared by Id; each cleared column raises its own change so its combo
            // box updates.
            foreach (var other in Columns.Where(c => c != column && c.SelectedField?.Id == column.SelectedField.Id))
            {
                other.SelectedField = null;
            }
        }

        private void ImportCommandExecute()
        {
            // Data starts on the row after the headings, e.g. headings on row 2 give data from row
            // 3; the array holds one field, or null, per column, in table order.
            ExecuteImport(mTable, mHeaderRow + 1, Columns.Select(c => c.SelectedField).ToArray());
            // The overlay is finished only after ExecuteImport has returned without throwing.
            OnFinished();
        }

        /// <returns>the column the field is mapped to, -1 for none</returns>
        protected int FindMappedColumn(int fieldId, NameId[] mappedColumns)
        {
            // E.g. with null, field 5 and field 2 in that order, field 2 gives 2 and field 9 gives
            // -1; the first match wins.
            return Array.FindIndex(mappedColumns, m => m?.Id == fieldId);
        }

        protected string GetOptionalStringField(DataRow row, int columnIndex, string defaultValue = null)
        {
            // A -1 from FindMappedColumn, an index past the table, DBNull and a value that trims
            // to nothing all give defaultValue.
            if (columnIndex < 0 || columnIndex >= row.Table.Columns.Count || row.IsNull(columnIndex))
            {
                return defaultValue;
            }
            string value = Convert.ToString(row[columnIndex], CultureInfo.CurrentCulture).Trim();
            return value.Length == 0 ? defaultValue : value;
        }

        protected string GetOptionalStringField(DataRow row, NameId[] mappedColumns, int fieldId, string defaultValue = null)
        {
            return GetOptionalStringField(row, FindMappedColumn(fieldId, mappedColumns), defaultValue);
        }

        protected string GetRequiredStringField(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location)
        {
            // A missing or blank cell throws a validation error of type InvalidData for that
            // field.
            return GetOptionalStringField(row, columnIndex) ?? throw new ToolControlValidationException(location, new List<ValidationError>
            {
                new ValidationError(-1, ValidationErrorTypes.InvalidData, field, string.Empty, $"{field} is required")
            });
        }

        protected int GetRequiredIntField(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location)
        {
            string value = GetRequiredStringField(row, columnIndex, field, location);
            // The value is parsed with the current culture after trimming, so " 12 " gives 12,
            // while "12.5" or "x" throws InvalidFormat.
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out int result))
            {
                throw new ToolControlValidationException(location, new List<ValidationError>
                {
                    new ValidationError(-1, ValidationErrorTypes.InvalidFormat, field, value, $"{field} must be a whole number")
                });
            }
            return result;
        }

        protected DateTime? GetOptionalDateTimeField(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location)
        {
            // A cell already holding a DateTime is returned as it is; the string cells read from a
            // CSV file go on to be parsed.
            if (columnIndex >= 0 && columnIndex < row.Table.Columns.Count && row[columnIndex] is DateTime date)
            {
                return date;
            }
            string value = GetOptionalStringField(row, columnIndex);
            if (value == null)
            {
                return null;
            }
            // The date is parsed with the current culture, so a date such as 03/04 reads
            // differently under different regional settings; blank cells give null, not an error.
            if (!DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime result))
            {
                throw new ToolControlValidationException(location, new List<ValidationError>
                {
                    new ValidationError(-1, ValidationErrorTypes.InvalidFormat, field, value, $"{field} must be a date")
                });
            }
            return result;
        }

        //  A column of the file and the field it fills
        public class ImportColumn : NotifyPropertyChangedBase
        {
            /// <summary>
            /// The field this column fills; null when the column is not imported.
            /// </summary>
            private NameId mSelectedField;

            public ImportColumn(int index, string header, NameId selectedField)
            {
                Index = index;
                Header = header;
                mSelectedField = selectedField;
            }

            public int Index { get; }
            public string Header { get; }

            public NameId SelectedField
            {
                get { return mSelectedField; }
                set
                {
                    mSelectedField = value;
                    // Raising the change lets the view's combo box follow when
                    // HeaderChoiceChangeCommandExecute clears the field.
                    OnPropertyChanged();
                }
            }
        }
    }
}
