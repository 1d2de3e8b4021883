using ToolControlSystem.DisplayClasses;
using Log = Common.Log;

namespace ToolControlGUI.Tools
{
    public partial class MassMoveHomeLocationVM
    {
        /// <summary>With the new home location chosen, gathers the tools and asks the user to confirm; no choice ends the edit</summary>
        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            if (selection == null)
            {
                Log.Write("No home location picked");
                CancelCommandExecute();
                return;
            }

            Log.Write($"New home location {selection.Id}");
            mNewHomeLocation = selection;
            base.Execute();
        }
    }
}
