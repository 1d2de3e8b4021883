using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    #region WcfMasterTool
    /// <summary>
    /// The only requirements to be able to use a WcfMasterTool with a PagedDataGridView is
    /// that it implement I_IdObject and IImagePusherInfo (in addition to ILoggable, which
    /// AbstractImageableObject implements).
    ///
    /// Note that the Colors (for tool images) should NOT be included since these are only
    /// retrieved & updated in bulk during DB synchronization.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterTool : AbstractWcfObjectWithUserDefinedFields, IActiveScreenObject,
        IImagePusherInfo, IHotLinkListProvider
    {
        private int mId;
        private string mPartNumber;
        private string mDescription;
        private IssueBehavior mIssueBehavior;
        private DateTime? mImageUpdated;
        private int? mIssueUnit, mReturnVerify, mIssueVerify;
        private string mTag;
        private int? mDefaultTolerance;
        private bool mRecordChildEvents;
        private bool mStatusOnTemplateMismatch;

        ///<inheritdoc/>
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get => mId; set { if (mId != value) { mId = value; OnPropertyChanged(nameof(Id)); } } }
        [DataMember]
        public bool Deactivated { get; set; }
        [DataMember]
        public string PartNumber { get => mPartNumber; set { if (mPartNumber != value) { mPartNumber = value; OnPropertyChanged(nameof(PartNumber)); } } }
        [DataMember]
        public string Description { get => mDescription; set { if (mDescription != value) { mDescription = value; OnPropertyChanged(nameof(Description)); } } }
        [ExcludeFromUpdateTest]
        [DataMember]
        public IssueBehavior IssueBehavior { get => mIssueBehavior; set { if (mIssueBehavior != value) { mIssueBehavior = value; OnPropertyChanged(nameof(IssueBehavior)); } } }
        [DataMember]
        public DateTime? ImageUpdated { get => mImageUpdated; set { if (mImageUpdated != value) { mImageUpdated = value; OnPropertyChanged(nameof(ImageUpdated)); } } }

        /// <summary>
        /// If not null, this is appended to barcode when issuing and will not show
        /// in UI or in Tool Control GUI. Can be left as null.
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int? IssueUnit { get => mIssueUnit; set { if (mIssueUnit != value) { mIssueUnit = value; OnPropertyChanged(nameof(IssueUnit)); } } }

        /// <summary>
        /// If not null, the taken Tool will be forced to click the specified Certification when returning.
        /// Only one Certification can be required for a particular Tool.
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int? ReturnVerify { get => mReturnVerify; set { if (mReturnVerify != value) { mReturnVerify = value; OnPropertyChanged(nameof(ReturnVerify)); } } }

        /// <summary>
        /// If not null, the taking Tool will be forced to click the specified Certification when issuing.
        /// Only one Certification can be required for a particular Tool.
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int? IssueVerify { get => mIssueVerify; set { if (mIssueVerify != value) { mIssueVerify = value; OnPropertyChanged(nameof(IssueVerify)); } } }

        /// <summary>
        /// This is an user-defined field.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public string Tag { get => mTag; set { if (mTag != value) { mTag = value; OnPropertyChanged(nameof(Tag)); } } }

        /// <summary>
        /// This is an user-defined field.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public int? DefaultTolerance { get => mDefaultTolerance; set { if (value != mDefaultTolerance) { mDefaultTolerance = value; OnPropertyChanged(nameof(DefaultTolerance)); } } }

        /// <summary>
        /// If true and this is used as a Kit, events on child Tools will be recorded for this Kit Tool.
        /// </summary>
        [DataMember]
        public bool RecordChildEvents { get => mRecordChildEvents; set { if (value != mRecordChildEvents) { mRecordChildEvents = value; OnPropertyChanged(nameof(RecordChildEvents)); } } }

        /// <summary>
        /// If true and this is used as PoolKit, the Status of Tools will be set to 'Mismatched'
        /// until the Tools are verified to match the required Kit Template.
        /// </summary>
        [DataMember]
        public bool StatusOnTemplateMismatch { get => mStatusOnTemplateMismatch; set { if (value != mStatusOnTemplateMismatch) { mStatusOnTemplateMismatch = value; OnPropertyChanged(nameof(StatusOnTemplateMismatch)); } } }

        /// <summary>
        /// Reads the field directly, so this is null until PartNumber is assigned.
        /// </summary>
        public string DisplayName => mPartNumber;

        /// <summary>
        /// Non-nullable members are always written. Nullable members and Tag are written only when
        /// they hold a value, so an absent entry in the log means null rather than a default.
        /// </summary>
        protected override void AddLogInfo(StringBuilder info)
        {
            info.Append($"{nameof(Id)} = {Id}; ");
            info.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            info.Append($"{nameof(PartNumber)} = {PartNumber}; ");
            info.Append($"{nameof(Description)} = {Description}; ");
            info.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");
            if (ImageUpdated != null) info.Append($"{nameof(ImageUpdated)} = {ImageUpdated.Value}; ");
            if (IssueUnit != null) info.Append($"{nameof(IssueUnit)} = {IssueUnit.Value}; ");
            if (ReturnVerify != null) info.Append($"{nameof(ReturnVerify)} = {ReturnVerify.Value}; ");
            if (IssueVerify != null) info.Append($"{nameof(IssueVerify)} = {IssueVerify.Value}; ");
            if (Tag != null) info.Append($"{nameof(Tag)} = {Tag}; ");
            if (DefaultTolerance != null) info.Append($"{nameof(DefaultTolerance)} = {DefaultTolerance.Value}; ");
            info.Append($"{nameof(RecordChildEvents)} = {RecordChildEvents}; ");
            info.Append($"{nameof(StatusOnTemplateMismatch)} = {StatusOnTemplateMismatch}; ");
        }
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            return new WcfFileTransferRequest()
            {
                Type = FileTypes.InventoryImage,
                TypeIndex = Id,
                TimeStampTicks = ImageUpdated.Value.Ticks,
            };
        }

        /// <summary>
        /// Multi-selection returns an empty list, never null. Callers can enumerate the result
        /// without a null check.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var ret = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                // Only the MasterTool Id is meaningful for this link; the three trailing ids are
                // passed as -1.
                ret.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.MasterTool, Id, -1, -1, -1));
            }
            return ret;
        }
    }
    #endregion

    #region WcfMasterToolData
    /// <summary>
    /// Class to hold Signature Constants data until we move all MasterTool data into the MasterTool record.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterToolData : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int MasterToolId { get; set; }
        [DataMember]
        public string SignatureConstants { get; set; }

        [ExcludeFromUpdateTest]
        //called by TCUI when sending MasterToolData, but we don't want it logged, since we do not record timestamps for CalibrateData updates
        public bool AllValuesEmpty => string.IsNullOrEmpty(SignatureConstants);

        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            info.Append($"{nameof(MasterToolId)} = {MasterToolId}; ");
            // SignatureConstants is written even when null or empty, and then shows as empty text.
            info.Append($"{nameof(SignatureConstants)} = {SignatureConstants}; ");
            return info.ToString();
        }
    }
    #endregion

    #region WcfMasterToolParentChild
    /// <summary>
    /// These objects describe the Tools to be Kit-ed to a parent Tool.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterToolParentChild : ILoggable
    {
        decimal mMinQuantity;
        decimal? mReloadQuantity;

        /// <summary>
        /// Not reachable from outside, so callers must supply parent, child and location through
        /// the public constructor.
        /// </summary>
        WcfMasterToolParentChild() { }
        /// <summary>
        /// minQuantity defaults to 1 and reloadQuantity to null, which means no reload amount is
        /// given.
        /// </summary>
        public WcfMasterToolParentChild(int parentId, int childId, int? locationGenericsId, decimal minQuantity = 1, decimal? reloadQuantity = null)
        {
            ParentId = parentId;
            ChildId = childId;
            LocationGenericsId = locationGenericsId;
            // Assigned through the property so the two-place rounding also applies to constructor
            // input. The field starts at 0, so passing 0 skips the setter and still leaves 0.
            MinQuantity = minQuantity;
            ReloadQuantity = reloadQuantity;
        }
        [DataMember]
        public int ParentId { get; set; }
        [DataMember]
        public int ChildId { get; set; }
        /// <summary>
        /// All Tools tied to a parent Tool must have the same LocationGenericsId... null means any Location.
        /// </summary>
        [DataMember]
        public int? LocationGenericsId { get; set; }
        /// <summary>
        /// The minimum quantity of Tools with ChildId that must be Kitted to the parent Tool.
        /// </summary>
        [DataMember]
        public decimal MinQuantity { get => mMinQuantity; set { if (mMinQuantity != value) mMinQuantity = Math.Round(value, 2); } }
        /// <summary>
        /// This is the desired quantity of Tools with ChildId to issue when the parent Tool is issued/reissued.
        /// If this is non-null, MinQuantity must also be non-null since this is what is used to determine when to
        /// issue/reissue in the first place.
        /// </summary>
        [DataMember]
        public decimal? ReloadQuantity
        {
            get => mReloadQuantity;
            set
            {
                if (mReloadQuantity != value)
                {
                    // Null clears the value. Any other value is rounded to two places in the same
                    // way as MinQuantity, for example 2.499 becomes 2.50.
                    if (value == null) mReloadQuantity = null;
                    else mReloadQuantity = Math.Round(value.Value, 2);
                }
            }
        }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(ParentId)} = {ParentId}; ");
            info.Append($"{nameof(ChildId)} = {ChildId}; ");
            info.Append($"{nameof(LocationGenericsId)} = {LocationGenericsId}; ");
            info.Append($"{nameof(MinQuantity)} = {MinQuantity}; ");
            // ReloadQuantity is omitted when null. LocationGenericsId is always written, and
            // appears as empty text when null.
            if (ReloadQuantity != null) info.Append($"{nameof(ReloadQuantity)} = {ReloadQuantity.Value}; ");
            return info.ToString();
        }

        /// <summary>
        /// This is "Shallow" in the sense that the contained objects are references
        /// to the objects in the original - i.e. the copy does not deep-copy the
        /// collection's contents.
        /// </summary>
        public WcfMasterToolParentChild ShallowCopy()
        {
            // Every copied member is a value type or a nullable value type, so the copy shares no
            // state with this instance. Re-running the rounding setters leaves the already-rounded
            // quantities unchanged.
            return new WcfMasterToolParentChild(ParentId, ChildId, LocationGenericsId, MinQuantity, ReloadQuantity);
        }
        /// <summary>
        /// This means that combination of ParentMasterToolId, ChildMasterToolId, and LocationGenericsId is unique.
        /// This is only true if there is not already an item in the KitTemplate with those values.
        /// </summary>
        public bool IsUnique(WcfMasterToolParentChild other)
        {
            // other must not be null; its members are read without a check.
            return IsUnique(other.ParentId, other.ChildId, other.LocationGenericsId);
        }
        /// <summary>
        /// This means that combination of ParentMasterToolId, ChildMasterToolId, and LocationGenericsId is unique.
        /// This is only true if there is not already an item in the KitTemplate with those values.
        /// </summary>
        public bool IsUnique(int parentId, int childId, int? locationGenericsId)
        {
            // Null LocationGenericsId is mapped to -1 on both sides, so two null locations count
            // as the same entry. A stored -1 would also match null. For example, (5, 9, null)
            // against (5, 9, null) gives false, and (5, 9, null) against (5, 9, 3) gives true.
            if (ParentId == parentId && ChildId == childId
                && (LocationGenericsId ?? -1) == (locationGenericsId ?? -1))
            {
                return false;
            }
            return true;
        }
    }
    #endregion

    #region WcfMasterToolUpdate
    /// <summary>
    /// This is an all-inclusive update container for adding or updating a new MasterTool.
    /// Nulls are used in arrays to specify no change for that aspect of the update.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterToolUpdate
    {
        int? mId;
        /// <summary>
        /// Leaves mId null, so Id reads -1 until MasterTool or Id is assigned.
        /// </summary>
        private WcfMasterToolUpdate() { }
        public WcfMasterToolUpdate(int id)
        {
            mId = id;
        }
        /// <summary>
        /// mId stays null here, so Id follows masterTool.Id. If masterTool is null, Id reads -1.
        /// </summary>
        public WcfMasterToolUpdate(WcfMasterTool masterTool, int[] userDefinedFieldIndeces)
        {
            MasterTool = masterTool;
            UserDefinedFieldIndeces = userDefinedFieldIndeces;
        }
        [DataMember]
        public int Id { get => MasterTool?.Id ?? mId ?? -1; set => mId = value; }
        [DataMember]
        public WcfMasterTool MasterTool { get; set; }
        [DataMember]
        public WcfMasterMaintenance[] MasterMaintenances { get; set; }
        [DataMember]
        public int[] Certifications { get; set; }
        [DataMember]
        public WcfMasterToolParentChild[] KitTemplate { get; set; }
        [DataMember]
        public WcfToolQuantityMonitor[] ToolQuantityMonitors { get; set; }
        [DataMember]
        public WcfMasterToolData MasterToolData { get; set; }
        [DataMember]
        public int[] UserDefinedFieldIndeces { get; set; }
        /// <summary>
        /// Each section is written only when its member is non-null. An empty array still writes
        /// its heading, which shows that the member was sent but empty, as opposed to left
        /// unchanged.
        /// </summary>
        public virtual string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(Id)}: {Id}; ");
            if (MasterTool != null) info.Append(MasterTool.LogInfo());
            if (MasterMaintenances != null)
            {
                info.Append("MasterMaintenances: ");
                // Array elements are dereferenced without a check, so a null element in any of
                // these arrays throws here.
                foreach (var mm in MasterMaintenances) info.Append(mm.LogInfo());
                info.Append("; ");
            }
            if (Certifications != null)
            {
                info.Append($"Certifications: {string.Join(",", Certifications)}; ");
                foreach(var s in Certifications) info.Append($"Certification ID = {s}");
                info.Append("; ");
            }
            if (KitTemplate != null)
            {
                info.Append($"KitTemplate: ");
                foreach (var k in KitTemplate) info.Append(k.LogInfo());
                info.Append("; ");
            }
            if (ToolQuantityMonitors != null)
            {
                info.Append($"ToolQuantityMonitors: ");
                foreach (var tqm in ToolQuantityMonitors) info.Append(tqm.LogInfo());
                info.Append("; ");
            }
            if (UserDefinedFieldIndeces != null) info.Append($"UserDefinedFieldIndeces: {string.Join(",", UserDefinedFieldIndeces)}; ");
            if (MasterToolData != null) info.Append($"MasterToolData: {MasterToolData.LogInfo()}; ");
            return info.ToString();
        }
    }
    #endregion

    [Serializable]
    [DataContract]
    public class WcfNameId : IScreenObject, I_IdObject, ILoggable
    {
        public WcfNameId(int id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember]
        public string DisplayName { get; set; }

        public string LogInfo()
        {
            // Produces the form "DisplayName (Id)", for example "Lathe (12)".
            return $"{DisplayName} ({Id})";
        }
    }

    [Serializable]
    [DataContract]
    public class WcfNewToolMasterInfo : WcfDefaultTool
    {
        public WcfNewToolMasterInfo(int id, string partNumber, string description, int masterIdDefault, IssueBehavior issueBehavior, int? unitsId)
            : base(id, partNumber, description, masterIdDefault, issueBehavior)
        {
            UnitsId = unitsId;
        }
        /// <summary>
        /// defaultTool must not be null, since all of its members are read before this constructor
        /// body runs.
        /// </summary>
        public WcfNewToolMasterInfo(WcfDefaultTool defaultTool, int? unitsId)
            : this(defaultTool.Id, defaultTool.PartNumber, defaultTool.Description, defaultTool.MasterIdDefault, defaultTool.IssueBehavior, unitsId)
        { }
        [DataMember]
        public int? UnitsId { get; set; }

        public override string LogInfo()
        {
            var info = new StringBuilder();
            info.Append(base.LogInfo());
            // UnitsId is appended only when set, directly after the base text.
            if (UnitsId != null) info.Append($"{nameof(UnitsId)}: {UnitsId}");
            return info.ToString();
        }
    }

    #region WcfNotification
    [Serializable]
    [DataContract]
    public class WcfNotification : ILoggable
    {
        [DataMember]
        public int SourceLocationId { get; set; }
        [DataMember]
        public int? DestEmployeeId { get; set; }
        [DataMember]
        public int? DestGroupId { get; set; }
        [DataMember]
        public int? StatusId { get; set; }
        [DataMember]
        public bool AllStatuses { get; set; }
        [DataMember]
        public bool Alerts { get; set; }
        [DataMember]
        public bool SendEmail { get; set; }
        [DataMember]
        public bool SendText { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(SourceLocationId)} = {SourceLocationId}; ");
            // Destination and status ids are written only when set; the boolean flags are always
            // written.
            if (DestEmployeeId != null) info.Append($"{nameof(DestEmployeeId)} = {DestEmployeeId.Value}; ");
            if (DestGroupId != null) info.Append($"{nameof(DestGroupId)} = {DestGroupId.Value}; ");
            if (StatusId != null) info.Append($"{nameof(StatusId)} = {StatusId.Value}; ");
            info.Append($"{nameof(AllStatuses)} = {AllStatuses}; ");
            info.Append($"{nameof(Alerts)} = {Alerts}; ");
            info.Append($"{nameof(SendEmail)} = {SendEmail}; ");
            info.Append($"{nameof(SendText)} = {SendText}; ");
            return info.ToString();
        }
    }
    #endregion
    #region WcfNotificationUpdate
    [Serializable]
    [DataContract]
    public class WcfNotificationUpdate : ILoggable
    {
        [DataMember]
        public int SourceLocationId { get; set; }
        [DataMember]
        public int? DestEmployeeId { get; set; }
        [DataMember]
        public int? DestGroupId { get; set; }
        [DataMember]
        public int? StatusId { get; set; }
        [DataMember]
        public bool TextAllStatuses { get; set; }
        [DataMember]
        public bool EmailAllStatuses { get; set; }
        [DataMember]
        public bool TextAlerts { get; set; }
        [DataMember]
        public bool EmailAlerts { get; set; }
        /// <summary>
        /// If this is null, no change to text events is needed (though TextAllStatuses & TextAlerts may change)
        /// </summary>
        [DataMember]
        public ToolStatuses[] TextEvents { get; set; }
        /// <summary>
        /// If this is null, no change to email events is needed (though EmailAllStatuses & EmailAlerts may change)
        /// </summary>
        [DataMember]
        public ToolStatuses[] EmailEvents { get; set; }
        [DataMember]
        public bool Delete { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(SourceLocationId)} = {SourceLocationId}; ");
            if (DestEmployeeId != null) info.Append($"{nameof(DestEmployeeId)} = {DestEmployeeId.Value}; ");
            if (DestGroupId != null) info.Append($"{nameof(DestGroupId)} = {DestGroupId.Value}; ");
            if (StatusId != null) info.Append($"{nameof(StatusId)} = {StatusId.Value}; ");
            info.Append($"{nameof(TextAllStatuses)} = {TextAllStatuses}; ");
            info.Append($"{nameof(EmailAllStatuses)} = {EmailAllStatuses}; ");
            info.Append($"{nameof(TextAlerts)} = {TextAlerts}; ");
            info.Append($"{nameof(EmailAlerts)} = {EmailAlerts}; ");
            // The event arrays are logged only when non-null, which matches the rule that null
            // means no change. An empty array logs the name with no entries.
            if (TextEvents != null) info.Append($"{nameof(TextEvents)} = {string.Join(", ", TextEvents)}; ");
            if (EmailEvents != null) info.Append($"{nameof(EmailEvents)} = {string.Join(", ", EmailEvents)}; ");
            return info.ToString();
        }
    }
    #endregion

    #region WcfPallet
    /// <summary>
    /// One element in a Home Base Pallet.  Gripper is the PalletPocket, which is the pocket on the machine,
    /// while Fixture is the ToolPocket which is the pocket on the Tool's branch.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPallet : ILoggable
    {
        [IsDbForeignKey]
        [DataMember]
        public int LocationID { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int PalletPocketID { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int ToolPocketID { get; set; }
        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(LocationID)} = {LocationID}; ");
            info.Append($"{nameof(PalletPocketID)} = {PalletPocketID}; ");
            info.Append($"{nameof(ToolPocketID)} = {ToolPocketID}; ");
            return info.ToString();
        }
    }
    #endregion

    [Serializable]
    [DataContract]
    public class WcfParameter : ILoggable
    {
        WcfParameter() { }
        /// <summary>
        /// The enum member's name becomes Name, so a parameter built from ParameterNamesDevice and
        /// one built from the same name as a string are indistinguishable afterwards.
        /// </summary>
        public WcfParameter(ParameterNamesDevice paramName, string valueText = null, DateTime? valueDateTime = null,
            int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null) : 
            this(paramName.ToString(), valueText, valueDateTime, valueLong, valueDouble, valueBoolean)
        { }
        public WcfParameter(ParameterNamesService paramName, string valueText = null, DateTime? valueDateTime = null,
            int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null) :
            this(paramName.ToString(), valueText, valueDateTime, valueLong, valueDouble, valueBoolean)
        { }
        /// <summary>
        /// All value slots are optional; any slot not supplied stays null.
        /// </summary>
        public WcfParameter(string name, string valueText = null, DateTime? valueDateTime = null,
            int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null)
        {
            Name = name;
            ValueText = valueText;
            ValueDateTime = valueDateTime;
            ValueLong = valueLong;
            ValueDouble = valueDouble;
            ValueBoolean = valueBoolean;
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public string Name { get; set; }
        [IsDbNullable]
        [DataMember]
        public string ValueText { get; set; }
        [IsDbNullable]
        [DataMember]
        public DateTime? ValueDateTime { get; set; }
        [IsDbNullable]
        [DataMember]
        public int? ValueLong { get; set; }
        [IsDbNullable]
        [DataMember]
        public double? ValueDouble { get; set; }
        [IsDbNullable]
        [DataMember]
        public bool? ValueBoolean { get; set; }
        /// <summary>
        /// Name is always written; each value slot appears only when it holds a value.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"Name = {Name}; ");
            if (ValueText != null) info.Append($"ValueText = {ValueText}; ");
            if (ValueDateTime != null) info.Append($"{nameof(ValueDateTime)} = {ValueDateTime.Value}; ");
            if (ValueLong != null) info.Append($"{nameof(ValueLong)} = {ValueLong}; ");
            if (ValueDouble != null) info.Append($"{nameof(ValueDouble)} = {ValueDouble}; ");
            if (ValueBoolean != null) info.Append($"{nameof(ValueBoolean)} = {ValueBoolean}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// Unlike the surrounding classes this type carries no DataContract or Serializable attribute.
    /// ID is never set by the constructors and stays 0 until assigned.
    /// </summary>
    public class WcfPendingUpdate
    {
        public WcfPendingUpdate() { }
        /// <summary>
        /// This form is not tied to a tool. ToolId, LocationId and SecondaryId all stay 0, and
        /// targetId goes into UpdateId.
        /// </summary>
        public WcfPendingUpdate(PendingUpdateTypes type, int targetId, DateTime updateTime)
        {
            UpdateType = type;
            UpdateId = targetId;
            TimeUpdated = updateTime;
            ToolId = 0;
        }
        /// <summary>
        /// updateId and secondaryId default to 0 when the update needs neither.
        /// </summary>
        public WcfPendingUpdate(PendingUpdateTypes type, int toolId, int locationId, DateTime updateTime, int updateId = 0, int secondaryId = 0)
        {
            UpdateType = type;
            LocationId = locationId;
            TimeUpdated = updateTime;
            ToolId = toolId;
            UpdateId = updateId;
            SecondaryId = secondaryId;
        }
        public int ID { get; set; }
        public PendingUpdateTypes UpdateType { get; set; }
        /// <summary>
        /// This would be the Client ID of the pending client, for example, or
        /// the MasterTool ID for UpdateMasterTool.
        /// 
        /// Special case: for Recipe updates, this is the Recipe ID.
        /// </summary>
        public int UpdateId { get; set; }
        /// <summary>
        /// This would be the User Security ID for a UserSecurityManager update.
        /// 
        /// Special case: for Recipe updates, this is the Spindle number.
        /// </summary>
        public int SecondaryId { get; set; }
        /// <summary>
        /// This would be the Tool ID for a PendingTool update.
        /// </summary>
        public int ToolId { get; set; }
        /// <summary>
        /// This would be the Location ID for a PendingTool update, or the shared
        /// storage Location for any cross-cell items.
        /// </summary>
        public int LocationId { get; set; }
        public DateTime TimeUpdated { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(ID)} = {ID}; ");
            info.Append($"{nameof(UpdateType)} = {UpdateType}; ");
            info.Append($"{nameof(UpdateId)} = {UpdateId}; ");
            info.Append($"{nameof(SecondaryId)} = {SecondaryId}; ");
            info.Append($"{nameof(ToolId)} = {ToolId}; ");
            info.Append($"{nameof(LocationId)} = {LocationId}; ");
            // This is the last entry, so it ends with ";" and no trailing space.
            info.Append($"{nameof(TimeUpdated)} = {TimeUpdated};");
            return info.ToString();
        }
    }
}
