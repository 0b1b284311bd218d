/*
 * Runs a database operation and turns any failure into a ToolControlException that carries a
 * condition code and the caller's location. A SqlException is logged with each of its inner
 * errors, then mapped by its error number to a condition code. Only the number mapped to
 * DatabaseDeadlock reruns the operation, up to three more times. Other exceptions become
 * out-of-memory or unhandled conditions, and ToolControlExceptions pass through unchanged. A
 * deadlock reruns the whole delegate from its start, so callers should wrap complete units of
 * work.
 */
using System;
using System.Data.SqlClient;
using System.Text;

using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace Database
{
    /// <summary>
    /// Results of catching SQL exceptions
    /// </summary>
    public static class SqlErrorCatcher
    {
        /// <summary>
        /// SQL to ToolControl exception handling
        /// </summary>
        /// <param name="operation">lamda expression</param>
        /// <param name="location">Usually caller information</param>
        public static void SqlToToolControlWrapper(Action operation, ConditionLocations location)
        {
            // Only the deadlock branch decrements this, so starting at 3 the operation runs at
            // most four times. The first three failures see 3, 2 and 1 and retry; the fourth sees
            // 0 and throws. No other error uses it up.
            int retryAttempts = 3; // Defines how many times we are going to retry a failed operation                

            // The loop exists only to rerun after a deadlock. Every other path returns or throws,
            // and each rerun starts at once with no delay.
            while (true)
            {
                try
                {
                    // A null operation does nothing and returns as a success.
                    operation?.Invoke();
                    return;
                }
                catch (SqlException e)
                {
                    // Every SqlException is logged here before it is classified, including
                    // deadlocks that are later retried.
                    Log.Write($"@{location}: {e.Message}");
                    if (e.Errors != null)
                    {
                        StringBuilder logMessage = new StringBuilder("Errors:\n");
                        foreach (SqlError error in e.Errors)
                        {
                            logMessage.AppendLine($"#:{error.Number} {error.Message}");
                        }
                        Log.Write(logMessage.ToString());
                    }
                    // If this branch ends without throwing, control leaves the catch and the while
                    // loop invokes the operation again.
                    if (e.Number == 1205)
                    {
                        if (retryAttempts-- <= 0)
                        {
                            // An exception thrown inside this catch leaves the method directly.
                            // The catch clauses below handle only exceptions raised by the
                            // operation itself.
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabaseDeadlock, location));
                        }
                    }
                    else if (e.Number == -2)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabaseTimeout, location));
                    }
                    else if (e.Number == -1)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabaseFailureServerConnect, location));
                    }
                    // Login failed
                    else if (e.Number == 18456)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabaseFailureLogin, location));
                    }
                    // Cannot open database
                    else if (e.Number == 4060)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabaseFailureDbConnect, location));
                    }
                    // Permissions are incorrect
                    else if (e.Number == 229 || e.Number == 262)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabasePermissionsFailure, location));
                    }
                    else if (e.Number == 15116)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.PasswordDoesNotMeetRequirements, location));
                    }
                    else if (e.Number == 3201)
                    {
                        // This maps to the same permissions condition as the branch above, but
                        // also passes the server's message to the caller.
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabasePermissionsFailure, location, e.Message));
                    }
                    // Foreign key failure
                    else if (e.Number == 547)
                    {                        
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DbConstraintViolation, location, e.Message));
                    }
                    else
                    {
                        // Unrecognised numbers are logged at debug level, and the number itself
                        // travels as the condition text.
                        Log.Write(Log.Type.Debug, $"New database failure number {e.Number}");
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabaseFailure, location, e.Number.ToString()));
                    }
                }
                catch (ToolControlException)
                {
                    // Rethrown as is, so a ToolControlException raised inside the operation keeps
                    // its own condition instead of being caught below and rewrapped as
                    // UnhandledException. This clause must stay ahead of the Exception clause.
                    throw;
                }
                catch (OutOfMemoryException oom)
                {
                    // This clause sits before the general Exception clause, so memory exhaustion
                    // gets its own condition instead of UnhandledException.
                    Log.Write(oom);
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.OutOfMemoryException, location));
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message));
                }
            }
        }
    }
}
