/*
 * Adapts an employee's personal tool to the drop-off display. Ids and owner come from the tool,
 * while the grid and detail texts are formatted from the optional ToolDisplayCache patterns.
 */
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    /// <summary>
    /// An employee's own tool dropped off, delivered or carried in a tracking bag
    /// </summary>
    public class DropOffPersonalTool : IDropOffToolDisplay
    {
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly int? mCompartment;

        public DropOffPersonalTool(WcfPersonalTool personalTool, ToolDisplayCache toolDisplayCache, int? compartment = null)
        {
            PersonalTool = personalTool;
            mToolDisplayCache = toolDisplayCache;
            mCompartment = compartment;
        }

        public WcfPersonalTool PersonalTool { get; }

        public int ItemId => PersonalTool.Id;

        public int? InProcessId { get; set; }

        public string StatusChangesString => string.Empty;

        /// <summary>
        /// Without a cache, the primary text is just the part number ({0}) and the details text is
        /// the description ({1}).
        /// </summary>
        public string PrimaryGridData => Format(mToolDisplayCache?.PrimaryStringFormat ?? "{0}");

        public string ToolDescriptionString => Format(mToolDisplayCache?.DetailsStringFormat ?? "{1}");

        public string IssuedToolDescriptionString => $"{GUIStrings.PersonalTool}: {PersonalTool.OwnerDisplayName}";

        /// <summary>
        /// When no compartment is given, there is no location text.
        /// </summary>
        public string LocationInfo => mCompartment.HasValue ? $"{GUIStrings.Compartment} {mCompartment}" : null;

        public bool IsPersonalTool => true;

        private string Format(string format)
        {
            // Only placeholders {0} and {1} carry data, the part number and description; {2} to
            // {6} print empty, so "{0} - {1}" gives, for example, "PT-9 - Wrench".
            return string.Format(format, PersonalTool.PartNumber, PersonalTool.Description, null, null, null, null, null);
        }
    }
}
