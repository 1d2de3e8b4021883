namespace ToolControlSystem.LocalizedText {
    public partial class GUIStrings {
        
        public static string IssuedToolStatusLockOutAppliesToDevices {
            get {
                return ResourceManager.GetString("IssuedToolStatusLockOutAppliesToDevices", resourceCulture);
            }
        }
        
        public static string IssuedToolStatusLockoutForbiddenWarning {
            get {
                return ResourceManager.GetString("IssuedToolStatusLockoutForbiddenWarning", resourceCulture);
            }
        }
        
        public static string IssuedToolStatusLockoutIssueWarning {
            get {
                return ResourceManager.GetString("IssuedToolStatusLockoutIssueWarning", resourceCulture);
            }
        }
        
        public static string IssuedToolStatusLockoutSetStatusWarning {
            get {
                return ResourceManager.GetString("IssuedToolStatusLockoutSetStatusWarning", resourceCulture);
            }
        }
        
        public static string IssuedUsers {
            get {
                return ResourceManager.GetString("IssuedUsers", resourceCulture);
            }
        }
        
        public static string IssueResolved {
            get {
                return ResourceManager.GetString("IssueResolved", resourceCulture);
            }
        }
        
        public static string IssueStateOverride {
            get {
                return ResourceManager.GetString("IssueStateOverride", resourceCulture);
            }
        }
        
        public static string ItemAlreadyAssignedToCompartment {
            get {
                return ResourceManager.GetString("ItemAlreadyAssignedToCompartment", resourceCulture);
            }
        }
        
        public static string ItemCurrentlyIssuedAndCannotBeReturnedWarning {
            get {
                return ResourceManager.GetString("ItemCurrentlyIssuedAndCannotBeReturnedWarning", resourceCulture);
            }
        }
        
        public static string ItemNotFound {
            get {
                return ResourceManager.GetString("ItemNotFound", resourceCulture);
            }
        }
        
        public static string ItemNumber {
            get {
                return ResourceManager.GetString("ItemNumber", resourceCulture);
            }
        }
        
        public static string ItemRemovedByUpdate {
            get {
                return ResourceManager.GetString("ItemRemovedByUpdate", resourceCulture);
            }
        }
        
        public static string Items {
            get {
                return ResourceManager.GetString("Items", resourceCulture);
            }
        }
        
        public static string ItemsBehindClosedDoors {
            get {
                return ResourceManager.GetString("ItemsBehindClosedDoors", resourceCulture);
            }
        }
        
        public static string ItemsToLeave {
            get {
                return ResourceManager.GetString("ItemsToLeave", resourceCulture);
            }
        }
        
        public static string ItemsToTake {
            get {
                return ResourceManager.GetString("ItemsToTake", resourceCulture);
            }
        }
        
        public static string ItemsWithAttachedTags {
            get {
                return ResourceManager.GetString("ItemsWithAttachedTags", resourceCulture);
            }
        }
        
        public static string ItemsWithMissingTags {
            get {
                return ResourceManager.GetString("ItemsWithMissingTags", resourceCulture);
            }
        }
        
        public static string ItemWillBeIssuedToYou {
            get {
                return ResourceManager.GetString("ItemWillBeIssuedToYou", resourceCulture);
            }
        }
        
        public static string ITMenu {
            get {
                return ResourceManager.GetString("ITMenu", resourceCulture);
            }
        }
        
        public static string JoinRequest {
            get {
                return ResourceManager.GetString("JoinRequest", resourceCulture);
            }
        }
        
        public static string JumpTo {
            get {
                return ResourceManager.GetString("JumpTo", resourceCulture);
            }
        }
        
        public static string JumpToProcessStartScreen {
            get {
                return ResourceManager.GetString("JumpToProcessStartScreen", resourceCulture);
            }
        }
        
        public static string Key {
            get {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }
        
        public static string Keyboard {
            get {
                return ResourceManager.GetString("Keyboard", resourceCulture);
            }
        }
        
        public static string KeyboardLowerCaseSymbol {
            get {
                return ResourceManager.GetString("KeyboardLowerCaseSymbol", resourceCulture);
            }
        }
        
        public static string KeyboardSymbolsSymbol {
            get {
                return ResourceManager.GetString("KeyboardSymbolsSymbol", resourceCulture);
            }
        }
        
        public static string KeyboardUpperCaseSymbol {
            get {
                return ResourceManager.GetString("KeyboardUpperCaseSymbol", resourceCulture);
            }
        }
        
        public static string KeypadRow1 {
            get {
                return ResourceManager.GetString("KeypadRow1", resourceCulture);
            }
        }
        
        public static string KeypadRow1Alt {
            get {
                return ResourceManager.GetString("KeypadRow1Alt", resourceCulture);
            }
        }
        
        public static string KeypadRow2 {
            get {
                return ResourceManager.GetString("KeypadRow2", resourceCulture);
            }
        }
        
        public static string KeypadRow2Alt {
            get {
                return ResourceManager.GetString("KeypadRow2Alt", resourceCulture);
            }
        }
        
        public static string KeypadRow3 {
            get {
                return ResourceManager.GetString("KeypadRow3", resourceCulture);
            }
        }
        
        public static string KeypadRow3Alt {
            get {
                return ResourceManager.GetString("KeypadRow3Alt", resourceCulture);
            }
        }
        
        public static string KeypadRow4 {
            get {
                return ResourceManager.GetString("KeypadRow4", resourceCulture);
            }
        }
        
        public static string KeypadRow4Alt {
            get {
                return ResourceManager.GetString("KeypadRow4Alt", resourceCulture);
            }
        }
        
        public static string KeyRequiredWarning {
            get {
                return ResourceManager.GetString("KeyRequiredWarning", resourceCulture);
            }
        }
        
        public static string Kit {
            get {
                return ResourceManager.GetString("Kit", resourceCulture);
            }
        }
        
        public static string KitInspectAllLocations {
            get {
                return ResourceManager.GetString("KitInspectAllLocations", resourceCulture);
            }
        }
        
        public static string KitIsEmpty {
            get {
                return ResourceManager.GetString("KitIsEmpty", resourceCulture);
            }
        }
        
        public static string KitLowQuantity {
            get {
                return ResourceManager.GetString("KitLowQuantity", resourceCulture);
            }
        }
        
        public static string KitMustBeSavedFirst {
            get {
                return ResourceManager.GetString("KitMustBeSavedFirst", resourceCulture);
            }
        }
        
        public static string KitNeedsInstance {
            get {
                return ResourceManager.GetString("KitNeedsInstance", resourceCulture);
            }
        }
        
        public static string KitOrphan {
            get {
                return ResourceManager.GetString("KitOrphan", resourceCulture);
            }
        }
        
        public static string Kits {
            get {
                return ResourceManager.GetString("Kits", resourceCulture);
            }
        }
        
        public static string KitTemplateTool {
            get {
                return ResourceManager.GetString("KitTemplateTool", resourceCulture);
            }
        }
        
        public static string KitToolHasPocket {
            get {
                return ResourceManager.GetString("KitToolHasPocket", resourceCulture);
            }
        }
        
        public static string LabelCount {
            get {
                return ResourceManager.GetString("LabelCount", resourceCulture);
            }
        }
        
        public static string LabelPrinterZebra {
            get {
                return ResourceManager.GetString("LabelPrinterZebra", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string LanguageSelectPrompt {
            get {
                return ResourceManager.GetString("LanguageSelectPrompt", resourceCulture);
            }
        }
        
        public static string LastName {
            get {
                return ResourceManager.GetString("LastName", resourceCulture);
            }
        }
        
        public static string LastUpdated {
            get {
                return ResourceManager.GetString("LastUpdated", resourceCulture);
            }
        }
        
        public static string Latch {
            get {
                return ResourceManager.GetString("Latch", resourceCulture);
            }
        }
        
        public static string LeaveActive {
            get {
                return ResourceManager.GetString("LeaveActive", resourceCulture);
            }
        }
        
        public static string LeaveEmpty {
            get {
                return ResourceManager.GetString("LeaveEmpty", resourceCulture);
            }
        }
        
        public static string LeaveEmptyCompartment {
            get {
                return ResourceManager.GetString("LeaveEmptyCompartment", resourceCulture);
            }
        }
        
        public static string LeaveToolsIssued {
            get {
                return ResourceManager.GetString("LeaveToolsIssued", resourceCulture);
            }
        }
        
        public static string LeaveUnconfirmedToolsInBag {
            get {
                return ResourceManager.GetString("LeaveUnconfirmedToolsInBag", resourceCulture);
            }
        }
        
        public static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        public static string LegacyImport_AreYouSure {
            get {
                return ResourceManager.GetString("LegacyImport_AreYouSure", resourceCulture);
            }
        }
        
        public static string LegacyImportCameraCalError {
            get {
                return ResourceManager.GetString("LegacyImportCameraCalError", resourceCulture);
            }
        }
        
        public static string LegacyImportHardwareErrorPrompt {
            get {
                return ResourceManager.GetString("LegacyImportHardwareErrorPrompt", resourceCulture);
            }
        }
        
        public static string LegacyOptions_CombineIdenticalTemplates {
            get {
                return ResourceManager.GetString("LegacyOptions_CombineIdenticalTemplates", resourceCulture);
            }
        }
        
        public static string LegacyOptions_ImportEmployeeImages {
            get {
                return ResourceManager.GetString("LegacyOptions_ImportEmployeeImages", resourceCulture);
            }
        }
        
        public static string LegacyOptions_ImportStatusTypes {
            get {
                return ResourceManager.GetString("LegacyOptions_ImportStatusTypes", resourceCulture);
            }
        }
        
        public static string LegacyOptions_ImportZones {
            get {
                return ResourceManager.GetString("LegacyOptions_ImportZones", resourceCulture);
            }
        }
        
        public static string LegacyOptions_Select {
            get {
                return ResourceManager.GetString("LegacyOptions_Select", resourceCulture);
            }
        }
        
        public static string LegacyOptions_SplitGroupsByProfiles {
            get {
                return ResourceManager.GetString("LegacyOptions_SplitGroupsByProfiles", resourceCulture);
            }
        }
        
        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        public static string LicenseExpirationWarning {
            get {
                return ResourceManager.GetString("LicenseExpirationWarning", resourceCulture);
            }
        }
        
        public static string LicenseExpired {
            get {
                return ResourceManager.GetString("LicenseExpired", resourceCulture);
            }
        }
        
        public static string Licensing {
            get {
                return ResourceManager.GetString("Licensing", resourceCulture);
            }
        }
        
        public static string LinkUrl {
            get {
                return ResourceManager.GetString("LinkUrl", resourceCulture);
            }
        }
        
        public static string LiveView {
            get {
                return ResourceManager.GetString("LiveView", resourceCulture);
            }
        }
        
        public static string LoadCompartmentInventoryInstructions {
            get {
                return ResourceManager.GetString("LoadCompartmentInventoryInstructions", resourceCulture);
            }
        }
        
        public static string LocalFileServers {
            get {
                return ResourceManager.GetString("LocalFileServers", resourceCulture);
            }
        }
        
        public static string LocalInstallationId {
            get {
                return ResourceManager.GetString("LocalInstallationId", resourceCulture);
            }
        }
        
        public static string LocalSettings {
            get {
                return ResourceManager.GetString("LocalSettings", resourceCulture);
            }
        }
        
        public static string Locating {
            get {
                return ResourceManager.GetString("Locating", resourceCulture);
            }
        }
        
        public static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        public static string LocationDestination {
            get {
                return ResourceManager.GetString("LocationDestination", resourceCulture);
            }
        }
        
        public static string LocationFavoritesExplanation {
            get {
                return ResourceManager.GetString("LocationFavoritesExplanation", resourceCulture);
            }
        }
        
        public static string LocationFilterExcludesItem {
            get {
                return ResourceManager.GetString("LocationFilterExcludesItem", resourceCulture);
            }
        }
        
        public static string LocationSource {
            get {
                return ResourceManager.GetString("LocationSource", resourceCulture);
            }
        }
        
        public static string LocationTree {
            get {
                return ResourceManager.GetString("LocationTree", resourceCulture);
            }
        }
        
        public static string LocationTypeDoesNotSupportAuditAssignments {
            get {
                return ResourceManager.GetString("LocationTypeDoesNotSupportAuditAssignments", resourceCulture);
            }
        }
        
        public static string Lock {
            get {
                return ResourceManager.GetString("Lock", resourceCulture);
            }
        }
        
        public static string LockBoard {
            get {
                return ResourceManager.GetString("LockBoard", resourceCulture);
            }
        }
        
        public static string LockBoardPi {
            get {
                return ResourceManager.GetString("LockBoardPi", resourceCulture);
            }
        }
        
        public static string Locked {
            get {
                return ResourceManager.GetString("Locked", resourceCulture);
            }
        }
        
        public static string LockerHub {
            get {
                return ResourceManager.GetString("LockerHub", resourceCulture);
            }
        }
        
        public static string LockerHubAllowMultiSelectReturn {
            get {
                return ResourceManager.GetString("LockerHubAllowMultiSelectReturn", resourceCulture);
            }
        }
        
        public static string LockerHubAuditDropOffCompartmentMessage {
            get {
                return ResourceManager.GetString("LockerHubAuditDropOffCompartmentMessage", resourceCulture);
            }
        }
        
        public static string LockerHubAuditTagConfirmPromptExplanation {
            get {
                return ResourceManager.GetString("LockerHubAuditTagConfirmPromptExplanation", resourceCulture);
            }
        }
        
        public static string LockerHubAuditTapCompartmentToOpen {
            get {
                return ResourceManager.GetString("LockerHubAuditTapCompartmentToOpen", resourceCulture);
            }
        }
        
        public static string LockerHubAuditUnassignedInventoryMessage {
            get {
                return ResourceManager.GetString("LockerHubAuditUnassignedInventoryMessage", resourceCulture);
            }
        }
        
        public static string LockerHubAuditVerificationPromptExplanation {
            get {
                return ResourceManager.GetString("LockerHubAuditVerificationPromptExplanation", resourceCulture);
            }
        }
        
        public static string LockerHubConfigAllDropOff {
            get {
                return ResourceManager.GetString("LockerHubConfigAllDropOff", resourceCulture);
            }
        }
        
        public static string LockerHubConfigAllInventory {
            get {
                return ResourceManager.GetString("LockerHubConfigAllInventory", resourceCulture);
            }
        }
        
        public static string LockerHubConfigMixedUse {
            get {
                return ResourceManager.GetString("LockerHubConfigMixedUse", resourceCulture);
            }
        }
        
        public static string LockerHubIssueHardwareError {
            get {
                return ResourceManager.GetString("LockerHubIssueHardwareError", resourceCulture);
            }
        }
        
        public static string LockerHubModeSelectToggle {
            get {
                return ResourceManager.GetString("LockerHubModeSelectToggle", resourceCulture);
            }
        }
        
        public static string LockerHubReportedLatchesAlreadyMatch {
            get {
                return ResourceManager.GetString("LockerHubReportedLatchesAlreadyMatch", resourceCulture);
            }
        }
        
        public static string LockerHubSelectIssuedToolsPrompt {
            get {
                return ResourceManager.GetString("LockerHubSelectIssuedToolsPrompt", resourceCulture);
            }
        }
        
        public static string LockerHubSelectReturnedToolsPrompt {
            get {
                return ResourceManager.GetString("LockerHubSelectReturnedToolsPrompt", resourceCulture);
            }
        }
        
        public static string LockerHubUnexpectedDoorsOpenDetectedErrorMsg {
            get {
                return ResourceManager.GetString("LockerHubUnexpectedDoorsOpenDetectedErrorMsg", resourceCulture);
            }
        }
        
        public static string Locking {
            get {
                return ResourceManager.GetString("Locking", resourceCulture);
            }
        }
        
        public static string LockWithKeyPrompt {
            get {
                return ResourceManager.GetString("LockWithKeyPrompt", resourceCulture);
            }
        }
        
        public static string LogFileView {
            get {
                return ResourceManager.GetString("LogFileView", resourceCulture);
            }
        }
        
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        public static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }
        
        public static string LoginLocked {
            get {
                return ResourceManager.GetString("LoginLocked", resourceCulture);
            }
        }
        
        public static string LogInNoHardwareAccess {
            get {
                return ResourceManager.GetString("LogInNoHardwareAccess", resourceCulture);
            }
        }
        
        public static string LoginNotAllowWithOpenDoor {
            get {
                return ResourceManager.GetString("LoginNotAllowWithOpenDoor", resourceCulture);
            }
        }
        
        public static string LoginScanAttendantBadge {
            get {
                return ResourceManager.GetString("LoginScanAttendantBadge", resourceCulture);
            }
        }
        
        public static string LoginScanEmployeeBadge {
            get {
                return ResourceManager.GetString("LoginScanEmployeeBadge", resourceCulture);
            }
        }
        
        public static string LogInWithErrorPrompt {
            get {
                return ResourceManager.GetString("LogInWithErrorPrompt", resourceCulture);
            }
        }
        
        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        public static string LOGOUT_ALL_CAPS {
            get {
                return ResourceManager.GetString("LOGOUT_ALL_CAPS", resourceCulture);
            }
        }
        
        public static string LogoutAlertWarningHeader {
            get {
                return ResourceManager.GetString("LogoutAlertWarningHeader", resourceCulture);
            }
        }
        
        public static string LogoutClick {
            get {
                return ResourceManager.GetString("LogoutClick", resourceCulture);
            }
        }
        
        public static string LogoutCloseDoor {
            get {
                return ResourceManager.GetString("LogoutCloseDoor", resourceCulture);
            }
        }
        
        public static string LogoutErrorPrompt {
            get {
                return ResourceManager.GetString("LogoutErrorPrompt", resourceCulture);
            }
        }
        
        public static string LogoutForAccess {
            get {
                return ResourceManager.GetString("LogoutForAccess", resourceCulture);
            }
        }
        
        public static string LongTaskProceedConfirmation {
            get {
                return ResourceManager.GetString("LongTaskProceedConfirmation", resourceCulture);
            }
        }
        
        public static string MainMenu {
            get {
                return ResourceManager.GetString("MainMenu", resourceCulture);
            }
        }
        
        public static string MaintenanceCalibration {
            get {
                return ResourceManager.GetString("MaintenanceCalibration", resourceCulture);
            }
        }
        
        public static string MaintenanceCycles {
            get {
                return ResourceManager.GetString("MaintenanceCycles", resourceCulture);
            }
        }
        
        public static string MaintenanceInfo {
            get {
                return ResourceManager.GetString("MaintenanceInfo", resourceCulture);
            }
        }
        
        public static string MaintenanceInspection {
            get {
                return ResourceManager.GetString("MaintenanceInspection", resourceCulture);
            }
        }
        
        public static string MaintenanceIssues {
            get {
                return ResourceManager.GetString("MaintenanceIssues", resourceCulture);
            }
        }
        
        public static string MaintenanceLastDate {
            get {
                return ResourceManager.GetString("MaintenanceLastDate", resourceCulture);
            }
        }
        
        public static string MaintenanceType {
            get {
                return ResourceManager.GetString("MaintenanceType", resourceCulture);
            }
        }
        
        public static string MaintenanceTypes {
            get {
                return ResourceManager.GetString("MaintenanceTypes", resourceCulture);
            }
        }
        
        public static string MaintenanceUpdate {
            get {
                return ResourceManager.GetString("MaintenanceUpdate", resourceCulture);
            }
        }
        
        public static string MaintenanceUses {
            get {
                return ResourceManager.GetString("MaintenanceUses", resourceCulture);
            }
        }
        
        public static string MaintenanceWarningMustBeLessThanStandardPeriod {
            get {
                return ResourceManager.GetString("MaintenanceWarningMustBeLessThanStandardPeriod", resourceCulture);
            }
        }
        
        public static string MakeSureCorrectDoorSelected {
            get {
                return ResourceManager.GetString("MakeSureCorrectDoorSelected", resourceCulture);
            }
        }
        
        public static string MakeSureDoorIsOpen {
            get {
                return ResourceManager.GetString("MakeSureDoorIsOpen", resourceCulture);
            }
        }
        
        public static string ManagedBy {
            get {
                return ResourceManager.GetString("ManagedBy", resourceCulture);
            }
        }
        
        public static string ManagedOptions {
            get {
                return ResourceManager.GetString("ManagedOptions", resourceCulture);
            }
        }
        
        public static string ManagedToolsOut {
            get {
                return ResourceManager.GetString("ManagedToolsOut", resourceCulture);
            }
        }
        
        public static string ManagedToolsOutHeader {
            get {
                return ResourceManager.GetString("ManagedToolsOutHeader", resourceCulture);
            }
        }
        
        public static string ManualDataCleanup {
            get {
                return ResourceManager.GetString("ManualDataCleanup", resourceCulture);
            }
        }
        
        public static string ManuallyConfirmTheItemTags {
            get {
                return ResourceManager.GetString("ManuallyConfirmTheItemTags", resourceCulture);
            }
        }
        
        public static string ManualRecoveryRequired {
            get {
                return ResourceManager.GetString("ManualRecoveryRequired", resourceCulture);
            }
        }
        
        public static string ManufacturingDate {
            get {
                return ResourceManager.GetString("ManufacturingDate", resourceCulture);
            }
        }
        
        public static string MapUserToDatabase {
            get {
                return ResourceManager.GetString("MapUserToDatabase", resourceCulture);
            }
        }
        
        public static string MapUserToDbAreYouSure {
            get {
                return ResourceManager.GetString("MapUserToDbAreYouSure", resourceCulture);
            }
        }
        
        public static string MassMoveHomeError {
            get {
                return ResourceManager.GetString("MassMoveHomeError", resourceCulture);
            }
        }
        
        public static string MassToolHomeLocationWarning {
            get {
                return ResourceManager.GetString("MassToolHomeLocationWarning", resourceCulture);
            }
        }
        
        public static string MasterAlreadyExistsInTemplate {
            get {
                return ResourceManager.GetString("MasterAlreadyExistsInTemplate", resourceCulture);
            }
        }
        
        public static string MasterKitManifestToolFieldImporterWarning {
            get {
                return ResourceManager.GetString("MasterKitManifestToolFieldImporterWarning", resourceCulture);
            }
        }
        
        public static string MasterMaintenance {
            get {
                return ResourceManager.GetString("MasterMaintenance", resourceCulture);
            }
        }
        
        public static string MasterTemplate {
            get {
                return ResourceManager.GetString("MasterTemplate", resourceCulture);
            }
        }
        
        public static string MasterTool {
            get {
                return ResourceManager.GetString("MasterTool", resourceCulture);
            }
        }
        
        public static string MasterToolImage {
            get {
                return ResourceManager.GetString("MasterToolImage", resourceCulture);
            }
        }
        
        public static string MasterToolKitTemplates {
            get {
                return ResourceManager.GetString("MasterToolKitTemplates", resourceCulture);
            }
        }
        
        public static string MasterTools {
            get {
                return ResourceManager.GetString("MasterTools", resourceCulture);
            }
        }
        
        public static string MasterToolsAssigned {
            get {
                return ResourceManager.GetString("MasterToolsAssigned", resourceCulture);
            }
        }
        
        public static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        public static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        public static string MaxLights {
            get {
                return ResourceManager.GetString("MaxLights", resourceCulture);
            }
        }
        
        public static string MemberOfKit {
            get {
                return ResourceManager.GetString("MemberOfKit", resourceCulture);
            }
        }
        
        public static string MemberOfKits {
            get {
                return ResourceManager.GetString("MemberOfKits", resourceCulture);
            }
        }
        
        public static string Members {
            get {
                return ResourceManager.GetString("Members", resourceCulture);
            }
        }
        
        public static string Memberships {
            get {
                return ResourceManager.GetString("Memberships", resourceCulture);
            }
        }
        
        public static string Menu {
            get {
                return ResourceManager.GetString("Menu", resourceCulture);
            }
        }
        
        public static string MeShort {
            get {
                return ResourceManager.GetString("MeShort", resourceCulture);
            }
        }
        
        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        public static string MInitial {
            get {
                return ResourceManager.GetString("MInitial", resourceCulture);
            }
        }
        
        public static string MinQuantity {
            get {
                return ResourceManager.GetString("MinQuantity", resourceCulture);
            }
        }
        
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        public static string MissingDeviceSerialNumberStartupPrompt {
            get {
                return ResourceManager.GetString("MissingDeviceSerialNumberStartupPrompt", resourceCulture);
            }
        }
        
        public static string MissingItems {
            get {
                return ResourceManager.GetString("MissingItems", resourceCulture);
            }
        }
        
        public static string MissingRequiredCertification {
            get {
                return ResourceManager.GetString("MissingRequiredCertification", resourceCulture);
            }
        }
        
        public static string MissingTagsWarning {
            get {
                return ResourceManager.GetString("MissingTagsWarning", resourceCulture);
            }
        }
        
        public static string MissingTemplateTool {
            get {
                return ResourceManager.GetString("MissingTemplateTool", resourceCulture);
            }
        }
        
        public static string ModeCycling {
            get {
                return ResourceManager.GetString("ModeCycling", resourceCulture);
            }
        }
        
        public static string Model_01 {
            get {
                return ResourceManager.GetString("Model_01", resourceCulture);
            }
        }
        
        public static string Model_02 {
            get {
                return ResourceManager.GetString("Model_02", resourceCulture);
            }
        }
        
        public static string Model_05 {
            get {
                return ResourceManager.GetString("Model_05", resourceCulture);
            }
        }
        
        public static string Model_06 {
            get {
                return ResourceManager.GetString("Model_06", resourceCulture);
            }
        }
        
        public static string Model_11 {
            get {
                return ResourceManager.GetString("Model_11", resourceCulture);
            }
        }
        
        public static string Model_12 {
            get {
                return ResourceManager.GetString("Model_12", resourceCulture);
            }
        }
        
        public static string Model_21 {
            get {
                return ResourceManager.GetString("Model_21", resourceCulture);
            }
        }
        
        public static string Model_22 {
            get {
                return ResourceManager.GetString("Model_22", resourceCulture);
            }
        }
        
        public static string Model_31 {
            get {
                return ResourceManager.GetString("Model_31", resourceCulture);
            }
        }
        
        public static string Model_32 {
            get {
                return ResourceManager.GetString("Model_32", resourceCulture);
            }
        }
        
        public static string Model_41 {
            get {
                return ResourceManager.GetString("Model_41", resourceCulture);
            }
        }
        
        public static string Model_42 {
            get {
                return ResourceManager.GetString("Model_42", resourceCulture);
            }
        }
        
        public static string Model_43 {
            get {
                return ResourceManager.GetString("Model_43", resourceCulture);
            }
        }
        
        public static string Model_44 {
            get {
                return ResourceManager.GetString("Model_44", resourceCulture);
            }
        }
        
        public static string Model_51 {
            get {
                return ResourceManager.GetString("Model_51", resourceCulture);
            }
        }
        
        public static string Model_52 {
            get {
                return ResourceManager.GetString("Model_52", resourceCulture);
            }
        }
        
        public static string Model_61 {
            get {
                return ResourceManager.GetString("Model_61", resourceCulture);
            }
        }
        
        public static string Model_62 {
            get {
                return ResourceManager.GetString("Model_62", resourceCulture);
            }
        }
        
        public static string Model_63 {
            get {
                return ResourceManager.GetString("Model_63", resourceCulture);
            }
        }
        
        public static string Model_64 {
            get {
                return ResourceManager.GetString("Model_64", resourceCulture);
            }
        }
        
        public static string Model_71 {
            get {
                return ResourceManager.GetString("Model_71", resourceCulture);
            }
        }
        
        public static string Model_72 {
            get {
                return ResourceManager.GetString("Model_72", resourceCulture);
            }
        }
        
        public static string Model_81 {
            get {
                return ResourceManager.GetString("Model_81", resourceCulture);
            }
        }
        
        public static string Model_82 {
            get {
                return ResourceManager.GetString("Model_82", resourceCulture);
            }
        }
        
        public static string Model_83 {
            get {
                return ResourceManager.GetString("Model_83", resourceCulture);
            }
        }
        
        public static string Model_84 {
            get {
                return ResourceManager.GetString("Model_84", resourceCulture);
            }
        }
        
        public static string Model_A8 {
            get {
                return ResourceManager.GetString("Model_A8", resourceCulture);
            }
        }
        
        public static string MonitorFixMenuLabel {
            get {
                return ResourceManager.GetString("MonitorFixMenuLabel", resourceCulture);
            }
        }
        
        public static string MoreInfo {
            get {
                return ResourceManager.GetString("MoreInfo", resourceCulture);
            }
        }
        
        public static string MoveDown {
            get {
                return ResourceManager.GetString("MoveDown", resourceCulture);
            }
        }
        
        public static string MoveToolsToDevice {
            get {
                return ResourceManager.GetString("MoveToolsToDevice", resourceCulture);
            }
        }
        
        public static string MoveUp {
            get {
                return ResourceManager.GetString("MoveUp", resourceCulture);
            }
        }
        
        public static string MultiLanguageEnable {
            get {
                return ResourceManager.GetString("MultiLanguageEnable", resourceCulture);
            }
        }
        
        public static string MultipleEmployees {
            get {
                return ResourceManager.GetString("MultipleEmployees", resourceCulture);
            }
        }
        
        public static string MustBeEmpty {
            get {
                return ResourceManager.GetString("MustBeEmpty", resourceCulture);
            }
        }
        
        public static string MustHaveEmployeeWithEditProfilesPermission {
            get {
                return ResourceManager.GetString("MustHaveEmployeeWithEditProfilesPermission", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NegativeError {
            get {
                return ResourceManager.GetString("NegativeError", resourceCulture);
            }
        }
        
        public static string Network_Sharing {
            get {
                return ResourceManager.GetString("Network_Sharing", resourceCulture);
            }
        }
        
        public static string NetworkInfo {
            get {
                return ResourceManager.GetString("NetworkInfo", resourceCulture);
            }
        }
        
        public static string NetworkSetup {
            get {
                return ResourceManager.GetString("NetworkSetup", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        public static string NewCameraHardwareDetected {
            get {
                return ResourceManager.GetString("NewCameraHardwareDetected", resourceCulture);
            }
        }
        
        public static string NewItemTypeSelectPrompt {
            get {
                return ResourceManager.GetString("NewItemTypeSelectPrompt", resourceCulture);
            }
        }
        
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        public static string NewQuantity {
            get {
                return ResourceManager.GetString("NewQuantity", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoAuditText {
            get {
                return ResourceManager.GetString("NoAuditText", resourceCulture);
            }
        }
        
        public static string NoAvailableItemsToFilter {
            get {
                return ResourceManager.GetString("NoAvailableItemsToFilter", resourceCulture);
            }
        }
        
        public static string NoChange {
            get {
                return ResourceManager.GetString("NoChange", resourceCulture);
            }
        }
        
        public static string NoImagesGenerated {
            get {
                return ResourceManager.GetString("NoImagesGenerated", resourceCulture);
            }
        }
        
        public static string NoInputDetected {
            get {
                return ResourceManager.GetString("NoInputDetected", resourceCulture);
            }
        }
        
        public static string NoLocationSpecified {
            get {
                return ResourceManager.GetString("NoLocationSpecified", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
    }
}
