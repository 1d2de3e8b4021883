/*
 * Loads the LockerHub fixture setup from the device's preferences file, validates it, joins it
 * with the compartments read from the database and installs the result on the hardware as an
 * FxSetupDisplay. Start runs this load once and keeps a non-Good result in AdditionalConditions,
 * while its callback always gets Good. ReloadFromFile is static and can be called again on its
 * own. Its failures come back as a ConditionInfo, not an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub;

internal class InitializerFxSetup : IHardwareInitializerExpanded
{
    private readonly IDeviceInfo mDeviceInfo;
    private readonly ILockerHubMainHw mHw;

    public List<ConditionInfo> AdditionalConditions { get; } = new();

    public InitializerFxSetup(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
    {
        mDeviceInfo = deviceInfo;
        mHw = hw;
    }

    public event Action<string> StatusUpdated;

    public void Start(Action<ConditionInfo> callback)
    {
        var cond = ReloadFromFile(mDeviceInfo.Device.SerialNumber, mDeviceInfo, mHw);

        // Only a non-Good result is kept here; the callback below does not carry it.
        if (cond.Condition != ConditionCodes.Good)
            AdditionalConditions.Add(cond);

        callback?.Invoke(new ConditionInfo(ConditionCodes.Good, ConditionLocations.TestInitializerFxSetupA));
    }

    public static ConditionInfo ReloadFromFile(string deviceSerialNumber, IDeviceInfo deviceInfo, ILockerHubMainHw hardware)
    {
        try
        {
            ConditionInfo cond;

            Log.Write("Loading LockerHub Preferences from file");
            LockerHubPreferences prefs = null;

            // A null serial number skips loading and yields CorruptOrMissing.
            if (deviceSerialNumber != null)
            {
                prefs = LockerHubPreferences.LoadFromFile(deviceSerialNumber);
                Log.Write(prefs.LogInfo());

                var validationErrors = FxSetupInfo.Validate(prefs.FxConfig);

                if (validationErrors.Count > 0)
                {
                    Log.Write(Log.Type.Error, "Deserialized module items had validation error");
                    Log.Write(string.Join("\n", validationErrors.Select(ve => ve.LogInfo())));
                    // Clearing the module items keeps the invalid items out of the display built
                    // below, while FxConfig itself stays set.
                    prefs.FxConfig.ModuleItems = null;
                }

                if (prefs?.FxConfig != null)
                {
                    List<WcfCompartment> compartments;
                    // The connection is opened and disposed within this block; only the
                    // compartment list outlives it.
                    using (var conn = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                    {
                        conn.Open();
                        compartments = new WcfCompartmentGetter(conn).GetAll();
                    }
                    hardware.FxSetup = new FxSetupDisplay(prefs.FxConfig, compartments);
                }

                // Validation errors give DeserializeError even though the display is still built
                // from the remaining config.
                cond = validationErrors.Count > 0
                    ? new ConditionInfo(ConditionCodes.DeserializeError, ConditionLocations.LockerHubFxInit)
                    : new ConditionInfo(ConditionCodes.Good, ConditionLocations.LockerHubFxInit);
            }
            else
            {
                cond = new ConditionInfo(ConditionCodes.CorruptOrMissing, ConditionLocations.LockerHubFxInit);
            }

            return cond;
        }
        catch (ToolControlException tce)
        {
            Log.Write(tce);
            return tce.Condition;
        }
        catch (Exception ex)
        {
            Log.Write(ex);
            return new ConditionInfo(ConditionCodes.Error, ConditionLocations.LockerHubFxInit);
        }
    }
}
