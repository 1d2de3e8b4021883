/*
 * Carries the target of a hot link: the menu group and object type it belongs to, the object's id,
 * and up to two home-location ids and a sub id, each left at -1 when the caller gives none.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
    public class HotLinkOption
    {
        public HotLinkOption(HotLinkMenuGroupTypes groupMenuType, HotLinkObjectTypes objectType, int id, int homeLocationId = -1, int subId = -1, int homeLocationId2 = -1)
        {
            GroupMenuType = groupMenuType;
            ObjectType = objectType;
            Id = id;
            HomeLocationId = homeLocationId;
            SubId = subId;
            HomeLocationId2 = homeLocationId2;
        }

        public HotLinkMenuGroupTypes GroupMenuType { get; }

        public HotLinkObjectTypes ObjectType { get; }

        public int Id { get; }

        /// <summary>
        /// The only settable member; every other value is fixed at construction.
        /// </summary>
        public int HomeLocationId { get; set; }

        public int SubId { get; }

        public int HomeLocationId2 { get; }
    }
}
