/*
 * Wraps one tool record together with its statuses, maintenances and issue record, so that an
 * issue/return screen can edit them and later send every pending edit as a single
 * WcfToolChangeUpdate. The constructor builds the observable status and maintenance collections,
 * derives VerificationInfo, and then runs ToolStatusChange, IssuedRefresh and MaintenanceChange to
 * compute the derived flags. Each later edit goes through one of these paths:
 * ActivateStatus/ToolStatusChange, MaintenanceChange, or the AdjustedIssuedQuantity setter leading
 * to IssuedChange and IssuedRefresh. Every one of these paths ends in RefreshIsChanged, which
 * combines all change sources into IsChanged and runs ChangedCallbacks. Issue quantities are
 * measured against the issued quantity already stored on the server record: a higher adjusted
 * value is an issue and a lower one is a return.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace ToolControlGUI.Tools.DisplayClasses
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;

    using ToolControl.Database.DisplayClasses;

    using ToolControlOperations;

    using ToolControlSystem;
    using ToolControlSystem.DisplayClasses;
    using ToolControlSystem.Enums;
    using ToolControlSystem.EventLog.Events.Device;
    using ToolControlSystem.Interfaces;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// A more object oriented approach to dealing with a tool and it's potential issuance
    /// </summary>
    public class ToolDisplay : AbstractToolDisplay, IScreenObject, I_IdObject, IDisposable, IHotLinkListProvider, ILoggable
    {
        #region Properties

        #region override

        #region GUIControls

        /// <summary>
        /// Both titles come from the shared ToolDisplayCache and not from this tool's own record.
        /// </summary>
        public override string UserDefinedFieldTitle01 => this.mInfoCache.UserDefinedFieldTitle01;

        public override string UserDefinedFieldTitle02 => this.mInfoCache.UserDefinedFieldTitle02;

        /// <summary>
        /// Falls back to the home location only when the base value is null and the tool sits away
        /// from its home location; in that case it drops the path's first segment, so "A/B/C" shows
        /// as "B/C" and "A" stays "A".
        /// </summary>
        public override string LocationInfo
        {
            get
            {
                var ret = base.LocationInfo;

                if (ret == null && this.ToolInfo.HomeLocationID != this.ToolInfo.DeviceLocationID && !string.IsNullOrEmpty(this.HomeLocationPath))
                {
                    if (this.HomeLocationPath.IndexOf('/') == -1)
                    {
                        return this.HomeLocationPath;
                    }

                    return this.HomeLocationPath.Substring(this.HomeLocationPath.IndexOf('/') + 1);
                }

                return ret;
            }
        }

        [ExcludeFromMatchTest]
        public override string StatusDescriptionString
        {
            get
            {
                // Cached text built from the active statuses only, one per line; ToolStatusChange
                // sets the cache back to null so that the next read rebuilds it.
                if (this.mStatusDescriptionString == null)
                {
                    this.mStatusDescriptionString = string.Join(Environment.NewLine, this.ToolStatusesCollection.Where(ts => ts.IsActive).Select(ts => ts.GetStatusDescriptionString()));
                }

                return this.mStatusDescriptionString;
            }
        }

        #endregion

        #endregion
        /// <summary>
        /// The device type this tool is shown on; ToolStatusChange ANDs it with each status type's
        /// IssueLockOut to decide IsStatusIssueLockout.
        /// </summary>
        public StatusTypeSupportedDevices ToolType { get; }

        public string HomeLocationPath { get; }

        /// <summary>
        /// Takes the first '/'-separated segment, so "A/B" gives "A"; with a null path it uses
        /// HomeLocation.Name instead.
        /// </summary>
        public string HomeLocationPathRoot { get { return this.HomeLocationPath?.Split('/')[0] ?? this.HomeLocation.Name; } }

        /// <summary>
        /// The pocket's tolerance wins; the master tool's default applies only when there is no
        /// pocket or the pocket has none.
        /// </summary>
        public int? Tolerance => this.PocketInfo?.Tolerance ?? this.MasterTool.DefaultTolerance;

        /// <summary>
        /// Replaces the pocket and raises change notifications for both the pocket and the
        /// Tolerance value derived from it.
        /// </summary>
        public void PocketRefresh(WcfPocket pocket)
        {
            this.PocketInfo = pocket;
            this.OnPropertyChanged(nameof(this.PocketInfo));
            this.OnPropertyChanged(nameof(this.Tolerance));
        }

        /// <summary>
        /// True only for a tool that already has a stored issue quantity above zero and whose
        /// master tool uses the IssuedThirty behavior.
        /// </summary>
        public bool IsPhantomTool => this.IssuedTool?.IssuedTool?.Quantity > 0 && this.MasterTool.IssueBehavior == IssueBehavior.IssuedThirty;

        #region RefreshStates

        /// <summary>
        /// Combines every source of unsaved change into IsChanged: the tool record, the issue
        /// record, any changed status or maintenance, queued extra event logs and a pending pocket
        /// move; otherIsChanged lets subclasses add their own sources. The callbacks run on every
        /// call, even when the value stays the same.
        /// </summary>
        protected virtual void RefreshIsChanged(bool otherIsChanged = false)
        {
            var newIsChanged = this.ToolInfoIsChanged || this.IssuedToolIsChanged
                               || this.mToolStatusesSource.Any(s => s.IsChanged)
                               || this.mToolMaintenancesSource.Any(m => m.IsChanged) 
                               || this.mExtraEventLogs.Count > 0 || this.mNewPocketId.HasValue;

            this.IsChanged = newIsChanged || otherIsChanged;
            this.ExecuteChangedCallbacks();
        }

        #endregion

        #region Builders

        /// <summary>
        /// Subclasses can return false so that WcfUpdate never builds a NeedsVerification status
        /// for them.
        /// </summary>
        protected virtual bool CanHaveNeedsVerificationStatus => true;

        /// <summary>
        /// Builds the save payload from the pending edits. It also masks VerificationInfo down to
        /// its two lowest bits as a side effect, so a second call sees the reduced value. A status
        /// change for another tool ID is left out by the ToolID filter.
        /// </summary>
        public virtual WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            var changes = this.ToolStatusesCollection.Where(s => s.IsChanged && s.ToolStatus.ToolID == this.Id)
                .Select(s => s.WcfUpdate).ToList();

            var toolVerificationStatus = this.GetToolStatusDisplay(ToolStatuses.NeedsVerification);
            // When verification is needed, the masked value is written as a NeedsVerification
            // status unless an existing status already has the same Info and an employee. For
            // example, flags 13 masked with 3 give Info 1.
            if (this.VerificationInfo.IsVerificationNeeded())
            {
                var verificationInfoValue = (int)this.VerificationInfo & 3;
                this.VerificationInfo = (VerificationStatusInfo)verificationInfoValue;
                if (this.CanHaveNeedsVerificationStatus && (toolVerificationStatus == null || toolVerificationStatus.ToolStatus.Info != verificationInfoValue || !toolVerificationStatus.ToolStatus.EmployeeID.HasValue))
                {
                    var verificationStatusUpdate = new WcfToolStatus
                                                       {
                                                           DateApplied = toolVerificationStatus?.ToolStatus.DateApplied ?? logTime,
                                                           EmployeeID = responsibleEmployee?.Id,
                                                           Info = verificationInfoValue,
                                                           StatusID = (int)ToolStatuses.NeedsVerification,
                                                           ToolID = this.Id
                                                       };

                    // Removes any NeedsVerification change already collected, so the update holds
                    // only the one built here.
                    changes.RemoveAll(ts => ts.ToolStatus.StatusID == (int)ToolStatuses.NeedsVerification);
                    changes.Add(new WcfToolStatusUpdate(verificationStatusUpdate, responsibleEmployee?.Id, StatusLogReasons.NotSet, false));
                }
            }
            else if (toolVerificationStatus != null && toolVerificationStatus.IsActive && toolVerificationStatus.IsChanged)
            {
                toolVerificationStatus.Clear();
            }

            // The tool record and the issue update are included only when they changed, and the
            // issue update is built by GetIssuedUpdate, which writes the display values back into
            // the stored record.
            var update = new WcfToolChangeUpdate(
                this.ToolInfo.ID,
                this.ToolInfoIsChanged ? this.ToolInfo : null,
                this.IssuedToolIsChanged ? this.GetIssuedUpdate(logTime) : null,
                changes.ToArray(),
                this.ToolMaintenances.Where(m => m.IsChanged).Select(m => m.ToolMaintenance).ToArray(),
                null,
                this.mExtraEventLogs.ToArray(),
                null,
                this.NewPocketId);

            // Stamps every status change in the payload with logTime, including the verification
            // status built above.
            update.ToolStatusChanges.ToList().ForEach(s => s.ToolStatus.DateApplied = logTime);

            return update;
        }

        #endregion
        #endregion

        #region IScreenObject

        /// <summary>
        /// Keyed by name, so registering a second callback under an existing key replaces the first
        /// one.
        /// </summary>
        public Dictionary<string, Action<ToolDisplay>> ChangedCallbacks { get; } =
            new Dictionary<string, Action<ToolDisplay>>();

        public void ExecuteChangedCallbacks()
        {
            // Iterates a copy of the values, so a callback that adds or removes entries does not
            // break the enumeration.
            this.ChangedCallbacks.Values.ToList().ForEach(c => c(this));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: the status collection has to exist before the verification lookup,
        /// and the issue and maintenance data have to be set before the three refresh calls at the
        /// end.
        /// </summary>
        protected ToolDisplay(
            WcfTool tool,
            WcfMasterTool masterTool,
            WcfLocation homeLocation,
            string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses,
            StatusTypeSupportedDevices toolType,
            ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null,
            WcfUnit issueUnit = null,
            IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null,
            WcfPocket pocket = null,
            WcfCompartment compartment = null)
            : base(toolDisplayCache.PrimaryStringFormat, toolDisplayCache.DetailsStringFormat)
        {
            this.mInfoCache = toolDisplayCache;
            this.ToolInfo = tool;
            // Any property change on the tool record marks ToolInfoIsChanged, which in turn
            // refreshes IsChanged.
            this.AddPropertyChangeHandler(this.ToolInfo, () => this.ToolInfoIsChanged = true);
            this.MasterTool = masterTool;
            this.IssueUnit = issueUnit;
            this.HomeLocation = homeLocation;
            this.HomeLocationPath = homeLocationPath;
            this.ToolType = toolType;
            // With a pocket, the kit text gets the drawer appended, for example "K1 /
            // <DrawerAbbrev> 3".
            if (kitParent != null && pocket != null)
            {
                this.KitParent = $"{kitParent} / {GUIStrings.DrawerAbbrev} {pocket.Drawer}";
            }
            else
            {
                this.KitParent = kitParent;
            }

            this.PocketInfo = pocket;
            this.CompartmentInfo = compartment;

            var toolStatusList = toolStatuses?.ToList() ?? new List<ToolStatusDisplay>(0);
            // Each status reports back through ToolStatusChange, which keeps the tool's derived
            // flags in step with it.
            toolStatusList.ForEach(s => s.ToolStatusChange = this.ToolStatusChange);

            // The collections are assigned inside this delegate, and the next lines read
            // ToolStatusesCollection, so the code depends on the delegate having run by the time
            // the call returns.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                () =>
                    {
                        this.mToolStatusesSource = new ObservableCollectionRange<ToolStatusDisplay>(toolStatusList);
                        this.ToolStatusesCollection =
                            new ReadOnlyObservableCollection<ToolStatusDisplay>(this.mToolStatusesSource);
                    });

            // The stored Info of the NeedsVerification status is read back as
            // VerificationStatusInfo flags; when there is no such status, the result is the
            // default value.
            var unverificationReason = this.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.ToolStatus.Info;
            var verificationStatus = (VerificationStatusInfo?)unverificationReason;
            // Each stored "needs replacement" flag also turns on its matching flag, using the
            // names exactly as they stand in the enum.
            if (verificationStatus?.HasFlag(VerificationStatusInfo.NeedsReplacementVerification) ?? false)
            {
                verificationStatus |= VerificationStatusInfo.ManatoryVerificationNeedsReplacement;
            }
            if (verificationStatus?.HasFlag(VerificationStatusInfo.WarnedVerificationNeedsReplacement) ?? false)
            {
                verificationStatus |= VerificationStatusInfo.WarningVerificationNeedsReplacement;
            }

            this.VerificationInfo = verificationStatus.GetValueOrDefault();

            this.IssuedTool = issuedToolDisplay;

            // Maintenances report through MaintenanceChange in the same way that statuses report
            // through ToolStatusChange.
            var toolMaintenancesList = toolMaintenances?.ToList() ?? new List<ToolMaintenanceDisplay>(0);
            toolMaintenancesList.ForEach(m => m.MaintenanceChange = this.MaintenanceChange);
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                () =>
                    {
                        this.mToolMaintenancesSource = new ObservableCollectionRange<ToolMaintenanceDisplay>(toolMaintenancesList);
                        this.ToolMaintenances =
                            new ReadOnlyObservableCollection<ToolMaintenanceDisplay>(this.mToolMaintenancesSource);
                    });

            this.IsInKit = this.ToolInfo.ParentToolID.HasValue;

            // These three calls compute the derived state from the loaded data. MaintenanceChange
            // and IssuedRefresh can activate ToolDue, NearDue or Overdue statuses right away.
            this.ToolStatusChange(null);
            this.IssuedRefresh();
            this.MaintenanceChange();
        }

        /// <summary>
        /// Removes the handler registered on ToolInfo and disposes each maintenance display; the
        /// status displays are not disposed here.
        /// </summary>
        public void Dispose()
        {
            this.RemovePropertyChangeHandler(this.ToolInfo);
            if (this.mToolMaintenancesSource != null)
            {
                foreach (var toolMaintenanceDisplay in this.mToolMaintenancesSource)
                {
                    toolMaintenanceDisplay.Dispose();
                }
            }
        }

        #endregion

        #region ToolInfo

        /// <summary>
        /// Backing flag for edits to ToolInfo; the getter also reports a change for any tool whose
        /// ID is -1.
        /// </summary>
        private bool mToolInfoIsChanged;

        /// <summary>
        /// Shared lookup data: status types, string formats, field titles and the overdue time
        /// limit.
        /// </summary>
        private readonly ToolDisplayCache mInfoCache;

        /// <summary>
        /// True when this tool has no maintenances, has only statuses of pocket-locked types, has
        /// no tag, color tag or customer ID, and matches the other tool on master, home location,
        /// serial number and both user fields.
        /// </summary>
        private bool IsNotUnique(ToolDisplay tool)
        {
            // if there are tool maintenances, I assume, there is no reason to resolve this tool against another
            // because there is some unique information that should probably be verified on this tool.
            if (this.ToolMaintenances.Count == 0
                && !this.ToolStatusesCollection.Any(ts => !((ToolStatuses)ts.StatusType.Id).IsLockedWithPocket())
                && this.ToolInfo.MasterToolID == tool.ToolInfo.MasterToolID
                && this.ToolInfo.HomeLocationID == tool.ToolInfo.HomeLocationID
                && string.IsNullOrEmpty(this.ToolInfo.Tag)
                && !this.ToolInfo.ColorTag.HasValue
                && string.IsNullOrEmpty(this.ToolInfo.CustomerID)
                && string.Equals(this.ToolInfo.SerialNumber, tool.ToolInfo.SerialNumber)
                && string.Equals(this.ToolInfo.User01, tool.ToolInfo.User01)
                && string.Equals(this.ToolInfo.User02, tool.ToolInfo.User02))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for fewer than two tools. Otherwise it compares each tool with the first
        /// one, the first with itself included, and returns true as soon as one of them fails the
        /// match.
        /// </summary>
        public static bool SetNeedsUniqueResolution(List<ToolDisplay> tools)
        {
            if (tools.Count > 1)
            {
                // if there is at least one entity that is not unique with this one, this one must be resolved
                var firstTool = tools.First();
                return tools.Any(t => !t.IsNotUnique(firstTool)); 
            }

            return false;
        }

        /// <summary>
        /// A tool counts as unique when it carries any identifying text, any maintenance, or any
        /// status of a type that is not locked with the pocket.
        /// </summary>
        public bool IsUnique()
        {
            return !string.IsNullOrEmpty(this.ToolInfo.SerialNumber) 
                || !string.IsNullOrEmpty(this.ToolInfo.CustomerID)
                || !string.IsNullOrEmpty(this.ToolInfo.User01)
                || !string.IsNullOrEmpty(this.ToolInfo.User02)
                || this.ToolMaintenances.Count > 0
                || this.ToolStatusesCollection.Any(ts => !((ToolStatuses)ts.StatusType.Id).IsLockedWithPocket());
        }

        /// <summary>
        /// Don't use this to intentionally set the ToolInfoIsChanged property
        /// call RefreshIsChanged instead when you want this to be true
        /// set it directly only from within this class or to remove the IsChanged state.
        /// </summary>
        public bool ToolInfoIsChanged
        {
            // An ID of -1 always reports as changed, so a tool that has never been saved is always
            // included in the update.
            get => this.mToolInfoIsChanged || this.ToolInfo.ID == -1;
            set
            {
                if (value != this.mToolInfoIsChanged)
                {
                    this.mToolInfoIsChanged = value;
                    this.OnPropertyChanged(nameof(this.ToolInfoIsChanged));
                }

                // Runs even when the value did not change, so callers always get IsChanged
                // recomputed and the callbacks run.
                this.RefreshIsChanged();
            }
        }

        /// <summary>
        /// Can be null; the hot link code falls back to -1 for its ID.
        /// </summary>
        public WcfLocation HomeLocation { get; set; }

        #endregion

        #region ToolStatus

        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; protected set; }

        /// <summary>
        /// Backing list for ToolStatusesCollection. Only this list is edited, by subclasses and by
        /// SwapStatus on another instance, and the read-only view reflects those edits.
        /// </summary>
        protected ObservableCollectionRange<ToolStatusDisplay> mToolStatusesSource;

        /// <summary>
        /// Shows a message to the user; IssuedRefresh uses it to report statuses it cleared.
        /// </summary>
        public Action<string> MessageDisplayCallback { get; set; }

        /// <summary>
        /// The first status whose StatusID is a tool process status, chosen again on each
        /// ToolStatusChange.
        /// </summary>
        public ToolStatusDisplay ToolProcessStatus { get; set; }

        public bool IsInProcess => this.ToolProcessStatus?.IsActive == true;

        /// <summary>
        /// Pending only while something is being returned, the tool is in process and no answer has
        /// been recorded yet.
        /// </summary>
        public bool IsCompleteProcessPromptPending => this.QuantityToReturn > 0 && !this.IsCompleteProcessPromptResponseReceived && this.IsInProcess;

        public bool IsCompleteProcessPromptResponseReceived { get; set; }

        /// <summary>
        /// Moves a status of the given type between two tools. Each active side gets a new copy on
        /// the other tool, keeping date, employee, info and log reason. A source status is removed
        /// when a replacement will take its place and cleared when none will. For example, if only
        /// this tool has it active, other gains a copy and this tool's status is cleared.
        /// </summary>
        public void SwapStatus(ToolDisplay otherTool, ToolStatuses statusType)
        {
            var tsThis = this.GetToolStatusDisplay(statusType);
            var tsOther = otherTool.GetToolStatusDisplay(statusType);
            var statusChange = false;
            var otherChange = false;
            ToolStatusDisplay newStatusForOther = null;
            ToolStatusDisplay newStatusForThis = null;

            if (tsThis != null)
            {
                if (tsThis.IsActive)
                {
                    newStatusForOther = new ToolStatusDisplay(
                        new WcfToolStatus
                            {
                                DateApplied = tsThis.ToolStatus.DateApplied,
                                EmployeeID = tsThis.ToolStatus.EmployeeID,
                                StatusID = (int)statusType,
                                ToolID = otherTool.Id,
                                Info = tsThis.ToolStatus.Info,
                            },
                        tsThis.StatusType,
                        tsThis.Employee,
                        true,
                        tsThis.LogReason);
                    statusChange = true;
                }
                
                // If the other tool's status is active, its copy will replace this one, so the old
                // entry is removed rather than cleared.
                if (tsOther?.IsActive == true)
                {
                    this.mToolStatusesSource.Remove(tsThis);
                }
                else if (tsThis.IsActive)
                {
                    tsThis.Clear();
                }
            }

            if (tsOther != null)
            {
                if (tsOther.IsActive)
                {
                    newStatusForThis = new ToolStatusDisplay(
                        new WcfToolStatus
                            {
                                DateApplied = tsOther.ToolStatus.DateApplied,
                                EmployeeID = tsOther.ToolStatus.EmployeeID,
                                StatusID = (int)statusType,
                                ToolID = this.Id,
                                Info = tsOther.ToolStatus.Info
                            },
                        tsOther.StatusType,
                        tsOther.Employee,
                        true,
                        tsOther.LogReason);
                    otherChange = true;
                }

                // newStatusForOther was built above, so the other tool's old entry is removed to
                // make room for it.
                if (newStatusForOther != null)
                {
                    otherTool.mToolStatusesSource.Remove(tsOther);
                }
                else if (tsOther.IsActive)
                {
                    tsOther.Clear();
                }
            }

            if (newStatusForThis != null)
            {
                statusChange = true;
                this.mToolStatusesSource.Add(newStatusForThis);
            }

            if (newStatusForOther != null)
            {
                otherChange = true;
                otherTool.mToolStatusesSource.Add(newStatusForOther);
            }

            // Each side recomputes its flags only if it gained or lost an active status.
            if (statusChange)
            {
                this.ToolStatusChange(null);
            }

            if (otherChange)
            {
                otherTool.ToolStatusChange(null);
            }
        }

        /// <summary>
        /// Delegates to the collection helper with this tool's ID, or altToolId when given, and
        /// ToolStatusChange as the callback for the status.
        /// </summary>
        public ToolStatusDisplay ActivateStatus(ToolStatuses statusType, WcfEmployee emp = null, int? info = null, StatusLogReasons reason = StatusLogReasons.NotSet, int? altToolId = null)
        {
            return this.mToolStatusesSource.ActivateStatus(statusType,
                                        altToolId ?? this.ToolInfo.ID,
                                        this.mInfoCache.StatusTypes,
                                        this.ToolStatusChange,
                                        emp,
                                        info,
                                        reason);
        }

        /// <summary>
        /// Same as above, with the log reason as a positional parameter before info.
        /// </summary>
        public ToolStatusDisplay ActivateStatus(ToolStatuses statusType, WcfEmployee emp, StatusLogReasons statusLogReasonId, int? info = null)
        {
            return this.ActivateStatus(statusType, emp, info, statusLogReasonId);
        }

        /// <summary>
        /// Called by statuses when they change, and with null to just recompute. It drops a deleted
        /// status, invalidates the cached description, and derives the out-of-box, alert, lockout
        /// and process flags from every status. It pushes the out-of-box flag down to each
        /// maintenance and status.
        /// </summary>
        public void ToolStatusChange(ToolStatusDisplay toolStatus)
        {
            if (toolStatus?.IsDeleted == true)
            {
                this.mToolStatusesSource.Remove(toolStatus);
            }

            this.mStatusDescriptionString = null;
            this.OnPropertyChanged(nameof(this.StatusDescriptionString));

            var allStatuses = this.mToolStatusesSource.ToList();
            this.IsManagedOutOfBox = allStatuses.Any(s => s.IsManagedOutOfBox);

            foreach (var maint in this.ToolMaintenances)
            {
                maint.IsManagedOutOfBox = this.IsManagedOutOfBox;
            }
            foreach (var status in this.ToolStatusesCollection)
            {
                status.ToolIsManagedOutOfBox = this.IsManagedOutOfBox;
            }

            this.IsStatusAlerted = allStatuses.Any(s => s.IsStatusAlerted);
            // Lockout applies when any status type's IssueLockOut mask shares a bit with this
            // tool's device type.
            this.IsStatusIssueLockout = allStatuses.Any(s => (s.StatusType.IssueLockOut & this.ToolType) != StatusTypeSupportedDevices.NotSet);

            this.ToolProcessStatus = allStatuses.FirstOrDefault(ts => ts.ToolStatus.StatusID.IsToolProcessStatus());

            this.UpdateProcessStatusFlags(this.ToolProcessStatus?.StatusType);

            this.RefreshIsChanged();
            this.OnPropertyChanged(nameof(this.ToolStatusesCollection));
            this.OnPropertyChanged(nameof(this.ToolProcessStatus));
        }

        public ToolStatusDisplay GetToolStatusDisplay(ToolStatuses statusType)
        {
            return this.ToolStatusesCollection.Get(statusType);
        }

        /// <summary>
        /// Undoes every status except those whose type is protected.
        /// </summary>
        public void UndoStatusChanges()
        {
            var toolStatuses = this.ToolStatusesCollection.Where(ts => !ts.StatusType.Protected).ToList();
            foreach (var status in toolStatuses)
            {
                status.Undo();
            }
        }

        #endregion

        #region ToolMaintenance

        public ReadOnlyObservableCollection<ToolMaintenanceDisplay> ToolMaintenances { get; set; }

        /// <summary>
        /// Backing list for ToolMaintenances; Dispose disposes its items.
        /// </summary>
        private ObservableCollectionRange<ToolMaintenanceDisplay> mToolMaintenancesSource;

        /// <summary>
        /// Recomputes the maintenance flags and keeps the ToolDue and NearDue statuses in line with
        /// them. An alert wins over a warning, so the two flags are never both true. A status is
        /// activated only if none of that type is active yet, and every status of that type is
        /// cleared when its flag is off.
        /// </summary>
        public void MaintenanceChange()
        {
            this.IsMaintenanceAlerted = this.mToolMaintenancesSource.Any(tm => tm.IsMaintenanceAlerted);
            this.IsMaintenanceWarned = !this.IsMaintenanceAlerted && this.mToolMaintenancesSource.Any(tm => tm.IsMaintenanceWarned);
            if (this.IsMaintenanceAlerted)
            {
                if (!this.ToolStatusesCollection.Any(s => s.ToolStatus.StatusID == (int)ToolStatuses.ToolDue && s.IsActive))
                {
                    this.ActivateStatus(ToolStatuses.ToolDue);
                }
            }
            else
            {
                this.ToolStatusesCollection.Where(s => s.ToolStatus.StatusID == (int)ToolStatuses.ToolDue).ToList().ForEach(s => s.Clear());
            }

            if (this.IsMaintenanceWarned)
            {
                if (!this.ToolStatusesCollection.Any(s => s.ToolStatus.StatusID == (int)ToolStatuses.NearDue && s.IsActive))
                {
                    this.ActivateStatus(ToolStatuses.NearDue);
                }
            }
            else
            {
                this.ToolStatusesCollection.Where(s => s.ToolStatus.StatusID == (int)ToolStatuses.NearDue).ToList().ForEach(s => s.Clear());
            }

            this.OnPropertyChanged(nameof(this.ToolMaintenances));
            this.RefreshIsChanged();
        }

        #endregion

        #region Issuance

        /// <summary>
        /// Receives a sound and an optional text, such as a maintenance type or status name.
        /// </summary>
        public Action<SoundFiles, string> SoundCallback { get; set; }

        /// <summary>
        /// A flags value. IssueOne and Return OR pre-verification bits into it, and WcfUpdate masks
        /// it to its two lowest bits when it saves it.
        /// </summary>
        public VerificationStatusInfo VerificationInfo { get; set; }

        /// <summary>
        /// beingIssued is true for an issue, false for a return, and null when the change returned
        /// to the stored quantity.
        /// </summary>
        public delegate void IssuedStateChange(ToolDisplay tool, bool? beingIssued, bool silentMode);

        public IssuedStateChange IssuedStateChange_VerificationUpdate { get; set; }

        public Action StatusOverlayRequest { get; set; }

        #endregion

        #region ExtraEventLogs

        /// <summary>
        /// Logs queued for the next save; a non-empty list counts as an unsaved change.
        /// </summary>
        private readonly List<WcfEventLog> mExtraEventLogs = new List<WcfEventLog>(); 

        private void AddExtraEventLog(WcfEventLog extraLog)
        {
            this.mExtraEventLogs.Add(extraLog);
            this.RefreshIsChanged();
        }

        /// <summary>
        /// Returns a copy and empties the list, so each log is handed out once; IsChanged is not
        /// refreshed here.
        /// </summary>
        public List<WcfEventLog> GetExtraEventLogs()
        {
            var ret = this.mExtraEventLogs.ToList();
            this.mExtraEventLogs.Clear();
            return ret;
        }

        /// <summary>
        /// Picks one of four builders by issue or return and by capture success. Issue logs use the
        /// master's IssueVerify setting and return logs use its ReturnVerify setting.
        /// </summary>
        public void AddToolVerificationImageCaptureEventLog(EventLogInfo eventInfo, bool isIssuedEvent, bool isSuccessfulCapture, DateTime timeStamp)
        {
            if (isIssuedEvent)
            {
                if (isSuccessfulCapture)
                {
                    this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationImageCaptured(eventInfo,
                        timeStamp,
                        this.Id,
                        this.ToolInfo.HomeLocationID,
                        Drawer,
                        MasterTool.IssueVerify));
                }
                else
                {
                    this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationImageError(eventInfo,
                        timeStamp,
                        this.Id,
                        this.ToolInfo.HomeLocationID,
                        Drawer,
                        MasterTool.IssueVerify));
                }
            }
            else
            {
                if (isSuccessfulCapture)
                {
                    this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationImageCaptured(eventInfo,
                        timeStamp,
                        this.Id,
                        this.ToolInfo.HomeLocationID,
                        Drawer,
                        MasterTool.ReturnVerify));
                }
                else
                {
                    this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationImageError(eventInfo,
                        timeStamp,
                        this.Id,
                        this.ToolInfo.HomeLocationID,
                        Drawer,
                        MasterTool.ReturnVerify));
                }
            }
        }

        /// <summary>
        /// Passes null where the image capture logs pass a timestamp; the optional second employee
        /// is recorded with the log.
        /// </summary>
        public void AddToolIssueVerificationConfirmedEventLog(EventLogInfo eventInfo, int? secondEmployeeId)
        {
            this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationConfirmed(
                eventInfo,
                null,
                this.Id,
                this.ToolInfo.HomeLocationID,
                Drawer,
                secondEmployeeId,
                MasterTool.IssueVerify));
        }

        public void AddToolIssueVerificationDeclinedEventLog(EventLogInfo eventInfo)
        {
            this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationDeclined(
                eventInfo,
                null,
                this.Id,
                this.ToolInfo.HomeLocationID,
                Drawer,
                MasterTool.IssueVerify));
        }

        /// <summary>
        /// Return logs also carry the work location, generic location and work order of the current
        /// issue, and each is null when there is no issue record.
        /// </summary>
        public void AddToolReturnVerificationConfirmedEventLog(EventLogInfo eventInfo, int? secondEmployeeId, int? workLocationParentId = null)
        {
            this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationConfirmed(
                eventInfo,
                null,
                this.Id,
                this.ToolInfo.HomeLocationID,
                Drawer,
                this.IssuedTool?.IssuedTool?.LocationId,
                this.IssuedTool?.IssuedTool?.GenericId,
                this.IssuedTool?.IssuedTool?.WorkOrder,
                secondEmployeeId,
                workLocationParentId,
                MasterTool.ReturnVerify));
        }

        public void AddToolReturnVerificationDeclinedEventLog(EventLogInfo eventInfo, int? workLocationParentId = null)
        {
            this.AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationDeclined(
                eventInfo,
                null,
                this.Id,
                this.ToolInfo.HomeLocationID,
                Drawer,
                this.IssuedTool?.IssuedTool?.LocationId,
                this.IssuedTool?.IssuedTool?.GenericId,
                this.IssuedTool?.IssuedTool?.WorkOrder,
                workLocationParentId,
                MasterTool.ReturnVerify));
        }

        #endregion

        #region Kits

        /// <summary>
        /// Make note that this is now something the implementations of IToolDisplay need to set in their constructors
        ///   depending on whether or not they are intended to act as kits.
        /// </summary>
        public bool IsKit { get; protected set; }

        /// <summary>
        /// Set once from ParentToolID in the constructor.
        /// </summary>
        private bool mIsInKit;

        public bool IsInKit 
        { 
            get => this.mIsInKit; 
            private set
            {
                this.mIsInKit = value;
                this.OnPropertyChanged(nameof(this.IsInKit));
            }
        }

        private string mKitParent;

        public string KitParent
        {
            get => this.mKitParent;
            private set
            {
                this.mKitParent = value;
                this.OnPropertyChanged(nameof(this.KitParent));
            }
        }

        /// <summary>
        /// A pending pocket move. Setting it marks the tool as changed, and WcfUpdate sends it.
        /// </summary>
        private int? mNewPocketId;

        public int? NewPocketId
        {
            get => this.mNewPocketId;
            set
            {
                this.mNewPocketId = value;
                this.RefreshIsChanged();
            }
        }

        #endregion

        #region IIdObject

        /// <summary>
        /// Follows ToolInfo.ID, so a new tool reports -1.
        /// </summary>
        public int Id => this.ToolInfo.ID;
        
        #endregion

        #region GUIControlSourceProperties

        /// <summary>
        /// The master tool's part number, which is also used in the status-cleared message.
        /// </summary>
        public string DisplayName => this.MasterTool.PartNumber;

        #endregion

        #region ToolPopUpMenu

        public string LogInfo()
        {
            // Falls back to a text with the ID when there is no tool record; the fallback reads
            // Id, which in turn reads ToolInfo.ID.
            return this.ToolInfo?.LogInfo() ?? $"no tool info found: {this.Id}";
        }

        /// <summary>
        /// Returns an empty list for a multi-selection. Otherwise it adds self and master links,
        /// employee and work location links for an active issued tool, a kit link for a tool with
        /// no parent, and links to the home location, to a different device location and to the
        /// parent tool.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                options.Add(new HotLinkOption(
                    HotLinkMenuGroupTypes.Self,
                    HotLinkObjectTypes.Tool,
                    this.Id,
                    this.HomeLocation?.Id ?? -1));

                options.Add(new HotLinkOption(
                    HotLinkMenuGroupTypes.Master,
                    HotLinkObjectTypes.Tool,
                    this.Id,
                    this.HomeLocation?.Id ?? -1));

                if (this.IssuedTool != null)
                {
                    if (this.ToolInfo?.Deactivated == false)
                    {
                        options.Add(new HotLinkOption(
                            HotLinkMenuGroupTypes.Employee,
                            HotLinkObjectTypes.Tool,
                            this.Id,
                            this.HomeLocation?.Id ?? -1));

                        options.Add(new HotLinkOption(
                            HotLinkMenuGroupTypes.WorkLocation,
                            HotLinkObjectTypes.Tool,
                            this.Id,
                            this.HomeLocation?.Id ?? -1));
                    }
                }

                if (this.ToolInfo != null && !this.ToolInfo.ParentToolID.HasValue)
                {
                    options.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.Kit,
                        HotLinkObjectTypes.Tool,
                        this.Id,
                        this.HomeLocation?.Id ?? -1));
                }

                if (this.HomeLocation != null)
                {
                    options.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.Self,
                        HotLinkObjectTypes.Location,
                        this.HomeLocation.Id, 
                        this.HomeLocation.Id));
                }

                // The device location is offered separately only when it differs from the home
                // location; a null HomeLocation counts as different.
                if (this.ToolInfo != null && this.HomeLocation?.Id != this.ToolInfo.DeviceLocationID)
                {
                    options.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.Self,
                        HotLinkObjectTypes.Location,
                        this.ToolInfo.DeviceLocationID, 
                        this.ToolInfo.DeviceLocationID));
                }

                if (this.ToolInfo?.ParentToolID > 0)
                {
                    options.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.Self,
                        HotLinkObjectTypes.Tool,
                        this.ToolInfo.ParentToolID.Value, 
                        this.HomeLocation.Id));
                }
            }
            return options;
        }
        #endregion

        #region Issued

        /// <summary>
        /// Written directly by IssuedRefresh when an issue is fully undone, which bypasses the
        /// notifying setter.
        /// </summary>
        private IssuedToolDisplay mIssuedTool;

        public IssuedToolDisplay IssuedTool
        {
            get => this.mIssuedTool;
            private set
            {
                this.mIssuedTool = value;
                this.OnPropertyChanged(nameof(this.IssuedTool));
            }
        }

        /// <summary>
        /// Chooses whether the issued text starts with the home location name or with the employee.
        /// </summary>
        public bool UseHomeLocationInIssuedDescription { get; set; }

        public override string IssuedToolDescriptionString
        {
            get
            {
                // Cached; IssuedRefresh resets it to null. The text is the issue owner with the
                // local date and time, then the process status name, joined with ", ".
                if (this.mIssuedToolDescriptionString == null)
                {
                    var descriptionList = new List<string>();

                    if (this.IsIssued && this.IssuedTool != null)
                    {
                        var issuedTime = this.IssuedTool.IssuedTime.ToLocalTime();
                        if (this.UseHomeLocationInIssuedDescription)
                        {
                            descriptionList.Add($"{this.HomeLocation.DisplayName} {issuedTime.ToShortDateString()} {issuedTime.ToShortTimeString()}");
                        }
                        else
                        {
                            descriptionList.Add($"{this.IssuedTool.Employee} {issuedTime.ToShortDateString()} {issuedTime.ToShortTimeString()}");
                        }
                    }

                    if (this.ToolProcessStatus != null)
                    {
                        descriptionList.Add(this.ToolProcessStatus.StatusType.NameText.ToString());
                    }

                    this.mIssuedToolDescriptionString = string.Join(", ", descriptionList);
                }

                return this.mIssuedToolDescriptionString;
            }
        }

        /// <summary>
        /// Changes who holds the issue and where, then refreshes the issue flags and texts.
        /// </summary>
        public void IssuedToolUpdate(WcfEmployee newEmp, DateTime newIssuedTime, WcfLocation newLocation, WcfLocationGeneric newLocationGeneric, string newWorkOrder)
        {
            this.IssuedTool.Update(newEmp, newIssuedTime, newLocation, newLocationGeneric, newWorkOrder);
            this.IssuedRefresh();
        }

        /// <summary>
        /// Null until first read, then initialized from the stored issue quantity, or 0 when there
        /// is no issue.
        /// </summary>
        private decimal? mAdjustedIssuedQuantity;

        /// <summary>
        /// Used only for new issues (stored quantity 0), where it holds a return amount that the
        /// getter caps at the adjusted quantity.
        /// </summary>
        private decimal mQuantityToReturn;

        public decimal AdjustedIssuedQuantity
        {
            get => this.mAdjustedIssuedQuantity ?? (this.mAdjustedIssuedQuantity = this.IssuedTool?.IssuedTool.Quantity ?? 0).Value;
            set => this.AdjustedIssuedQuantitySet(value, false);
        }

        /// <summary>
        /// Clamps the value: it cannot go below 0, it is forced to 0 without an issue record, and
        /// it is rounded to whole units unless the unit allows decimals. With an existing issue it
        /// is capped at the stored quantity; for a new issue the increase is limited by
        /// QuantityAvailable.
        /// </summary>
        private void AdjustedIssuedQuantitySet(decimal value, bool silentMode)
        {
            var newAdjustedIssuedQuantity = Math.Max(0, value); // stop at lower bounds
            if (this.IssuedTool == null)
            {
                newAdjustedIssuedQuantity = 0;
            }
            else
            {
                if (this.IssueUnit?.AllowDecimals != true)
                {
                    // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    if (newAdjustedIssuedQuantity % 1 != 0)
                    {
                        // round to nearest whole item
                        newAdjustedIssuedQuantity = (decimal)(int)Math.Round(newAdjustedIssuedQuantity);
                    }
                }

                // this really is to catch setting the negative quantity
                if (this.IssuedTool.IssuedTool.Quantity != 0)
                {
                    newAdjustedIssuedQuantity = Math.Min(this.IssuedTool.IssuedTool.Quantity, newAdjustedIssuedQuantity); // stop at upper bounds from issue
                }
                else
                {
                    var adjustedAvailableToIssue = this.QuantityAvailable;

                    // in the confirmed docks mode its possible that the user has taken more items out
                    // of the tool pocket than what was originally displayed as available
                    // if a workflow has been opened since we loaded everything.  In this case,
                    // the item may still be returnable, but the quantity available will be off and we need to take care of this
                    if (adjustedAvailableToIssue < (newAdjustedIssuedQuantity - this.mAdjustedIssuedQuantity))
                    {
                        newAdjustedIssuedQuantity = this.mAdjustedIssuedQuantity.Value + this.QuantityAvailable;
                    }
                }
            }

            if (newAdjustedIssuedQuantity != this.mAdjustedIssuedQuantity)
            {
                // isIssuedChanged is true only when the value moves onto or off the stored
                // quantity. With a stored 3, going 3 to 2 crosses it and fires the verification
                // callback, while 2 to 1 only refreshes.
                var productionIssued = this.mAdjustedIssuedQuantity == (this.IssuedTool?.IssuedTool.Quantity ?? 0);
                var productionAdjusted = newAdjustedIssuedQuantity == (this.IssuedTool?.IssuedTool.Quantity ?? 0);
                var productionIssuancesOnly = productionIssued == productionAdjusted;

                this.mAdjustedIssuedQuantity = newAdjustedIssuedQuantity;
                this.OnPropertyChanged(nameof(this.AdjustedIssuedQuantity));
                this.OnPropertyChanged(nameof(this.QuantityToReturn));

                this.IssuedChange(!productionIssuancesOnly, silentMode);
            }
        }

        public void QuantityIssuedUpExecute()
        {
            this.AdjustedIssuedQuantity++;
        }

        /// <summary>
        /// Allowed for a new issue while stock remains, or for an existing issue while something is
        /// being returned, which undoes one return.
        /// </summary>
        public bool QuantityIssuedUpCanExecute()
        {
            if (this.IssuedTool == null)
            {
                return false;
            }

            return (this.QuantityAvailable > 0 && this.IssuedTool.IssuedTool.Quantity == 0)
                   || this.AdjustedIssuedQuantity < this.IssuedTool.IssuedTool.Quantity;
        }

        public void QuantityIssuedDownExecute()
        {
            this.AdjustedIssuedQuantity--;
        }

        /// <summary>
        /// The lower bound is the same 0 that AdjustedIssuedQuantitySet enforces.
        /// </summary>
        public bool QuantityIssuedDownCanExecute()
        {
            return this.AdjustedIssuedQuantity > 0;
        }

        /// <summary>
        /// The difference between what has previously been issued and what is about to be requested
        /// this will ALWAYS be 0 or greater because of how the tool logic works.
        /// </summary>
        public decimal QuantityToIssue => Math.Max(0, this.AdjustedIssuedQuantity - (this.IssuedTool?.IssuedTool.Quantity ?? 0));

        /// <summary>
        /// The difference between what has previously been issued and what is about to be returned.
        /// For valid returns, this will always be 0 or larger.
        /// For an issue that is getting undone, this will be a negative value if it is returnable,
        ///   and never if it is not. This value is used to detect return cancels so that the two cases
        ///   can be handled differently.
        /// </summary>
        public decimal QuantityToReturn
        {
            get
            {
                if (this.IssuedTool == null)
                {
                    return 0;
                }

                // For a new issue the return amount is stored on its own and capped at the
                // adjusted quantity; otherwise it is the stored quantity minus the adjusted one,
                // never below 0.
                if (this.IssuedTool.IssuedTool.Quantity == 0)
                {
                    if (this.mQuantityToReturn > this.AdjustedIssuedQuantity)
                    {
                        this.mQuantityToReturn = this.AdjustedIssuedQuantity;
                    }

                    return this.mQuantityToReturn;
                }

                return Math.Max(0, this.IssuedTool.IssuedTool.Quantity - this.AdjustedIssuedQuantity);
            }

            set
            {
                if (this.IssuedTool == null)
                {
                    return;
                }

                // For a new issue the value is clamped to 0 through QuantityToIssue. For an
                // existing one it moves the adjusted quantity, so with 5 issued, returning 2 sets
                // it to 3.
                if (this.IssuedTool.IssuedTool.Quantity == 0)
                {
                    // btw, the QuantityToIssue look is updated directly in the underlying NonSignatureIssue object in the 
                    //   ParentChildIssuanceControl code behind
                    this.mQuantityToReturn = Math.Max(0, Math.Min(this.QuantityToIssue, value));
                    this.OnPropertyChanged(nameof(this.QuantityToReturn));
                }
                else
                {
                    this.AdjustedIssuedQuantity = Math.Max(0, this.IssuedTool.IssuedTool.Quantity - value);
                }
            }
        }

        /// <summary>
        /// Subtracts the larger of the adjusted and stored issue quantities. With 10 on hand and 3
        /// issued, adjusting to 5 leaves 5 and adjusting to 1 leaves 7, because returns count only
        /// after they are saved.
        /// </summary>
        protected virtual decimal CalculateQuantityAvailable()
        {
            return this.ToolInfo.Quantity - (this.IssuedTool == null ? 0 : Math.Max(this.AdjustedIssuedQuantity, this.IssuedTool.IssuedTool.Quantity));
        }

        /// <summary>
        /// The verification flags are set before the availability check, so they stay set even when
        /// nothing can be issued.
        /// </summary>
        public void IssueOne(WcfEmployee emp, EventLogInfo eventLogInfo, bool? preVerifiedIssue = null)
        {
            if (preVerifiedIssue == true)
            {
                this.VerificationInfo |= VerificationStatusInfo.PreVerifiedIssue;
            }
            else if (preVerifiedIssue == false)
            {
                this.VerificationInfo |= VerificationStatusInfo.PreUnVerifiedIssue;
            }

            if (this.QuantityAvailable == 0)
            {
                return;
            }

            // The first issue creates a new record stamped with the current UTC time, the employee
            // and the work location, generic location and work order from eventLogInfo; emp must
            // not be null here.
            if (this.IssuedTool == null)
            {
                this.IssuedTool = new IssuedToolDisplay(
                    new WcfIssuedTool
                        {
                            IssuedTime = DateTime.UtcNow,
                            IssueBehavior = this.MasterTool.IssueBehavior,
                            ToolId = this.ToolInfo.ID,
                            LoggingToolId = this.ToolInfo.ID,
                            EmployeeId = emp.Id,
                            LocationId = eventLogInfo?.WorkLocation?.Id,
                            GenericId = eventLogInfo?.LocationGeneric?.Id,
                            WorkOrder = eventLogInfo?.WorkOrder,
                        },
                    emp,
                    eventLogInfo?.WorkLocation,
                    eventLogInfo?.LocationGeneric);
            }

            // Whole units go up by one. Decimal units, or units that cannot go up, only refresh,
            // and IssueConditionCheck then plays InvalidQuantityPitch for the decimal ones.
            if (this.IssueUnit?.AllowDecimals != true && this.QuantityIssuedUpCanExecute())
            {
                // actually calls back to this.IssuedRefresh(), see IssuedChange.
                this.QuantityIssuedUpExecute();
            }
            else
            {
                this.IssuedRefresh();
            }
            this.IssueConditionCheck();
        }

        /// <summary>
        /// Plays one maintenance alert per alerted maintenance and one minimum-quantity sound per
        /// status with an audio warning. The decimal-unit sound is skipped when the tool is issued
        /// with its parent.
        /// </summary>
        private void IssueConditionCheck(bool issuedWithParent = false)
        {
            if (!issuedWithParent)
            {
                if (this.IssueUnit?.AllowDecimals == true)
                {
                    this.SoundCallback?.Invoke(SoundFiles.InvalidQuantityPitch, null);
                }
            }

            if (this.IsMaintenanceAlerted)
            {
                foreach (var maint in this.ToolMaintenances.Where(m => m.IsMaintenanceAlerted).ToList())
                {
                    this.SoundCallback?.Invoke(
                        SoundFiles.MaintenanceAlert,
                        maint.MaintenanceType);
                }
            }

            this.ToolStatusesCollection.Where(s => s.IsAudioWarned)
                .ToList()
                .ForEach(s => this.SoundCallback?.Invoke(SoundFiles.MinimumQuantity, s.StatusType.NameText.ToString()));
        }

        public void IssueWithParentConditionCheck()
        {
            this.IssueConditionCheck(true);
        }

        /// <summary>
        /// Only lowers the quantity of a new issue; an existing issue or a higher value leaves it
        /// unchanged.
        /// </summary>
        public void IssueCancel(decimal newAdjustedIssuedQuantity = decimal.Zero)
        {
            if (this.IssuedTool?.IssuedTool.Quantity == 0 && newAdjustedIssuedQuantity < this.AdjustedIssuedQuantity)
            {
                this.AdjustedIssuedQuantity = newAdjustedIssuedQuantity;
            }
        }

        /// <summary>
        /// Only an issue made in this session can be cancelled, never one already stored.
        /// </summary>
        public bool CanCancelIssue()
        {
            return this.IssuedTool != null && this.IsIssued && !this.PreexistingIssue;
        }

        /// <summary>
        /// Returns everything at once; silentMode is passed down so that the return sound is not
        /// played.
        /// </summary>
        public void ReturnAll(bool silentMode)
        {
            if (this.CanReturn())
            {
                this.AdjustedIssuedQuantitySet(0, silentMode);
            }
        }

        /// <summary>
        /// Like IssueOne, it records the verification flags before checking whether a return is
        /// possible.
        /// </summary>
        public void Return(bool? preVerifiedReturn = null)
        {
            if (preVerifiedReturn == true)
            {
                this.VerificationInfo |= VerificationStatusInfo.PreVerifiedReturn;
            }
            else if (preVerifiedReturn == false)
            {
                this.VerificationInfo |= VerificationStatusInfo.PreUnVerifiedReturn;
            }

            if (this.CanReturn())
            {
                this.AdjustedIssuedQuantity--;
            }
        }

        /// <summary>
        /// Requires a stored issue, because an issue made in this session is undone through
        /// IssueCancel instead.
        /// </summary>
        public bool CanReturn()
        {
            return this.IssuedTool != null && this.IssuedTool.IssuedTool.Quantity > 0 && this.AdjustedIssuedQuantity > 0;
        }

        /// <summary>
        /// Subclasses can extend this; here it only plays the kit return sound for a tool that has
        /// a parent.
        /// </summary>
        protected virtual void ReturnConditionCheck(bool silentMode)
        {
            if (!silentMode)
            {
                if (this.ToolInfo.ParentToolID.HasValue)
                {
                    this.SoundCallback?.Invoke(SoundFiles.KitReturn, null);
                }
            }
        }

        /// <summary>
        /// Sets the adjusted quantity to the given value, 1 by default.
        /// </summary>
        public void ReturnCancel(decimal newAdjustedIssuedQuantity = 1)
        {
            this.AdjustedIssuedQuantity = newAdjustedIssuedQuantity;
        }

        /// <summary>
        /// True while any return is pending against the stored quantity; false when there is no
        /// issue record.
        /// </summary>
        public bool CanCancelReturn()
        {
            return this.AdjustedIssuedQuantity < this.IssuedTool?.IssuedTool?.Quantity;
        }

        /// <summary>
        /// Compares the stored issue record with the values being edited: quantity, employee,
        /// location, generic location, work order and time.
        /// </summary>
        public bool IssuedToolIsChanged
        {
            get => this.IssuedTool != null
                    && (this.IssuedToolQuantityIsChanged
                        || this.IssuedTool.IssuedTool.EmployeeId != this.IssuedTool.Employee.Id
                        || this.IssuedTool.IssuedTool.LocationId != this.IssuedTool.Location?.Id
                        || this.IssuedTool.IssuedTool.GenericId != this.IssuedTool.LocationGeneric?.Id
                        || this.IssuedTool.IssuedTool.WorkOrder != this.IssuedTool.WorkOrder
                        || this.IsIssuedTimeDifferent());
        }

        /// <summary>
        /// The stored quantity counts as 0 when there is no issue record.
        /// </summary>
        public bool IssuedToolQuantityIsChanged => this.AdjustedIssuedQuantity != (this.IssuedTool?.IssuedTool?.Quantity ?? 0);

        private bool IsIssuedTimeDifferent()
        {
            // 10,000,000 ticks is one second, so differences under a second are ignored.
            return Math.Abs(this.IssuedTool.IssuedTool.IssuedTime.Ticks - this.IssuedTool.IssuedTime.Ticks) > 10000000;
        }

        /// <summary>
        /// With no employee ID, any issue counts.
        /// </summary>
        public override bool IsIssuedForEmployee(int? employeeId = null)
        {
            if (this.IsIssued)
            {
                return employeeId.HasValue ? this.IssuedTool.IssuedTool.EmployeeId == employeeId : true;
            }

            return false;
        }

        public bool PreexistingIssue => this.IssuedTool?.IssuedTool.Quantity > 0;

        /// <summary>
        /// Tells listeners whether this is an issue or a return and plays the sounds. In both
        /// branches it then calls IssuedRefresh, which every quantity change ends in.
        /// </summary>
        public void IssuedChange(bool isIssuedChanged, bool silentMode)
        {
            if (isIssuedChanged)
            {
                if (this.IssuedToolIsChanged)
                {
                    if (this.QuantityToIssue > 0)
                    {
                        this.IssuedStateChange_VerificationUpdate?.Invoke(this, true, silentMode);
                    }
                    if (this.QuantityToReturn > 0)
                    {
                        this.IssuedStateChange_VerificationUpdate?.Invoke(this, false, silentMode);
                        this.ReturnConditionCheck(silentMode);
                    }

                    if (!silentMode && this.IsInProcess)
                    {
                        this.SoundCallback?.Invoke(SoundFiles.ToolIssuedWithActiveProcess, null);
                    }
                }
                else
                {
                    this.IssuedStateChange_VerificationUpdate?.Invoke(this, null, silentMode);
                }
            }

            this.IssuedRefresh();
        }

        /// <summary>
        /// QuantityAvailable is computed while the issue record still exists, and the record is
        /// dropped afterwards when a new issue falls back to 0.
        /// </summary>
        private void IssuedRefresh()
        {
            this.QuantityAvailable = this.CalculateQuantityAvailable();

            if (this.IssuedTool?.IssuedTool?.Quantity == 0 && this.AdjustedIssuedQuantity == 0)
            {
                this.mIssuedTool = null;
            }

            // Once nothing is issued, active edited statuses whose type is BlockSetPresent are
            // cleared through their command, and the user is shown their names.
            if (this.AdjustedIssuedQuantity == 0)
            {
                var changedToolStatusesForFlags = this.ToolStatusesCollection.Where(ts => ts.StatusType.BlockSetPresent && ts.IsActive && ts.IsChanged).ToList();
                if (changedToolStatusesForFlags.Count > 0)
                {
                    var removedNames = changedToolStatusesForFlags.Select(fs => fs.StatusType.NameText.ToString()).ToList();
                    changedToolStatusesForFlags.ForEach(fs => fs.ClearCommand.Execute(null));
                    this.MessageDisplayCallback?.Invoke(
                        GUIStrings.StatusClearedByIssueCancel + '\n' + this.DisplayName + '\n' + string.Join("\n", removedNames.Select(sn => "\t" + sn)) + "\n(" + GUIStrings.PreventSetWhenPresent + ")");
                }
            }

            this.IsIssued = this.AdjustedIssuedQuantity > 0;
            this.IsIssuedReturnable = this.IsIssued && this.MasterTool.IssueBehavior != IssueBehavior.NonReturnable;
            this.IsIssuedNonReturnable = this.IsIssued && this.MasterTool.IssueBehavior == IssueBehavior.NonReturnable;

            this.RefreshIsChanged();

            this.mIssuedToolDescriptionString = null;
            this.OnPropertyChanged(nameof(this.IssuedToolDescriptionString));
            this.OnPropertyChanged(nameof(this.IssuedTool));

            // maybe not the most efficient way to do this, but I think handling it through
            //   the change call back might create some loop scenarios
            var pastDue = this.mInfoCache.IssuedToolsPastDueTimeMinutes;
            var pastDueStatus = this.GetToolStatusDisplay(ToolStatuses.Overdue);

            // A limit of 0 turns overdue tracking off. With 60 minutes and an issue made 90
            // minutes ago, the issue time is before the cutoff, so Overdue is activated or
            // reactivated; otherwise it is cleared.
            if (pastDue != 0)
            {
                var overdueTimePoint = DateTime.UtcNow - TimeSpan.FromMinutes(pastDue);
                if (this.IsIssued && this.IssuedTool?.IssuedTime < overdueTimePoint)
                {
                    if (pastDueStatus == null)
                    {
                        this.ActivateStatus(ToolStatuses.Overdue, this.IssuedTool?.Employee);
                    }
                    else
                    {
                        pastDueStatus.Reactivate();
                    }
                }
                else
                {
                    pastDueStatus?.Clear();
                }
            }
            else
            {
                pastDueStatus?.Clear();
            }
        }

        /// <summary>
        /// Writes the edited employee, location, generic location and work order back into the
        /// stored record. A new issue takes logTime as its issue time, and an existing one takes
        /// the edited time only if it differs by more than a second.
        /// </summary>
        private WcfIssuedToolUpdate GetIssuedUpdate(DateTime logTime)
        {
            if (this.IssuedTool == null)
            {
                return null;
            }

            this.IssuedTool.IssuedTool.EmployeeId = this.IssuedTool.Employee.Id;
            this.IssuedTool.IssuedTool.LocationId = this.IssuedTool.Location?.Id;
            this.IssuedTool.IssuedTool.GenericId = this.IssuedTool.LocationGeneric?.Id;
            this.IssuedTool.IssuedTool.WorkOrder = this.IssuedTool.WorkOrder;
            if (this.IssuedTool.IssuedTool.Quantity == 0)
            {
                this.IssuedTool.IssuedTool.IssuedTime = logTime;
            }
            else if (this.IsIssuedTimeDifferent())
            {
                this.IssuedTool.IssuedTool.IssuedTime = this.IssuedTool.IssuedTime;
            }

            return new WcfIssuedToolUpdate(this.IssuedTool.IssuedTool, this.IssuedTool.Employee.Id, this.QuantityToIssue, this.QuantityToReturn);
        }

        #endregion
    }
}
