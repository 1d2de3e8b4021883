/*
 * Holds the SQL text that creates every table of the tool control schema. Tables whose shape never
 * changes are readonly strings, and tables that vary by database target are getters. Each text is
 * a CREATE TABLE statement, sometimes followed by index statements, built from DalFactory pieces
 * for the schema prefix, column types, identity columns and engine-specific clauses. The getters
 * read mIsServiceDb and mIsAdminDb, which the TableCreation constructor sets, to switch identity
 * columns, nullability and optional constraints. Nothing here runs SQL;
 * CreateDatabaseTablesFromScratch runs these strings in an order where every referenced table
 * already exists.
 */
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database.UpdateManagers;

namespace ToolControl.Database
{
    public partial class TableCreation
    {
        /// <summary>
        /// Matches the seed of IDENTITY_LOCAL_RESERVED_CLAUSE, so on a service database the
        /// identity columns that use that clause never generate an ID below this value.
        /// DefaultToolsTableCreateScript passes the same number as the lower bound of its filtered
        /// unique index, so rows with IDs 1 to 99999 are left out of that uniqueness rule.
        /// </summary>
        public const int LOCAL_RESERVED_ID_LIMIT = 100000;
        /// <summary>
        /// Identity clause seeded at 100000 with step 1, so the first generated ID is 100000 and
        /// the next is 100001. Six getters use it, for Tools, MasterTools, DefaultTools, ROIs,
        /// Pockets and Compartments, and each applies it only when mIsServiceDb is set. On every
        /// other target those ID columns have no identity, so each insert has to supply the ID
        /// itself.
        /// </summary>
        public const string IDENTITY_LOCAL_RESERVED_CLAUSE = "IDENTITY(100000,1)";

        /// <summary>
        /// Badge assignments. The key (EmployeeId, Temporary) lets an employee hold at most one
        /// permanent and one temporary badge. UQ_Badges stops two rows from holding the same badge
        /// text, and the DalFactory.NOTEMPTY text completes the CHECK on Badge. EndTime is nullable
        /// and has no rule on it. The foreign key means Employees must exist before this runs.
        /// </summary>
        private readonly string BadgesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[Badges]
        (
	        EmployeeId				int					NOT NULL,
	        Temporary				bit					NOT NULL,
	        Badge		" + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	        EndTime		datetime,
	
	        CONSTRAINT PK_Badges PRIMARY KEY (EmployeeId, Temporary),
	        CONSTRAINT UQ_Badges UNIQUE (Badge),
            CONSTRAINT BadgesNotEmptyString CHECK (Badge" + DalFactory.NOTEMPTY + @"),
	        CONSTRAINT FK_Badges_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// One row per battery serial number, stored in a 15-character column and tied to a
        /// location. BatteriesCheckSlotUps rejects any Slot of 0 or below, so slot 1 is the lowest
        /// accepted. UpsSlot is a separate bit and is not checked. Every other column is NOT NULL,
        /// so an insert must supply the charge, capacity, state, temperature and status values
        /// together.
        /// </summary>
        private readonly string BatteriesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[Batteries]
        (
	        SerialNumber		" + DalFactory.CHAR_CI(15) + @"	NOT NULL,
	        Slot				int				NOT NULL,
            UpsSlot             bit         NOT NULL,
	        LocationID			int				NOT NULL,
	        ChargeLevel			int				NOT NULL,
	        ChargeCapacity		int				NOT NULL,
	        BatteryState		int				NOT NULL,
	        LastUpdatedTime		datetime	NOT NULL,
            ManufacturingDate   datetime    NOT NULL,
            TemperatureDegF     float       NOT NULL,
	        ChargingStatus		int			NOT NULL,
	        SafetyStatus		int			NOT NULL,
	
	        CONSTRAINT PK_Batteries PRIMARY KEY (SerialNumber),
	        CONSTRAINT FK_Batteries_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT BatteriesCheckSlotUps CHECK (Slot > 0)
        )";

        /// <summary>
        /// Links a parent master tool to a child master tool, with a required minimum quantity, an
        /// optional reload quantity and an optional location generic. The unique constraint and the
        /// CLUSTERED keyword both pass through IfSqlServer. The unique clause carries its own
        /// trailing comma, so the constraint list stays well formed whether or not that text is
        /// included. The string holds two statements: the table, then an index on ParentId. Both
        /// columns in decimal(9,2) hold at most 9 digits with 2 after the point, for example
        /// 1234567.89.
        /// </summary>
        private readonly string MasterToolsParentChildCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterToolsParentChild]
                (
	                ParentId			int		        NOT NULL,
	                ChildId				int		        NOT NULL,
                    MinQuantity			decimal(9,2)    NOT NULL,
                    ReloadQuantity		decimal(9,2),
			        LocationGenericsId	int,
	
                    " + DalFactory.IfSqlServer("CONSTRAINT UQ_MasterToolsParentChild UNIQUE (ParentId, ChildId, LocationGenericsId),") + @"
	                CONSTRAINT FK_MasterToolsParentChild_Parent FOREIGN KEY (ParentId) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterToolsParentChild_Child FOREIGN KEY (ChildId) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterToolsParentChild_LocationGenericsId FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID)
                );

                CREATE " + DalFactory.IfSqlServer("CLUSTERED") + @" INDEX IDX_MasterToolsParentChild_ParentId ON MasterToolsParentChild(ParentId);
                ";

