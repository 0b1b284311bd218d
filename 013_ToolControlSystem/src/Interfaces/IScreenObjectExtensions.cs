/*
 * Lookup helpers that return the first item matching an id or a display name, or the type's
 * default when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ToolControlSystem.Interfaces;


namespace ToolControlSystem.Interfaces
{
    public static class IScreenObjectExtensions
    {
        public static T GetById<T>(this IEnumerable<T> items, int id) where T : I_IdObject
        {
            // An id of -1 returns default without searching.
            if (id == -1) { return default; }
            return items.FirstOrDefault((dt) => dt.Id == id);
        }

        public static T GetByDisplayName<T>(this IEnumerable<T> items, string name) where T : IScreenObject
        {
            if (string.IsNullOrWhiteSpace(name)) { return default; }
            // Matching is ordinal and case-insensitive. Items whose DisplayName is null never
            // match.
            return items.FirstOrDefault((dt) => dt.DisplayName?.Equals(name, StringComparison.OrdinalIgnoreCase) ?? false);
        }

    }
}
