using System.Data.Common;
using ToolControlSystem;

namespace ToolControlGUI.Shared
{
    //  An editor whose object carries a tag (the text of its barcode label)
    public interface ITagEditSupport
    {
        bool CanEditTag { get; }
        string TagGeneratePrefix { get; }

        string GetTag();
        void SetTag(string newTag);
        bool TagIsValid(string newTag, DbConnection dbConnection, out ValidationError error);
        void PrintTag();
        int GetCurrentId();
    }
}
