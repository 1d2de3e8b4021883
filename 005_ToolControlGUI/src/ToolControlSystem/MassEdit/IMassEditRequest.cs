using System.Collections.Generic;

namespace ToolControlSystem.MassEdit
{
    //  What a mass edit works on: one target for each object edited
    public interface IMassEditRequest
    {
        List<MassEditTarget> EditTargets { get; }
    }
}
