/*
 * Models one parent-to-child link between tools. The child may be an existing tool id, a master
 * tool id or a new tool to be created, optionally at a generic location. The helper extensions
 * treat a flat list of these links as a tree. GetParent and GetChildren look up one level by id,
 * while GetAncestors, GetDescendants and GetFamily walk the tree recursively.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf {
	[Serializable, DataContract]
	public class WcfToolsParentChild : I_IdObject, ILoggable {
		[DataMember]
		public int ParentId { get; set; }
		[DataMember]
		public int? LocationGenericsId { get; set; }
		[DataMember]
		public int? ChildId { get; set; }
		[DataMember]
		public int? TopParentId { get; set; }
		[DataMember]
		public int? ChildMasterId { get; set; }
		[DataMember]
		public WcfToolChangeUpdate NewChildTool { get; set; }
		private WcfToolsParentChild() { }

		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			builder.Append($"{nameof(ParentId)} = {ParentId}; ");
			builder.Append($"{nameof(LocationGenericsId)} = {LocationGenericsId}; "); 
			builder.Append($"{nameof(ChildId)} = {ChildId}; "); 
			// A missing top parent is written as "unknown" rather than left empty.
			builder.Append($"TopParentId = {TopParentId?.ToString() ?? "unknown"}; "); 
			builder.Append($"{nameof(ChildMasterId)} = {ChildMasterId}; ");
			if(NewChildTool != null) {
				builder.Append("NewChildTool = " + NewChildTool.LogInfo() + "; ");
			}
			return builder.ToString();
		}
	
		/// <summary>
		/// The chained constructor already stores the ids, so NewChildTool is the only new value
		/// set here and ChildMasterId stays null.
		/// </summary>
		public WcfToolsParentChild(int parentId, int? childId, int ? locationGenericsId ,WcfToolChangeUpdate newChildTool,int? topParentId = null) 
			: this(parentId, childId, locationGenericsId, topParentId) {
			LocationGenericsId = locationGenericsId;
			NewChildTool = newChildTool;
		}

		public WcfToolsParentChild(int parentId, int? childId, int? locationGenericsId, int? childMasterId, int? topParentId = null)
			: this(parentId, childId, locationGenericsId, topParentId) {
			ChildMasterId = childMasterId;
		}

		public WcfToolsParentChild(int parentId, int? childId, int? locationGenericsId, int? topParentId = null) {
			ParentId = parentId;
			ChildId = childId;
			LocationGenericsId = locationGenericsId;
			TopParentId = topParentId;
		}
		/// <summary>
		/// A link without a child id reports -1.
		/// </summary>
		public int Id => ChildId ?? -1; 
		/// <summary>
		/// A null LocationGenericsId counts as -1 on both sides, so null and -1 match each other.
		/// No other fields are compared, and other must be non-null.
		/// </summary>
		public bool IsMatch(WcfToolsParentChild other) {
			return ParentId == other.ParentId 
				&& ChildId == other.ChildId
				&& (LocationGenericsId ?? -1) == (other.LocationGenericsId ?? -1);
		}
	}

	public static class WcfToolsParentChildHelpers {
		/// <summary>
		/// Gets the tool's full family, including ascendants and descendants
		/// </summary>
		public static List<WcfToolsParentChild> GetFamily(this List<WcfToolsParentChild> parentChilds, int toolId) {
			// Ancestors come first, with the root-most link at the front, followed by the
			// descendants. The tool itself appears only as the child of its parent link and as the
			// parent of its child links.
			return parentChilds.GetAncestors(toolId).Concat(parentChilds.GetDescendants(toolId)).ToList();
		}
	
		public static List<WcfToolsParentChild> GetAncestors(this List<WcfToolsParentChild> parentChilds, int toolId) {
			// Recurses upward until a tool has no parent link, then adds each link on the way back
			// down. For tool 3 with links 1→2 and 2→3, the result is [1→2, 2→3].
			List<WcfToolsParentChild> GetAncestorsRecursive(int toolIdRecursive) {
				var parent = parentChilds.GetParent(toolIdRecursive);
				if(parent == null) { return new List<WcfToolsParentChild>(); }
				var ancestors = GetAncestorsRecursive(parent.ParentId);
				ancestors.Add(parent);
				return ancestors;
			}
			return GetAncestorsRecursive(toolId);
		}

		public static WcfToolsParentChild GetParent(this List<WcfToolsParentChild> parentChilds, int toolId) {
			// Only the first link naming the tool as its child is used; any further links for that
			// child are ignored.
			return parentChilds.FirstOrDefault(tpc => tpc.ChildId == toolId);
		}

		public static List<WcfToolsParentChild> GetDescendants(this List<WcfToolsParentChild> parentChilds, int toolId) {
			List<WcfToolsParentChild> GetDescendantsRecursive(int toolIdRecursive) {
				// Each level lists its direct children first, then each child's subtree in turn.
				// For tool 3 with links 3→4, 3→5 and 4→6, the result is [3→4, 3→5, 4→6].
				var children = GetChildren(parentChilds, toolIdRecursive);
				// A child link with no ChildId is kept but has no descendants to follow.
				return children.Concat(children.Where(tpc => tpc.ChildId.HasValue).SelectMany(tpc => GetDescendantsRecursive(tpc.ChildId.Value))).ToList();
			}

			return GetDescendantsRecursive(toolId);
		}
		public static List<WcfToolsParentChild> GetChildren(this List<WcfToolsParentChild> parentChilds, int toolId) {
			// Returns every link whose parent is the tool, in list order, or an empty list when
			// there are none.
			return parentChilds.Where(tpc => tpc.ParentId == toolId).ToList();
		}
	}
}
