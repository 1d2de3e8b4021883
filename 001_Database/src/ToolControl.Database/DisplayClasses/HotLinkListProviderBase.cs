/*
 * Base class for dashboard rows that build hot links from a list of target types and one object
 * id, name and home id. A single-type constructor wraps its type in a list and chains to the list
 * constructor. GetHotLinkOptions turns each listed type into one option for a single selection.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.DisplayClasses
{
    public abstract class HotLinkListProviderBase : IHotLinkListProvider
    {
        /// <summary>
        /// Stored as passed, not copied, so later changes by the caller to the list change which
        /// options are produced.
        /// </summary>
        private readonly List<HotLinkTargetTypes> mTargetTypes;
        protected HotLinkListProviderBase(HotLinkTargetTypes type, int objectId, string objectName, int objectHomeId) : this(new List<HotLinkTargetTypes> { type }, objectId, objectName, objectHomeId) { }

        protected HotLinkListProviderBase(List<HotLinkTargetTypes> types, int objectId, string objectName, int objectHomeId)
        {
            mTargetTypes = types;
            ObjectId = objectId;
            ObjectName = objectName;
            ObjectHomeId = objectHomeId;
        }

        public int ObjectId { get; }
        public string ObjectName { get; }
        public int ObjectHomeId { get; }

        /// <summary>
        /// Multi-selection yields an empty list. The options follow the order of the list, a
        /// repeated type gives a repeated option, and a type with no case below adds nothing.
        /// </summary>
        public List<ToolControlSystem.DisplayClasses.HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<ToolControlSystem.DisplayClasses.HotLinkOption>();

            if (isSingleSelection)
            {
                foreach (HotLinkTargetTypes type in mTargetTypes)
                {
                    switch (type)
                    {
                        case  HotLinkTargetTypes.Employee:
                            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Employee, ObjectId, ObjectHomeId));
                            break;
                        case HotLinkTargetTypes.Shelf:
                            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Location, ObjectId, ObjectHomeId));
                            break;
                        case HotLinkTargetTypes.Technique:
                            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.ProcessStep, ObjectId, ObjectHomeId));
                            break;
                        // This is the only type that yields a Return action rather than a GoTo
                        // link. It targets the employee object.
                        case HotLinkTargetTypes.EmployeeIssuedTools:
                            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.Return, HotLinkObjectTypes.Employee, ObjectId, ObjectHomeId));
                            break;
                    }
                    
                }
            }

            return options;
        }
    }
}
