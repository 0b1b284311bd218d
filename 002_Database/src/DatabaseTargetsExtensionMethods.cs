using static Database.TableCreation;

namespace Database
{
    /// <summary>
    /// Extension helpers for DatabaseTargets, so callers can test the target database without
    /// comparing enum values themselves.
    /// </summary>
    public static class DatabaseTargetsExtensionMethods
    {
        /// <summary>
        /// Returns a value indicating whether or not the specified targetDb is Service
        /// </summary>
        /// <param name="targetDb"></param>
        /// <returns></returns>
        public static bool IsServiceDb(this DatabaseTargets targetDb)
        {
            return targetDb == DatabaseTargets.Service;
        }
    }
}
