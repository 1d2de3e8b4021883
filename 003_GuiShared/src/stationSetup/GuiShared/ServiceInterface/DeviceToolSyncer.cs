/*
 * Reads the device's pending tool updates through DeviceToolSyncDb and sends them to the service
 * in batches of 100. For each batch, it writes the service's results and any conflict event logs
 * back to the device database inside a TransactionScope, using a new connection. The static helper
 * makes the service call. When the service faults with NotUnique errors on tag, color tag or
 * customer id, it clears the clashing value on the matching update, records conflict logs, adds a
 * require-inventory-check status where missing and retries once. Other faults are rethrown as
 * ToolControl exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.Transactions;
using Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
  public class DeviceToolSyncer
  {
    public void SyncWithService(
      IDeviceService service,
      DbConnectionStringBuilder dbConnectionString,
      int employeeId,
      IUserDefinedFieldCacheProvider udfCache)
    {
      Log.Write("About to sync tools to service");
      var listCount = -1;
      var toolUpdates = new List<WcfToolUpdate>();
      // This read connection is disposed before any service call is made, so no database
      // connection stays open across the network calls.
      using (var deviceDbConnection = DalFactory.GetDbConnection(dbConnectionString))
      {
        deviceDbConnection.Open();
        var toolSyncDb = new DeviceToolSyncDb(deviceDbConnection, employeeId, udfCache);
        toolUpdates = toolSyncDb.GetToolSyncInfoForService();
        listCount = toolUpdates.Count;
      }

      const int maxUpdatesPerCall = 100;
      Log.Write($"Syncing {listCount} local tools to service in batches of {maxUpdatesPerCall}");
      // Example: 250 updates gives batches starting at 0, 100 and 200, and the last batch holds
      // 50. An empty list sends nothing.
      for (var i = 0; i < listCount; i += maxUpdatesPerCall)
      {
        var subsetOfUpdates = toolUpdates.Skip(i).Take(maxUpdatesPerCall).ToList();
        Log.Write($"Syncing local tools starting at index {i}");
        // Only the conflict event logs are kept; the flag saying whether a correction happened is
        // dropped. syncResults carries the service's per-tool results for the remap.
        var inventoryConflicts = ToolUpdateToServiceHandleInfoConflict(
          subsetOfUpdates, service, out var syncResults).Item2;
        // The remap for a batch commits only if Complete is reached, and an exception rolls it
        // back. Batches that were already committed stay committed.
        using (var ts = new TransactionScope())
        {
          // The connection is opened inside the scope so that its work joins the ambient
          // transaction.
          using (var deviceDbConnection = DalFactory.GetDbConnection(dbConnectionString))
          {
            deviceDbConnection.Open();
            var toolSyncDb = new DeviceToolSyncDb(deviceDbConnection, employeeId, udfCache);
            toolSyncDb.RemapDeviceTools(syncResults, inventoryConflicts);
          }

          ts.Complete();
        }
      }

      Log.Write("Done syncing tools to service");
    }

    /// <summary>
    /// Returns whether validation conflicts had to be corrected, plus the event logs describing
    /// each correction. syncResults holds the service's results from whichever call succeeded.
    /// </summary>
    public static (bool, List<WcfEventLog>) ToolUpdateToServiceHandleInfoConflict(
      List<WcfToolUpdate> toolUpdates, IDeviceService service, out List<WcfToolUpdate> syncResults)
    {
      var hadToHandleConflict = false;
      var wcfInventoryConflicts = new List<WcfEventLog>();
      syncResults = null;
      try
      {
        syncResults = service.UpdateTools(toolUpdates);
      }
      catch (FaultException<CustomFault> faultEx)
      {
        // Only a fault that carries validation errors is corrected here. A fault without any is
        // rethrown with its condition.
        if (faultEx.Detail.ValidationErrors != null && faultEx.Detail.ValidationErrors.Length > 0)
        {
          Log.Write(Log.Type.WARNING, $"Received {faultEx.Detail.ValidationErrors.Length} validation errors from service, attempting to correct");
          hadToHandleConflict = true;
          // One timestamp is shared by every conflict log and status added in this pass.
          var conflictDateTime = DateTime.UtcNow;
          foreach (var validationError in faultEx.Detail.ValidationErrors)
          {
            Log.Write(validationError.LogInfo());
            // Any error that is not NotUnique throws at once. Corrections already made to earlier
            // updates in the list remain in place.
            if (validationError.Type == ValidationErrorTypes.NotUnique)
            {
              // The error's ItemId is matched against ToolID, and the first matching update is
              // corrected.
              var problemToolUpdate = toolUpdates.FirstOrDefault(ltu => ltu.ToolID == validationError.ItemId);
              if (problemToolUpdate != null)
              {
                string field;
                switch (validationError.Field)
                {
                  case FieldTypes.Tag:
                    problemToolUpdate.Tool.Tag = null;
                    field = GUIStrings.Tag;
                    break;
                  case FieldTypes.ColorIdTag:
                    problemToolUpdate.Tool.ColorTag = null;
                    field = GUIStrings.ColorIdTag;
                    break;
                  case FieldTypes.CustomerId:
                    problemToolUpdate.Tool.CustomerID = null;
                    field = GUIStrings.CustomerId;
                    break;
                  // Only the tag, color tag and customer id fields can be cleared. Any other
                  // NotUnique field ends the sync.
                  default:
                    Log.Write(Log.Type.ERROR, "Unexpected field identified as NotUnique");
                    throw new ToolControlException(new ConditionInfo(
                      ConditionCodes.VALIDATION, ConditionLocations.InventorySyncExecuteDeviceTool_NoTagPocket,
                      validationError.Field.ToString()));
                }
                wcfInventoryConflicts.Add(ToolSyncLogBuilder.InfoClearedDueToConflict(
                  conflictDateTime, problemToolUpdate.Tool.DeviceLocationID, problemToolUpdate.Tool.HomeLocationID,
                  problemToolUpdate.Tool.PocketID.HasValue, problemToolUpdate.ToolID, validationError.UniqueOwnerId, field, validationError.ViolationValue));

                // The comparison with true treats a null ToolStatuses the same as one without the
                // status, so the status is added at most once per tool.
                if (problemToolUpdate.ToolStatuses?.Any(s => s.StatusID == StatusIds.REQUIRE_INVENTORY_CHECK && s.ToolID == problemToolUpdate.ToolID) != true)
                {
                  // The array is copied into a list so that a status can be appended, and the
                  // result is assigned back as a new array.
                  var toolStatuses = problemToolUpdate.ToolStatuses?.ToList() ?? new List<WcfToolStatus>();
                  toolStatuses.Add(new WcfToolStatus
                  {
                    StatusID = StatusIds.REQUIRE_INVENTORY_CHECK,
                    DateApplied = conflictDateTime,
                    EmployeeID = null,
                    ToolID = problemToolUpdate.ToolID,
                    Info = null
                  });
                  problemToolUpdate.ToolStatuses = toolStatuses.ToArray();
                  wcfInventoryConflicts.Add(ToolStatusLogBuilder.Added(null, null,
                    problemToolUpdate.ToolID, problemToolUpdate.Tool.HomeLocationID, null,
                    StatusIds.REQUIRE_INVENTORY_CHECK, new EventLogInfo
                    {
                      DeviceLocationId = problemToolUpdate.Tool.DeviceLocationID
                    }, conflictDateTime));
                }
              }
              else
              {
                Log.Write(Log.Type.ERROR, "Could not find toolID to correct validation error");
                throw new ToolControlException(new ConditionInfo(
                  ConditionCodes.VALIDATION, ConditionLocations.InventorySyncExecuteDeviceTool_NoToolFound,
                  validationError.ItemId.ToString()));
              }
            }
            else
            {
              throw new ToolControlValidationException(faultEx.Detail.Condition.Location,
                faultEx.Detail.ValidationErrors.ToList());
            }
          }

          // Exactly one retry is made with the corrected updates. A second fault is not corrected
          // further.
          Log.Write("Retrying inventory sync");
          try
          {
            syncResults = service.UpdateTools(toolUpdates);
          }
          catch (FaultException<CustomFault> faultEx2)
          {
            throw new ToolControlException(faultEx2.Detail.Condition);
          }
        }
        else
        {
          throw new ToolControlException(faultEx.Detail.Condition);
        }
      }
      catch (CommunicationObjectFaultedException ex)
      {
        Log.Write(Log.Type.ERROR, ex.Message);
        throw;
      }
      catch (CommunicationObjectAbortedException abortEx)
      {
        Log.Write(Log.Type.ERROR, abortEx.Message);
        throw;
      }
      catch (Exception e)
      {
        Log.Write(e);
        throw;
      }

      return (hadToHandleConflict, wcfInventoryConflicts);
    }
  }
}
