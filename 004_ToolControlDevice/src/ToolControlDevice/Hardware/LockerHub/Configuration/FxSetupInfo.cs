/*
 * The readers treat a null ModuleItems as an empty list, so lookups on an unset setup find nothing
 * instead of throwing. Validate returns the items that are wrong: an undefined item type, a
 * negative address, or a positive address shared with another item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    //  The locker hub's module items as its preferences file holds them
    [Serializable]
    public class FxSetupInfo
    {
        public List<FxModuleItem> ModuleItems { get; set; }

        public IEnumerable<FxModuleItem> GetListOfModuleItems()
        {
            return ModuleItems ?? Enumerable.Empty<FxModuleItem>();
        }

        public FxModuleItem GetModuleItem(int address)
        {
            return GetListOfModuleItems().FirstOrDefault(m => m.Address == address);
        }

        public IEnumerable<FxModuleItem> FilterModuleItemsByType(FxModuleItemTypes type)
        {
            return GetListOfModuleItems().Where(m => m.ItemType == type);
        }

        public static List<FxModuleItem> Validate(FxSetupInfo setupInfo)
        {
            var items = setupInfo?.GetListOfModuleItems().ToList() ?? new List<FxModuleItem>();
            // Address 0 may repeat; for example, addresses 0, 0, 5, 5 and -1 return both 5s and
            // the -1.
            return items.Where(m => !Enum.IsDefined(m.ItemType) || m.Address < 0
                || (m.Address > 0 && items.Count(o => o.Address == m.Address) > 1)).ToList();
        }
    }
}
