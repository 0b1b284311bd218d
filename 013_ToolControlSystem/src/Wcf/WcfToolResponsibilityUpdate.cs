/*
 * Describes a responsibility change for a batch of tools in one of two modes, chosen by the
 * constructor. A release carries an admin location, a transferring employee and an issue
 * permission. A non-release assigns the tools to a home location. Fields that do not apply to the
 * chosen mode are set to -1 or false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf {
	[Serializable, DataContract]
	public class WcfToolResponsibilityUpdate {
		[DataMember]
		public List<int> ToolIds { get; set; }
		[DataMember]
		public bool IsReleasing { get; set; }
		[DataMember]
		public int AdminLocationId { get; set; }
		[DataMember]
		public int TransferringEmployeeId { get; set; }
		[DataMember]
		public bool AllowIssue { get; set; }
		[DataMember]
		public bool AllowIssuedChild { get; set; }
		[DataMember]
		public int HomeLocationId { get; set; }

		private WcfToolResponsibilityUpdate() {
		}

		/// <summary>
		/// Release form: IsReleasing is true and HomeLocationId is -1. AllowIssue defaults to false
		/// when omitted.
		/// </summary>
		public WcfToolResponsibilityUpdate(
			List<int> toolIds,
			int adminLocationId, 
			int transferringEmployeeId, 
			bool allowIssuedChild, 
			bool allowIssue = false) {
			ToolIds = toolIds;
			AdminLocationId = adminLocationId;
			TransferringEmployeeId = transferringEmployeeId;
			AllowIssue = allowIssue;
			AllowIssuedChild = allowIssuedChild;
			HomeLocationId = -1;
			IsReleasing = true;
		}

		/// <summary>
		/// Home-location form: IsReleasing is false, the admin location and employee are set to -1,
		/// and AllowIssue is forced to false.
		/// </summary>
		public WcfToolResponsibilityUpdate(
			List<int> toolIds, 
			int homeLocationId, 
			bool allowIssuedChild) {
			ToolIds = toolIds;
			HomeLocationId = homeLocationId;
			AdminLocationId = -1;
			TransferringEmployeeId = -1;
			AllowIssue = false;
			AllowIssuedChild = allowIssuedChild;
			IsReleasing = false;
		}

		/// <summary>
		/// Logs only the fields that mean something in the current mode, so a release never shows
		/// HomeLocationId. Ids are joined with ", ", so [4, 7] gives "ToolIds = 4, 7; ".
		/// </summary>
		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			builder.Append("ToolIds = " + string.Join(", ", ToolIds) + "; ");
			builder.Append($"{nameof(IsReleasing)} = {IsReleasing}; ");
			builder.Append($"{nameof(AllowIssuedChild)} = {AllowIssuedChild}; ");
			if(IsReleasing) {
				builder.Append($"{nameof(AdminLocationId)} = {AdminLocationId}; ");
				builder.Append($"{nameof(AllowIssue)} = {AllowIssue}; ");
				builder.Append($"{nameof(TransferringEmployeeId)} = {TransferringEmployeeId}; ");
			} else {
				builder.Append($"{nameof(HomeLocationId)} = {HomeLocationId}; ");
			}
			return builder.ToString();
		}
	}
}
