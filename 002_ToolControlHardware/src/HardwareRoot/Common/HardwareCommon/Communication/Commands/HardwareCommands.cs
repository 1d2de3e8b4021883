namespace ToolControlHardware.Communication.Commands
{
    /// <summary>
    /// Values are the command codes peers exchange, so renumbering breaks compatibility. Several
    /// names share one value, so a switch may use only one of them per value, and ToString on a
    /// shared value may return any of its names.
    /// </summary>
    public enum HardwareCommands : int
    {
        Reserved = 0,
        DrawerROIData = 1,
        SetSystemMode = 2,
        TrainDrawerROIs = 3,
        DefineROI = 4,
        BoxStatus = 5,
        LockBox = 6,
        SetCameraPowerState = 7,
        CameraHealth = 8,
        LockBoardHealth = 9,
        BadDrawerScanFault = 10,
        CameraEcho = 11,
        TakeImage = 12,
        /// <summary>
        /// Obsolete with error set makes any use a compile error, while the number stays reserved
        /// so it is not reused.
        /// </summary>
        [System.Obsolete("Available on camera but not used", true)]
        DewarpData = 13,
        [System.Obsolete("Obsolete", true)]
        RCPData = 14,
        [System.Obsolete("Obsolete", true)]
        TakeCalibrationImage = 15,
        ArchiveImage = 16,
        SetSystemLEDs = 17,
        SendCalData = 18,
        BurnCameraWindowData = 19,
        SetCameraID = 20,
        SetSystemConfiguration = 21,
        SetCameraDrawerData = 22,
        SetCanvasOffsets = 23,
        /// <summary>
        /// 24 is unassigned.
        /// </summary>
        ArchiveImageTransferComplete = 25,
        SetAuditImageOptions = 26,
        SetCameraDebugOptions = 27,
        ToolHistogramBitmap = 28,
        SetOperationalOptions = 29,

        // PCToLock message pairs
        [System.Obsolete("Replaced with ReportDewarpTableAverages", true)]
        ReportDewarpTable = 30,
        ReportCalibrationData = 31,
        // CMD_ARCHIVE_JPEG_ID
        ArchiveJPEG = 32,
        SetSerialNumber = 33,
        //Set system to sleep mode
        CameraShutdown = 34,
        HardwareTest = 35,
        SetCutInValues = 36,
        RequestBatteryControlStatus = 37,
        BatteryControlStatusResponse = 38,
        ReadChargerRegister = 39,
        [System.Obsolete("in camera code, but doesn't look like it works", true)]
        ReacquireDotLocation = 40,
        /// <summary>
        /// 41 is unassigned.
        /// </summary>
        SetPowerState = 42,
        FrontButtonPress = 43,
        BatteryEjectMode = 44,
        RequestLockStatus = 45,
        SetLockSwitchCount = 46,
        DoorStatus = 47,
        RelayState = 48,
        [System.Obsolete("never used", true)]
        SetTagParameters = 49,
        ReportTagData = 50, //CMD_REPORT_TAG_DATA
        ReportErrorState = 51, //CMD_REPORT_ERROR_STATE
        ReportDewarpTableAverages = 52,
        SendDewarpTableAverages = 53,

        // camera to PC messages
        GetCameraStitchDebugInfo = 54,

        //Bootloader
        GetBootStatus = 0x59,
        FlashErase = 0x5A,
        FlashProgram = 0x5B,
        BootLoaderExecute = 0x5C,
        SelfUpdate = 0x5D,
        [System.Obsolete("obsolete", true)]
        SendImage = 0x0104,       // 260

        // Lock Board to Pi messages
        ReportBootStatus = 0x8059,
        FlashEraseResponse = 0x805A,
        FlashProgramResponse = 0x805B,
        BootLoaderExecuteResponse = 0x805C,

        /// this are 'special' Commands for special handling of the automated indexer
        AutoCribCmd = 0xDEAD,   // 57005
        PortalControlSendRequest = 0xDEAE,   // 57006
        PortalControlSend = 0xDEAF,   // 57007
        PortalControlRead = 0xDEB0,   // 57008
        PortalControlAck = 0xDEB1,   // 57009
        TorqCheckSend = 0xDEB2,   // 57010
        TorqCheckRead = 0xDEB3,   // 57011

        //Status bytes for error checking.
        ResponseCmd = 0xFFFE,

        // names the PC side uses for the same commands
        NULL_COMMAND = Reserved,
        SYSTEM_MODE = SetSystemMode,
        BoxStatusChange = BoxStatus,
        boxStatus = BoxStatus,
        LOCKING_RELAY_CONTROL = LockBox,
        BadDrawerScanReport = BadDrawerScanFault,
        BadDrawerScan = BadDrawerScanFault,
        LED_STATUS = SetSystemLEDs,
        GetBatteryControlStatus = RequestBatteryControlStatus,
        SHUTDOWN = SetPowerState,
        DoorStatusChanged = FrontButtonPress,
        FrontButtonPressed = FrontButtonPress,
        BATTERY_EJECT_ENABLE = BatteryEjectMode,
        LOCKING_RELAY_MANUAL_CONTROL = RequestLockStatus,
        LOCKING_RELAY_SET_DELAYS = SetLockSwitchCount,
        DoorStatusRequest = DoorStatus,
        DoorLockStatusRequest = DoorStatus,
        doorStatus = DoorStatus,
        BOOT_GET_STATUS = GetBootStatus,
        BOOT_ERASE_FLASH = FlashErase,
        BOOT_PROGRAM_LINE = FlashProgram,
        BOOT_EXECUTE_APP = BootLoaderExecute,
        RESET_ARM = BootLoaderExecute,
        BOOT_STATUS_REPORT = ReportBootStatus,
        BOOT_ERASE_FLASH_RESPONSE = FlashEraseResponse,
        BOOT_PROGRAM_LINE_RESPONSE = FlashProgramResponse,
        GENERAL_MESSAGE = ResponseCmd,
        AckResponse = ResponseCmd,
        UnlockDoorResult = ResponseCmd,
        DeviceResponse = ResponseCmd,
        ackPayload = ResponseCmd,

        // PC side messages of other boards
        DrawerSpeedReport = 55,
        OpenDoorUnsolicitedMessage = DrawerSpeedReport,
        /// <summary>
        /// 0x60 to 0x64 are 96 to 100.
        /// </summary>
        BootAppPacket0 = 0x60,
        BootUnsolicitedMessage1 = 0x61,
        BootVersionResponse = 0x62,
        BootUnsolicitedMessage2 = 0x63,
        BootRequestVersion = 0x64,
        RotaryControlResponse = 0xDEB4,
    }

    /// <summary>
    /// LockBoard is 0 here but 1 in PeripheralIds, so the two board numberings cannot be cast into
    /// each other.
    /// </summary>
    public enum HardwareResponseBoardIds : int
    {
        LockBoard = 0x00,
        PC_Motherboard = 0x01,
        Camera01 = 0x02,
        Camera02 = 0x03,
        Camera03 = 0x04,
        Camera04 = 0x05,
        Camera05 = 0x06,
        Camera06 = 0x07,
        BatteryControlBoard = 0x20,
        CameraBootloader = 0xF0,
    }

    //See common errors for more complete list
    public enum HardwareResponseCodes : int
    {
        Success = 0,
        BadParameter = 9,
        TooShort = 16,
        WrongHeader = 17,
        WrongSize = 18,
        BadChecksum = 19,
        BadCommand = 20,
        BadData = 21,
        FlashError = 22,
        CameraObstructed = 23,
        VelocityError = 24,
        CameraFault = 25,
        LightingError = 26,
        LockFailure = 27,
        // obsolete
        [System.Obsolete()]
        LockOverride = 28,
        IllegalContext = 29,
        NonBootMode = 30,
        StateChangeFailure = 31,
        Busy = 32,
        LockBoardTimeout = 33,
        // Lock failed due to operator pushing the button
        [System.Obsolete()]
        LockReleased = 34,
        UnlockFailed = 35,
        CommFailure = 36,
        //Asynchronous events
        BoxUnlocked = 37,
        BoxLocked = 38,
        NotSupported = 39,
        CameraSleepFailed = 40,
        CameraWakeFailed = 41,
        SwitchSleepFailed = 42,
        SwitchWakeFailed = 43,


        HandlerCreateFailed = 44,
        InvalidVersion = 45,
        InvalidFlashKey = 46,
        OutsideValidBounds = 47,

        Unhandled = 255,

        // names used elsewhere for the same codes
        NoError = Success,
        COMMAND_SUCCESS = Success,
        /// <summary>
        /// COMMAND_FAILED is 25 (CameraFault) and INCORRECT_MODE_FOR_REQUEST is 27 (LockFailure).
        /// </summary>
        COMMAND_FAILED = CameraFault,
        INCORRECT_MODE_FOR_REQUEST = LockFailure,
        LockFailed = LockFailure,
    }

    public static class SetCameraPowerStateDataFields
    {
        /// <summary>
        /// Given in place of a single camera number to address every camera.
        /// </summary>
        public const int APPLY_TO_ALL_CAMERAS = 255;
        /// <summary>
        /// Modes start at 1, so 0 is not a valid mode.
        /// </summary>
        public enum SetCameraPowerStateMode : int
        {
            Sleep = 1,
            On = 2,
            Off = 3
        }
    }
    /// <summary>
    /// see nxtServer.hpp SMBusCommError_t
    /// </summary>
    public enum SMBusCommErrorCodes : int
    {
        Reserved = 0,
        Charger1 = 1,
        Charger2 = 2,
        Charger3 = 3,
        ChargerUPS = 4,
        /// <summary>
        /// Battery codes start at 17 (0x11), leaving 5 to 16 unused.
        /// </summary>
        Battery1 = 17,
        Battery2 = 18,
        Battery3 = 19,
        Battery4 = 20,
        Battery5 = 21,
        Battery6 = 22,
        BatteryUPS01 = 23,
        BatteryUPS02 = 24,
    }



    // see nxtModBattSys.hpp for originals we copied
    public enum ReportErrorStateErrors : int
    {
        Reserved = 0,
        LockFailure = 1,
        UnlockFailure = 2,
        SpontaneousUnlock = 3,
        SpontaneousLock = 4,
        CameraUnresponsive = 5,
        SMBusCommError = 6,
        BootUp = 7,
        VoltageTooLow = 8,
        BadDrawerScan = 9,
        BootPollingLimitExceeded = 10,
        BadState = 11,
        DebugNeeded = 12,

        // names used elsewhere for the same errors
        LockSpontaneousChangeToUnlock = SpontaneousUnlock,
        LockSpontaneousChangeToLock = SpontaneousLock,
        LockState = SpontaneousUnlock,
        ReverseLockState = SpontaneousLock,
    }

    /// <summary>
    /// This enumeration identifies all of the checkout and monitor indices
    /// for identifying peripheral cards in the system.  Note: Indices start as
    /// 1 for specific reasons.
    /// </summary>
    public enum PeripheralIds : int 
    {
        /// <summary>
        /// Groups are split by the upper digit in hex: cameras 0x11 to 0x16, batteries 0x21 to
        /// 0x28, PC 0x30.
        /// </summary>
        LockBoard = 1,
        Camera01 = 17,
        Camera02 = 18,
        Camera03 = 19,
        Camera04 = 20,
        Camera05 = 21,
        Camera06 = 22,
        BatteryControlBoard = 32,
        Battery01 = 33,
        Battery02 = 34,
        Battery03 = 35,
        Battery04 = 36,
        Battery05 = 37,
        Battery06 = 38,
        BatteryUPS01 = 39,
        BatteryUPS02 = 40,
        PC_Motherboard = 48,
    }

    /// <remarks>
    /// These commands correspond to i2c bus commands common to SMBus spec V3.0.
    /// that can be read on all peripherals.  For White Box this included temps
    /// for Battery and Battery control boards.  For Gold Box, battery temperature
    /// can only be read from Battery Control Boards (BCB).
    /// </remarks>
    public enum PeripheralHealthCodes : int
    {
        Reserved = 0,
        FirmwareVersion = 1,
        SystemClockRegister = 2,

        Temperature = 0x18,
        ChargeLevel = 0x19,
        ChargeCapacity = 0x1A,
        StatusLow = 0x20,
        StatusHigh = 0x21,
        SafetyStatus = 0x22,

        ChargingStatus = 0x23,

        HardwareVersion = 0x40,
        ManufactureDate = 0x41,
        SerialNumber = 0x42,
    }
    /// <summary>
    /// New PC system modes as of 08-May-2020, supported by boards10q-1, but in a by-request-only
    /// manner
    /// </summary>
    /// <remarks>
    /// Changed CMD_SET_SYSTEM_MODE from 0x0B to 0x02
    /// </remarks>
    public enum SystemModes : int
    {
        /// <summary>
        /// CMD_SET_SYSTEM_MODE data values.
        /// Setting the system mode is a multi-step process.  First, the PC
        /// sends a command to the Lock board setting the mode.  This will
        /// send additional commands to the camera boards setting their modes,
        /// then the Lock board will respond with a status byte indicating status.
        /// The PC is expected not to send any more commands until told the process
        /// is done.
        /// This is the standard operational mode.  This is the mode the
        /// box will boot into when it starts up.
        /// </summary>
        /// <remarks>The locked modes prevent drawer changes if possible.</remarks>
        Production,
        /// <summary>
        /// This allows drawers to be manually opened manually for maintenance
        /// of the machine.
        /// </summary>
        MaintenanceUnlocked,
        /// <summary>
        /// Unlocks a single drawer, keeps others locked
        /// </summary>
        /// <remarks>
        /// Existing behavior if MaintenanceUnlocked is requested, except connected boards
        /// are left in the locked state.
        /// </remarks>
        MaintenanceLocked,
        /// <summary>
        /// Values are implicit: Production 0, MaintenanceUnlocked 1, MaintenanceLocked 2, Suspend
        /// 3, Sleep 4, Powerdown 5. Inserting a member shifts every later value.
        /// </summary>
        Suspend,
        Sleep,
        Powerdown,

        // names the PC side uses for the same modes
        Lock = Production,
        Unlock = MaintenanceUnlocked,
    }
}
