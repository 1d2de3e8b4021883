/*
 * Data contracts that carry an employee and the rows linked to it between clients and the service:
 * the employee record, a temporary badge, an update bundle with password access, device PIN,
 * location profiles, groups and certifications, and a login token. WcfEmployee routes every setter
 * through OnPropertyChanged from its base class, so screens bound to it refresh. The other types
 * use plain auto-properties. Every ILoggable type builds a log string of "Name = value; " pairs,
 * and these strings leave out password hashes, salts and PINs. For a PIN, the caller sends the
 * plain value, then UpdateSaltAndHash replaces it with the stored salt and hash and clears it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Employees table with its badges
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfEmployee : NotifyPropertyChangedBase, ILoggable, IScreenObject
    {
        /// <summary>
        /// Backing fields for the notifying properties. Each setter stores the value and then
        /// raises OnPropertyChanged with its own name, with no equality check, so assigning the
        /// same value still notifies.
        /// </summary>
        private int mId;
        private bool mDeactivated;
        /// <summary>
        /// The name parts start as empty strings rather than null, so a new employee has usable
        /// name text before any value arrives. The other string fields start as null.
        /// </summary>
        private string mLastName = string.Empty;
        private string mFirstName = string.Empty;
        private string mMiddleInitial = string.Empty;
        private string mTitle = string.Empty;
        /// <summary>
        /// Nothing keeps DisplayName in step with the name parts. It changes only through its own
        /// setter or DisplayNameRefresh.
        /// </summary>
        private string mDisplayName;
        private string mCustomerId;
        private string mUserName;
        private int mHomeLocationId;
        private int? mShiftId;
        private DateTime? mImageUpdated;
        private string mEmail;
        private string mCellPhone;
        private int? mCarrier;
        private Languages? mLanguage;
        private string mBadge;
        private WcfTemporaryBadge mTemporaryBadge;

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get => mId; set { mId = value; OnPropertyChanged(nameof(Id)); } }

        [DataMember]
        public bool Deactivated { get => mDeactivated; set { mDeactivated = value; OnPropertyChanged(nameof(Deactivated)); } }

        [DataMember]
        public string LastName { get => mLastName; set { mLastName = value; OnPropertyChanged(nameof(LastName)); } }

        [DataMember]
        public string FirstName { get => mFirstName; set { mFirstName = value; OnPropertyChanged(nameof(FirstName)); } }

        [DataMember]
        public string MiddleInitial { get => mMiddleInitial; set { mMiddleInitial = value; OnPropertyChanged(nameof(MiddleInitial)); } }

        [DataMember]
        public string Title { get => mTitle; set { mTitle = value; OnPropertyChanged(nameof(Title)); } }

        [ExcludeFromUpdateTest]
        [DataMember]
        public string DisplayName { get => mDisplayName; set { mDisplayName = value; OnPropertyChanged(nameof(DisplayName)); } }

        [IsDbNullable]
        [DataMember]
        public string CustomerId { get => mCustomerId; set { mCustomerId = value; OnPropertyChanged(nameof(CustomerId)); } }

        [IsDbNullable]
        [DataMember]
        public string UserName { get => mUserName; set { mUserName = value; OnPropertyChanged(nameof(UserName)); } }

        /// <summary>
        /// HomeLocationId is a plain int and is always logged. ShiftId is nullable, and LogInfo
        /// writes it only when it is set.
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int HomeLocationId { get => mHomeLocationId; set { mHomeLocationId = value; OnPropertyChanged(nameof(HomeLocationId)); } }

        [IsDbForeignKey]
        [DataMember]
        public int? ShiftId { get => mShiftId; set { mShiftId = value; OnPropertyChanged(nameof(ShiftId)); } }

        [DataMember]
        public DateTime? ImageUpdated { get => mImageUpdated; set { mImageUpdated = value; OnPropertyChanged(nameof(ImageUpdated)); } }

        [IsDbNullable]
        [DataMember]
        public string Email { get => mEmail; set { mEmail = value; OnPropertyChanged(nameof(Email)); } }

        [IsDbNullable]
        [DataMember]
        public string CellPhone { get => mCellPhone; set { mCellPhone = value; OnPropertyChanged(nameof(CellPhone)); } }

        [DataMember]
        public int? Carrier { get => mCarrier; set { mCarrier = value; OnPropertyChanged(nameof(Carrier)); } }

        [DataMember]
        public Languages? Language { get => mLanguage; set { mLanguage = value; OnPropertyChanged(nameof(Language)); } }

        [IsDbNullable]
        [DataMember]
        public string Badge { get => mBadge; set { mBadge = value; OnPropertyChanged(nameof(Badge)); } }

        /// <summary>
        /// The temporary badge is a separate object with its own EmployeeId. LogInfo reads its
        /// Badge and EndTime when it is not null.
        /// </summary>
        [DataMember]
        public WcfTemporaryBadge TemporaryBadge { get => mTemporaryBadge; set { mTemporaryBadge = value; OnPropertyChanged(nameof(TemporaryBadge)); } }

        /// <summary>
        /// Builds the name shown for the employee from the name parts
        /// </summary>
        public void DisplayNameRefresh()
        {
            // A null LastName becomes an empty string, so the result is never null. For example,
            // "Smith", "Ann", "B" gives "Smith, Ann B". With a blank FirstName the result is just
            // "Smith", even if a middle initial is set, because the initial is appended only
            // inside the first-name branch.
            var name = new StringBuilder(LastName ?? string.Empty);
            if (!string.IsNullOrWhiteSpace(FirstName))
            {
                name.Append(", " + FirstName);
                if (!string.IsNullOrWhiteSpace(MiddleInitial))
                {
                    name.Append(" " + MiddleInitial);
                }
            }
            // Going through the DisplayName setter raises the change notification. Call this after
            // editing any name part, because those setters do not rebuild the display name.
            DisplayName = name.ToString();
        }

        /// <summary>
        /// Always writes Id, Deactivated and DisplayName, and writes the nullable fields only when
        /// they are not null. The separate name parts, email, cell phone, carrier and language
        /// never appear in the log.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(Id)} = {Id}; ");
            info.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            info.Append($"{nameof(DisplayName)} = {DisplayName}; ");
            if (CustomerId != null) info.Append($"{nameof(CustomerId)} = {CustomerId}; ");
            if (UserName != null) info.Append($"{nameof(UserName)} = {UserName}; ");
            info.Append($"{nameof(HomeLocationId)} = {HomeLocationId}; ");
            if (ShiftId != null) info.Append($"{nameof(ShiftId)} = {ShiftId}; ");
            if (Badge != null) info.Append($"{nameof(Badge)} = {Badge}; ");
            // The "o" format writes EndTime as a round-trip ISO 8601 timestamp.
            if (TemporaryBadge != null) info.Append($"{nameof(TemporaryBadge)} = {TemporaryBadge.Badge} until {TemporaryBadge.EndTime:o}; ");
            return info.ToString();
        }
    }

    [Serializable]
    [DataContract]
    public partial class WcfTemporaryBadge
    {
        [DataMember]
        public string Badge { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public int EmployeeId { get; set; }
    }

    /// <summary>
    /// An employee with the rows that hang off it; a list left null is not changed
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfEmployeeUpdate : ILoggable
    {
        /// <summary>
        /// Employee may be null. LogInfo then starts from an empty string and logs only the parts
        /// that are present.
        /// </summary>
        [DataMember]
        public WcfEmployee Employee { get; set; }

        /// <summary>
        /// EmployeeAccess and EmployeePin are logged only as "changed", so no hash, salt or PIN
        /// value reaches the log.
        /// </summary>
        [DataMember]
        public WcfEmployeeAccess EmployeeAccess { get; set; }

        [DataMember]
        public WcfEmployeePin EmployeePin { get; set; }

        [DataMember]
        public List<WcfProfileRelation> LocationProfiles { get; set; }

        [DataMember]
        public List<int> Groups { get; set; }

        [DataMember]
        public List<int> Certifications { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder(Employee?.LogInfo() ?? string.Empty);
            if (EmployeeAccess != null) info.Append("EmployeeAccess changed; ");
            if (EmployeePin != null) info.Append("EmployeePin changed; ");
            // Each profile logs itself through its own LogInfo, and the results are joined with ",
            // ". An empty list still writes the name followed by an empty value.
            if (LocationProfiles != null) info.Append($"{nameof(LocationProfiles)} = {string.Join(", ", LocationProfiles.ConvertAll(lp => lp.LogInfo()))}; ");
            if (Groups != null) info.Append($"{nameof(Groups)} = {string.Join(", ", Groups)}; ");
            if (Certifications != null) info.Append($"{nameof(Certifications)} = {string.Join(", ", Certifications)}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// Admin client password of an employee (EmployeeAccess table)
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfEmployeeAccess : ILoggable
    {
        [DataMember]
        public int EmployeeId { get; set; }

        /// <summary>
        /// PwHash and PwSalt travel in the contract but are not included in LogInfo.
        /// </summary>
        [DataMember]
        public string PwHash { get; set; }

        [DataMember]
        public string PwSalt { get; set; }

        [DataMember]
        public int NumFailedLogins { get; set; }

        [DataMember]
        public DateTime? LastLogin { get; set; }

        [DataMember]
        public DateTime? LastPwChange { get; set; }

        [DataMember]
        public bool ForcePwChange { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        public string LogInfo()
        {
            return $"{nameof(EmployeeId)} = {EmployeeId}; {nameof(NumFailedLogins)} = {NumFailedLogins}; {nameof(ForcePwChange)} = {ForcePwChange}; {nameof(Delete)} = {Delete}; ";
        }
    }

    /// <summary>
    /// Device PIN of an employee (EmployeePins table); Pin is only sent to the service, which stores its hash
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfEmployeePin : ILoggable
    {
        [DataMember]
        public int EmployeeId { get; set; }

        /// <summary>
        /// The plain PIN. Only EmployeeId and Delete reach the log; Pin, Hash and Salt are left
        /// out.
        /// </summary>
        [DataMember]
        public string Pin { get; set; }

        [DataMember]
        public string Hash { get; set; }

        [DataMember]
        public string Salt { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// Replaces the plain PIN with the salt and hash and sets the owning employee id. Clearing
        /// Pin makes NeedsServiceUpdate false again unless Delete is set.
        /// </summary>
        public void UpdateSaltAndHash(string salt, string hash, int employeeId)
        {
            Salt = salt;
            Hash = hash;
            EmployeeId = employeeId;
            Pin = null;
        }

        public string LogInfo()
        {
            return $"{nameof(EmployeeId)} = {EmployeeId}; {nameof(Delete)} = {Delete}; ";
        }
    }

    /// <summary>
    /// Login token of an employee (EmployeeTokens table), times in epoch seconds
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfEmployeeToken : ILoggable
    {
        [DataMember]
        public int EmployeeId { get; set; }

        /// <summary>
        /// The three times are long epoch-second values and are logged as raw numbers, not as
        /// dates.
        /// </summary>
        [DataMember]
        public long IssuedAt { get; set; }

        [DataMember]
        public long NotBefore { get; set; }

        [DataMember]
        public long Expires { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Only sets the flag. Nothing is removed here; whoever receives the token acts on
        /// IsDeleted.
        /// </summary>
        public void Delete()
        {
            IsDeleted = true;
        }

        public string LogInfo()
        {
            return $"{nameof(EmployeeId)} = {EmployeeId}; {nameof(IssuedAt)} = {IssuedAt}; {nameof(NotBefore)} = {NotBefore}; {nameof(Expires)} = {Expires}; {nameof(IsDeleted)} = {IsDeleted}; ";
        }
    }
}
