/*
 * Carries importer-built updates into the mass-edit framework. An
 * AbstractToolChangeUpdateMassEditUpdate supplies the tool id and the finished
 * WcfToolChangeUpdate. A ToolChangeUpdateMassEditTarget wraps one such update with its home
 * location, and the request holds the targets as plain MassEditTarget entries.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    public abstract class AbstractToolChangeUpdateMassEditUpdate
    {
        public abstract int ToolId { get; }
        
        public abstract WcfToolChangeUpdate GetToolChangeUpdate();
    }

    public class ToolChangeUpdateMassEditTarget : MassEditTarget
    {
        /// <summary>
        /// The update's ToolId becomes the base target id, so an update must already know its tool
        /// when the target is built.
        /// </summary>
        public ToolChangeUpdateMassEditTarget(AbstractToolChangeUpdateMassEditUpdate update, int homeLocationId, int subId = -1) : 
            base(update.ToolId, homeLocationId, subId)
        {
            Update = update;
        }

        public AbstractToolChangeUpdateMassEditUpdate Update { get; }
    }

    public class ToolChangeUpdateMassEditRequest : IMassEditRequest, ILoggable
    {
        public ToolChangeUpdateMassEditRequest(IEnumerable<ToolChangeUpdateMassEditTarget> editTargets)
        {
            EditTargets = editTargets.Cast<MassEditTarget>().ToList();
        }
        public List<MassEditTarget> EditTargets { get; set; }
        
        public string LogInfo()
        {
            // A null target list logs as count 0.
            return $"EditTargets: count {EditTargets?.Count.ToString() ?? "0"}; ";
        }
    }
}
