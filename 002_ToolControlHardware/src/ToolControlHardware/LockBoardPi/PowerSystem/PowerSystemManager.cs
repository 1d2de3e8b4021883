/*
 * Runs the power hardware: one UPS charger and three external chargers behind a four-channel SMBus
 * switch, with two battery slots per charger. Connect creates the switch, a single charger driver
 * and a single battery driver, then wraps them in managers whose lambdas route the switch and
 * battery channel before each access. A health update runs under one lock and is started by the
 * timer, the SMBus interrupt, HealthPollingKick and eject mode changes. Each update reads and
 * displays all healths, adjusts external charger power, reports to the PC while a send callback is
 * set, and restarts the timer. The constructor must run before Connect; until Connect finishes the
 * manager fields are null and updates fail or show not-initialized text.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using ToolControlHardware.LockBoardPi.BoardHardware;
using ToolControlHardware.Batteries;
using Common;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class PowerSystemManager
    {
        /// <summary>
        /// Changes the eject mode flag read by UpdateChargeController and runs a health update at
        /// once, so charger power follows the new mode without waiting for the next timer tick.
        /// </summary>
        public void UpdateBatteryEjectMode(bool activate)
        {
            DisplayLogHelper.Add(LOG_PREFIX, $"BATTERY EJECT MODE {nameof(activate)}={activate}", "-");
            mBatteryEjectMode = activate;
            // Exceptions escaping the immediate update are logged here and then rethrown to the
            // caller.
            try
            {
                HealthPollingKick();
            }
            catch (Exception ex)
            {
                DisplayLogHelper.Add(LOG_PREFIX, ex.Message, "-");
                throw;
            }
        }

        #region Status
        //-----------------------------------------------------------------------------------
        private bool UpdateChargeController()
        {
            // Inputs are the UPS power-good state, the first UPS battery, each external charger's
            // power-good state, the six external batteries, the UPS AC state and the eject mode
            // flag.
            var disables = ProcessBatteryStatus.DetermineExternalChargerDisables(
                ChargerUPS.PowerNotGood,
                BatteriesUPS[0],
                ChargersExternal.Select(c => c.PowerNotGood).ToArray(),
                BatteriesExternal.Cast<IBattery>().ToList(),
                ChargerUPS.AC_Present,
                mBatteryEjectMode);

            bool isChange = false;
            // Charger numbering in disables is 1-based: ChargersExternal[0] is compared with
            // IsChargerDisabled(1), and so on up to charger 3.
            for (int i = 0; i < ChargersExternal.Length; i++)
            {
                var charger = ChargersExternal[i];
                // Power is toggled only when the current state differs from the wanted one, so
                // unchanged chargers get no hardware write.
                if (charger.ChargerPoweredOff != disables.IsChargerDisabled(i + 1))
                {
                    charger.ChargerPoweredOff = !charger.ChargerPoweredOff;
                    isChange = true;
                }
            }
            // Charging inhibit is cleared on the UPS and all external chargers on every run, so
            // only power-off is used to stop an external charger.
            ChargerUPS.ChargingInhibit = false;
            foreach (var charger in ChargersExternal)
            {
                charger.ChargingInhibit = false;
            }
            // True makes the polling handler read all healths again so the display and report show
            // the new power states.
            return isChange;
        }

        #endregion
        //-----------------------------------------------------------------------------------
        private readonly object mLockObject = new object();

        //-----------------------------------------------------------------------------------
        public PowerSystemManager(
            Action<string> updateDisplay,
            Action<Action<bool>> addSmbInterruptCallback,
            Func<bool> isHealthUpdatePending)
        {
            // InitHealth runs first because it sets the display callback and creates the timer
            // that the health update uses.
            InitHealth(updateDisplay);
            // Registers OnSmbInterrupt with the owner's interrupt source so hardware interrupts
            // can start a health update.
            addSmbInterruptCallback(OnSmbInterrupt);
            this.mIsHealthUpdatePending = isHealthUpdatePending;
        }

        //-----------------------------------------------------------------------------------
        public void Dispose()
        {
            // Polling is stopped and the timer released before the drivers that the health update
            // reads are disposed.
            DisposeHealth();
            if (mBattery != null)
            {
                mBattery.Dispose();
                mBattery = null;
            }
            if (mCharger != null)
            {
                mCharger.Dispose();
                mCharger = null;
            }
            if (mSmbusSwitch != null)
            {
                mSmbusSwitch.Dispose();
                mSmbusSwitch = null;
            }
        }

        //-----------------------------------------------------------------------------------
        public async Task Connect(Action<bool> smbusSwitchResetPinAction)
        {
            // Names the stage in progress so a failure message tells which part of the bring-up
            // failed.
            var currentTask = string.Empty;
            try
            {
                currentTask = "SMBUS SWITCH";
                // The reset pin action is handed to the switch, which uses it for its reset
                // sequence.
                mSmbusSwitch = new TCA9544((byte)I2C_Addresses.SmbusSwitch, smbusSwitchResetPinAction);
                await mSmbusSwitch.Connect();

                currentTask = "CHARGERS";
                mCharger = new LTC1760();
                await mCharger.Connect();

                // The UPS charger sits on switch channel 0 and the external chargers on channels 1
                // to 3; all four share mCharger and differ only in which channel their lambda
                // selects.
                ChargerUPS = new LTC1760_Manager(mCharger, () => { mSmbusSwitch.Switch(0); }, "ChargerUPS");

                // Index k in this array is charger k+1 on switch channel k+1; the battery lambdas,
                // DoForAll and the flag building in ReportHealths all rely on this order.
                ChargersExternal = new LTC1760_Manager[] {
                    new LTC1760_Manager(mCharger, () => { mSmbusSwitch.Switch(1); }, "Charger01"),
                    new LTC1760_Manager(mCharger, () => { mSmbusSwitch.Switch(2); }, "Charger02"),
                    new LTC1760_Manager(mCharger, () => { mSmbusSwitch.Switch(3); }, "Charger03")
                };

                currentTask = "BATTERIES";
                mBattery = new ATC_Batt_2_04850A((byte)I2C_Addresses.Battery);
                await mBattery.Connect();

                // The lambdas read the ChargerUPS and ChargersExternal fields when they run, so
                // the charger managers must exist before any battery is accessed.
                BatteriesUPS = new ATC_Batt_Manager[] {
                    new ATC_Batt_Manager(mBattery, () => { ChargerUPS.SelectBatteryChannel(1); }, PeripheralIds.BatteryUPS01),
                    new ATC_Batt_Manager(mBattery, () => { ChargerUPS.SelectBatteryChannel(2); }, PeripheralIds.BatteryUPS02)
                };

                // Entries 2k and 2k+1 belong to ChargersExternal[k] slots 1 and 2; BatteryRead and
                // the Skip/Take groups in DoForAll depend on this pairing.
                BatteriesExternal = new ATC_Batt_Manager[] {
                    new ATC_Batt_Manager(mBattery, () => { ChargersExternal[0].SelectBatteryChannel(1); }, PeripheralIds.Battery01),
                    new ATC_Batt_Manager(mBattery, () => { ChargersExternal[0].SelectBatteryChannel(2); }, PeripheralIds.Battery02),
                    new ATC_Batt_Manager(mBattery, () => { ChargersExternal[1].SelectBatteryChannel(1); }, PeripheralIds.Battery03),
                    new ATC_Batt_Manager(mBattery, () => { ChargersExternal[1].SelectBatteryChannel(2); }, PeripheralIds.Battery04),
                    new ATC_Batt_Manager(mBattery, () => { ChargersExternal[2].SelectBatteryChannel(1); }, PeripheralIds.Battery05),
                    new ATC_Batt_Manager(mBattery, () => { ChargersExternal[2].SelectBatteryChannel(2); }, PeripheralIds.Battery06)
                };

                currentTask = "HEALTH POLLING";
                // The first update also starts the polling timer, which nothing else starts after
                // construction.
                HealthPollingKick();
            }
            catch (Exception ex)
            {
                // Only the message and stage are kept, for example "<message> (CHARGERS)"; the
                // original exception type and stack trace are not carried over.
                throw new Exception(ex.Message + " (" + currentTask + ")");
            }
        }

        #region SmbusSwitch
        //-----------------------------------------------------------------------------------
        private void OnSmbInterrupt(bool isActive)
        {
            // Only the active edge of the interrupt starts an update; the inactive edge is
            // ignored.
            if (isActive)
            {
                HealthPollingKick();
            }
        }
        #endregion
        #region Diagnostics
        //-----------------------------------------------------------------------------------
        public int ChargerRead(int chargerNum, byte command)
        {
            LTC1760_Manager chargerManager;
            // Charger 0 is the UPS charger and 1 to 3 are external chargers at index chargerNum-1;
            // any other number, for example 4, throws IndexOutOfRangeException.
            if (chargerNum == 0)
            {
                chargerManager = ChargerUPS;
            }
            else
            {
                chargerManager = ChargersExternal[chargerNum - 1];
            }
            // Taking the health lock keeps this diagnostic read from running between the channel
            // selections of a health update.
            lock (mLockObject)
            {
                return chargerManager.ReadWord(command);
            }
        }

        //-----------------------------------------------------------------------------------

        public int BatteryRead(int chargerNum, int batterySlot, byte command)
        {
            ATC_Batt_Manager batteryManager;
            if (chargerNum == 0)
            {
                // batterySlot is 1-based, so slots 1 and 2 map to indexes 0 and 1.
                batteryManager = BatteriesUPS[batterySlot - 1];
            }
            else
            {
                // Example: charger 3, slot 2 gives (2*2)+2-1 = 5, the sixth external battery.
                var slot = ((chargerNum - 1) * 2) + batterySlot - 1;
                batteryManager = BatteriesExternal[slot];
            }
            lock (mLockObject)
            {
                return batteryManager.ReadWord(command);
            }
        }
        #endregion
        #region Health
        //-----------------------------------------------------------------------------------
        private void InitHealth(Action<string> updateDisplay)
        {
            mUpdateDisplay = updateDisplay;
            mUpdateDisplay("POWER SYSTEM - INITIALIZING...");
            // The timer is created but not started here; the first health update starts it at the
            // end of its run.
            mHealthPollingTimer = new Timer
            {
                Interval = HEALTH_POLLING_INTERVAL_DEFAULT
            };
            mHealthPollingTimer.Elapsed += OnHealthPollingTimer_Elapsed;
        }
        /// <summary>
        /// Runs the handler synchronously on the calling thread with null arguments; it waits for
        /// the lock, and the restart at its end makes the next tick count from now.
        /// </summary>
        public void HealthPollingKick() => OnHealthPollingTimer_Elapsed(null, null);
        //-----------------------------------------------------------------------------------
        private void DisposeHealth()
        {
            if (mHealthPollingTimer != null)
            {
                mHealthPollingTimer.Stop();
                mHealthPollingTimer.Elapsed -= OnHealthPollingTimer_Elapsed;
                mHealthPollingTimer.Dispose();
                mHealthPollingTimer = null;
            }
        }
        //-----------------------------------------------------------------------------------
        public void HealthSendUpdatesStart(Action<HardwareCommands, byte[]> sendCommand)
        {
            // Setting the sender turns on ReportHealths, and the immediate update gives the PC a
            // full report at once.
            mSendCommand = sendCommand;
            HealthPollingKick();
            DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(HealthSendUpdatesStart)}", "-");
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        ///     This timer initiates another health update.
        ///     It should trigger every few seconds.
        ///     The health update then reports to the PC.
        ///     The handler is wrapped in a lock to enable multi-threading
        ///     since PC commands and interrupts will also kick an update,
        ///     but will call with a different thread.
        /// </summary>
        private void OnHealthPollingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (mLockObject)
            {
                // Stopping first keeps a tick from queuing up while the slow bus work runs; the
                // interval counts again only from the restart at the end.
                mHealthPollingTimer.Stop();
                try
                {
                    // Any exception inside this try is only logged, so the timer is still
                    // restarted after a failed update.
                    UpdateAndDisplayHealths();
                    if (UpdateChargeController())
                    {
                        // If health changed because of the ChargeController update, ...update again
                        UpdateAndDisplayHealths();
                    }
                    ReportHealths();
                }
                catch (Exception ex)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, "Health Update Failed: " + ex.Message, "-");
                }
                // When the owner still reports a pending update, the next poll comes after 500 ms
                // instead of 15 s.
                if (mIsHealthUpdatePending())
                {
                    mHealthPollingTimer.Interval = 500; // This makes the status update much quicker. Way less than 15 sec below.
                    DisplayLogHelper.Add(LOG_PREFIX, "Health update still pending after refresh. Rerun in 500ms.", "-");
                }
                else
                {
                    mHealthPollingTimer.Interval = HEALTH_POLLING_INTERVAL_DEFAULT;
                }
                // Start restarts the timer so the chosen interval is measured from the end of this
                // update.
                mHealthPollingTimer.Start();
            }
        }

        //-----------------------------------------------------------------------------------
        public void HealthSendUpdatesStop()
        {
            // Only PC reporting stops; polling and the display updates continue.
            mSendCommand = null;
            DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(HealthSendUpdatesStop)}", "-");
        }

        //-----------------------------------------------------------------------------------------------------
        //  Update the status on the display
        //  Since this is called from a timer handler, the exceptions cannot be caught in the upper stack.
        //      Avoid all exceptions in this routine.
        private void UpdateAndDisplayHealths()
        {
            var display = new StringBuilder();
            // The header line carries the update time and the firmware version in hexadecimal.
            display.AppendLine($"POWER SYSTEM UPDATED: {System.DateTime.Now:MM/dd/yyyy hh:mm:ss.fff tt} {FirmwareConsts.LockBoardPiVersion:X}");
            display.AppendLine();
            // Each charger is refreshed before its batteries, since the presence check for every
            // slot is read from that charger.
            display.Append(DoForAll(
                (charger) =>
                {
                    charger.UpdateHealth();
                    return charger.LogInfo();
                },
                (isPresent, battery) =>
                {
                    if (isPresent)
                    {
                        battery.UpdateHealth();
                        return $"   {battery.Health.LogInfo()}";
                    }
                    else
                    {
                        // Clearing the health of an absent battery keeps its earlier readings from
                        // remaining after removal.
                        battery.Health.Clear();
                        return $"   {battery.Peripheral}: NOT PRESENT";
                    }
                }));
            mUpdateDisplay(display.ToString());
        }

        //-----------------------------------------------------------------------------------
        private void ReportHealths()
        {
            // Without a sender nothing is reported, even though the healths were just refreshed.
            if (mSendCommand == null)
            {
                return;
            }
            // A null charger action is skipped inside DoForOne and the returned strings are
            // discarded, so this pass only sends each present battery's health.
            DoForAll(
                null,
                (isPresent, battery) =>
                {
                    if (isPresent)
                    {
                        battery.SendToPC(mSendCommand);
                    }
                    return null;
                });

            // Sixteen conditions for the eight slots, presence and powered-by-battery for each,
            // are ORed as ints and cast back to the low flag type.
            var lowFlags =
                (BatteryControlStatusFlags.BatteryControlStatusLowFlags)
                ((ChargersExternal[0].IsBatteryPresent(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger01Slot1Present : 0) |
                 (ChargersExternal[0].IsBatteryPresent(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger01Slot2Present : 0) |

                 (ChargersExternal[1].IsBatteryPresent(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger02Slot1Present : 0) |
                 (ChargersExternal[1].IsBatteryPresent(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger02Slot2Present : 0) |

                 (ChargersExternal[2].IsBatteryPresent(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger03Slot1Present : 0) |
                 (ChargersExternal[2].IsBatteryPresent(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger03Slot2Present : 0) |

                 (ChargerUPS.IsBatteryPresent(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger_UPS_Slot1Present : 0) |
                 (ChargerUPS.IsBatteryPresent(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger_UPS_Slot2Present : 0) |

                 (ChargersExternal[0].IsPoweredByBattery(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger01Slot1PoweredByBattery : 0) |
                 (ChargersExternal[0].IsPoweredByBattery(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger01Slot2PoweredByBattery : 0) |

                 (ChargersExternal[1].IsPoweredByBattery(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger02Slot1PoweredByBattery : 0) |
                 (ChargersExternal[1].IsPoweredByBattery(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger02Slot2PoweredByBattery : 0) |

                 (ChargersExternal[2].IsPoweredByBattery(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger03Slot1PoweredByBattery : 0) |
                 (ChargersExternal[2].IsPoweredByBattery(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger03Slot2PoweredByBattery : 0) |

                 (ChargerUPS.IsPoweredByBattery(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger_UPS_Slot1PoweredByBattery : 0) |
                 (ChargerUPS.IsPoweredByBattery(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusLowFlags.Charger_UPS_Slot2PoweredByBattery : 0)
                );
            // Charger_UPS_PowerDown follows PowerNotGood, while an external charger's fault flag
            // is set only when power is not good and the charger was not powered off here; for
            // example charger 2 not good and not powered off sets Charger02_PowerDownDueToFault.
            var highFlags =
            (BatteryControlStatusFlags.BatteryControlStatusHighFlags)
            ((ChargersExternal[0].IsBatteryCharging(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger01Slot1Charging : 0) |
             (ChargersExternal[0].IsBatteryCharging(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger01Slot2Charging : 0) |

             (ChargersExternal[1].IsBatteryCharging(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger02Slot1Charging : 0) |
             (ChargersExternal[1].IsBatteryCharging(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger02Slot2Charging : 0) |

             (ChargersExternal[2].IsBatteryCharging(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger03Slot1Charging : 0) |
             (ChargersExternal[2].IsBatteryCharging(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger03Slot2Charging : 0) |

             (ChargerUPS.IsBatteryCharging(1) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger_UPS_Slot1Charging : 0) |
             (ChargerUPS.IsBatteryCharging(2) ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger_UPS_Slot2Charging : 0) |

             (ChargerUPS.AC_Present ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.UPS_HasAC : 0) |

             (ChargersExternal[0].ChargerPoweredOff ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger01_PowerDown : 0) |
             (ChargersExternal[1].ChargerPoweredOff ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger02_PowerDown : 0) |
             (ChargersExternal[2].ChargerPoweredOff ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger03_PowerDown : 0) |

             (ChargerUPS.PowerNotGood ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger_UPS_PowerDown : 0) |
             (ChargersExternal[0].PowerNotGood && !ChargersExternal[0].ChargerPoweredOff ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger01_PowerDownDueToFault : 0) |
             (ChargersExternal[1].PowerNotGood && !ChargersExternal[1].ChargerPoweredOff ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger02_PowerDownDueToFault : 0) |
             (ChargersExternal[2].PowerNotGood && !ChargersExternal[2].ChargerPoweredOff ? (int)BatteryControlStatusFlags.BatteryControlStatusHighFlags.Charger03_PowerDownDueToFault : 0));

            // Payload of seven bytes: board id, StatusLow tag, two bytes of low flags, StatusHigh
            // tag, two bytes of high flags.
            mSendCommand?.Invoke(HardwareCommands.BatteryControlStatusResponse,
                                new byte[]
                                {
                                    (byte)PeripheralIds.BatteryControlBoard,
                                    (byte)PeripheralHealthCodes.StatusLow,
                                    ExtensionMethods.GetByte((int)lowFlags, 0),
                                    ExtensionMethods.GetByte((int)lowFlags, 1),
                                    (byte)PeripheralHealthCodes.StatusHigh,
                                    ExtensionMethods.GetByte((int)highFlags, 0),
                                    ExtensionMethods.GetByte((int)highFlags, 1)
                                });
        }

        #endregion
        #region DoForAll
        //-----------------------------------------------------------------------------------
        private string DoForAll(Func<LTC1760_Manager, string> chargerAction, Func<bool, ATC_Batt_Manager, string> batteryAction)
        {
            // Groups are processed in the order UPS, then external chargers 1, 2 and 3, each
            // group's text ending in a new line.
            var actionResults = new StringBuilder();
            actionResults.AppendLine(DoForOne(
                ChargerUPS,
                BatteriesUPS,
                chargerAction,
                batteryAction
            ));
            // The ?. operators give null while the arrays are not created, which DoForOne turns
            // into a not-initialized line instead of an exception.
            actionResults.AppendLine(DoForOne(
                ChargersExternal?[0],
                BatteriesExternal?.Skip(0).Take(2).ToArray(),
                chargerAction,
                batteryAction
            ));
            actionResults.AppendLine(DoForOne(
                ChargersExternal?[1],
                BatteriesExternal?.Skip(2).Take(2).ToArray(),
                chargerAction,
                batteryAction
            ));
            actionResults.AppendLine(DoForOne(
                ChargersExternal?[2],
                BatteriesExternal?.Skip(4).Take(2).ToArray(),
                chargerAction,
                batteryAction
            ));

            return actionResults.ToString();
        }

        //-----------------------------------------------------------------------------------
        private string DoForOne(
            LTC1760_Manager charger,
            ATC_Batt_Manager[] batteries,
            Func<LTC1760_Manager, string> chargerAction,
            Func<bool, ATC_Batt_Manager, string> batteryAction)
        {
            // Checked before the batteries, so before Connect every group reports "CHARGER NOT
            // INITIALIZED".
            if (charger == null)
            {
                return "CHARGER NOT INITIALIZED";
            }

            if (batteries == null ||
                batteries.Count() == 0 ||
                batteries.Any(b => b == null))
            {
                return "BATTERIES NOT INITIALIZED";
            }

            var actionResults = new StringBuilder();
            // An exception stops the remaining slots of this group only; its message goes into the
            // text and the other groups still run.
            try
            {
                //  Route the charger everything is on to the battery channel
                actionResults.AppendLine(chargerAction?.Invoke(charger));
                for (int batteryIndex = 0; batteryIndex < batteries.Count(); batteryIndex++)
                {
                    // Charger slot numbers are 1-based, so battery index 0 is slot 1.
                    var isBatteryPresent = charger.IsBatteryPresent(batteryIndex + 1);
                    // A null action or a null result appends just an empty line.
                    actionResults.AppendLine(batteryAction?.Invoke(isBatteryPresent, batteries[batteryIndex]));
                }
            }
            catch (Exception ex)
            {
                actionResults.AppendLine(ex.Message);
            }
            return actionResults.ToString();
        }
        #endregion
        #region Data
        //-----------------------------------------------------------------------------------
        private bool mBatteryEjectMode = false;
        private const string LOG_PREFIX = "PWR";
        //-----------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------
        private TCA9544 mSmbusSwitch;
        /// <summary>
        /// One charger driver shared by all four charger managers; each access first switches the
        /// SMBus channel.
        /// </summary>
        private LTC1760 mCharger;
        /// <summary>
        /// One battery driver shared by all eight battery managers; each access first selects the
        /// charger's battery channel.
        /// </summary>
        private ATC_Batt_2_04850A mBattery;

        /// <summary>
        /// Three external chargers; index k is charger k+1 on switch channel k+1.
        /// </summary>
        private LTC1760_Manager[] ChargersExternal;
        /// <summary>
        /// UPS charger on switch channel 0, used for diagnostics as charger number 0.
        /// </summary>
        private LTC1760_Manager ChargerUPS;

        /// <summary>
        /// Six external batteries, two per external charger, in charger order.
        /// </summary>
        private ATC_Batt_Manager[] BatteriesExternal;
        /// <summary>
        /// The two UPS batteries; the first also feeds the charger disable decision.
        /// </summary>
        private ATC_Batt_Manager[] BatteriesUPS;

        #region Health
        //-----------------------------------------------------------------------------------
        private Func<bool> mIsHealthUpdatePending;
        private const int HEALTH_POLLING_INTERVAL_DEFAULT = 15 * 1000;   // 15 seconds
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
        /// takes the lock.
        /// </summary>
        private Timer mHealthPollingTimer;
        private Action<string> mUpdateDisplay;
        /// <summary>
        /// Null while PC updates are stopped; ReportHealths sends nothing then.
        /// </summary>
        private Action<HardwareCommands, byte[]> mSendCommand;
        #endregion
        #endregion
    }
}
