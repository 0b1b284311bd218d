/*
 * Tag support for an edited object: getting and setting the tag, validating a new tag against the
 * database with an out ValidationError, an edit-allowed flag, a prefix for generated tags,
 * printing and the current object id.
 */
using System.Data.Common;
using ToolControlSystem;

namespace ToolControlGUI.Shared
{
    public interface ITagEditSupport
    {
        void SetTag(string tag);
        string GetTag();
        bool TagIsValid(string newTag, DbConnection dbConnection, out ValidationError error);
        bool CanEditTag { get; }
        string TagGeneratePrefix { get; }
        void PrintTag();
        int GetCurrentId();
    }
}
