using System.Collections.Generic;
using Common.EventAggregator.Events;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    //  What a manager screen shows: its editor, its search choices, the event that says an object changed, whether it adds
    public class AdminDisplayManagerConfig
    {
        public AbstractMainEditorVM DetailsControl { get; set; }
        public List<string> FilterChoices { get; set; }
        public bool SupportsDeactivate { get; set; } = true;
        public bool SupportsAdd { get; set; } = true;
        public PubSubEvent<int> ObjectUpdateEvent { get; set; }
        public Permissions AddPermission { get; set; }
    }
}
