/*
 * Turns raw user scans into typed ProcessedScanEvent publications. The constructor subscribes
 * OnUserScanReceived and OnScanIgnoreEvent on background threads. The ignore handler detaches or
 * reattaches the scan handler, and Dispose removes both subscriptions. Each scan is tried in
 * order: as a door-number code resolving to a compartment, then against the local tag table for a
 * tool, location or master tool, then (Toolbox GUI only) as a numeric tool process history id, and
 * finally through a remote tag lookup on the service. Hits are published wrapped in
 * BarCodeScanData<T>; when the flow falls through to its end, a "no tag found" sound request is
 * published instead.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using Common;
using Common.EventAggregator.Events;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Tools.DisplayClasses;
using GuiShared;
using GuiShared.Events;
using GuiShared.ServiceInterface;


namespace ToolControlGUI.HardwareInterfaces {
   public class BarCodeScanProcessor : IDisposable {
      private readonly IDisplayManagerBase mInfo;
      /// <summary>
      /// True only for the Toolbox GUI type; it gates the numeric tool process history lookup
      /// further down.
      /// </summary>
      private readonly bool mCheckForToolProcessHistory;
      /// <summary>
      /// Records whether the scan handler is currently detached, so repeated ignore requests never
      /// subscribe or unsubscribe it twice.
      /// </summary>
      private bool mScanIgnore;
      /// <summary>
      /// The one-argument constructor passes -1; any value of 0 or less turns off the check that a
      /// locally found tool belongs to this device location, and the value is also the key for
      /// compartment lookups.
      /// </summary>
      private readonly int mDeviceLocationId;

      /// <summary>
      /// Scans that begin with this prefix followed by a door number are handled as door codes
      /// rather than tags.
      /// </summary>
      public static readonly string DoorCodePrefix = new string(new[] { (char)0x11, (char)0x13, 'D' });

      public BarCodeScanProcessor(IDisplayManagerBase info) : this(info, -1) { }
      public BarCodeScanProcessor(IDisplayManagerBase info, int deviceLocationId) {
         mInfo = info;
         mDeviceLocationId = deviceLocationId;
         mCheckForToolProcessHistory = info.GuiType == GuiTypes.Toolbox;
         mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
         mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Subscribe(OnScanIgnoreEvent, ThreadOption.BackgroundThread, true);
      }
      /// <summary>
      /// Acts only on a change of state: ignore=true while listening unsubscribes, ignore=false
      /// while ignoring resubscribes, and the same value sent twice does nothing.
      /// </summary>
      private void OnScanIgnoreEvent(bool ignore) {
         if (mScanIgnore && !ignore)
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
         else if(!mScanIgnore && ignore)
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
            // Runs after either branch, so the flag always follows the last request.
            mScanIgnore = ignore;
      }
      public void Dispose() {
         mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
         mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Unsubscribe(OnScanIgnoreEvent);
      }
      private void OnUserScanReceived(UserScanData scanData) {
         try {
            if(!mInfo.IsEmployeeLoggedIn)
               return;               //Ignore scans if not in a worksession
            // Outside a debugger only HandHeldScanner scans get through, so KeyboardScanner scans
            // from KeyboardListener are dropped in normal runs.
            if(scanData.ScanSource != UserScanSources.HandHeldScanner && !Debugger.IsAttached)
               return;
            Log.Write($"Bar code scanned: {scanData.LogInfo()}");

            // One connection serves the door, tag and local item lookups, and the using block
            // closes it on every return path.
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
               conn.Open();
               // For example, the prefix followed by "12" selects door 12, while "0", "128" or
               // non-numeric text falls through to the tag lookup; the prefix comparison ignores
               // case.
               if (mInfo.GuiType.SupportsDoorNumberBarCodes() && scanData.ScanValue.StartsWith(DoorCodePrefix, StringComparison.InvariantCultureIgnoreCase) && int.TryParse(scanData.ScanValue.Substring(DoorCodePrefix.Length), out int doorNum) && doorNum >= 1 && doorNum <= 127) {
                  var compart = new WcfCompartmentGetter(conn, null, null).GetByDeviceLocationAndCompartmentNumber(mDeviceLocationId, doorNum);
                  if(compart == null) {
                     // When no compartment matches at this device location, a placeholder with -1
                     // ids and type TDrop is published, so listeners still receive the door
                     // number.
                     compart = new WcfCompartment(-1, -1, CompartmentTypes.TDrop, doorNum, null);
                  }
                  mInfo.EventManager.GetEvent<ProcessedScanEvent>().Publish(new BarCodeScanData<WcfCompartment>(compart, scanData.ScanValue, scanData.ScanSource));
                  return;
               } else {

                  bool bForwardToService = false;
                  // A local tag points at a tool, a location or a master tool, checked in that
                  // order; only the first non-null id is used.
                  WcfTag tag = new TagDb(conn).GetByTag(scanData.ScanValue);
                  if(tag != null) {
                     if(tag.ToolID != null) {
                        var toolInfo = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(tag.ToolID.Value);
                        if(toolInfo != null) { //Sanity check, child now on tag screen or video preview is possible, both of which may delete the tag.
                           // A tool assigned to a different device location is not published from
                           // the local database; the scan goes to the service lookup instead.
                           if(mDeviceLocationId > 0 && toolInfo.ToolInfo.DeviceLocationID != mDeviceLocationId) {
                              Log.Write(Log.Type.Error, $"Tag belongs to tool id {toolInfo.Id} not assigned to this device, ignoring local db entry");
                              bForwardToService = true;
                           }
                           if(!bForwardToService) {
                              mInfo.EventManager.GetEvent<ProcessedScanEvent>().Publish(new BarCodeScanData<ToolDisplay>(toolInfo, scanData.ScanValue, scanData.ScanSource));
                           }
                        }
                     } else if(tag.LocationID != null) {
                        var loc = new WcfLocationGetter(conn, null, null).GetByPrimaryKey(tag.LocationID.Value);
                        if(loc != null) { //Sanity check, child now on tag screen or video preview is possible, both of which may delete the tag.
                           mInfo.EventManager.GetEvent<ProcessedScanEvent>().Publish(new BarCodeScanData<WcfLocation>(loc, scanData.ScanValue, scanData.ScanSource));
                        }
                     } else if(tag.MasterToolID != null) {
                        var tool = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache, null, null).GetByPrimaryKey(tag.MasterToolID.Value);
                        if(tool != null) { //Sanity check, child now on tag screen or video preview is possible, both of which may delete the tag.
                           mInfo.EventManager.GetEvent<ProcessedScanEvent>().Publish(new BarCodeScanData<WcfMasterTool>(tool, scanData.ScanValue, scanData.ScanSource));
                        }
                     }
                     // A locally found tag returns here even when its item is missing or it has
                     // none of the three ids, so no "no tag found" sound is played in those cases.
                     if(!bForwardToService)
                        return;
                  } else {
                     bForwardToService = true;
                  }

                  // Reached only when the tag is unknown locally or its tool belongs to another
                  // device. A numeric scan such as "4521" is streamed as process history id 4521;
                  // a hit is published, but the flow still continues to the remote lookup.
                  if(mCheckForToolProcessHistory && mInfo.ServiceInterface != null) {
                     if(int.TryParse(scanData.ScanValue, out int processId)) {
                        mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.BarCodeScanProcessor_ToolHistory, () => {
                           var wcfTool = new DbSyncer(mInfo).StreamItem<WcfToolProcessHistory>(processId);
                           if(wcfTool != null) {
                              mInfo.EventManager.GetEvent<ProcessedScanEvent>().Publish(new BarCodeScanData<WcfToolProcessHistory>(wcfTool, scanData.ScanValue, scanData.ScanSource));
                           }
                        }, false, true);
                     }

                  }

                  if(mInfo.ServiceInterface != null && bForwardToService) {
                     ITagLookupResult remoteLookup = null;
                     // remoteLookup stays null unless this lambda assigns it, which sends the flow
                     // to the log branch and the sound request below.
                     mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.BarCodeScanProcessor_LocalTag, () => {
                        remoteLookup = mInfo.ServiceInterface.TagLookup(scanData.ScanValue);
                     }, false, false);
                     if(remoteLookup != null) {
                        if(remoteLookup is WcfToolDisplay) {
                           var remoteTool = remoteLookup as WcfToolDisplay;
                           Log.Write(remoteTool.LogInfo());
                           ToolDisplayCache cache;
                           // The cache is built on its own short-lived connection, which is
                           // disposed before CreateToolDisplay uses the cache.
                           using (var conn2 = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                              conn2.Open();
                              cache = new ToolDisplayCache(conn2, mInfo.UserDefinedFieldCache);
                           }
                           var disp = ToolDisplayFactory.CreateToolDisplay(remoteTool, cache);
                           mInfo.EventManager.GetEvent<ProcessedScanEvent>().Publish(new BarCodeScanData<ToolDisplay>(disp, scanData.ScanValue, scanData.ScanSource));
                        } else if(remoteLookup is WcfTrackingBag) {
                           // A tracking bag result is only logged, but the return below still
                           // suppresses the "no tag found" sound.
                           Log.Write(((WcfTrackingBag)remoteLookup).LogInfo());    //Can't do anything with this on the tool control end yet.
                        }
                        return;
                     } else
                        Log.Write("nothing returned from service tag lookup");
                  } else
                     Log.Write("No service interface for remote tag lookup");
               }
            }
            //if here, nothing was found
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NoTagFound, SoundInfo.PlayOptions.None));
         } catch(Exception ex) {
            // Any exception is logged and swallowed, so a failed scan publishes neither an event
            // nor a sound.
            Log.Write(ex);
         }
      }
   }
}
