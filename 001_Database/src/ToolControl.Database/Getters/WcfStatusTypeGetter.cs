/*
 * Reads status types and fills in their name and abbreviation texts by joining the custom text
 * table twice. GetJoinedGetters creates the two text getters and stores them in fields.
 * ExtractFromDataReader later asks each text getter to read its own part of the same row. It also
 * folds four boolean columns into one Behavior and splits one integer into an Andon behavior and a
 * suppress flag.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the StatusTypes table with the name and abbreviation texts
    /// </summary>
    public class WcfStatusTypeGetter : AbstractGetter<WcfStatusType>
    {
        /// <summary>
        /// This is the top bit of the stored AndonCustomBehavior value. The unchecked cast is
        /// needed because the literal exceeds int.MaxValue; it becomes int.MinValue.
        /// </summary>
        internal const int SUPPRESS_CUSTOM_BEHAVIOR_FLAG = unchecked((int)0x80000000);

        private WcfCustomTextGetter mNameTextGetter;
        private WcfCustomTextGetter mAbbrevTextGetter;

        public WcfStatusTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "StatusTypes";

        protected override string LocalAlias => "st";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Background", "SupportedDevices", "Protected", "GenerateWarning", "GenerateAlert", "HideIssuedTool",
            "ReturnClearPrompt", "BlockSetPresent", "AndonCustomBehavior", "UndefinedState", "IssueLockOut"
        };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // Each text getter gets its own alias, e.g. st_name and st_abbrev, because the same
            // table is joined twice. ExtractFromDataReader reads the fields set here, so this
            // method must run before it.
            mNameTextGetter = new WcfCustomTextGetter(mDbConnection, Alias + "_name", "ID = " + Alias + ".NameTextID");
            mAbbrevTextGetter = new WcfCustomTextGetter(mDbConnection, Alias + "_abbrev", "ID = " + Alias + ".AbbrevTextID");
            return new List<IQueryBuilder> { mNameTextGetter, mAbbrevTextGetter };
        }

        public override WcfStatusType ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // For example, a stored 0x80000003 gives AndonLightBehavior 3 with
            // SuppressCustomBehavior true, while a stored 3 gives the same behavior with the flag
            // false.
            int andon = ReadInt(dr, "AndonCustomBehavior");
            return new WcfStatusType
            {
                Id = id.Value,
                NameText = mNameTextGetter.ExtractFromDataReader(dr),
                AbbrevText = mAbbrevTextGetter.ExtractFromDataReader(dr),
                Background = ReadString(dr, "Background"),
                SupportedDevices = (StatusTypeSupportedDevices)ReadInt(dr, "SupportedDevices"),
                Protected = ReadBoolean(dr, "Protected"),
                Behavior = ReadBoolean(dr, "GenerateWarning") ? StatusTypeBehaviors.GenerateWarning
                    : ReadBoolean(dr, "GenerateAlert") ? StatusTypeBehaviors.GenerateAlert
                    : ReadBoolean(dr, "HideIssuedTool") ? StatusTypeBehaviors.HideIssuedTool
                    : ReadBoolean(dr, "UndefinedState") ? StatusTypeBehaviors.UndefinedState
                    : StatusTypeBehaviors.None,
                ReturnClearPrompt = ReadBoolean(dr, "ReturnClearPrompt"),
                BlockSetPresent = ReadBoolean(dr, "BlockSetPresent"),
                AndonLightBehavior = (StatusTypeAndonCustomBehaviors)(andon & ~SUPPRESS_CUSTOM_BEHAVIOR_FLAG),
                SuppressCustomBehavior = (andon & SUPPRESS_CUSTOM_BEHAVIOR_FLAG) != 0,
                IssueLockOut = (StatusTypeSupportedDevices)ReadInt(dr, "IssueLockOut"),
            };
        }
    }
}