        /// <summary>
        /// Login data, one row per employee because EmployeeID alone is the key. PwHash and PwSalt
        /// are both required 256-length columns, so a row cannot be stored with only one of them.
        /// NumFailedLogins and ForcePwChange must be given on insert. LastLogin and LastPwChange
        /// may stay null. Only service databases create this table.
        /// </summary>
        private readonly string EmployeeAccessTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeAccess]
        (
	        EmployeeID			int						NOT NULL,
	        PwHash				" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,
	        PwSalt				" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,    
	        NumFailedLogins		int						NOT NULL,
	        LastLogin			datetime,
	        LastPwChange		datetime,
	        ForcePwChange		bit						NOT NULL,
	
	        CONSTRAINT PK_EmployeeAccess PRIMARY KEY (EmployeeID),
	        CONSTRAINT FK_EmployeeAccess_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// At most one PIN record per employee, stored as a hash and salt pair. Both halves are NOT
        /// NULL, so a row is always written with both.
        /// </summary>
        private readonly string EmployeePinsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeePins]
            (
	            EmployeeId				int						NOT NULL,
	            Hash					" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,
	            Salt					" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,    
	
	            CONSTRAINT PK_EmployeePins PRIMARY KEY (EmployeeId),
	            CONSTRAINT FK_EmployeePins_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID)
            )";

        /// <summary>
        /// Holds a token window for each employee as three bigint values: issued, not-before and
        /// expiry. Because EmployeeID alone is the key, an employee can have only one token row,
        /// and a new token has to replace the existing row rather than add a second one. Only
        /// service databases create this table.
        /// </summary>
        private readonly string EmployeeTokensTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeTokens]
        (
	        EmployeeID			int								NOT NULL,
	        IssuedAt			bigint							NOT NULL,
	        NotBefore			bigint							NOT NULL,
	        Expires 			bigint							NOT NULL,
	
	        CONSTRAINT PK_EmployeeTokens PRIMARY KEY (EmployeeID),
	        CONSTRAINT FK_EmployeeTokens_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// Same three-value token window as EmployeeTokens, but keyed by device serial number. The
        /// 8-character serial references Devices.SerialNumber, which has the same column type, so a
        /// token can exist only for a stored device, and Devices must be created first. Only
        /// service databases create this table.
        /// </summary>
        private readonly string DeviceTokensTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[DeviceTokens]
        (
	        SerialNumber		" + DalFactory.CHAR_CI(8) + @"		NOT NULL,
	        IssuedAt			bigint							NOT NULL,
	        NotBefore			bigint							NOT NULL,
	        Expires 			bigint							NOT NULL,
	
	        CONSTRAINT PK_DeviceTokens PRIMARY KEY (SerialNumber),
	        CONSTRAINT FK_DeviceTokens_Devices FOREIGN KEY (SerialNumber) REFERENCES Devices(SerialNumber)
        )";

        /// <summary>
        /// Links employees to certifications. The composite key stops the same certification from
        /// being recorded twice for one employee.
        /// </summary>
        private readonly string EmployeeCertificationsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeCertifications]
        (
	        EmployeeId			int	NOT NULL,
	        CertificationId		int	NOT NULL,
	
	        CONSTRAINT PK_EmployeeCertifications PRIMARY KEY (EmployeeId, CertificationId),
	        CONSTRAINT FK_EmployeeCertifications_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID),
	        CONSTRAINT FK_EmployeeCertifications_Certifications FOREIGN KEY (CertificationId) REFERENCES Certifications(ID)
        )";

        /// <summary>
        /// Assigns a profile to a group at a location. The key is (GroupId, LocationId) and leaves
        /// out ProfileId, so a group has exactly one profile per location. Changing it means
        /// updating ProfileId, since a second row for the same pair is rejected.
        /// </summary>
        private readonly string Groups_Locations_ProfilesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[Groups_Locations_Profiles]
        (
	        GroupId	    int	NOT NULL,
	        LocationId	int	NOT NULL,
	        ProfileId	int NOT NULL,
	
	        CONSTRAINT PK_GLP PRIMARY KEY (GroupId, LocationId),
	        CONSTRAINT FK_GLP_Groups FOREIGN KEY (GroupId) REFERENCES Groups(ID),
	        CONSTRAINT FK_GLP_Locations FOREIGN KEY (LocationId) REFERENCES Locations(ID),
	        CONSTRAINT FK_GLP_Profiles FOREIGN KEY (ProfileId) REFERENCES Profiles(ID)
        )";

        /// <summary>
        /// Employee version of Groups_Locations_Profiles. The key (EmployeeId, LocationId) gives
        /// each employee at most one profile per location, and all three columns must match rows in
        /// their parent tables.
        /// </summary>
        private readonly string Employees_Locations_ProfilesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[Employees_Locations_Profiles]
        (
	        EmployeeId	int	NOT NULL,
	        LocationId	int	NOT NULL,
	        ProfileId	int NOT NULL,
	
	        CONSTRAINT PK_ELP PRIMARY KEY (EmployeeId, LocationId),
	        CONSTRAINT FK_ELP_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID),
	        CONSTRAINT FK_ELP_Locations FOREIGN KEY (LocationId) REFERENCES Locations(ID),
	        CONSTRAINT FK_ELP_Profiles FOREIGN KEY (ProfileId) REFERENCES Profiles(ID)
        )";

        /// <summary>
        /// Main event trail, with an identity ID, a required time, action and data type, and
        /// optional references to the tool, ROI, locations, employees and group involved. Data
        /// holds up to 550 characters. CheckOneParentNotNull needs at least one of the four Parent*
        /// columns set, so a row with all four null is rejected even if everything else is valid.
        /// The last statement indexes ProcessID only for rows where it is not null. No comma
        /// follows DeviceID, so the IDENTITY_PK_CONSTRAINT text is joined straight after that
        /// column.
        /// </summary>
        private readonly string EventLogTableCreateScript = 
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[EventLog]
        (
	        ID			        " + DalFactory.IDENTITY + @",
	        EventTime			datetime		NOT NULL,
	        ActionID			int				NOT NULL,
	        ToolID				int,
	        Drawer				int,
	        RoiID				int,
	        LocationSourceID	int,
	        LocationDestID		int,
	        LocationGenericID	int,
            ParentAffEmpID      int,
            ParentSourceID      int,
            ParentDestID        int,
            ParentGroupID       int,
	        WorkOrder			" + DalFactory.NVARCHAR_CI(50) + @",
	        EmployeeID			int,
	        AffectedEmployeeID	int,
	        GroupID				int,
            Quantity            decimal(9,2),
	        DataType			int				NOT NULL,
	        DataIdWas			int,
	        DataIdIs			int,
	        Data				" + DalFactory.NVARCHAR_CI(550) + @",
            SessionID           int,
            ProcessID           int,
            DeviceID            int
	
	        " + DalFactory.IDENTITY_PK_CONSTRAINT("EventLog", "ID") + @",
	        CONSTRAINT FK_EventLog_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_EventLog_Roi FOREIGN KEY (RoiID) REFERENCES ROIs(ID),
	        CONSTRAINT FK_EventLog_Source_Locations FOREIGN KEY (LocationSourceID) REFERENCES Locations(ID),
	        CONSTRAINT FK_EventLog_Dest_Locations FOREIGN KEY (LocationDestID) REFERENCES Locations(ID),
	        CONSTRAINT FK_EventLog_Generics FOREIGN KEY (LocationGenericID) REFERENCES LocationGenerics(ID),
            CONSTRAINT FK_EventLog_ParentAffEmp FOREIGN KEY (ParentAffEmpID) REFERENCES Locations(ID),
            CONSTRAINT FK_EventLog_ParentSourceID FOREIGN KEY (ParentSourceID) REFERENCES Locations(ID),
            CONSTRAINT FK_EventLog_ParentDestID FOREIGN KEY (ParentDestID) REFERENCES Locations(ID),
            CONSTRAINT FK_EventLog_ParentGroupID FOREIGN KEY (ParentGroupID) REFERENCES Locations(ID),
	        CONSTRAINT FK_EventLog_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT FK_EventLog_Affected_Employees FOREIGN KEY (AffectedEmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT FK_EventLog_Groups FOREIGN KEY (GroupID) REFERENCES Groups(ID),
	        CONSTRAINT CheckOneParentNotNull CHECK
	        (
		        ParentAffEmpID IS NOT NULL OR
		        ParentSourceID IS NOT NULL OR
		        ParentDestID IS NOT NULL OR
		        ParentGroupID IS NOT NULL
	        )
        );

        -- Create index to make ProcessID lookups faster
            CREATE INDEX IDX_EventLogs_ProcessID
            ON EventLog(ProcessID)
            WHERE ProcessID IS NOT NULL;";

        /// <summary>
        /// Display text for each action, with one nullable 255-length column per language code.
        /// ActionID is the column passed to IDENTITY_PK_CONSTRAINT. Only service databases create
        /// this table, and CreateDatabaseTablesFromScratch fills it straight after creating it.
        /// </summary>
        private readonly string EventLogActionsTableCreateScript = 
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[EventLogActions]
        (
	        ActionID	int NOT NULL,
	        EN			" + DalFactory.NVARCHAR_CI(255) + @",
            ES			" + DalFactory.NVARCHAR_CI(255) + @",
            FR			" + DalFactory.NVARCHAR_CI(255) + @",
            IT			" + DalFactory.NVARCHAR_CI(255) + @",
            PT			" + DalFactory.NVARCHAR_CI(255) + @",
            DE			" + DalFactory.NVARCHAR_CI(255) + @",
            JA			" + DalFactory.NVARCHAR_CI(255) + @",
            KO			" + DalFactory.NVARCHAR_CI(255) + @",
            ZH			" + DalFactory.NVARCHAR_CI(255) + @"
	
	        " + DalFactory.IDENTITY_PK_CONSTRAINT("EventLogActions", "ActionID") + @"
        )";

        /// <summary>
        /// Group membership. There is one row per employee-group pair, and the composite key
        /// rejects a repeated pair.
        /// </summary>
        private readonly string Employees_GroupsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[Employees_Groups]
        (
	        EmployeeId	int	NOT NULL,
	        GroupId		int	NOT NULL,
	
	        CONSTRAINT PK_Employees_Groups PRIMARY KEY (EmployeeId, GroupId),
	        CONSTRAINT FK_LG_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID),
	        CONSTRAINT FK_LG_Groups FOREIGN KEY (GroupId) REFERENCES Groups(ID)
        )";

        /// <summary>
        /// Location hierarchy stored as ancestor and descendant pairs with a depth. Both columns
        /// reference Locations and together form the key, so each pair can be stored only once.
        /// Depth is required but has no range check.
        /// </summary>
        private readonly string LocationsClosureTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationsClosure]
        (
	        Ancestor			int		NOT NULL,
	        Descendant			int		NOT NULL,
	        Depth				int		NOT NULL,
	
	        CONSTRAINT PK_LocationsClosure PRIMARY KEY (Ancestor, Descendant),
	        CONSTRAINT FK_LocationsClosure_Ancestor FOREIGN KEY (Ancestor) REFERENCES Locations(ID),
	        CONSTRAINT FK_LocationsClosure_Descendant FOREIGN KEY (Descendant) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// One contact employee per location. LocationID alone is the key, so a second contact for
        /// the same location is rejected, while one employee may be the contact for many locations.
        /// </summary>
        private readonly string LocationsContactsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationsContacts]
        (
	        LocationID			int		NOT NULL,
	        EmployeeID			int		NOT NULL,
	
	        CONSTRAINT PK_LocationsContacts PRIMARY KEY (LocationID),
	        CONSTRAINT FK_LocationsContacts_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_LocationsContacts_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// Favorite locations of a location. Both columns reference Locations, and the composite
        /// key stops the same favorite from being listed twice for one location.
        /// </summary>
        private readonly string LocationsFavoritesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationsFavorites]
        (
	        LocationID			int		NOT NULL,
	        FavoriteID			int		NOT NULL,
	
	        CONSTRAINT PK_LocationsFavorites PRIMARY KEY (LocationID, FavoriteID),
	        CONSTRAINT FK_LocationsFavorites_LocationID FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_LocationsFavorites_FavoriteID FOREIGN KEY (FavoriteID) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// Links location templates to location generics, with a flag for work-order entry. The
        /// script declares no key or unique constraint, so the database itself does not stop the
        /// same template-generic pair from being stored more than once.
        /// </summary>
        private readonly string LocationTemplates_GenericsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationTemplates_Generics]
        (
	        LocationTemplatesId	int	NOT NULL,
	        LocationGenericsId	int	NOT NULL,
	        WorkOrderEnabled	bit	NOT NULL,
	
	        CONSTRAINT FK_LocationTemplates_Generics_Templates FOREIGN KEY (LocationTemplatesId) REFERENCES LocationTemplates(ID),
	        CONSTRAINT FK_LocationTemplates_Generics_Generics FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID)
        )";

        /// <summary>
        /// Links master tools to certifications. The composite key allows each pair only once, and
        /// both sides must already exist in their tables.
        /// </summary>
        private readonly string MasterTools_CertificationsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterTools_Certifications]
        (
	        MasterToolID		int	NOT NULL,
	        CertificationID		int	NOT NULL,
	
	        CONSTRAINT PK_MasterTools_Certifications PRIMARY KEY (MasterToolID, CertificationId),
	        CONSTRAINT FK_MasterTools_Certifications_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
	        CONSTRAINT FK_MasterTools_Certifications_ToolCertifications FOREIGN KEY (CertificationId) REFERENCES Certifications(ID)
        )";

        /// <summary>
        /// Name and value store keyed by Name, which is a 50-length column. A parameter keeps its
        /// value in whichever typed Value column fits and may leave the rest null. No check forces
        /// exactly one Value column to be set.
        /// </summary>
        private readonly string ParametersTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[Parameters]
        (
	        Name			" + DalFactory.VARCHAR_CS(50) + @" NOT NULL,
	        ValueText		" + DalFactory.NVARCHAR_CI(4000) + @",
	        ValueDateTime	datetime,
	        ValueLong		int,
	        ValueDouble		float,
	        ValueBoolean	bit,
	
	        CONSTRAINT PK_Parameters PRIMARY KEY (Name)
        )";

        /// <summary>
        /// Pending update rows with an identity ID, an update type, the update ID, a secondary ID,
        /// and the tool and location involved. SecondaryId becomes 0 when an insert leaves it out.
        /// Only LocationID has a foreign key; ToolID and UpdateID are plain integers. No comma
        /// follows TimeUpdated, so the IDENTITY_PK_CONSTRAINT text is joined straight after it.
        /// </summary>
        private readonly string PendingUpdatesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[PendingUpdates]
        (
	        ID						" + DalFactory.IDENTITY + @",
	        UpdateType				int			NOT NULL,
	        UpdateID				int			NOT NULL,
            SecondaryId             int         NOT NULL CONSTRAINT DF_PendingUpdates_SecondaryId DEFAULT 0,
            ToolID	    			int			NOT NULL,
	        LocationID				int			NOT NULL,
	        TimeUpdated				datetime	NOT NULL
	
            " + DalFactory.IDENTITY_PK_CONSTRAINT("PendingUpdates", "ID") + @",
	        CONSTRAINT FK_PendingUpdates_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// Tool status definitions. ID has no identity on any target, so every insert supplies it.
        /// Name and abbreviation point at CustomText rows, which must exist first.
        /// CheckStatusTypesAndon2 clears the sign bit before comparing, so only the low 31 bits
        /// must be 0, 1 or 2. For example 2 passes, 3 fails, and -2147483647, which is the sign bit
        /// plus 1, masks to 1 and passes.
        /// </summary>
        private readonly string StatusTypesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[StatusTypes]
        (
	        ID					int					NOT NULL,
	        NameTextID			int					NOT NULL,
	        AbbrevTextID		int					NOT NULL,
	        Background			" + DalFactory.CHAR_CS(7) + @"			NOT NULL,
	        SupportedDevices	int					NOT NULL,
            Protected		    bit					NOT NULL,	        
            GenerateWarning	    bit					NOT NULL,
	        GenerateAlert       bit					NOT NULL,
	        HideIssuedTool		bit					NOT NULL,
	        ReturnClearPrompt	bit					NOT NULL,
	        BlockSetPresent		bit					NOT NULL,
            AndonCustomBehavior	int					NOT NULL,
            UndefinedState      bit             NOT NULL,
            IssueLockOut        int             NOT NULL,
	
	        CONSTRAINT PK_StatusTypes PRIMARY KEY (ID),
	        CONSTRAINT FK_StatusTypes_CustomTextName FOREIGN KEY (NameTextID) REFERENCES CustomText(ID),
	        CONSTRAINT FK_StatusTypes_CustomTextAbbrev FOREIGN KEY (AbbrevTextID) REFERENCES CustomText(ID),
            CONSTRAINT CheckStatusTypesAndon2 CHECK ((AndonCustomBehavior & 0x7FFFFFFF) >= 0 AND (AndonCustomBehavior & 0x7FFFFFFF) <= 2)
        )";

        /// <summary>
        /// Per-tool state for each MasterMaintenance rule: a last-maintenance date, counters, a due
        /// date and a warning date, all nullable. The key (ToolID, MasterMaintenanceID) gives a
        /// tool at most one row per rule.
        /// </summary>
        private readonly string ToolMaintenanceTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolMaintenance]
        (
	        ToolID				int				NOT NULL,
	        MasterMaintenanceID	int				NOT NULL,
	        DateLastMaintenance	datetime,
	        Cycles				int,
	        Uses				int,
	        Issues				int,
	        DueDate				datetime,
            WarningDate         datetime,
	
	        CONSTRAINT PK_ToolMaintenance PRIMARY KEY (ToolID, MasterMaintenanceID),
	        CONSTRAINT FK_ToolMaintenance_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_ToolMaintenance_MasterMaintenance FOREIGN KEY (MasterMaintenanceID) REFERENCES MasterMaintenance(ID)
        )";

        /// <summary>
        /// Tool nesting. ChildId alone is the key, so a tool can appear as a child only once, while
        /// a parent may have many children. TopParentId is required, so every row also names a
        /// top-level tool. ParentId, ChildId and TopParentId all reference Tools.
        /// </summary>
        private readonly string ToolsParentChildCreateScript =
           @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolsParentChild]
                        (
	                        ParentId            int		NOT NULL,
	                        ChildId		        int		NOT NULL,
                            LocationGenericsId  int,
	                        TopParentId         int		NOT NULL,
	
	                        CONSTRAINT PK_ToolsParentChild PRIMARY KEY (ChildId),
	                        CONSTRAINT FK_ToolsParentChild_Parent FOREIGN KEY (ParentId) REFERENCES Tools(ID),
	                        CONSTRAINT FK_ToolsParentChild_Child FOREIGN KEY (ChildId) REFERENCES Tools(ID),
                            CONSTRAINT FK_ToolsParentChild_LocationGenerics FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID),
	                        CONSTRAINT FK_ToolsParentChild_TopParent FOREIGN KEY (TopParentId) REFERENCES Tools(ID)
                        )";

        /// <summary>
        /// Statuses applied to tools. The key (ToolID, StatusID) allows several different statuses
        /// on one tool but the same status only once. EmployeeID and Info are optional, and
        /// DateApplied is required.
        /// </summary>
        private readonly string ToolStatusTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolStatus]
        (
	        ToolID				int				NOT NULL,
	        StatusID			int				NOT NULL,
            Info                int,
	        EmployeeID			int,
	        DateApplied			datetime		NOT NULL,
	
	        CONSTRAINT PK_ToolStatus PRIMARY KEY (ToolID, StatusID),
	        CONSTRAINT FK_ToolStatus_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_ToolStatus_StatusTypes FOREIGN KEY (StatusID) REFERENCES StatusTypes(ID),
	        CONSTRAINT FK_ToolStatus_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// A single-column list of domain names. The name is the key, so each domain is stored
        /// once, up to 255 characters.
        /// </summary>
        private readonly string UserDomainsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[UserDomains]
        (
	        Domain		" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	
	        CONSTRAINT PK_UserDomains PRIMARY KEY (Domain)
        )";

        /// <summary>
        /// Maps a legacy ID plus an 8-character serial number to a tool. The key is the (LegacyID,
        /// SerialNumber) pair, so one legacy ID may appear under several serials. Only service
        /// databases create this table.
        /// </summary>
        private readonly string LegacyToolsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[LegacyTools]
        (
            LegacyID        int       NOT NULL,
            SerialNumber    " + DalFactory.CHAR_CS(8) + @"   NOT NULL,
            ToolID          int       NOT NULL,

   	        CONSTRAINT PK_LegacyTools PRIMARY KEY (LegacyID, SerialNumber),
            CONSTRAINT FK_LegacyTools_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID)
        )";

        /// <summary>
        /// Pairs of profiles, both referencing Profiles, stored once per (GrantingProfileId,
        /// TargetProfileId) pair. This script and Profiles write the table name without brackets,
        /// and either form creates the same table name.
        /// </summary>
        private readonly string ProfilesGrantingTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"ProfilesGranting
        (
            GrantingProfileId int NOT NULL,
            TargetProfileId int NOT NULL,
                    
	        CONSTRAINT PK_ProfilesGranting PRIMARY KEY (GrantingProfileId, TargetProfileId),
            CONSTRAINT FK_ProfilesGranting_GrantingProfileId FOREIGN KEY (GrantingProfileId) REFERENCES Profiles(ID),
            CONSTRAINT FK_ProfilesGranting_TargetProfileId FOREIGN KEY (TargetProfileId) REFERENCES Profiles(ID)
        )";

        /// <summary>
        /// One signature record per pocket, with unbounded NVARCHAR_MAX text. Signature is required
        /// and Constants is optional. Only device databases create this table, after Pockets, which
        /// it references.
        /// </summary>
        private readonly string PocketSignaturesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[PocketSignatures]
        (
	        PocketID	    int			    NOT NULL,
	        TimeUpdated	    datetime		NOT NULL,
            TrainingType    int             NOT NULL,
	        Signature		" + DalFactory.NVARCHAR_MAX() + @"	NOT NULL,
	        Constants		" + DalFactory.NVARCHAR_MAX() + @",
	
	        CONSTRAINT PK_PocketID PRIMARY KEY (PocketID),
            CONSTRAINT FK_PocketSignatures_Pockets FOREIGN KEY (PocketID) REFERENCES Pockets(ID)
        )";

        /// <summary>
        /// File transfer entries with an identity ID, required type and direction fields, an
        /// optional file name, and start and end times. No comma follows EndTime, so the
        /// IDENTITY_PK_CONSTRAINT text is joined straight after it. Only device databases create
        /// this table.
        /// </summary>
        private readonly string FileTransferRequestsTableCreateScript =
           @"CREATE TABLE " + DalFactory.SCHEMA + @"FileTransferRequests
        (
            ID			            " + DalFactory.IDENTITY + @",
            Type                    int NOT NULL,
            TypeIndex               int NOT NULL,
            DownloadFromService     int NOT NULL,
            FileName                " + DalFactory.NVARCHAR_CI(256) + @",
            StartTime   DateTime,
            EndTime     DateTime
            
            " + DalFactory.IDENTITY_PK_CONSTRAINT("FileTransferRequests", "ID") + @"
        )";


        /// <summary>
        /// One row per drawer number holding training and bad-scan flags, each paired with a date.
        /// Every column is NOT NULL, so a row needs dates even when the matching flags are false.
        /// Only device databases create this table.
        /// </summary>
        private readonly string DrawerDataTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[DrawerData]
        (
	        DrawerNumber                    int			NOT NULL,
	        ValidCameraTraining	            bit     	NOT NULL,
            CameraTrainingDateTime          datetime    NOT NULL,
            ValidSignatureTraining	        bit         NOT NULL,
            FullSignatureTrainingDateTime   datetime    NOT NULL,
            HasIndividualSignatureTraining  bit         NOT NULL,
            IndividualSignatureTrainingDateTime datetime   NOT NULL,
            BadScan                         bit         NOT NULL,
            BadScanDateTime                 datetime    NOT NULL,
	        
	        CONSTRAINT PK_DrawerData PRIMARY KEY (DrawerNumber)
        )";

        /// <summary>
        /// Sessions keyed by (LocationID, SessionID), so a session number only has to be unique
        /// within its location. SerialNumber is 8 characters, like Devices.SerialNumber, but has no
        /// foreign key to Devices. The end time is stored as a 14-character string. Only service
        /// databases create this table.
        /// </summary>
        private readonly string SessionsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[Sessions]
        (
            LocationID      int NOT NULL,
            SessionID       int NOT NULL,
            SerialNumber	" + DalFactory.CHAR_CI(8) + @" NOT NULL,
            EndTimeString   " + DalFactory.CHAR_CI(14) + @" NOT NULL,
            
            CONSTRAINT PK_Sessions PRIMARY KEY (LocationID, SessionID),
            CONSTRAINT FK_Sessions_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// Links audit types to the locations they apply to. The composite key allows each pair
        /// only once, and AuditTypes and Locations must exist first.
        /// </summary>
        private readonly string AuditTypes_LocationsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_Locations]
        (
            AuditTypeID int		NOT NULL,
            LocationID  int		NOT NULL,
            
	        CONSTRAINT PK_AuditTypes_Locations PRIMARY KEY (AuditTypeID, LocationID),
	        CONSTRAINT FK_AuditTypes_Locations_AuditTypes FOREIGN KEY (AuditTypeId) REFERENCES AuditTypes(ID),
	        CONSTRAINT FK_AuditTypes_Locations_Locations FOREIGN KEY (LocationId) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// Links audit types to status types, with one row per pair. Both sides must exist first,
        /// so this runs after AuditTypes and StatusTypes.
        /// </summary>
        private readonly string AuditTypes_StatusTypesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_StatusTypes]
        (
            AuditTypeID     int		NOT NULL,
            StatusTypeID    int		NOT NULL,
            
	        CONSTRAINT PK_AuditTypes_StatusTypes PRIMARY KEY (AuditTypeID, StatusTypeID),
	        CONSTRAINT FK_AuditTypes_StatusTypes_AuditTypes FOREIGN KEY (AuditTypeId) REFERENCES AuditTypes(ID),
	        CONSTRAINT FK_AuditTypes_StatusTypes_StatusTypes FOREIGN KEY (StatusTypeID) REFERENCES StatusTypes(ID)
        )";

        /// <summary>
        /// Links audit types to maintenance types, with one row per pair, after AuditTypes and
        /// MaintenanceTypes exist.
        /// </summary>
        private readonly string AuditTypes_MaintenanceTypesTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_MaintenanceTypes]
        (
            AuditTypeID          int		NOT NULL,
            MaintenanceTypeID    int		NOT NULL,
            
	        CONSTRAINT PK_AuditTypes_MaintenanceTypes PRIMARY KEY (AuditTypeID, MaintenanceTypeID),
	        CONSTRAINT FK_AuditTypes_MaintenanceTypes_AuditTypes FOREIGN KEY (AuditTypeID) REFERENCES AuditTypes(ID),
	        CONSTRAINT FK_AuditTypes_MaintenanceTypes_MaintenanceTypes FOREIGN KEY (MaintenanceTypeID) REFERENCES MaintenanceTypes(ID)
        )";

        /// <summary>
        /// Quantity limits for one master tool at one location. The key allows one row per pair.
        /// All four limits are nullable decimal(9,2) values, and no check relates Minimum to
        /// Maximum or ReorderPoint to either.
        /// </summary>
        private readonly string ToolQuantityMonitorsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolQuantityMonitors]
        (
	        LocationID	    int			NOT NULL,
	        MasterToolID	int			NOT NULL,
	        Minimum			decimal(9,2),
            Maximum			decimal(9,2),
            ReorderPoint	decimal(9,2),
            ReorderQuantity	decimal(9,2),
	
	        CONSTRAINT PK_ToolQuantityMonitors PRIMARY KEY (LocationID, MasterToolID),
	        CONSTRAINT FK_ToolQuantityMonitors_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_ToolQuantityMonitors_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID)
        )";

        /// <summary>
        /// Items with an identity ID and a required owner employee. StatusFlags is a bigint that
        /// becomes 0 when an insert leaves it out. PartNumber and Description may not be empty, and
        /// Notes may be null. Only service databases create this table, just before ToolsInProcess,
        /// which references it.
        /// </summary>
        private readonly string PersonalToolsTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[PersonalTools]
                (
	            ID					" + DalFactory.IDENTITY + @",
                OwnerID             int                             NOT NULL,
	            PartNumber			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	            Description			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	            Notes			    " + DalFactory.NVARCHAR_CI(255) + @",
                StatusFlags         bigint                          NOT NULL    CONSTRAINT DF_PersonalTools_StatusFlags DEFAULT 0
	
                " + DalFactory.IDENTITY_PK_CONSTRAINT("PersonalTools", "ID") + @",
                CONSTRAINT FK_PersonalTools_Employees_Owner FOREIGN KEY (OwnerID) REFERENCES Employees(ID),
                CONSTRAINT CheckPersonalToolsPartNumber CHECK (PartNumber <> ''),
                CONSTRAINT CheckPersonalToolsDescription CHECK (Description <> '')
            )";

        /// <summary>
        /// Holds nothing but an identity ID, so a bag exists only as a generated number. Tags and
        /// ToolsInProcess point at it. Service databases create it early, in the first creation
        /// group, because TagsTableCreateScript adds its foreign key to this table on service
        /// databases.
        /// </summary>
        private readonly string TrackingBagTableCreateScript =
           @"CREATE TABLE " + DalFactory.SCHEMA + @"TrackingBags
        (
            ID			            " + DalFactory.IDENTITY + @"
            
            " + DalFactory.IDENTITY_PK_CONSTRAINT("TrackingBags", "ID") + @"
        )";

        /// <summary>
        /// Optional extra data for a master tool, at most one row per MasterToolID, with unbounded
        /// NVARCHAR_MAX text.
        /// </summary>
        private readonly string MasterToolsDataTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterToolsData]
                (
	                MasterToolID	    int				NOT NULL,
	                SignatureConstants	" + DalFactory.NVARCHAR_MAX() + @",
	
	                CONSTRAINT PK_MasterToolID PRIMARY KEY (MasterToolID),
                    CONSTRAINT FK_MasterToolsData_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID)
                )";

        /// <summary>
        /// Single-column list of work-order names. The key on Name rejects duplicates.
        /// </summary>
        private readonly string WorkOrderWhiteListTableCreateScript =
            @"CREATE TABLE " + DalFactory.SCHEMA + @"[WorkOrderWhiteList]
        (
	        Name " + DalFactory.NVARCHAR_CI(50) + @" NOT NULL,
	
	        CONSTRAINT PK_WorkOrderWhiteList PRIMARY KEY (Name)
        )";

        #region Methods with Environment Specific Versions

        /// <summary>
        /// Instance field initializers cannot read other instance fields, so every script that
        /// depends on mIsServiceDb or mIsAdminDb is a getter, and its text is rebuilt on each read.
        /// On service databases {3} makes ToolID NOT NULL and {8} adds UQ_Devices_Tools, so each
        /// device has exactly one tool and no two devices share it. On other targets ToolID is
        /// nullable and may repeat. UQ_Devices_Locations lets an inventory location belong to only
        /// one device.
        /// </summary>
        private string DevicesTableCreateScript
        {
            get
            {
                // Any literal brace added to this format string has to be doubled, or
                // string.Format throws a FormatException. {8} carries its own trailing comma, so
                // UQ_Devices_Locations follows a valid separator whether or not it is empty.
                // DetectionTolerance gets its default of 0 through {4}.
                return string.Format(@"CREATE TABLE {0}[Devices]
        (
	        SerialNumber		{1}		NOT NULL,
	        SoftwareVersion		{2} NOT NULL,
	        LastConnect			datetime,
	        InventoryLocationID	int			NOT NULL,
	        ToolID				int			{3},
            DetectionTolerance  int         NOT NULL DEFAULT {4},
            PcInfo              {5},
            OsVersion           {6},
            HwInfo              {7},
	
	        CONSTRAINT PK_Devices PRIMARY KEY (SerialNumber),
	        CONSTRAINT FK_Devices_Locations FOREIGN KEY (InventoryLocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_Devices_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
            {8}
	        CONSTRAINT UQ_Devices_Locations UNIQUE (InventoryLocationID)
        )", DalFactory.SCHEMA, DalFactory.CHAR_CI(8), DalFactory.NVARCHAR_CI(32), mIsServiceDb ? "NOT NULL" : "NULL", 0, DalFactory.NVARCHAR_CI(255), DalFactory.NVARCHAR_CI(64), DalFactory.NVARCHAR_CI(255), mIsServiceDb ? "CONSTRAINT UQ_Devices_Tools UNIQUE (ToolID)," : string.Empty);
            }
        }

        /// <summary>
        /// ID becomes IDENTITY(1,1) only on service databases. On other targets callers must supply
        /// it, as InsertSuperUser does with Id 1.
        /// </summary>
        private string EmployeesTableCreateScript
        {
            get
            {
                // Three statements: the table, then two filtered unique indexes. The CHECKs forbid
                // empty CustomerID and UserName values, so an employee without one must store
                // NULL. The indexes then make values unique only among non-null rows: two
                // employees with a null UserName are allowed, but two with the same user name are
                // rejected.
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Employees]
            (
	            ID					int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	            Deactivated			bit				NOT NULL,
	            LastName			" + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	            FirstName			" + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	            MiddleInitial		" + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	            Title				" + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
                DisplayName         " + DalFactory.NVARCHAR_CI(250) + @"   NOT NULL,
	            CustomerID			" + DalFactory.NVARCHAR_CI(255) + @",
	            UserName			" + DalFactory.NVARCHAR_CI(55) + @",
	            HomeLocationID		int				NOT NULL,
	            ShiftID				int,
	            ImageUpdated		datetime,
	            Email				" + DalFactory.NVARCHAR_CI(55) + @",
	            CellPhone			" + DalFactory.NVARCHAR_CI(55) + @",
	            Carrier				int,
                Language            int,
	
	            CONSTRAINT PK_Employees PRIMARY KEY (ID),
	            CONSTRAINT FK_Employees_Locations FOREIGN KEY (HomeLocationID) REFERENCES Locations(ID),
	            CONSTRAINT FK_Employees_Shifts FOREIGN KEY (ShiftID) REFERENCES Shifts(ID),
                CONSTRAINT CheckEmployeesCustomerId CHECK (CustomerID <> ''),
                CONSTRAINT CheckEmployeesUserName CHECK (UserName <> '')
            );

            -- Define a unique filtered index to force only non-nulls to be unique
            CREATE UNIQUE INDEX IDX_Employees_CustomerID
            ON Employees(CustomerID)
            WHERE CustomerID IS NOT NULL;

            CREATE UNIQUE INDEX IDX_Employees_UserName
            ON Employees(Username)
            WHERE UserName IS NOT NULL";
            }
        }

        /// <summary>
        /// Certification names come from CustomText, which must exist first. PinRequired defaults
        /// to 0 when an insert leaves it out, and ID is an identity only on service databases.
        /// </summary>
        private string CertificationsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Certifications]
                (
	                ID				int		" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                CustomTextID	int		NOT NULL,
	                PinRequired     bit		NOT NULL DEFAULT 0,
	
	                CONSTRAINT PK_Certifications PRIMARY KEY (ID),
	                CONSTRAINT FK_Certifications_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID)
                )";
            }
        }

        /// <summary>
        /// Settings for each location, keyed by LocationID, so a location has at most one row.
        /// Columns marked NOT NULL without a DEFAULT must be given on every insert, which includes
        /// the root row that InsertRootLocation adds.
        /// </summary>
        private string ConfigsTableCreateScript
        {
            get
            {
                // CheckConfigAudioAlertLevel limits AudioAlertLevel to 0, 1 or 2.
                // CheckConfigArchiveImageQuality accepts 1 to 100, so 0 is rejected and 100
                // passes. TambourImage defaults to the second format argument. LocalFileServerId
                // is optional, but when set it must match a LocalFileServers row, so that table is
                // created earlier.
                return string.Format(@"CREATE TABLE {0}[Configs]
            (
	            LocationID				int     NOT NULL,
	            LocalFileServerId		int,
	            ArchiveImageOpenSaved	bit     NOT NULL,
	            ArchiveImageCloseSaved	bit	    NOT NULL,
	            DualAuditForce			bit	    NOT NULL,
	            ReturnOthersToolPrompt	bit		NOT NULL,
	            InactivityTimeoutSeconds int    NOT NULL,
                DrawerOpenTimeoutSeconds int    NOT NULL,
                LockAtDrawerOpenTimeout bit     NOT NULL,
	            CompleteDrawerOpenForce	bit		NOT NULL,
	            Language				int		NOT NULL,
	            WorkOrderEntryEnabled	bit		NOT NULL,
	            VerifyRequires2ndBadge	bit		NOT NULL,
	            AuditDrawerConfirm		bit		NOT NULL,
	            AuditToolConfirm		bit		NOT NULL,
	            ArchiveImageQuality		int		NOT NULL,
	            LogOutAlertWarning		int		NOT NULL,
	            AudioAlertLevel			int		NOT NULL,
	            RequireEmployeeSignature bit	NOT NULL CONSTRAINT DEF_RequireEmployeeSignature DEFAULT 0,
                IssuedToolLockOut       int     NOT NULL DEFAULT 0,
                CribSessionTimeoutSeconds int    NOT NULL,
	            CompleteCribSessionOnBadgeScan	bit		NOT NULL,
	            RequireKitLocationInspection	bit		NOT NULL,
                AdminSessionTimeoutSeconds int    NOT NULL,
                PortalSessionTimeoutSeconds int    NOT NULL,
	            SuppressWorkLocationsPrompt bit	NOT NULL,
                ToolCribNoAttendantSessions bit NOT NULL,
	            LockerHubAllowMultiSelectReturn bit NOT NULL,
                ToolScanActions         int     NOT NULL DEFAULT 0,
                ToolConfirms            int     NOT NULL DEFAULT 0,
                RebootDayTimeMinutes    int,
                WorkOrderUiOption       int     NOT NULL DEFAULT 0,
                ZoomIdEnabled           bit     NOT NULL DEFAULT 1,
                TambourImage            int     NOT NULL DEFAULT {1},

	            CONSTRAINT PK_Configs PRIMARY KEY (LocationID),
                CONSTRAINT FK_Configs_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	            CONSTRAINT CheckConfigAudioAlertLevel CHECK
	            (
		            AudioAlertLevel >= 0 AND AudioAlertLevel <= 2
	            ),
	            CONSTRAINT CheckConfigArchiveImageQuality CHECK
	            (
		            ArchiveImageQuality > 0 AND ArchiveImageQuality <= 100
	            ),
	            CONSTRAINT FK_Configs_LocalFileServers FOREIGN KEY (LocalFileServerId) REFERENCES LocalFileServers(ID)
                
            )", DalFactory.SCHEMA, 3);
            }
        }

        /// <summary>
        /// One nullable 255-length text column per language code, plus a required Localized flag.
        /// ID is an identity only on service databases. Many tables reference this one for names,
        /// so CreateDatabaseTablesFromScratch creates it first and DropAllTables drops it last.
        /// </summary>
        private string CustomTextTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[CustomText]
                (
	                ID	int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @"   NOT NULL,
	                Localized bit NOT NULL,

	                en	" + DalFactory.NVARCHAR_CI(255) + @",
	                fr	" + DalFactory.NVARCHAR_CI(255) + @",
	                de	" + DalFactory.NVARCHAR_CI(255) + @",
	                it	" + DalFactory.NVARCHAR_CI(255) + @",
	                pt	" + DalFactory.NVARCHAR_CI(255) + @",
	                es	" + DalFactory.NVARCHAR_CI(255) + @",
	                ja	" + DalFactory.NVARCHAR_CI(255) + @",
	                ko	" + DalFactory.NVARCHAR_CI(255) + @",
	                zh	" + DalFactory.NVARCHAR_CI(255) + @",
	
	                CONSTRAINT PK_CustomText PRIMARY KEY (ID)
                )";
            }
        }

        private string DefaultToolsTableCreateScript
        {
            get
            {
                // The unique index covers (PartNumber, IssueBehavior) only where ID is at least
                // {4}, which is LOCAL_RESERVED_ID_LIMIT. So two rows with IDs 100000 and 100001
                // and the same part number and behavior clash. Two rows inserted with IDs 5 and 6
                // may share them. MasterTools must exist first because of MasterIdDefault.
                return string.Format(@"CREATE TABLE {0}[DefaultTools]
            (
	            ID					int				{1} NOT NULL,
	            PartNumber			{2}	NOT NULL,
	            Description			{3}	NOT NULL,
	            MasterIdDefault		int				NOT NULL,
                IssueBehavior		int				NOT NULL,
	
	            CONSTRAINT PK_DefaultTools PRIMARY KEY (ID),
	            CONSTRAINT FK_DefaultTools_MasterTools FOREIGN KEY (MasterIdDefault) REFERENCES MasterTools(ID)
            );
            -- Define a unique filtered index to force only non-nulls to be unique
            CREATE UNIQUE INDEX IDX_DefaultTools_PartNumber_IB
            ON DefaultTools(PartNumber, IssueBehavior)
            WHERE ID >= {4};",
                    DalFactory.SCHEMA, mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty,
                    DalFactory.NVARCHAR_CI(255), DalFactory.NVARCHAR_CI(255), LOCAL_RESERVED_ID_LIMIT);
            }
        }

        /// <summary>
        /// A group name must be non-empty and unique across all groups. UQ_Groups_Name has no
        /// filter, so deactivated groups still hold their names. ID is an identity only on service
        /// databases.
        /// </summary>
        private string GroupsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Groups]
            (
	            ID				int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	            Deactivated		bit					NOT NULL,
	            Name			" + DalFactory.NVARCHAR_CI(50) + @"		NOT NULL,
	            HomeLocationID	int					NOT NULL,
	
	            CONSTRAINT PK_Groups PRIMARY KEY (ID),
	            CONSTRAINT FK_Groups_Locations FOREIGN KEY (HomeLocationID) REFERENCES Locations(ID),
	            CONSTRAINT UQ_Groups_Name UNIQUE (Name),
                CONSTRAINT CheckGroupsBlankName CHECK (Name <> '')
            )";
            }
        }

        /// <summary>
        /// Issue records linking a tool to an employee, with an optional location, generic and work
        /// order. The key is ToolID, so a tool has at most one issue row at a time. ToolID and
        /// LoggingToolID both reference Tools.
        /// </summary>
        private string IssuedToolsTableCreateScript
        {
            get
            {
                // {2} and {3} are the integer values of IssueBehaviors.Return and
                // IssueBehaviors.Stock. CheckIssueBehavior rejects the Return behavior in this
                // table. CheckQuantity allows a quantity other than 1 only for Stock, and then
                // only above 0. For example, Stock with 2.50 passes, Stock with 0 fails, and any
                // other behavior with 2 fails.
                return string.Format(@"CREATE TABLE {0}[IssuedTools]
                    (
	                    ToolID				        int				NOT NULL,
                        LoggingToolID               int             NOT NULL,
	                    EmployeeID			        int				NOT NULL,
	                    LocationID			        int,
	                    GenericID			        int,
	                    WorkOrder			        {1},
	                    IssuedTime			        datetime		NOT NULL,
	                    InTransit			        bit				NOT NULL,
	                    Quantity			        decimal(9,2)    NOT NULL,
	                    IssueBehavior		        int				NOT NULL,
	
                        CONSTRAINT PK_IssuedTools PRIMARY KEY (ToolID),
                        CONSTRAINT FK_IssuedTools_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                        CONSTRAINT FK_IssuedTools_Tools_Log FOREIGN KEY (LoggingToolID) REFERENCES Tools(ID),
	                    CONSTRAINT FK_IssuedTools_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
	                    CONSTRAINT FK_IssuedTools_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                    CONSTRAINT FK_IssuedTools_LocationGenerics FOREIGN KEY (GenericID) REFERENCES LocationGenerics(ID),
                        CONSTRAINT CheckIssueBehavior CHECK (IssueBehavior <> {2}),
                        CONSTRAINT CheckQuantity CHECK ((Quantity = 1) 
                                OR ((IssueBehavior = {3}) 
                                        AND (Quantity > 0)))
                    );", DalFactory.SCHEMA, DalFactory.NVARCHAR_CI(50), (int)IssueBehaviors.Return, (int)IssueBehaviors.Stock);
            }
        }

        /// <summary>
        /// Required server path and notes. ID is an identity only on service databases. Configs
        /// references this table, so it is created in the first group.
        /// </summary>
        private string LocalFileServersTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocalFileServers]
            (
	            ID				int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	            ServerPath		" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	            Notes			" + DalFactory.NVARCHAR_CI(255) + @"   NOT NULL,
	
	            CONSTRAINT PK_LocalFileServers PRIMARY KEY (ID)
            )";
            }
        }

        /// <summary>
        /// A generic name must be unique, and Types becomes 0 through a named default when an
        /// insert leaves it out. ID is an identity only on service databases.
        /// </summary>
        private string LocationGenericsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationGenerics]
                (
	                ID					int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
                    Types               int NOT NULL CONSTRAINT DEF_LocationGenerics_Types DEFAULT 0,
	
	                CONSTRAINT PK_LocationGenerics PRIMARY KEY (ID),
	                CONSTRAINT UQ_LocationGenerics_Name UNIQUE (Name)
                )";
            }
        }

        /// <summary>
        /// A location may refer to a template. Name must be non-empty, and CustomerID must be
        /// either NULL or non-empty. The filtered index then makes non-null customer IDs unique. ID
        /// is an identity only on service databases, and InsertRootLocation passes the root ID
        /// explicitly.
        /// </summary>
        private string LocationsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Locations]
                (
	                ID					int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Deactivated			bit				NOT NULL,
	                CustomerID			" + DalFactory.NVARCHAR_CI(255) + @",
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                TemplateID			int,
	                LocationType		int					NOT NULL,
	                Notes				" + DalFactory.NVARCHAR_CI(255) + @",
	
	                CONSTRAINT PK_Locations PRIMARY KEY (ID),
	                CONSTRAINT FK_Locations_LocationTemplates FOREIGN KEY (TemplateID) REFERENCES LocationTemplates(ID),
                    CONSTRAINT CheckLocationsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckLocationsBlankCustomerId CHECK (CustomerId <> '')
                );

                -- Define a unique filtered index to force only non-nulls to be unique
                CREATE UNIQUE INDEX IDX_Locations_CustomerID
                ON Locations(CustomerID)
                WHERE CustomerID IS NOT NULL";
            }
        }

        /// <summary>
        /// Template names are unique. Locations references this table, so it is created in the
        /// first group.
        /// </summary>
        private string LocationTemplatesTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationTemplates]
                (
	                ID	 int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name " + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	
	                CONSTRAINT PK_LocationTemplates PRIMARY KEY (ID),
	                CONSTRAINT UQ_LocationTemplates_Name UNIQUE (Name)
                )";
            }
        }

        /// <summary>
        /// Holds only an ID and a CustomText reference. InsertBackwardsCompatibleEntries adds the
        /// Calibration and Inspection rows with IDs taken from the MaintenanceTypes enum.
        /// </summary>
        private string MaintenanceTypesTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[MaintenanceTypes]
                (
	                ID				int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                CustomTextID	int	NOT NULL,
	
	                CONSTRAINT PK_MaintenanceTypes PRIMARY KEY (ID),
	                CONSTRAINT FK_MaintenanceTypes_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID)
                )";
            }
        }

        /// <summary>
        /// Maintenance rules per master tool and maintenance type, with nullable overdue and
        /// warning limits in days, cycles, uses and issues, plus an initial overdue day count. The
        /// identity text here is written with a space, as IDENTITY(1, 1), and SQL reads it the same
        /// as IDENTITY(1,1).
        /// </summary>
        private string MasterMaintenanceTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterMaintenance]
                (
	                ID					int				" + (mIsServiceDb ? "IDENTITY(1, 1)" : string.Empty) + @" NOT NULL,

                    MasterToolID		int				NOT NULL,
	                MaintenanceTypeID	int				NOT NULL,
	                OverdueDays			int,
	                OverdueMaintCycles	int,
	                OverdueUses			int,
	                OverdueIssues		int,
	                WarningDays			int,
	                WarningMaintCycles	int,
	                WarningUses			int,
	                WarningIssues		int,
                    InitialOverdueDays  int,
	
	                CONSTRAINT PK_MasterMaintenance PRIMARY KEY (ID),
	                CONSTRAINT FK_MasterMaintenance_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterMaintenance_MaintenanceTypes FOREIGN KEY (MaintenanceTypeID) REFERENCES MaintenanceTypes(ID)
                )";
            }
        }

        private string MasterToolsTableCreateScript
        {
            get
            {
                // ID gets IDENTITY_LOCAL_RESERVED_CLAUSE on service databases. On other targets
                // the column is a plain int that the primary key still requires. DefaultTolerance
                // is NULL or lies between {4} and {5}, -10 and 10 inclusive, so -10 passes and 11
                // fails. PartNumber and Description may not be empty. Units and Verifications must
                // exist first.
                return string.Format(@"CREATE TABLE {0}[MasterTools]
                (
	                ID					        int				{1},
	                Deactivated			        bit				NOT NULL,
	                PartNumber			        {2}	NOT NULL,
	                Description			        {3}	NOT NULL,
                    IssueBehavior		        int				NOT NULL,
	                ImageUpdated		        datetime,
	                IssueUnit			        int,
	                ReturnVerify		        int,
	                IssueVerify			        int,
                    DefaultTolerance            int,
                    RecordChildEvents           bit             NOT NULL,
                    StatusOnTemplateMismatch    bit             NOT NULL,
	
	                CONSTRAINT PK_MasterTools PRIMARY KEY (ID),
	                CONSTRAINT FK_MasterTools_Units FOREIGN KEY (IssueUnit) REFERENCES Units(ID),
	                CONSTRAINT FK_MasterTools_Verifications_Return FOREIGN KEY (ReturnVerify) REFERENCES Verifications(ID),
	                CONSTRAINT FK_MasterTools_Verifications_Issue FOREIGN KEY (IssueVerify) REFERENCES Verifications(ID),
                    CONSTRAINT CheckMasterToolsPartNumber CHECK (PartNumber <> ''),
                    CONSTRAINT CheckMasterToolsDescription CHECK (Description <> ''),
                    CONSTRAINT CheckMasterToolsDefaultTolerance CHECK (DefaultTolerance IS NULL OR 
                        (DefaultTolerance >= {4} AND DefaultTolerance <= {5}))
                )",
                    DalFactory.SCHEMA, mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty,
                    DalFactory.NVARCHAR_CI(255), DalFactory.NVARCHAR_CI(255), -10, 10);
            }
        }

        /// <summary>
        /// Each of the three CHECKs demands exactly one choice. The source is a single StatusID,
        /// all statuses, or alerts. The destination is an employee or a group. Delivery is email or
        /// text. For example, StatusID 5 with AllStatuses 1 fails, and a row with StatusID NULL,
        /// AllStatuses 0 and Alerts 0 also fails because no source is chosen.
        /// </summary>
        private string NotificationsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Notifications]
        (
	        ID					" + DalFactory.IDENTITY + @",
	        SourceLocationID	int             NOT NULL,
	        DestEmployeeID		int,
	        DestGroupID			int,
	        StatusID			int,
            AllStatuses         bit				NOT NULL,
            Alerts              bit				NOT NULL,
	        SendEmail			bit				NOT NULL,
	        SendText			bit				NOT NULL
	
	        " + DalFactory.IDENTITY_PK_CONSTRAINT("Notifications", "ID") + @",
	        CONSTRAINT FK_Notifications_Source_Locations FOREIGN KEY (SourceLocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_Notifications_Dest_Employees FOREIGN KEY (DestEmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT FK_Notifications_Dest_Groups FOREIGN KEY (DestGroupID) REFERENCES Groups(ID),
	        CONSTRAINT FK_Notifications_Status_StatusTypes FOREIGN KEY (StatusID) REFERENCES StatusTypes(ID),
	        CONSTRAINT CheckNotificationsSource CHECK
	        (
		        (StatusID IS NOT NULL AND AllStatuses = 0 AND Alerts = 0) OR
		        (StatusID IS NULL AND AllStatuses = 1 AND Alerts = 0) OR
		        (StatusID IS NULL AND AllStatuses = 0 AND Alerts = 1)
	        ),
	        CONSTRAINT CheckNotificationsDest CHECK
	        (
		        (DestEmployeeID IS NULL AND DestGroupID IS NOT NULL) OR
		        (DestEmployeeID IS NOT NULL AND DestGroupID IS NULL)
	        ),
	        CONSTRAINT CheckNotificationsSendType CHECK
	        (
		        (SendEmail = 1 AND SendText = 0) OR
                (SendEmail = 0 AND SendText = 1)
	        )
        )";
            }
        }

        /// <summary>
        /// A profile may point to a replacement profile in the same table. CheckProfilesProtected
        /// allows a replacement only when Protected is 0. The filtered unique index covers rows
        /// whose ReplacementProfileId is NULL, so several profiles may share a name as long as all
        /// but one of them have a replacement set.
        /// </summary>
        private string ProfilesTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"Profiles
                (
	                ID					int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
                    Protected       bit NOT NULL,
	                Name				" + DalFactory.NVARCHAR_CI(255) + @" NOT NULL,
	                ReplacementProfileId	int,
                    
	                CONSTRAINT PK_Profiles PRIMARY KEY (ID),
                    CONSTRAINT FK_Profiles_Profiles FOREIGN KEY (ReplacementProfileId) REFERENCES Profiles(ID),
                    CONSTRAINT CheckProfilesProtected CHECK
	                (
		                (Protected <> 0 AND ReplacementProfileId IS NULL) OR (Protected = 0)
	                ),
                    CONSTRAINT CheckProfilesBlankName CHECK (Name <> '')
                );

                -- Define a unique filtered index to force active profile names to be unique
                CREATE UNIQUE INDEX IDX_Profiles_Active_Name
                ON Profiles(Name)
                WHERE ReplacementProfileId IS NULL";
            }
        }

        /// <summary>
        /// Rectangles given as X, Y, Width and Height, with no range checks. On service databases
        /// ID uses IDENTITY_LOCAL_RESERVED_CLAUSE. The column omits NOT NULL, but the primary key
        /// still makes it required.
        /// </summary>
        private string ROIsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ROIs]
                (
	                ID			int " + (mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty) + @",
	                X			int		NOT NULL,
	                Y			int		NOT NULL,
	                Width		int		NOT NULL,
	                Height		int		NOT NULL,

                    CONSTRAINT PK_ROIs PRIMARY KEY (ID)
                )";
            }
        }

        /// <summary>
        /// The CHECKs require exactly one of a standard or custom report, exactly one destination
        /// (employee or group), and exactly one of DayOfWeek or DayOfMonth. TimeOfDayMinutes must
        /// be 0 to 1439, so 14:30 is stored as 870. DayOfMonth must be -1 or 1 to 31, and DayOfWeek
        /// 1 to 255. Only ReportCustomID has a report foreign key, so Reports is created just
        /// before this table.
        /// </summary>
        private string ScheduledReportsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ScheduledReports]
        (
	        ID						int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
            LocationID              int                 NOT NULL,
	        Description				" + DalFactory.NVARCHAR_CI(255) + @"		NOT NULL,
	        ReportStandardID		int,
	        ReportCustomID			int,
	        AttachmentType			int					NOT NULL,
	        DestEmployeeID			int,
	        DestGroupID				int,
	        Language				int					NOT NULL,
	        DateTimeFormat			" + DalFactory.NVARCHAR_CS(12) + @"		NOT NULL,
	        TimeZoneID				" + DalFactory.NVARCHAR_CS(255) + @"		NOT NULL,
	        TimeOfDayMinutes		int					NOT NULL,
	        DayOfWeek				int,
	        DayOfMonth				int,
	
	        CONSTRAINT PK_ScheduledReports PRIMARY KEY (ID),
	        CONSTRAINT FK_ScheduledReports_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_ScheduledReports_Reports FOREIGN KEY (ReportCustomID) REFERENCES Reports(ID),
	        CONSTRAINT FK_ScheduledReports_Dest_Groups FOREIGN KEY (DestGroupID) REFERENCES Groups(ID),
	        CONSTRAINT FK_ScheduledReports_Dest_Employees FOREIGN KEY (DestEmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT CheckScheduledReportsRunType CHECK
	        (
		        (ReportStandardID IS NULL AND ReportCustomID IS NOT NULL) OR
		        (ReportStandardID IS NOT NULL AND ReportCustomID IS NULL)
	        ),
	        CONSTRAINT CheckScheduledReportsDest CHECK
	        (
		        (DestEmployeeID IS NULL AND DestGroupID IS NOT NULL) OR
		        (DestEmployeeID IS NOT NULL AND DestGroupID IS NULL)
	        ),
	        CONSTRAINT CheckScheduledExecutionDays CHECK
	        (
		        (DayOfWeek IS NULL AND DayOfMonth IS NOT NULL) OR
		        (DayOfWeek IS NOT NULL AND DayOfMonth IS NULL)
	        ),
            CONSTRAINT CheckScheduledReportsTimeofDayMinutes CHECK
	        (
		        TimeOfDayMinutes >= 0 AND TimeOfDayMinutes < 1440
	        ),
            CONSTRAINT CheckScheduledExecutionDayOfMonth CHECK
	        (
		        (DayOfMonth IS NULL OR DayOfMonth = -1 OR (DayOfMonth > 0 AND DayOfMonth < 32))
	        ),
            CONSTRAINT CheckScheduledExecutionDayOfWeek CHECK
	        (
		        (DayOfWeek IS NULL OR (DayOfWeek > 0 AND DayOfWeek < 256))
	        )
        )";
            }
        }

        /// <summary>
        /// Shift names must be unique and non-empty. StartTime, EndTime and DayCode are plain
        /// required integers with no checks. ID is an identity only on service databases.
        /// </summary>
        private string ShiftsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Shifts]
                (
	                ID					int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                StartTime			int				NOT NULL,
	                EndTime				int				NOT NULL,
	                DayCode				int				NOT NULL,
	
	                CONSTRAINT PK_Shifts PRIMARY KEY (ID),
	                CONSTRAINT UQ_Shifts_Name UNIQUE (Name),
                    CONSTRAINT CheckShiftsBlankName CHECK (Name <> '')
                )";
            }
        }

        /// <summary>
        /// ID starts at 1000 on service databases. The filtered unique index covers only rows whose
        /// Owner is NULL, so reports without an owner need distinct names while owned reports may
        /// repeat a name. Name, Description and Data may not be empty.
        /// </summary>
        private string ReportsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Reports]
                (
	                ID					int				" + (mIsServiceDb ? "IDENTITY(1000,1)" : string.Empty) + @" NOT NULL,
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                Description			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                ReportType			int				NOT NULL,
	                Owner				int,
	                Data				" + DalFactory.NVARCHAR_MAX() + @"	NOT NULL,
	
	                CONSTRAINT PK_Reports PRIMARY KEY (ID),
                    CONSTRAINT FK_Reports_Employees FOREIGN KEY (Owner) REFERENCES Employees(ID),
                    CONSTRAINT CheckReportsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckReportsBlankDescription CHECK (Description <> ''),
                    CONSTRAINT CheckReportsBlankData CHECK (Data <> '')
                );

            -- Define a unique filtered index to force only non-nulls to be unique
            CREATE UNIQUE INDEX IDX_Reports_Name
            ON Reports(Name)
            WHERE Owner IS NULL";
            }
        }

        private string TagsTableCreateScript
        {
            get
            {
                // Each tag string is stored once. CheckTagsOneLink requires exactly one of ToolID,
                // LocationID, MasterToolID and TrackingID, so a tag with both a tool and a
                // location, or with none, is rejected. The TrackingBags foreign key is added only
                // on service databases, the one target that creates TrackingBags, and it ends in a
                // comma so the CHECK still follows a separator. Four filtered indexes cover the
                // non-null rows of each link column.
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Tags]
        (
	        Tag			" + DalFactory.NVARCHAR_CS(256) + @"	NOT NULL,
	        ToolID		    int,
	        LocationID	    int,
            MasterToolID    int,
            TrackingID      int,
	
	        CONSTRAINT PK_Tags PRIMARY KEY (Tag),
	        CONSTRAINT FK_Tags_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_Tags_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
            CONSTRAINT FK_Tags_MasterTool FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
            " + (mIsServiceDb ? "CONSTRAINT FK_Tags_TrackingBags FOREIGN KEY (TrackingID) REFERENCES TrackingBags(ID)," : string.Empty) + @"
	        CONSTRAINT CheckTagsOneLink CHECK
	        (
		        (ToolID IS NOT NULL AND LocationID IS NULL AND MasterToolID IS NULL AND TrackingID IS NULL) OR
		        (ToolID IS NULL AND LocationID IS NOT NULL AND MasterToolID IS NULL AND TrackingID IS NULL) OR
                (ToolID IS NULL AND LocationID IS NULL AND MasterToolID IS NOT NULL AND TrackingID IS NULL) OR
                (ToolID IS NULL AND LocationID IS NULL AND MasterToolID IS NULL AND TrackingID IS NOT NULL)
	        )
        );
            -- Define filtered indeces to improve performance
            CREATE INDEX IDX_Tags_ToolID ON Tags(ToolID) WHERE ToolID IS NOT NULL;
            CREATE INDEX IDX_Tags_MasterToolID ON Tags(MasterToolID) WHERE MasterToolID IS NOT NULL;
            CREATE INDEX IDX_Tags_LocationID ON Tags(LocationID) WHERE LocationID IS NOT NULL;
            CREATE INDEX IDX_Tags_TrackingID ON Tags(TrackingID) WHERE TrackingID IS NOT NULL;
        ";
            }
        }

        /// <summary>
        /// Each tool needs a master tool, a default tool, a home location and a device location,
        /// while PocketID is optional. ID uses IDENTITY_LOCAL_RESERVED_CLAUSE on service databases.
        /// The two filtered unique indexes make CustomerID and ColorTag unique among non-null
        /// values only. Pockets and DefaultTools must exist first.
        /// </summary>
        private string ToolsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Tools]
                (
	                ID					        int		   " + (mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty) + @"  NOT NULL,
	                Deactivated			        bit				NOT NULL,
	                PocketID            int,
                    MasterToolID		        int				NOT NULL,
	                DefaultToolID		        int				NOT NULL,
	                HomeLocationID		        int				NOT NULL,
                    DeviceLocationID            int             NOT NULL,
	                
	                CustomerID			        " + DalFactory.NVARCHAR_CI(255) + @",
	                SerialNumber		        " + DalFactory.NVARCHAR_CI(255) + @",
	                User01				        " + DalFactory.NVARCHAR_CI(255) + @",
	                User02				        " + DalFactory.NVARCHAR_CI(255) + @",
	                Quantity			        decimal(9,2)    NOT NULL,
                    QuantityThreshold           decimal(9,2),
                    ColorTag                    int,
	
	                CONSTRAINT PK_Tools PRIMARY KEY (ID),
                    CONSTRAINT FK_Tools_Pockets FOREIGN KEY (PocketID) REFERENCES Pockets(ID),
	                CONSTRAINT FK_Tools_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_Tools_DefaultTools FOREIGN KEY (DefaultToolID) REFERENCES DefaultTools(ID),
	                CONSTRAINT FK_Tools_Locations FOREIGN KEY (HomeLocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_Tools_Locations2 FOREIGN KEY (DeviceLocationID) REFERENCES Locations(ID)
                );

                -- Define a unique filtered index to force only non-nulls to be unique
                CREATE UNIQUE INDEX IDX_Tools_CustomerID
                ON Tools(CustomerID)
                WHERE CustomerID IS NOT NULL;

                CREATE UNIQUE INDEX IDX_Tools_ColorTag
                ON Tools(ColorTag)
                WHERE ColorTag IS NOT NULL";
            }
        }

        /// <summary>
        /// Units have a CustomText name and a required AllowDecimals flag. MasterTools references
        /// this table through IssueUnit, so it is created before MasterTools.
        /// </summary>
        private string UnitsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Units]
                (
	                ID			int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                CustomTextID	int NOT NULL,
                    AllowDecimals   bit NOT NULL,
	
	                CONSTRAINT PK_Units PRIMARY KEY (ID),
	                CONSTRAINT FK_Units_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID)
                )";
            }
        }

        /// <summary>
        /// A verification name must be unique and non-empty. DualUserVerify and Options default to
        /// 0 through named constraints. The service branch of DefaultTableInitialization adds a row
        /// with ID 1 through InsertBackwardsCompatibleEntries.
        /// </summary>
        private string VerificationsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Verifications]
                (
	                ID				int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                Description		" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                CustomTextID	int				NOT NULL,
	                ImageUpdated	datetime,
	                SoundUpdated	datetime,
                    DualUserVerify  bit             NOT NULL CONSTRAINT DEF_Verifications_DualUserVerify DEFAULT 0,
                    Options         int             NOT NULL CONSTRAINT DEF_Verifications_Options DEFAULT 0,
	
	                CONSTRAINT PK_Verifications PRIMARY KEY (ID),
	                CONSTRAINT FK_Verifications_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID),
	                CONSTRAINT UQ_Verifications_Name	UNIQUE (Name),
                    CONSTRAINT CheckVerificationsName CHECK (Name <> '')
                )";
            }
        }

        private string PocketsTableCreateScript
        {
            get
            {
                // ID gets IDENTITY_LOCAL_RESERVED_CLAUSE on service databases. {3} adds the ROIs
                // foreign key on every target except admin, and it ends in a comma so the
                // MasterTools constraint after it stays valid. Tolerance follows the same NULL or
                // -10 to 10 rule as MasterTools.DefaultTolerance.
                return string.Format(
                @"CREATE TABLE {0}[Pockets]
                (
	                ID					int		   {1}  NOT NULL,
	                LocationID          int             NOT NULL,
                    Drawer              int             NOT NULL,
                    Tolerance           int,
                    ROIID               int             NOT NULL,
                    MasterToolID        int             NOT NULL,
                    FoamFilePartNumber  {2}   NOT NULL,
                    FoamFileSNumber     int,
	
                    CONSTRAINT PK_Pockets PRIMARY KEY (ID),
                    CONSTRAINT FK_Pockets_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    {3}
	                CONSTRAINT FK_Pockets_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
                    CONSTRAINT CheckPocketsTolerance CHECK (Tolerance IS NULL OR 
                        (Tolerance >= {4} AND Tolerance <= {5}))
                )",
                    DalFactory.SCHEMA, mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty,
                    DalFactory.NVARCHAR_CI(255), mIsAdminDb ? string.Empty : "CONSTRAINT FK_Pockets_ROIs FOREIGN KEY (ROIID) REFERENCES ROIs(ID),",
                    -10, 10);
            }
        }

        /// <summary>
        /// Pairs a pallet pocket with a tool pocket at a location. Both pocket columns reference
        /// Pockets, and the composite key stores each pair only once.
        /// </summary>
        private string PalletsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"Pallets
                (
                    LocationID      int NOT NULL,
                    PalletPocketID  int NOT NULL,
                    ToolPocketID    int NOT NULL,
                    
                    CONSTRAINT PK_Pallets PRIMARY KEY (PalletPocketID, ToolPocketID),
                    CONSTRAINT FK_Pallets_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_Pallets_Pockets1 FOREIGN KEY (PalletPocketID) REFERENCES Pockets(ID),
                    CONSTRAINT FK_Pallets_Pockets2 FOREIGN KEY (ToolPocketID) REFERENCES Pockets(ID)
                )";
            }
        }

        /// <summary>
        /// An audit type name must be unique and non-empty, and the type also needs a CustomText
        /// entry. The three AuditTypes link tables are created right after it because they
        /// reference it.
        /// </summary>
        private string AuditTypesTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes]
                        (
	                        ID				    int		" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
                            Name                " + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
                            CustomTextID	    int		NOT NULL,
                            ConfirmationType	int		NOT NULL,
                            ToolType            int		NOT NULL,
                            DualUser            bit     NOT NULL,
                            AssumeConfirm        bit     NOT NULL,
            
	                        CONSTRAINT PK_AuditTypes PRIMARY KEY (ID),
                            CONSTRAINT FK_AuditTypes_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID),
	                        CONSTRAINT UQ_AuditTypes_Name	UNIQUE (Name),
                            CONSTRAINT CheckAuditTypesName CHECK (Name <> '')
                        )";
            }
        }

        /// <summary>
        /// Rows with an identity ID, each naming exactly one of a tool or a personal tool, as
        /// CheckToolsInProcessOneLink requires. The two filtered unique indexes let a given tool or
        /// personal tool have at most one row. TrackingID references TrackingBags, so both that
        /// table and PersonalTools must exist first. Only service databases create this table.
        /// </summary>
        private string ToolsInProcessTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolsInProcess]
                        (
                            ID                  " + DalFactory.IDENTITY + @",
	                        ToolID		        int,
	                        PersonalToolID	    int,
                            TrackingID          int,
                            StartTime           datetime    NOT NULL,
                            EstCompletionTime   datetime,
                            OriginatorID        int         NOT NULL,
                            LocationID          int         NOT NULL,
                            RespEmpID           int         NOT NULL,
                            Compartment         int,
                            DestLocationId      int,
                            DestEmpId           int
	
                            " + DalFactory.IDENTITY_PK_CONSTRAINT("ToolsInProcess", "ID") + @",
	                        CONSTRAINT FK_ToolsInProcess_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	                        CONSTRAINT FK_ToolsInProcess_PersonalTools FOREIGN KEY (PersonalToolID) REFERENCES PersonalTools(ID),
                            CONSTRAINT FK_ToolsInProcess_Tags FOREIGN KEY (TrackingID) REFERENCES TrackingBags(ID),
                            CONSTRAINT FK_ToolsInProcess_Employees FOREIGN KEY (OriginatorID) REFERENCES Employees(ID),
                            CONSTRAINT FK_ToolsInProcess_Employees_Resp FOREIGN KEY (RespEmpID) REFERENCES Employees(ID),
                            CONSTRAINT FK_ToolsInProcess_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                        CONSTRAINT FK_ToolsInProcess_Location_Dest FOREIGN KEY (DestLocationId) REFERENCES Locations(ID),
                            CONSTRAINT FK_ToolsInProcess_Employees_Dest FOREIGN KEY (DestEmpId) REFERENCES Employees(ID),
	                        CONSTRAINT CheckToolsInProcessOneLink CHECK
	                        (
		                        (ToolID IS NOT NULL AND PersonalToolID IS NULL) OR
		                        (ToolID IS NULL AND PersonalToolID IS NOT NULL)
	                        )
                        );
                        -- Define a unique filtered index to force only non-nulls to be unique
                        CREATE UNIQUE INDEX IDX_ToolsInProcess_ToolID
                        ON ToolsInProcess(ToolID)
                        WHERE ToolID IS NOT NULL;                    

                        CREATE UNIQUE INDEX IDX_ToolsInProcess_PersonalToolID
                        ON ToolsInProcess(PersonalToolID)
                        WHERE PersonalToolID IS NOT NULL;                    
                    ";
            }
        }

        /// <summary>
        /// Named customizations with required serialized data and an optional owner employee. Name
        /// and SerializedData may not be empty. ID is an identity only on service databases.
        /// </summary>
        private string CustomizationsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Customizations]
                (
	                ID					    int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
                    CustomizationType	    int				NOT NULL,
                    Name				    " + DalFactory.NVARCHAR_CI(255) + @" NOT NULL,
	                OwnerId                 int,
	                SerializedData			" + DalFactory.NVARCHAR_MAX() + @"	NOT NULL,
	
	                CONSTRAINT PK_Customizations PRIMARY KEY (ID),
                    CONSTRAINT FK_Customizations_Employees FOREIGN KEY (OwnerId) REFERENCES Employees(ID),
                    CONSTRAINT CheckCustomizationsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckCustomizationsBlankData CHECK (SerializedData <> '')
                )";
            }
        }

        /// <summary>
        /// Default customization per employee and customization type. The key (EmployeeID,
        /// CustomizationType) allows one default per type, and Customizations must exist first.
        /// </summary>
        private string EmployeeDefaultCustomizationsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeDefaultCustomizations]
                (
                    EmployeeID  		int		NOT NULL,
                    CustomizationType   int     NOT NULL,
	                CustomizationID		int		NOT NULL,
	
	                CONSTRAINT PK_EmployeeDefaultCustomizations PRIMARY KEY (EmployeeID, CustomizationType),
                    CONSTRAINT FK_EmployeeDefaultCustomizations_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
                    CONSTRAINT FK_EmployeeDefaultCustomizations_Customizations FOREIGN KEY (CustomizationID) REFERENCES Customizations(ID)
                )";
            }
        }

        /// <summary>
        /// Location version of EmployeeDefaultCustomizations. There is one default per location and
        /// customization type, and LocationID references Locations.
        /// </summary>
        private string LocationDefaultCustomizationsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationDefaultCustomizations]
                (
                    LocationID  		int		NOT NULL,
                    CustomizationType   int     NOT NULL,
	                CustomizationID		int		NOT NULL,
	
	                CONSTRAINT PK_LocationDefaultCustomizations PRIMARY KEY (LocationID, CustomizationType),
                    CONSTRAINT FK_LocationDefaultCustomizations_Employees FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_LocationDefaultCustomizations_Customizations FOREIGN KEY (CustomizationID) REFERENCES Customizations(ID)
                )";
            }
        }

        /// <summary>
        /// ID is a plain int key with no identity, so every insert supplies it. The CHECK requires
        /// exactly one of ToolID or PersonalToolID, and only ToolID has a foreign key. Both
        /// filtered unique indexes include ID, so they never reject a row the primary key allows;
        /// they order each tool's rows by ID and times. Only service databases create this table.
        /// </summary>
        private string ToolProcessHistoryTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolProcessHistory]
                        (
                            ID                  int,
	                        ToolID		        int,
	                        PersonalToolID	    int,
                            StartTime           datetime    NOT NULL,
                            CompletionTime      datetime,
                            OriginatorID        int         NOT NULL,
	
                            CONSTRAINT PK_ID PRIMARY KEY (ID),
	                        CONSTRAINT FK_ToolProcessHistory_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                            CONSTRAINT FK_ToolProcessHistory_Employees FOREIGN KEY (OriginatorID) REFERENCES Employees(ID),
	                        CONSTRAINT CheckToolProcessHistoryOneLink CHECK
	                        (
		                        (ToolID IS NOT NULL AND PersonalToolID IS NULL) OR
		                        (ToolID IS NULL AND PersonalToolID IS NOT NULL)
	                        )
                        );
                        -- Define a unique filtered index to make tool ID and date based searches faster
                        CREATE UNIQUE INDEX IDX_ToolProcessHistory_ToolID
                        ON ToolProcessHistory(ToolID, ID, StartTime, CompletionTime)
                        WHERE ToolID IS NOT NULL;                    

                        -- Define a unique filtered index to make personal tool ID and date based searches faster
                        CREATE UNIQUE INDEX IDX_ToolProcessHistory_PersonalToolID
                        ON ToolProcessHistory(PersonalToolID, ID, StartTime, CompletionTime)
                        WHERE PersonalToolID IS NOT NULL; 
                        ";
            }
        }

        /// <summary>
        /// Field definitions that name a target table, a data type and a CustomText name. ID omits
        /// NOT NULL but is the primary key, and it is an identity only on service databases.
        /// </summary>
        private string UserDefinedFieldsTableCreateScript
        {
            get
            {
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[UserDefinedFields]
                        (
                            ID                  int     " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @",                            
                            TargetTable         int     NOT NULL,
                            DataType            int     NOT NULL,
	                        NameTextID	        int     NOT NULL,
	
                            CONSTRAINT PK_UserDefinedFields PRIMARY KEY (ID),
	                        CONSTRAINT FK_UserDefinedFields_CustomText FOREIGN KEY (NameTextID) REFERENCES CustomText(ID)
                        );";
            }
        }

        private string CompartmentsTableCreateScript
        {
            get
            {
                // UQ_CompartmentNumber_Location stops two compartments at one location from
                // sharing a number. The filtered unique index lets a tool sit in at most one
                // compartment, while any number of compartments may have ToolID NULL. ID uses
                // IDENTITY_LOCAL_RESERVED_CLAUSE on service databases.
                return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Compartments]
                (
	                ID					int		   " + (mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty) + @"  NOT NULL,
	                LocationID          int             NOT NULL,
                    CompartmentNumber   int             NOT NULL,
                    Type                int             NOT NULL,
                    ToolID              int,
	
                    CONSTRAINT PK_Compartments PRIMARY KEY (ID),
                    CONSTRAINT FK_Compartments_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                CONSTRAINT FK_Compartments_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                    CONSTRAINT UQ_CompartmentNumber_Location UNIQUE (LocationID, CompartmentNumber)
                );

                -- Define a unique filtered index to force only non-nulls to be unique
                CREATE UNIQUE INDEX IDX_Compartments_ToolID
                ON Compartments(ToolID)
                WHERE ToolID IS NOT NULL;                    
                ";
            }
        }

        #endregion
    }
}
