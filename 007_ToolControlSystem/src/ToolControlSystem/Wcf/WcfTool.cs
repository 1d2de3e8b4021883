/*
 * Carries a tool row and the change sets built around it across the service boundary as data
 * contracts. WcfTool keeps the row's columns in properties whose setters call OnPropertyChanged
 * from the base class only when the value really differs. It also has a copy constructor and
 * writes its log text through AddLogInfo. WcfToolUpdate bundles a tool with optional status,
 * maintenance, issue, quantity, kit and pocket changes, and WcfToolStatus and WcfToolsParentChild
 * are the plain rows it carries. Each type builds a short "Name = value; " log line for ILoggable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Tools table with its tag
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfTool : AbstractWcfObjectWithUserDefinedFields
    {
        private int? mParentToolID;
        private int mID;
        private bool mDeactivated;
        private int? mPocketID;
        private int mMasterToolID;
        private int mDefaultToolID;
        private int mHomeLocationID;
        private int mDeviceLocationID;
        private string mCustomerID;
        private string mSerialNumber;
        private string mUser01;
        private string mUser02;
        private decimal mQuantity;
        private decimal? mQuantityThreshold;
        private int? mColorTag;
        private string mTag;

        /// <summary>
        /// HomeLocationID falls back to the device location when no home is given, so new
        /// WcfTool(5, 7, 12, null, null, 99) gets both HomeLocationID and DeviceLocationID 12.
        /// Every value goes through its setter, so each argument that differs from the field
        /// default raises OnPropertyChanged. An argument equal to the default, such as an id of 0,
        /// raises nothing.
        /// </summary>
        public WcfTool(int masterToolId, int defaultToolId, int deviceLocationId, int? homeLocationId, int? pocketId, int id)
        {
            ID = id;
            MasterToolID = masterToolId;
            DefaultToolID = defaultToolId;
            DeviceLocationID = deviceLocationId;
            HomeLocationID = homeLocationId ?? deviceLocationId;
            PocketID = pocketId;
            Quantity = 1;
        }

        /// <summary>
        /// Sets only the id and a quantity of 1. The foreign keys stay 0, and the strings and
        /// nullable values stay null until they are set.
        /// </summary>
        public WcfTool(int id)
        {
            ID = id;
            Quantity = 1;
        }

        /// <summary>
        /// Copies each of the sixteen backing values through its setter, so the copy raises a
        /// notification for every value that differs from its default. Cloning UserDefinedFields
        /// gives a new array holding the same element references: replacing an element in the copy
        /// leaves the source alone. A null array stays null, and a null other throws
        /// NullReferenceException.
        /// </summary>
        public WcfTool(WcfTool other)
        {
            ID = other.ID;
            Deactivated = other.Deactivated;
            PocketID = other.PocketID;
            MasterToolID = other.MasterToolID;
            DefaultToolID = other.DefaultToolID;
            HomeLocationID = other.HomeLocationID;
            DeviceLocationID = other.DeviceLocationID;
            CustomerID = other.CustomerID;
            SerialNumber = other.SerialNumber;
            User01 = other.User01;
            User02 = other.User02;
            Quantity = other.Quantity;
            QuantityThreshold = other.QuantityThreshold;
            ColorTag = other.ColorTag;
            Tag = other.Tag;
            ParentToolID = other.ParentToolID;
            UserDefinedFields = (object[])other.UserDefinedFields?.Clone();
        }

        /// <summary>
        /// The kit the tool is in (ToolsParentChild), null when in none
        /// </summary>
        [ExcludeFromUpdateTest]
        [IsDbNullable]
        [DataMember]
        public int? ParentToolID { get => mParentToolID; set { if (!Equals(mParentToolID, value)) { mParentToolID = value; OnPropertyChanged(nameof(ParentToolID)); } } }

        /// <summary>
        /// Like every property here, the setter compares old and new with object.Equals and stores
        /// and notifies only on a real change. Assigning the same id twice therefore raises at most
        /// one notification.
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get => mID; set { if (!Equals(mID, value)) { mID = value; OnPropertyChanged(nameof(ID)); } } }

        [DataMember]
        public bool Deactivated { get => mDeactivated; set { if (!Equals(mDeactivated, value)) { mDeactivated = value; OnPropertyChanged(nameof(Deactivated)); } } }

        [IsDbForeignKey]
        [DataMember]
        public int? PocketID { get => mPocketID; set { if (!Equals(mPocketID, value)) { mPocketID = value; OnPropertyChanged(nameof(PocketID)); } } }

        [IsDbForeignKey]
        [DataMember]
        public int MasterToolID { get => mMasterToolID; set { if (!Equals(mMasterToolID, value)) { mMasterToolID = value; OnPropertyChanged(nameof(MasterToolID)); } } }

        [IsDbForeignKey]
        [DataMember]
        public int DefaultToolID { get => mDefaultToolID; set { if (!Equals(mDefaultToolID, value)) { mDefaultToolID = value; OnPropertyChanged(nameof(DefaultToolID)); } } }

        [IsDbForeignKey]
        [DataMember]
        public int HomeLocationID { get => mHomeLocationID; set { if (!Equals(mHomeLocationID, value)) { mHomeLocationID = value; OnPropertyChanged(nameof(HomeLocationID)); } } }

        [IsDbForeignKey]
        [DataMember]
        public int DeviceLocationID { get => mDeviceLocationID; set { if (!Equals(mDeviceLocationID, value)) { mDeviceLocationID = value; OnPropertyChanged(nameof(DeviceLocationID)); } } }

        [IsDbNullable]
        [DataMember]
        public string CustomerID { get => mCustomerID; set { if (!Equals(mCustomerID, value)) { mCustomerID = value; OnPropertyChanged(nameof(CustomerID)); } } }

        [IsDbNullable]
        [DataMember]
        public string SerialNumber { get => mSerialNumber; set { if (!Equals(mSerialNumber, value)) { mSerialNumber = value; OnPropertyChanged(nameof(SerialNumber)); } } }

        [IsDbNullable]
        [DataMember]
        public string User01 { get => mUser01; set { if (!Equals(mUser01, value)) { mUser01 = value; OnPropertyChanged(nameof(User01)); } } }

        [IsDbNullable]
        [DataMember]
        public string User02 { get => mUser02; set { if (!Equals(mUser02, value)) { mUser02 = value; OnPropertyChanged(nameof(User02)); } } }

        /// <summary>
        /// Decimal equality ignores scale, so setting 1.00 when 1 is stored counts as no change.
        /// The stored value keeps its old scale and no notification is raised.
        /// </summary>
        [DataMember]
        public decimal Quantity { get => mQuantity; set { if (!Equals(mQuantity, value)) { mQuantity = value; OnPropertyChanged(nameof(Quantity)); } } }

        [DataMember]
        public decimal? QuantityThreshold { get => mQuantityThreshold; set { if (!Equals(mQuantityThreshold, value)) { mQuantityThreshold = value; OnPropertyChanged(nameof(QuantityThreshold)); } } }

        [DataMember]
        public int? ColorTag { get => mColorTag; set { if (!Equals(mColorTag, value)) { mColorTag = value; OnPropertyChanged(nameof(ColorTag)); } } }

        [IsDbNullable]
        [DataMember]
        public string Tag { get => mTag; set { if (!Equals(mTag, value)) { mTag = value; OnPropertyChanged(nameof(Tag)); } } }

        /// <summary>
        /// Always writes ID, Deactivated, MasterToolID, DefaultToolID, HomeLocationID,
        /// DeviceLocationID and Quantity. It writes PocketID, CustomerID, SerialNumber, ColorTag
        /// and Tag only when they are not null, and never writes ParentToolID, User01, User02 or
        /// QuantityThreshold. An active tool with ID 99 starts "ID = 99; Deactivated = False; ".
        /// Values are formatted in the current culture, so Quantity may show a comma as its decimal
        /// separator.
        /// </summary>
        protected override void AddLogInfo(StringBuilder info)
        {
            info.Append($"{nameof(ID)} = {ID}; ");
            info.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            if (PocketID != null) info.Append($"{nameof(PocketID)} = {PocketID}; ");
            info.Append($"{nameof(MasterToolID)} = {MasterToolID}; ");
            info.Append($"{nameof(DefaultToolID)} = {DefaultToolID}; ");
            info.Append($"{nameof(HomeLocationID)} = {HomeLocationID}; ");
            info.Append($"{nameof(DeviceLocationID)} = {DeviceLocationID}; ");
            if (CustomerID != null) info.Append($"{nameof(CustomerID)} = {CustomerID}; ");
            if (SerialNumber != null) info.Append($"{nameof(SerialNumber)} = {SerialNumber}; ");
            info.Append($"{nameof(Quantity)} = {Quantity}; ");
            if (ColorTag != null) info.Append($"{nameof(ColorTag)} = {ColorTag}; ");
            if (Tag != null) info.Append($"{nameof(Tag)} = {Tag}; ");
        }
    }

    /// <summary>
    /// A tool with the rows that hang off it; a list left null is not changed
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfToolUpdate : ILoggable
    {
        [DataMember]
        public int ToolID { get; set; }

        [DataMember]
        public WcfTool Tool { get; set; }

        [DataMember]
        public WcfToolStatus[] ToolStatuses { get; set; }

        [DataMember]
        public WcfToolMaintenance[] ToolMaintenances { get; set; }

        /// <summary>
        /// With UpdateIssuedTool, null deletes the issued tool row
        /// </summary>
        [DataMember]
        public WcfIssuedTool IssuedTool { get; set; }

        /// <summary>
        /// LogInfo shows IssuedTool only when this flag is set, printing "(deleted)" for a null
        /// one. While the flag is false, the IssuedTool value is left out of the log whatever it
        /// holds.
        /// </summary>
        [DataMember]
        public bool UpdateIssuedTool { get; set; }

        [DataMember]
        public decimal? QuantityUpdate { get; set; }

        [DataMember]
        public WcfToolsParentChild[] KitTools { get; set; }

        /// <summary>
        /// -1 clears the pocket
        /// </summary>
        [DataMember]
        public int? PocketIdUpdate { get; set; }

        /// <summary>
        /// Starts with ToolID and adds only the parts that are set. For example, ToolStatuses with
        /// StatusIDs 3 and 8 add "ToolStatuses = 3, 8; ". A kit entry whose ChildId is null shows
        /// as an empty item, and ToolMaintenances is never logged.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder($"{nameof(ToolID)} = {ToolID}; ");
            if (Tool != null) info.Append(Tool.LogInfo());
            if (ToolStatuses != null) info.Append($"{nameof(ToolStatuses)} = {string.Join(", ", Array.ConvertAll(ToolStatuses, ts => ts.StatusID))}; ");
            if (UpdateIssuedTool) info.Append($"{nameof(IssuedTool)} = {IssuedTool?.LogInfo() ?? "(deleted)"}; ");
            if (QuantityUpdate != null) info.Append($"{nameof(QuantityUpdate)} = {QuantityUpdate}; ");
            if (KitTools != null) info.Append($"{nameof(KitTools)} = {string.Join(", ", Array.ConvertAll(KitTools, kt => kt.ChildId))}; ");
            if (PocketIdUpdate != null) info.Append($"{nameof(PocketIdUpdate)} = {PocketIdUpdate}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// A status set on a tool (ToolStatus table)
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfToolStatus : ILoggable
    {
        [IsDbForeignKey]
        [DataMember]
        public int ToolID { get; set; }

        [IsDbForeignKey]
        [DataMember]
        public int StatusID { get; set; }

        [DataMember]
        public int? Info { get; set; }

        [IsDbForeignKey]
        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public DateTime DateApplied { get; set; }

        /// <summary>
        /// Logs only the key pair and DateApplied, which the "o" format writes in the
        /// culture-independent ISO 8601 round-trip form. Info and EmployeeID are left out.
        /// </summary>
        public string LogInfo()
        {
            return $"{nameof(ToolID)} = {ToolID}; {nameof(StatusID)} = {StatusID}; {nameof(DateApplied)} = {DateApplied:o}; ";
        }
    }

    /// <summary>
    /// A tool in a kit (ToolsParentChild table); ChildId -1 stands for every child of the parent
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfToolsParentChild : ILoggable
    {
        /// <summary>
        /// TopParentId is not an argument and stays 0 until it is set.
        /// </summary>
        public WcfToolsParentChild(int parentId, int? childId, int? locationGenericsId, int? masterToolId)
        {
            ParentId = parentId;
            ChildId = childId;
            LocationGenericsId = locationGenericsId;
            MasterToolId = masterToolId;
        }

        [DataMember]
        public int ParentId { get; set; }

        [DataMember]
        public int? ChildId { get; set; }

        [DataMember]
        public int? LocationGenericsId { get; set; }

        [DataMember]
        public int TopParentId { get; set; }

        [DataMember]
        public int? MasterToolId { get; set; }

        /// <summary>
        /// The tool in the kit
        /// </summary>
        public int Id => ChildId ?? -1;

        /// <summary>
        /// A null ChildId or LocationGenericsId prints as nothing after its equals sign, and
        /// MasterToolId is not logged.
        /// </summary>
        public string LogInfo()
        {
            return $"{nameof(ParentId)} = {ParentId}; {nameof(ChildId)} = {ChildId}; {nameof(LocationGenericsId)} = {LocationGenericsId}; {nameof(TopParentId)} = {TopParentId}; ";
        }
    }
}
