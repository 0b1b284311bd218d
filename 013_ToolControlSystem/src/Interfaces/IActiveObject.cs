namespace ToolControlSystem.Interfaces
{
    //***********************************************************************
    /// <summary>
    /// for keeping track of whether an object is deactivated/deleted so we can skip it when it is being referenced
    /// in, e.g., a collection
    /// </summary>
    //***********************************************************************
    public interface IActiveObject
    {
        /// <summary>
        /// True for objects to skip when they are referenced, for example in a collection.
        /// </summary>
        bool Deactivated { get; }
    }//interface
}//namespace
