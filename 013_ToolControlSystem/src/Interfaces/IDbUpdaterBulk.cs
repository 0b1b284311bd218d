using System.Collections.Generic;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Abstracts update methods for Core object implementing this interface
    /// </summary>
    public interface IDbUpdaterBulk<T>
    {
        /// <summary>
        /// Adds a whole list in one call; T has no class constraint here, unlike the other updater
        /// interfaces.
        /// </summary>
        void Add(List<T> objectList);
    }
}
