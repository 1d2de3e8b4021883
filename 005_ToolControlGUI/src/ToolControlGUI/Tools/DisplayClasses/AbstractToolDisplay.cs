/*
 * Base class for tool rows in the lists. Subclasses fill the Wcf records and the state flags, and
 * this class turns them into texts and change notifications. The two format strings go through
 * string.Format with a fixed argument list, so each list picks the fields it shows through its
 * placeholders. State setters raise PropertyChanged only when the value actually changes. A
 * dictionary keeps one handler per watched source, so subclasses can follow other objects' changes
 * and detach them later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Common;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    /// <summary>
    /// A tool as the tool lists show it: its grid and detail texts (made with the list's formats), where it sits,
    /// and the state flags the lists filter and colour by
    /// </summary>
    public abstract class AbstractToolDisplay : NotifyPropertyChangedBase, IToolDisplay
    {
        /// <summary>
        /// Composite format: placeholders {0} to {6} take part number, description, serial number,
        /// customer id, tag, User01 and User02, in that order.
        /// </summary>
        private readonly string mPrimaryStringFormat;
        private readonly string mDetailsStringFormat;
        private readonly Dictionary<INotifyPropertyChanged, PropertyChangedEventHandler> mPropertyChangeHandlers =
            new Dictionary<INotifyPropertyChanged, PropertyChangedEventHandler>();

        protected string mStatusDescriptionString;
        protected string mIssuedToolDescriptionString;

        protected AbstractToolDisplay(string primaryStringFormat, string detailsStringFormat)
        {
            mPrimaryStringFormat = primaryStringFormat;
            mDetailsStringFormat = detailsStringFormat;
        }

        public WcfTool ToolInfo { get; protected set; }

        public WcfMasterTool MasterTool { get; protected set; }

        public WcfUnit IssueUnit { get; protected set; }

        public WcfPocket PocketInfo { get; protected set; }

        public WcfCompartment CompartmentInfo { get; protected set; }

        /// <summary>
        /// Null when there is no pocket.
        /// </summary>
        public int? Drawer => PocketInfo?.Drawer;

        public abstract ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; protected set; }

        public abstract string UserDefinedFieldTitle01 { get; }

        public abstract string UserDefinedFieldTitle02 { get; }

        public abstract string StatusDescriptionString { get; }

        public abstract string IssuedToolDescriptionString { get; }

        public abstract bool IsIssuedForEmployee(int? employeeId = null);

        /// <summary>
        /// Both texts are formatted on every read; no change notification is raised when the
        /// records behind them change.
        /// </summary>
        public string PrimaryGridData => Format(mPrimaryStringFormat);

        public string ToolDescriptionString => Format(mDetailsStringFormat);

        /// <summary>
        /// Always false here, and not virtual.
        /// </summary>
        public bool IsPersonalTool => false;

        /// <summary>
        /// The compartment or the drawer the tool sits in; null when it has neither
        /// </summary>
        public virtual string LocationInfo
        {
            get
            {
                // A compartment wins over a pocket when both are set. Example: compartment 3 gives
                // the Compartment text followed by 3.
                if (CompartmentInfo != null)
                {
                    return $"{GUIStrings.Compartment} {CompartmentInfo.CompartmentNumber}";
                }

                return PocketInfo == null ? null : $"{GUIStrings.DrawerAbbrev} {PocketInfo.Drawer}";
            }
        }

        private string Format(string format)
        {
            // A null format becomes empty text, and a missing record gives empty placeholders,
            // because string.Format writes null arguments as nothing. A placeholder above {6}
            // throws FormatException.
            return string.Format(format ?? string.Empty, MasterTool?.PartNumber, MasterTool?.Description, ToolInfo?.SerialNumber,
                ToolInfo?.CustomerID, ToolInfo?.Tag, ToolInfo?.User01, ToolInfo?.User02);
        }

        #region State

        private bool mIsChanged;
        private bool mIsManagedOutOfBox;
        private bool mIsStatusAlerted;
        private bool mIsStatusIssueLockout;
        private bool mIsMaintenanceAlerted;
        private bool mIsMaintenanceWarned;
        private decimal mQuantityAvailable;
        private bool mIsIssued;
        private bool mIsIssuedReturnable;
        private bool mIsIssuedNonReturnable;
        private WcfStatusType mProcessStatusType;

        public bool IsChanged { get => mIsChanged; protected set => Set(ref mIsChanged, value, nameof(IsChanged)); }

        public bool IsManagedOutOfBox { get => mIsManagedOutOfBox; protected set => Set(ref mIsManagedOutOfBox, value, nameof(IsManagedOutOfBox)); }

        public bool IsStatusAlerted { get => mIsStatusAlerted; protected set => Set(ref mIsStatusAlerted, value, nameof(IsStatusAlerted)); }

        public bool IsStatusIssueLockout { get => mIsStatusIssueLockout; protected set => Set(ref mIsStatusIssueLockout, value, nameof(IsStatusIssueLockout)); }

        public bool IsMaintenanceAlerted { get => mIsMaintenanceAlerted; protected set => Set(ref mIsMaintenanceAlerted, value, nameof(IsMaintenanceAlerted)); }

        public bool IsMaintenanceWarned { get => mIsMaintenanceWarned; protected set => Set(ref mIsMaintenanceWarned, value, nameof(IsMaintenanceWarned)); }

        public decimal QuantityAvailable { get => mQuantityAvailable; protected set => Set(ref mQuantityAvailable, value, nameof(QuantityAvailable)); }

        public bool IsIssued { get => mIsIssued; protected set => Set(ref mIsIssued, value, nameof(IsIssued)); }

        public bool IsIssuedReturnable { get => mIsIssuedReturnable; protected set => Set(ref mIsIssuedReturnable, value, nameof(IsIssuedReturnable)); }

        public bool IsIssuedNonReturnable { get => mIsIssuedNonReturnable; protected set => Set(ref mIsIssuedNonReturnable, value, nameof(IsIssuedNonReturnable)); }

        /// <summary>
        /// The status type of the process the tool is in; null when it is in none
        /// </summary>
        public WcfStatusType ProcessStatusType => mProcessStatusType;

        /// <summary>
        /// The only way to set ProcessStatusType, which has no setter; the notification goes out
        /// from here.
        /// </summary>
        protected void UpdateProcessStatusFlags(WcfStatusType processStatusType)
        {
            Set(ref mProcessStatusType, processStatusType, nameof(ProcessStatusType));
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Uses the default equality. Decimals compare by value, so changing QuantityAvailable
            // from 1.0 to 1.00 raises nothing.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        #endregion

        #region PropertyChangeHandlers

        protected void AddPropertyChangeHandler(INotifyPropertyChanged source, Action changed)
        {
            if (source == null)
            {
                return;
            }

            // Any earlier handler on the same source is detached first, so adding twice leaves one
            // subscription.
            RemovePropertyChangeHandler(source);
            // The wrapper ignores sender and arguments and calls changed on any property change of
            // the source.
            PropertyChangedEventHandler handler = (s, e) => changed();
            source.PropertyChanged += handler;
            // The delegate is stored so RemovePropertyChangeHandler can detach the same instance;
            // a new lambda would not match it.
            mPropertyChangeHandlers[source] = handler;
        }

        protected void RemovePropertyChangeHandler(INotifyPropertyChanged source)
        {
            // A null source, or a source never added, is ignored.
            if (source != null && mPropertyChangeHandlers.TryGetValue(source, out var handler))
            {
                source.PropertyChanged -= handler;
                mPropertyChangeHandlers.Remove(source);
            }
        }

        #endregion
    }
}
