using System;

namespace ToolControlGUI.AdminClient
{
    //  A part of a main editor (id card, info, lists): shows the selected object, says when the user changed it
    public interface IObjectEditorSubUI
    {
        event Action Changed;
        event Action ConflictingUpdate;

        void ChangeSelection(int id, bool[] permissions);
        void CreateNew(int homeLocationId, bool[] permissions);
    }
}
