using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.MassEdit
{
    //  The edit a hot-link menu item asks for: the kind of edit and the objects it works on
    public class HotLinkEditInfo : IMassEditRequest, ILoggable
    {
        public HotLinkEditInfo(HotLinkMenuGroupTypes editType, int id, List<MassEditTarget> editTargets)
        {
            EditType = editType;
            Id = id;
            EditTargets = editTargets;
        }

        public HotLinkMenuGroupTypes EditType { get; }
        public int Id { get; }
        public List<MassEditTarget> EditTargets { get; }

        public string LogInfo()
        {
            return $"EditType: {EditType}; Id: {Id}; EditTargets: count {EditTargets?.Count ?? 0}; ";
        }
    }
}
