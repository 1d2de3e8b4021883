/*
 * Names of the picture resources as string constants, so every lookup uses one shared spelling.
 */
namespace ToolControlGUI
{
    //  The keys of the program's pictures in its resource dictionary
    public static class Pic_Resources
    {
        /// <summary>
        /// nameof makes each value its own identifier (Toolbox is "Toolbox"), so renaming a
        /// constant also changes the key it stands for.
        /// </summary>
        public const string Toolbox = nameof(Toolbox);
        public const string Locker = nameof(Locker);
        public const string Portal_Large = nameof(Portal_Large);
        public const string Portal_Small = nameof(Portal_Small);
        public const string Airplane = nameof(Airplane);
        public const string ToolCrib_Large = nameof(ToolCrib_Large);
        public const string ToolCrib_Small = nameof(ToolCrib_Small);
        public const string LockerHub_Large = nameof(LockerHub_Large);
        public const string LockerHub_Small = nameof(LockerHub_Small);
        public const string RotaryTambour_Small = nameof(RotaryTambour_Small);
    }
}
