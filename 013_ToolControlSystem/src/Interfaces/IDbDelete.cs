namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Abstracts delete methods for Core object implementing this interface
    /// </summary>
    public interface IDbDelete<in T>: IDbUpdater<T> where T:class
    {
        /// <summary>
        /// Every deleter is also an IDbUpdater, so it must support Add as well.
        /// </summary>
        void Delete(T deleteItem);
    }
}
