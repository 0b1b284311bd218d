namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// What a tag was found to belong to (a tool, a tracking bag, ...).
    /// </summary>
    public interface ITagLookupResult
    {
    }//interface
}//namespace
