namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Abstracts add method for Core object implementing this interface
    /// </summary>
    public interface IDbUpdater<in T> where T:class
    {
        /// <summary>
        /// The type parameter is contravariant, so an updater for a base type can also be used for
        /// derived types.
        /// </summary>
        void Add(T addObject);
    }
}
