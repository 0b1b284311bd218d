using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.MassEdit
{
   /// <summary>
   /// In-memory lookups over the rows of the location closure table (see LocationTreeDb).
   /// </summary>
   public static class LocationClosureExtensions
   {
      /// <summary>
      /// The nearest location at or above <paramref name="locationId"/> whose type is one of
      /// <paramref name="locationTypes"/>; null when there is none.
      /// </summary>
      public static int? GetAncestorForType(this List<WcfLocationClosure> tree, int locationId, IEnumerable<LocationTypes> locationTypes, List<WcfLocation> locations)
      {
         var types = new HashSet<LocationTypes>(locationTypes);
         var typeById = locations.GroupBy(l => l.Id).ToDictionary(g => g.Key, g => g.First().LocationType);

         foreach (var link in tree.Where(t => t.Descendant == locationId).OrderBy(t => t.Depth))
         {
            if (typeById.TryGetValue(link.Ancestor, out var type) && types.Contains(type))
            {
               return link.Ancestor;
            }
         }
         return null;
      }

      /// <summary>
      /// True when <paramref name="descendantId"/> is at or below <paramref name="ancestorId"/>
      /// (the self row at depth 0 counts, as in LocationTreeDb.IsDescendant).
      /// </summary>
      public static bool IsDescendant(this List<WcfLocationClosure> tree, int? ancestorId, int? descendantId)
      {
         if (ancestorId == null || descendantId == null)
         {
            return false;
         }
         return tree.Any(t => t.Ancestor == ancestorId && t.Descendant == descendantId);
      }
   }
}
