/*
 * Presents the importer's collected targets as a mass edit and sends them to devices.
 * ConstructMassEditItem turns each ToolChangeUpdateMassEditTarget into an item carrying its
 * WcfToolChangeUpdate. GetUserPromptToConfirm prefixes the importer's label, and
 * SendUpdateToDevice hands one device's batch to ToolChangeUpdaterFactory. These overrides are
 * invoked through the base class AbstractMassToolEditVM.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    public class MassToolChangeUpdateVM : AbstractMassToolEditVM<ToolChangeUpdateMassEditRequest>
    {
        /// <summary>
        /// Importer display name, placed before the base confirmation prompt.
        /// </summary>
        readonly string mUpdateLabel; 
        
        public MassToolChangeUpdateVM(ToolChangeUpdateMassEditRequest editRequest, IDisplayManagerInfo info, string updateLabel, int localDeviceId = -1) 
            : base(editRequest, info, localDeviceId)
        {
            mUpdateLabel = updateLabel;
        }
        
        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            // Any other target type yields an item prohibited with reason Other rather than
            // throwing.
            if (!(target is ToolChangeUpdateMassEditTarget updateTarget)) 
                return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.Other);

            var toolChangeUpdate = updateTarget.Update.GetToolChangeUpdate();
            
            return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, deviceLocationId, toolChangeUpdate);
        }

        protected override string GetUserPromptToConfirm()
        {
            return mUpdateLabel + base.GetUserPromptToConfirm();
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // The cast holds for items built by ConstructMassEditItem, since both of its branches
            // create a MassEditItem<WcfToolChangeUpdate>.
            List<WcfToolChangeUpdate> toolChangeUpdates = updates
                .Select(u => ((MassEditItem<WcfToolChangeUpdate>)u).Update)
                .ToList();

            // -1 is the no-device value, matching the localDeviceId default and the importer's
            // fallback; such a batch is rejected with a Location validation error instead of being
            // sent.
            if (deviceLocationId != -1)
            {
                ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, toolChangeUpdates, deviceLocationId, mLocalDeviceId);
            }
            else
            {
                throw new ToolControlValidationException(ConditionLocations.MassToolChangeUpdateExecute,
                    new List<ValidationError>
                    {
                        new ValidationError(
                            deviceLocationId,
                            ValidationErrorTypes.Invalid,
                            FieldTypes.Location,
                            deviceLocationId.ToString(),
                            string.Format("Tools cannot be edited in location {0}.", deviceLocationId))
                    });
            }
        }
    }
}
