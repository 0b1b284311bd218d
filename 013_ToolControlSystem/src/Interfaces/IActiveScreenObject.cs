namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// A screen object that can be deactivated; lists show either the active or the deactivated ones.
    /// </summary>
    public interface IActiveScreenObject : IScreenObject, IActiveObject
    {
    }//interface
}//namespace
