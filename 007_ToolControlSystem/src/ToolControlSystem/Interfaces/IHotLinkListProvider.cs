/*
 * Supplies hot link options for a single or a multiple selection.
 */
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;

namespace ToolControlSystem.Interfaces
{
    public interface IHotLinkListProvider
    {
        List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection);
    }
}
