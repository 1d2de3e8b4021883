/*
 * Downloads data sets from a file-stream service and writes them into a local database through
 * per-table updater classes. It also offers on-demand downloads of single items or lists for
 * callers outside a full sync. SyncWithService stores the service and connection, then runs a
 * fixed sequence of steps. Each step posts a status message, downloads a typed list through
 * DeserializeStreamRequest and passes it to WriteItemsToDb or WriteItemsToDbBulk. All steps append
 * timings to one shared log and stopwatch; that log is written once when the sync ends or just
 * before a failure is rethrown. The public stream methods go through StreamDbItems, which takes
 * the service from the display manager and creates the stream receiver on demand, so they do not
 * need a prior sync. Derived classes can replace the virtual steps, several of which do nothing
 * here.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControl.Database.UserDefinedFields;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using static ToolControlSystem.ServiceInterface.StreamHelpers;
using ToolControlSystem.Wcf;
using System.Text;
using System.Diagnostics;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Instance state (service, receiver, connection, log and stopwatch) is kept between calls, so
    /// one instance carries the results of earlier calls into later ones.
    /// </summary>
    public class DbSyncer {
        /// <summary>
        /// Turns a downloaded stream into typed objects. SyncWithService builds it, or
        /// StreamDbItems creates it on first use if no sync has run.
        /// </summary>
        private StreamReceiver mStreamReceiver;
        /// <summary>
        /// Passed to most updater constructors. The constructor never assigns it, so it keeps its
        /// default value of false.
        /// </summary>
        protected readonly bool mUseServiceDb;
        /// <summary>
        /// SyncWithService sets this to the service it is given. StreamDbItems overwrites it with
        /// mInfo.StreamInterface, so after any on-demand stream call the display manager's
        /// interface is the one in use.
        /// </summary>
        private IFileStreamService mService;
        /// <summary>
        /// Only SyncWithService assigns this, and every updater in the sync steps is built on it.
        /// Those steps therefore need that call to have happened first.
        /// </summary>
        protected DbConnection mDbConnection;
        /// <summary>
        /// Maps an item type to the request type used by StreamItem and StreamItems. Lazy builds
        /// the three-entry dictionary once, on first access. Any type not listed makes GetDataType
        /// throw NotImplementedException.
        /// </summary>
        private static readonly Lazy<Dictionary<Type, DbStreamDataTypes>> mDataTypesSupportingPrimaryKeyDict = new Lazy<Dictionary<Type, DbStreamDataTypes>>(() => {
            return new Dictionary<Type, DbStreamDataTypes> {
                { typeof(WcfPersonalTool), DbStreamDataTypes.PersonalToolDownload },
                { typeof(WcfToolDisplay), DbStreamDataTypes.ToolDisplayDownload },
                { typeof(WcfToolProcessHistory), DbStreamDataTypes.ToolProcessHistoryDownload }
            };
        });

        /// <summary>
        /// Supplies the stream interface, service info, service wrapper, stream token,
        /// user-defined-field cache and GUI type that the methods below read.
        /// </summary>
        protected IDisplayManagerBase mInfo;

        /// <summary>
        /// Only stores the display manager. The sync steps still need SyncWithService to supply a
        /// service and a connection, while the on-demand stream methods can run with this alone.
        /// </summary>
        public DbSyncer(IDisplayManagerBase info) {
            mInfo = info;
        }

        /// <summary>
        /// Holds the text for each step and its timings. Nothing here clears it, so a second sync
        /// on the same instance adds to the earlier text and logs the whole thing again.
        /// </summary>
        protected StringBuilder mLog = new StringBuilder();
        /// <summary>
        /// A single stopwatch shared by every timed phase. Each phase calls Restart, so only the
        /// most recent phase's time is measured.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();

        /// <summary>
        /// Runs every sync step in a fixed order, on the calling thread. UpdateUserDefinedColumns
        /// reads field definitions from the local database, so it must follow
        /// UserDefinedFieldsSync. MasterToolsSync receives the cache that step refreshed.
        /// </summary>
        public void SyncWithService(IFileStreamService service, DbConnection dbConnection, WcfServiceInfo serviceInfo) {
            mService = service;
            mDbConnection = dbConnection;
            // A new receiver is built for every sync, which replaces any receiver that
            // StreamDbItems created earlier.
            mStreamReceiver = new StreamReceiver(serviceInfo);

            // The first step that throws stops all the steps after it. Tables written before that
            // step keep whatever their updaters stored.
            try {
                CustomTextSync();
                UserDefinedFieldsSync();
                UpdateUserDefinedColumns();
                LocalFileServersSync();

                LocationGenericsSync();
                LocationTemplatesSync();
                LocationTemplatesGenericsSync();
                ProfilesSync();
                ProfilesGrantingSync();
                ShiftsSync();
                MaintenanceTypesSync();
                StatusTypesSync();

                CertificationsSync();
                UnitsSync();
                VerificationsSync();
                LocationsSync();
                ConfigurationsSync();
                GroupsSync();
                LocationsTreeSync();
                LocationsFavoritesSync();
                MasterToolsSync();
                MasterToolsDataSync();
                MasterToolParentChildsSync();
                MasterToolsCertificationsSync();
                DefaultToolsSync();
                MasterMaintenancesSync();
                EmployeesSync();
                EmployeeCertificationsSync();
                EmployeePinsSync();
                BatteriesSync();
                ROIsSync();
                PocketsSync();
                PocketSignaturesSync();
                DrawerDataSync();
                PalletsSync();
                ToolsSync();
                ToolParentChildsSync();
                ToolStatusSync();
                IssuedToolsSync();
                NotificationsSync();
                ReportsSync();
                ScheduledReportsSync();
                ToolMaintenancesSync();
                ServiceParametersSync();
                DevicesSync();
                EmployeeLocationProfilesSync();
                EmployeesGroupsSync();
                EmployeeLocationContactsSync();
                GroupsLocationsProfilesSync();
                AuditTypesSync();
                AuditTypesLocationsSync();
                AuditTypesMaintenanceTypesSync();
                AuditTypesStatusTypesSync();
                DeviceParameterSync();
                CustomizationSync();
                CompartmentsSync();
                WorkOrderWhiteListSync();
                // Refreshes the field cache again after all tables are written. The
                // null-conditional operator skips this when the display manager has no cache.
                mInfo.UserDefinedFieldCache?.RefreshCache(mDbConnection);
            }
            catch (Exception e) {
                // The accumulated log is written before the exception. It therefore shows which
                // step was running, how long each earlier phase took and, for per-item writes,
                // which item failed.
                Common.Log.Write(mLog.ToString());
                Common.Log.Write(e);
                throw;
            }
            Common.Log.Write(mLog.ToString());
        }

        /// <summary>
        /// Receives the localized status text for each step, with "Synchronization: " in front of
        /// it. Handlers run on the thread that is doing the sync.
        /// </summary>
        public event Action<string> StatusUpdated;
        protected void SynchronizationStatusUpdated(string update) {
            StatusUpdated?.Invoke(GUIStrings.Synchronization + ": " + update);
        }

        /// <summary>
        /// Overload for callers that already built a request object, which may be a subclass
        /// carrying extra filter fields.
        /// </summary>
        private T StreamDbItems<T>(WcfDbStreamRequest request, ConditionLocations location) {
            return StreamDbItems<T>(() => DeserializeStreamRequest<T>(request), location);
        }
        /// <summary>
        /// Overload that builds a plain request from a data type and an optional key. For example,
        /// StreamItem passes the item's key here.
        /// </summary>
        private T StreamDbItems<T>(DbStreamDataTypes requestType, ConditionLocations location, int? dataKey = null) {
            return StreamDbItems<T>(() => DeserializeStreamRequest<T>(requestType, dataKey), location);
        }
        /// <summary>
        /// Common path for on-demand downloads. It checks that a stream interface exists, throwing
        /// MissingReference with the given location if not. It then makes sure a receiver exists
        /// before running the download delegate. The delegate returns object, and the cast to T
        /// holds because each caller builds the delegate with the same T.
        /// </summary>
        private T StreamDbItems<T>(Func<object> streamFunc, ConditionLocations location) {
            mService = mInfo.StreamInterface ?? throw new ToolControlException(new ConditionInfo(ConditionCodes.MissingReference, location, GUIStrings.ServiceConnectionRequired));
            if (mStreamReceiver == null) {
                if (mInfo.ServiceInfo == null) {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ServiceException, location, $"ServiceInfo unexpectedly NULL"));
                }
                // Builds the receiver from the display manager's service info the first time it is
                // needed when SyncWithService has not run.
                mStreamReceiver = new StreamReceiver(mInfo.ServiceInfo);
            }
            // The delegate runs only after the checks above, so DeserializeStreamRequest always
            // finds mService and mStreamReceiver set.
            return (T)streamFunc();
        }

        /// <summary>
        /// Looks up the request type for an item type in the lazy dictionary. For example,
        /// WcfToolDisplay gives ToolDisplayDownload, and any other type throws.
        /// </summary>
        private DbStreamDataTypes GetDataType<T_ITEM>() {
            if (!mDataTypesSupportingPrimaryKeyDict.Value.TryGetValue(typeof(T_ITEM), out DbStreamDataTypes retVal)) {
                throw new NotImplementedException($"Item type {typeof(T_ITEM)} is not implemented");
            }
            return retVal;
        }
        /// <summary>
        /// Downloads one item by key. A NoMoreData condition from the service is turned into
        /// default(T_ITEM), which is null for reference types. Every other exception is passed on.
        /// </summary>
        public T_ITEM StreamItem<T_ITEM>(int key) {
            try {
                return StreamDbItems<T_ITEM>(GetDataType<T_ITEM>(), ConditionLocations.DbSyncerStreamItem_key, key);

            }
            catch (ToolControlException e) when (e.Condition.Condition == ConditionCodes.NoMoreData) {
                return default(T_ITEM);
            }
        }
        /// <summary>
        /// Downloads the whole set for the item type, without a key. Unlike StreamItem, a
        /// NoMoreData condition is not caught here.
        /// </summary>
        public List<T_ITEM> StreamItems<T_ITEM>() {
            return StreamDbItems<List<T_ITEM>>(GetDataType<T_ITEM>(), ConditionLocations.DbSyncerStreamItem);
        }

        /// <summary>
        /// Wraps the caller's event filter in a stream request of the event log type and returns
        /// the display rows the service sends.
        /// </summary>
        public List<EventDisplay> SyncDisplayEventLogs(WcfDbEventStreamRequest request) {
            var streamRequest = new WcfDbStreamRequest() { DataType = DbStreamDataTypes.EvenLogDownload, EventData = request };
            return StreamDbItems<List<EventDisplay>>(streamRequest, ConditionLocations.DbSyncerDisplayEventLogsSync);
        }
        /// <summary>
        /// Downloads all employee tokens in one request. No key or filter is sent.
        /// </summary>
        public List<WcfEmployeeToken> SyncEmployeeTokens() {
            return StreamDbItems<List<WcfEmployeeToken>>(DbStreamDataTypes.EmployeeTokenDownload, ConditionLocations.DbSyncerEmployeeTokensSync);
        }
        /// <summary>
        /// The location id is always sent. The master tool id is optional, and when it is null the
        /// request carries no master tool filter value.
        /// </summary>
        public List<WcfToolQuantityMonitor> SyncToolQuantityMonitors(int locationId, int? masterToolId) {
            var streamRequest = new WcfDbToolQuantityMonitorStreamRequest() { DataType = DbStreamDataTypes.ToolQuantityMonitorDownload, LocationId = locationId, MasterToolId = masterToolId };
            return StreamDbItems<List<WcfToolQuantityMonitor>>(streamRequest, ConditionLocations.DeserializeStreamRequest);
        }
        /// <summary>
        /// Downloads every tracking bag, without filtering.
        /// </summary>
        public List<WcfTrackingBag> StreamTrackingBags() {
            return StreamDbItems<List<WcfTrackingBag>>(DbStreamDataTypes.TrackingBagsSync, ConditionLocations.DbSyncerStreamTrackingBags);
        }
        /// <summary>
        /// Returns a single parameters object rather than a list, which matches the type
        /// ServiceParametersSync downloads.
        /// </summary>
        public WcfServiceParameters StreamParameters() {
            return StreamDbItems<WcfServiceParameters>(DbStreamDataTypes.ServiceParameters, ConditionLocations.DbSyncerStreamParameters);
        }
        /// <summary>
        /// The request object carries both employee ids: the one to filter by and the one making
        /// the request.
        /// </summary>
        public List<WcfToolDisplay> StreamWcfToolDisplay_DropOffCandidates(int filterByEmployeeId, int requestingEmployeeId) {
            return StreamDbItems<List<WcfToolDisplay>>(new WcfToolDisplay_DropOffCandidate_StreamRequest(filterByEmployeeId, requestingEmployeeId), ConditionLocations.DbSyncerStreamProcessHistoryItem);
        }
        /// <summary>
        /// Same list type as the drop-off candidates, but requested with a different request class
        /// and reported under its own condition location.
        /// </summary>
        public List<WcfToolDisplay> StreamWcfToolDisplay_IssuedToolLockOut(int filterByEmployeeId) {
            return StreamDbItems<List<WcfToolDisplay>>(new WcfToolDisplay_IssuedToolLockOut_StreamRequest(filterByEmployeeId), ConditionLocations.DbSyncerStreamProcessHistoryLockOutItems);
        }
        /// <summary>
        /// Each filter is optional and is sent as null when it is omitted, so calling with no
        /// arguments builds a request with all three filters null.
        /// </summary>
        public List<WcfCustomization> StreamCustomizations(int? employeeId = null, int? locationId = null, int? customId = null) {
            var streamRequest = new WcfCustomizationStreamRequest() { DataType = DbStreamDataTypes.CustomizationsSync, LocationId = locationId, EmployeeId = employeeId, CustomizationId = customId };
            return StreamDbItems<List<WcfCustomization>>(streamRequest, ConditionLocations.DeserializeStreamRequest);
        }

        /// <summary>
        /// Requests the data list for one master tool by key. It returns the first entry, or null
        /// when the list is empty.
        /// </summary>
        public WcfMasterToolData StreamMasterToolData(int masterToolId) {
            var request = new WcfDbStreamRequest() { DataType = DbStreamDataTypes.MasterToolDataDownload, DataKey = masterToolId };
            return StreamDbItems<List<WcfMasterToolData>>(request, ConditionLocations.MasterToolsDataSync).FirstOrDefault();
        }

        /// <summary>
        /// Builds a basic request from a type and an optional key, then hands it to the
        /// request-based overload.
        /// </summary>
        protected T DeserializeStreamRequest<T>(DbStreamDataTypes type, int? dataKey = null) {
            var request = new WcfDbStreamRequest() { DataType = type, DataKey = dataKey };
            return DeserializeStreamRequest<T>(request);
        }

        /// <summary>
        /// Does the actual download. The service wrapper runs the delegate, the service's stream is
        /// disposed by the using block after extraction, and the elapsed time is appended to the
        /// log. The data is only assigned inside the delegate, so default(T) is returned unless
        /// ExtractData finishes.
        /// </summary>
        protected T DeserializeStreamRequest<T>(WcfDbStreamRequest request) {
            T data = default(T);
            mLog.Append("Downloading ");
            mStopWatch.Restart();
            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DeserializeStreamRequest, () => {
                using (Stream stream = mService.DbStream(request, mInfo.StreamToken))
                    data = mStreamReceiver.ExtractData<T>(stream);
            }, false, false);
            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec. ");
            return data;
        }

        /// <summary>
        /// Adds items one by one through the updater. A null list writes nothing. If one item
        /// fails, the time so far and that item's LogInfo are logged and the exception is rethrown,
        /// and the items after it are not attempted. The class and ILoggable constraints allow the
        /// null-conditional LogInfo call.
        /// </summary>
        private void WriteItemsToDb<T>(List<T> itemList, IDbUpdater<T> db) where T : class, ILoggable
        {
            // For a null list, itemList?.Count is null and prints as empty text, giving a line
            // such as "Writing  items to db".
            mLog.Append($"Writing {itemList?.Count} items to db ");
            mStopWatch.Restart();
            if (itemList != null) {
                foreach (T item in itemList) {
                    try {
                        db.Add(item);
                    }
                    catch (Exception e) {
                        mStopWatch.Stop();
                        mLog.Append($"failed at {mStopWatch.ElapsedMilliseconds} msec. ");
                        mLog.AppendLine("ERROR: failed to add: " + item?.LogInfo());
                        throw;
                    }
                }
            }
            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        /// <summary>
        /// Passes the whole list to the updater in one call. On failure the log records only that
        /// the bulk add failed, not which item caused it.
        /// </summary>
        protected void WriteItemsToDbBulk<T>(List<T> itemList, IDbUpdaterBulk<T> db) {
            mLog.Append($"Writing {itemList?.Count} items to db ");
            mStopWatch.Restart();
            if (itemList != null) {
                try {
                    db.Add(itemList);
                }
                catch (Exception e) {
                    mStopWatch.Stop();
                    mLog.Append($"failed at {mStopWatch.ElapsedMilliseconds} msec. ");
                    mLog.AppendLine("ERROR: failed to bulk add");
                    throw;
                }
            }
            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        /// <summary>
        /// Every step below follows the same pattern: post a status message, append a step name to
        /// the log, download the list, then write it.
        /// </summary>
        private void LocalFileServersSync() {
            SynchronizationStatusUpdated(GUIStrings.LocalFileServers);
            mLog.Append("LocalFileServersSync ");
            var list = DeserializeStreamRequest<List<WcfLocalFileServer>>(DbStreamDataTypes.LocalFileServerDownload);
            WriteItemsToDbBulk(list, new LocalFileServerDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// ConfigDb is built without mUseServiceDb, unlike most updaters here.
        /// </summary>
        private void ConfigurationsSync() {
            SynchronizationStatusUpdated(GUIStrings.SystemConfiguration);
            mLog.Append("ConfigurationsSync ");
            var list = DeserializeStreamRequest<List<WcfConfig>>(DbStreamDataTypes.ConfigDownload);
            WriteItemsToDbBulk(list, new ConfigDb(mDbConnection));
        }

        private void LocationGenericsSync() {
            SynchronizationStatusUpdated(GUIStrings.SubLocations);
            mLog.Append("LocationGenericsSync ");
            var list = DeserializeStreamRequest<List<WcfLocationGeneric>>(DbStreamDataTypes.LocationGenericsDownload);
            WriteItemsToDbBulk(list, new LocationGenericDb(mDbConnection, mUseServiceDb));
        }

        private void LocationTemplatesSync() {
            SynchronizationStatusUpdated(GUIStrings.Template);
            mLog.Append("LocationTemplatesSync ");
            var list = DeserializeStreamRequest<List<WcfTemplateUpdate>>(DbStreamDataTypes.LocationTemplateDownload);
            WriteItemsToDbBulk(list, new LocationTemplateDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Uses the same LocationTemplateDb class as LocationTemplatesSync, but for the
        /// template-to-generic junction items, so that updater has to accept both item types.
        /// </summary>
        private void LocationTemplatesGenericsSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab + " - " + GUIStrings.Template);
            mLog.Append("LocationTemplatesGenericsSync ");
            var list = DeserializeStreamRequest<List<WcfTemplateGenericJunction>>(DbStreamDataTypes.LocationTemplateGenericDownload);
            WriteItemsToDbBulk(list, new LocationTemplateDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Writes profiles one at a time rather than in bulk, so a failure is logged with the
        /// failing profile's LogInfo.
        /// </summary>
        private void ProfilesSync() {
            SynchronizationStatusUpdated(GUIStrings.Profiles);
            mLog.Append("ProfilesSync ");
            var list = DeserializeStreamRequest<List<WcfProfile>>(DbStreamDataTypes.ProfileDownload);
            WriteItemsToDb(list, new ProfileDb(mDbConnection, mUseServiceDb));
        }

        private void ShiftsSync() {
            SynchronizationStatusUpdated(GUIStrings.Shifts);
            mLog.Append("ShiftsSync ");
            var list = DeserializeStreamRequest<List<WcfShift>>(DbStreamDataTypes.ShiftsDownload);
            WriteItemsToDbBulk(list, new ShiftsDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Runs first in the sync sequence, ahead of user-defined fields and everything else.
        /// </summary>
        private void CustomTextSync() {
            SynchronizationStatusUpdated(GUIStrings.CustomText);
            mLog.Append("CustomTextSync ");
            var list = DeserializeStreamRequest<List<WcfCustomText>>(DbStreamDataTypes.CustomTextDownload);
            WriteItemsToDbBulk(list, new CustomTextDb(mDbConnection, mUseServiceDb));
        }

        private void MaintenanceTypesSync() {
            SynchronizationStatusUpdated(GUIStrings.MaintenanceTypes);
            mLog.Append("MaintenanceTypesSync ");
            var list = DeserializeStreamRequest<List<WcfMaintenanceType>>(DbStreamDataTypes.MaintenanceTypesDownload);
            WriteItemsToDbBulk(list, new MaintenanceTypeDb(mDbConnection, mUseServiceDb));
        }

        private void StatusTypesSync() {
            SynchronizationStatusUpdated(GUIStrings.StatusTypes);
            mLog.Append("StatusTypesSync ");
            var list = DeserializeStreamRequest<List<WcfStatusType>>(DbStreamDataTypes.StatusTypesDownload);
            WriteItemsToDbBulk(list, new StatusTypeDb(mDbConnection, mUseServiceDb));
        }

        private void CertificationsSync() {
            SynchronizationStatusUpdated(GUIStrings.Certifications);
            mLog.Append("CertificationsSync ");
            var list = DeserializeStreamRequest<List<WcfCertification>>(DbStreamDataTypes.CertificationDownload);
            WriteItemsToDbBulk(list, new CertificationDb(mDbConnection, mUseServiceDb));
        }

        private void UnitsSync() {
            SynchronizationStatusUpdated(GUIStrings.Units);
            mLog.Append("UnitsSync ");
            var list = DeserializeStreamRequest<List<WcfUnit>>(DbStreamDataTypes.UnitDownload);
            WriteItemsToDbBulk(list, new UnitDb(mDbConnection, mUseServiceDb));
        }

        private void VerificationsSync() {
            SynchronizationStatusUpdated(GUIStrings.Verifications);
            mLog.Append("VerificationsSync ");
            // VerificationDownlaod is the data type member as spelled in the enum.
            var list = DeserializeStreamRequest<List<WcfVerification>>(DbStreamDataTypes.VerificationDownlaod);
            WriteItemsToDbBulk(list, new VerificationDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Virtual, so a derived syncer can replace how locations are loaded. The sync sequence
        /// calls this in place of the code here when it is overridden.
        /// </summary>
        protected virtual void LocationsSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("LocationsSync ");
            var list = DeserializeStreamRequest<List<WcfLocation>>(DbStreamDataTypes.LocationDownload);
            WriteItemsToDbBulk(list, new LocationDb(mDbConnection, mUseServiceDb));
        }

        private void GroupsSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_GroupsTab);
            mLog.Append("GroupsSync ");
            var list = DeserializeStreamRequest<List<WcfGroup>>(DbStreamDataTypes.GroupsDownload);
            WriteItemsToDbBulk(list, new GroupDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void BatteriesSync() {
            SynchronizationStatusUpdated(GUIStrings.Batteries);
            mLog.Append("BatteriesSync ");
            var list = DeserializeStreamRequest<List<WcfBattery>>(DbStreamDataTypes.BatteryDownload);
            // BatteryDb is built from the connection only.
            WriteItemsToDbBulk(list, new BatteryDb(mDbConnection));
        }

        private void LocationsFavoritesSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab + ": " + GUIStrings.Favorites);
            mLog.Append("LocationsFavoritesSync ");
            // Location favorites come as plain id relations, the same item type used for several
            // other relation tables below.
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.LocationFavoriteDownload);
            WriteItemsToDbBulk(list, new LocationsFavoritesDb(mDbConnection));
        }

        private void LocationsTreeSync() {
            SynchronizationStatusUpdated(GUIStrings.LocationTree);
            mLog.Append("LocationsTreeSync ");
            var list = DeserializeStreamRequest<List<WcfLocationClosure>>(DbStreamDataTypes.LocationClosureDownload);
            WriteItemsToDbBulk(list, new LocationTreeDb(mDbConnection));
        }

        private void MasterToolsSync() {
            SynchronizationStatusUpdated(GUIStrings.MasterTool);
            mLog.Append("MasterToolsSync ");
            // MasterToolDb is the only updater here given the user-defined-field cache. That cache
            // was refreshed by UpdateUserDefinedColumns earlier in the sequence.
            List<WcfMasterTool> list = DeserializeStreamRequest<List<WcfMasterTool>>(DbStreamDataTypes.MasterToolDownload);
            WriteItemsToDbBulk(list, new MasterToolDb(mDbConnection, mUseServiceDb, mInfo.UserDefinedFieldCache));
        }
        private void MasterToolsDataSync() {
            // For a Controller GUI this step posts no status message, makes no log entry and does
            // not download anything.
            if (mInfo.GuiType != GuiTypes.Controller) {
                SynchronizationStatusUpdated(GUIStrings.MasterTool + ": " + GUIStrings.Data);
                mLog.Append("MasterToolsDataSync ");
                var list = DeserializeStreamRequest<List<WcfMasterToolData>>(DbStreamDataTypes.MasterToolDataDownload);
                WriteItemsToDbBulk(list, new MasterToolsDataDb(mDbConnection));
            }
        }
        /// <summary>
        /// Master tool parent-child rows use the bulk updater.
        /// </summary>
        private void MasterToolParentChildsSync() {
            SynchronizationStatusUpdated(GUIStrings.MasterToolKitTemplates);
            mLog.Append("MasterToolParentChildsSync ");
            var list = DeserializeStreamRequest<List<WcfMasterToolParentChild>>(DbStreamDataTypes.MasterToolParentChildDownload);
            WriteItemsToDbBulk(list, new MasterToolsParentChildDb(mDbConnection));
        }
        private void MasterToolsCertificationsSync() {
            SynchronizationStatusUpdated(GUIStrings.MasterTool + "-" + GUIStrings.Certifications);
            mLog.Append("MasterToolsCertificationsSync ");
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.MasterToolCertificationDownload);
            WriteItemsToDbBulk(list, new MasterTools_CertificationsDb(mDbConnection));
        }

        /// <summary>
        /// Downloads the default part descriptions through the bulk path.
        /// </summary>
        private void DefaultToolsSync() {
            SynchronizationStatusUpdated(GUIStrings.DefaultPartNumberDescription);
            mLog.Append("DefaultToolsSync ");
            var list = DeserializeStreamRequest<List<WcfDefaultTool>>(DbStreamDataTypes.DefaultPartDescriptionToolDownload);
            WriteItemsToDbBulk(list, new DefaultToolDb(mDbConnection, mUseServiceDb));
        }

        private void MasterMaintenancesSync() {
            SynchronizationStatusUpdated(GUIStrings.MasterMaintenance);
            mLog.Append("MasterMaintenancesSync ");
            var list = DeserializeStreamRequest<List<WcfMasterMaintenance>>(DbStreamDataTypes.MasterMaintenanceDownload);
            WriteItemsToDbBulk(list, new MasterMaintenanceDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Virtual, like the other employee steps, so derived syncers can change how employee data
        /// is loaded.
        /// </summary>
        virtual protected void EmployeesSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab);
            mLog.Append("EmployeesSync ");
            var list = DeserializeStreamRequest<List<WcfEmployee>>(DbStreamDataTypes.EmployeesDownload);
            WriteItemsToDbBulk(list, new EmployeeDb(mDbConnection, mUseServiceDb));
        }

        virtual protected void EmployeeCertificationsSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab + "-" + GUIStrings.Certifications);
            mLog.Append("EmployeeCertificationsSync ");
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.EmployeeCertificationDownload);
            WriteItemsToDbBulk(list, new EmployeeCertificationsDb(mDbConnection));
        }

        /// <summary>
        /// The status text is the employees tab label followed by "+".
        /// </summary>
        virtual protected void EmployeePinsSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab+ "+");
            mLog.Append("EmployeePinsSync ");
            var list = DeserializeStreamRequest<List<WcfEmployeePin>>(DbStreamDataTypes.EmployeePinDownload);
            WriteItemsToDbBulk(list, new EmployeePinsDb(mDbConnection));
        }

        /// <summary>
        /// Tools are written after master tools, locations and pallets in the sync order.
        /// </summary>
        virtual protected void ToolsSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_ToolsTab);
            mLog.Append("ToolsSync ");
            var list = DeserializeStreamRequest<List<WcfTool>>(DbStreamDataTypes.ToolDownload);
            WriteItemsToDbBulk(list, new ToolsDb(mDbConnection, mUseServiceDb));
        }

        virtual protected void ToolParentChildsSync() {
            SynchronizationStatusUpdated(GUIStrings.Kits);
            mLog.Append("ToolParentChildsSync ");
            var list = DeserializeStreamRequest<List<WcfToolsParentChild>>(DbStreamDataTypes.ToolParentChildDownload);
            WriteItemsToDbBulk(list, new ToolsParentChildDb(mDbConnection));
        }

        virtual protected void DevicesSync() {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");
            var list = DeserializeStreamRequest<List<WcfDevice>>(DbStreamDataTypes.DeviceDownload);
            WriteItemsToDbBulk(list, new DeviceDb(mDbConnection));
        }

        private void EmployeeLocationProfilesSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab + " - " + EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("EmployeeLocationProfilesSync ");
            var list = DeserializeStreamRequest<List<WcfProfileToLocation>>(DbStreamDataTypes.EmployeeLocationProfileDownload);
            WriteItemsToDbBulk(list, new EmployeeLocationProfilesDb(mDbConnection));
        }

        private void EmployeesGroupsSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab + " - " + EnumStrings.HotLinkTargetTypes_GroupsTab);
            mLog.Append("EmployeesGroupsSync ");
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.EmployeeGroupDownload);
            WriteItemsToDbBulk(list, new EmployeesGroupsDb(mDbConnection));
        }

        /// <summary>
        /// Issued tools are written after tool status in the sync order.
        /// </summary>
        virtual protected void IssuedToolsSync() {
            SynchronizationStatusUpdated(GUIStrings.ToolsIssued);
            mLog.Append("IssuedToolsSync ");
            var list = DeserializeStreamRequest<List<WcfIssuedTool>>(DbStreamDataTypes.IssuedToolDownload);
            WriteItemsToDbBulk(list, new IssuedToolDb(mDbConnection));
        }

        private void EmployeeLocationContactsSync() {
            SynchronizationStatusUpdated(GUIStrings.ResponsibleEmployee);
            mLog.Append("EmployeeLocationContactsSync ");
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.LocationContactDownload);
            WriteItemsToDbBulk(list, new LocationsContactsDb(mDbConnection));
        }

        private void GroupsLocationsProfilesSync() {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_GroupsTab + " - " + EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("GroupsLocationsProfilesSync ");
            var list = DeserializeStreamRequest<List<WcfProfileToLocation>>(DbStreamDataTypes.GroupLocationProfileDownload);
            WriteItemsToDbBulk(list, new GroupsLocationsProfilesDb(mDbConnection));
        }

        virtual protected void ToolStatusSync() {
            SynchronizationStatusUpdated(GUIStrings.Status);
            mLog.Append("ToolStatusSync ");
            var list = DeserializeStreamRequest<List<WcfToolStatus>>(DbStreamDataTypes.ToolStatusDownload);
            WriteItemsToDbBulk(list, new ToolStatusDb(mDbConnection));
        }

        /// <summary>
        /// Notifications are written item by item, so a failure names the failing notification in
        /// the log.
        /// </summary>
        virtual protected void NotificationsSync() {
            SynchronizationStatusUpdated(GUIStrings.Notifications);
            mLog.Append("NotificationsSync ");
            var list = DeserializeStreamRequest<List<WcfNotification>>(DbStreamDataTypes.NotificationDownload);
            WriteItemsToDb(list, new NotificationsDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// ScheduledReportDownlod is the data type member as spelled in the enum. The reports are
        /// written one at a time.
        /// </summary>
        virtual protected void ScheduledReportsSync() {
            SynchronizationStatusUpdated(GUIStrings.ScheduledReports);
            mLog.Append("ScheduledReportsSync ");
            var list = DeserializeStreamRequest<List<WcfScheduledReport>>(DbStreamDataTypes.ScheduledReportDownlod);
            WriteItemsToDb(list, new ScheduledReportDb(mDbConnection, mUseServiceDb));
        }

        virtual protected void ToolMaintenancesSync() {
            SynchronizationStatusUpdated(GUIStrings.ToolMaintenance);
            mLog.Append("ToolMaintenancesSync ");
            var list = DeserializeStreamRequest<List<WcfToolMaintenance>>(DbStreamDataTypes.ToolMaintenanceDownload);
            // The updater's second argument is the literal false, not mUseServiceDb as in most
            // other steps.
            WriteItemsToDbBulk(list, new ToolMaintenanceDb(mDbConnection, false));
        }

        /// <summary>
        /// Downloads a single parameters object first and then times two local phases separately.
        /// The validation phase does not use the downloaded object. The update phase writes the
        /// downloaded object.
        /// </summary>
        virtual protected void ServiceParametersSync() {
            SynchronizationStatusUpdated(GUIStrings.ServiceConfiguration);
            mLog.Append("ServiceParametersSync ");
            var db = new ServiceParametersDb(mDbConnection);
            var serviceParameters = DeserializeStreamRequest<WcfServiceParameters>(DbStreamDataTypes.ServiceParameters);
            // Restart discards the download time that DeserializeStreamRequest already logged, so
            // this phase's time starts at zero.
            mStopWatch.Restart();
            db.ValidateServiceParameters();
            mStopWatch.Stop();
            mLog.Append($"Validation took {mStopWatch.ElapsedMilliseconds} msec. ");
            mStopWatch.Restart();
            db.UpdateServiceParameters(serviceParameters);
            mStopWatch.Stop();
            mLog.Append($"Update took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        private void ProfilesGrantingSync() {
            SynchronizationStatusUpdated(GUIStrings.ProfileGranting);
            mLog.Append("ProfilesGrantingSync ");
            var list = DeserializeStreamRequest<List<WcfProfileGranting>>(DbStreamDataTypes.ProfileGrantingDownload);
            WriteItemsToDbBulk(list, new ProfilesGrantingDb(mDbConnection));
        }

        /// <summary>
        /// Reports are written through the bulk path with mUseServiceDb.
        /// </summary>
        virtual protected void ReportsSync() {
            SynchronizationStatusUpdated(GUIStrings.Reports);
            mLog.Append("ReportsSync ");
            var list = DeserializeStreamRequest<List<WcfReport>>(DbStreamDataTypes.ReportDownload);
            WriteItemsToDbBulk(list, new ReportDb(mDbConnection, mUseServiceDb));
        }

        virtual protected void PalletsSync() {
            SynchronizationStatusUpdated(GUIStrings.Pallets);
            mLog.Append("PalletsSync ");
            var list = DeserializeStreamRequest<List<WcfPallet>>(DbStreamDataTypes.PalletDownload);
            WriteItemsToDbBulk(list, new PalletsDb(mDbConnection));
        }

        /// <summary>
        /// Does nothing here: no status message, no log entry and no download. Only a derived class
        /// that overrides it makes this step do anything.
        /// </summary>
        virtual protected void ROIsSync() {
        }

        virtual protected void CompartmentsSync() {
            SynchronizationStatusUpdated(GUIStrings.Compartments);
            mLog.Append("CompartmentsSync ");
            var list = DeserializeStreamRequest<List<WcfCompartment>>(DbStreamDataTypes.CompartmentDownload);
            // The third constructor argument is the literal false.
            WriteItemsToDbBulk(list, new CompartmentDb(mDbConnection, mUseServiceDb, false));
        }
        
        virtual protected void PocketsSync() {
            SynchronizationStatusUpdated(GUIStrings.Pockets);
            mLog.Append("PocketsSync ");
            var list = DeserializeStreamRequest<List<WcfPocket>>(DbStreamDataTypes.PocketDownload);
            WriteItemsToDbBulk(list, new PocketsDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Does nothing here unless a derived class overrides it.
        /// </summary>
        virtual protected void PocketSignaturesSync() {
        }

        /// <summary>
        /// Does nothing here unless a derived class overrides it.
        /// </summary>
        virtual protected void DrawerDataSync() {
        }

        private void AuditTypesSync() {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes);
            mLog.Append("AuditTypesSync ");
            var list = DeserializeStreamRequest<List<WcfAuditType>>(DbStreamDataTypes.AuditTypeDownload);
            WriteItemsToDbBulk(list, new AuditTypeDb(mDbConnection, mUseServiceDb));
        }

        private void AuditTypesLocationsSync() {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes + " - " + GUIStrings.Location);
            mLog.Append("AuditTypesLocationsSync ");
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.AuditTypes_Locations);
            WriteItemsToDbBulk(list, new AuditTypesLocationsDb(mDbConnection));
        }

        private void AuditTypesMaintenanceTypesSync() {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes + " - "+ GUIStrings.MaintenanceTypes);
            mLog.Append("AuditTypesMaintenanceTypesSync ");
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.AuditTypes_MaintenanceTypes);
            WriteItemsToDbBulk(list, new AuditTypesMaintenanceTypesDb(mDbConnection));

        }

        private void AuditTypesStatusTypesSync() {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes + " - " + GUIStrings.StatusTypes);
            mLog.Append("AuditTypesStatusTypesSync ");
            var list = DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.AuditTypes_StatusTypes);
            WriteItemsToDbBulk(list, new AuditTypesStatusTypesDb(mDbConnection));
        }

        /// <summary>
        /// Does nothing here unless a derived class overrides it.
        /// </summary>
        virtual protected void DeviceParameterSync() {
        }

        /// <summary>
        /// Does nothing here unless a derived class overrides it.
        /// </summary>
        virtual protected void CustomizationSync() {
        }

        /// <summary>
        /// Field definitions are written early, before UpdateUserDefinedColumns reads them back
        /// from the local database.
        /// </summary>
        virtual protected void UserDefinedFieldsSync() {
            SynchronizationStatusUpdated(GUIStrings.UserDefinedFields);
            mLog.Append("UserDefinedFieldsSync ");
            var list = DeserializeStreamRequest<List<WcfUserDefinedField>>(DbStreamDataTypes.UserDefinedFieldDownload);
            WriteItemsToDbBulk(list, new UserDefinedFieldDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Reads field definitions from the local database, not the service. Without a cache it
        /// uses the getter directly. With a cache it refreshes the cache first, so the list
        /// includes fields written moments earlier. It then asks each field to add its column to
        /// the connected database, timing the whole pass.
        /// </summary>
        virtual protected void UpdateUserDefinedColumns() {
            SynchronizationStatusUpdated(GUIStrings.UserDefinedFields + ": " + GUIStrings.Database);
            mLog.Append("UpdateUserDefinedColumns ");
            mStopWatch.Restart();
            List<WcfUserDefinedField> fields;
            if (mInfo.UserDefinedFieldCache == null) {
                fields = new WcfUserDefinedFieldGetter(mDbConnection).GetAll();
            }
            else {
                // The refresh must come before GetAllUserDefinedFields, or the cache could return
                // fields loaded before UserDefinedFieldsSync ran.
                mInfo.UserDefinedFieldCache.RefreshCache(mDbConnection);
                fields = mInfo.UserDefinedFieldCache.GetAllUserDefinedFields(mDbConnection);
            }
            mLog.Append($"Updating db to add {fields.Count} user defined columns ");
            var udfDB = new UserDefinedFieldDb(mDbConnection, mUseServiceDb);
            foreach (WcfUserDefinedField field in fields) {
                field.AddColumn(mDbConnection);
            }
            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        /// <summary>
        /// The white list arrives as plain strings and is written in bulk.
        /// </summary>
        virtual protected void WorkOrderWhiteListSync() {
            SynchronizationStatusUpdated(GUIStrings.WorkOrderWhiteList);
            mLog.Append("WorkOrderWhiteListSync ");
            var list = DeserializeStreamRequest<List<string>>(DbStreamDataTypes.WorkOrderWhiteList);
            WriteItemsToDbBulk(list, new WorkOrderWhiteListDb(mDbConnection));
		}
        
        /// <summary>
        /// On-demand download of the same white list data type that the sync writes, returned to
        /// the caller instead of being stored.
        /// </summary>
        public List<string> PullWorkOrderWhiteList() {
            return StreamDbItems<List<string>>(DbStreamDataTypes.WorkOrderWhiteList, ConditionLocations.PullWorkOrderWhiteList);
        }
	}
}
