namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Abstracts update methods for Core object implementing this interface
    /// </summary>
    public interface IDbUpdaterFull<in T>: IDbUpdater<T> where T:class
    {
        /// <summary>
        /// Extends IDbUpdater, so full updaters also have to support Add.
        /// </summary>
        void Update(T addObject);
    }
}
