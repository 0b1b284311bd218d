/*
 * Pairs a tool with one kind of verification request and, once it is answered, carries the answer.
 * A request built from an id alone gets its ToolDisplay later through LoadTool. That must happen
 * before VerificationId, IsIssueVerification, IsReturnVerification or UpdateToolWithResult is
 * used. WasPreviouslyHandled lets a later request reuse a stored answer.
 */
using GuiShared;
using System.Collections.Generic;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Verifications
{
	public class VerificationRequest
	{
		/// <summary>
		/// Set only by UpdateToolWithResult; WasPreviouslyHandled skips requests where it is false.
		/// </summary>
		internal bool mHandled = false;

		public int ToolId { get; }
		public ToolDisplay Tool { get; private set; }
		public VerificationType RequestType { get; }

		public bool? Verified { get; private set; }

		/// <summary>
		/// Issue-type requests map to the master tool's issue verification and return-type requests
		/// to its return verification. Location and Usage throw.
		/// </summary>
		public int? VerificationId
		{
			get
			{
				if (Tool == null)
				{
					throw new System.NullReferenceException("Tool is not yet initialized");
				}
				switch (RequestType)
				{
					case VerificationType.BeingIssued:
					case VerificationType.PreviouslyDeclined_Issue:
						return Tool.MasterTool.IssueVerify;
					case VerificationType.Preverify_Return:
					case VerificationType.BeingReturned:
					case VerificationType.PreviouslyDeclined_Return:
						return Tool.MasterTool.ReturnVerify;
				}

				throw new System.NotImplementedException(RequestType.ToString());
			}
		}

		public bool IsIssueVerification()
		{
			if (Tool == null)
			{
				throw new System.NullReferenceException("Tool is not yet initialized");
			}

			return VerificationId != null && 
				Tool.VerificationInfo.IsIssueVerificationNeeded() &&
				Tool.MasterTool.IssueVerify == VerificationId;
		}

		public bool IsReturnVerification(int? employeeId, bool supportsPreVerify)
		{
			if (Tool == null)
			{
				throw new System.NullReferenceException("Tool is not yet initialized");
			}

			// Counts when a return verification is needed now or, with pre-verify supported, when
			// the tool is a pre-verify candidate for that employee. The id must also match the
			// master tool's return verification.
			return VerificationId != null && (
				Tool.VerificationInfo.IsReturnVerificationNeeded() ||
				(supportsPreVerify &&
					ToolVerificationExtensionMethods.IsVerificationPreverifyReturnCandidate(Tool, employeeId))) &&
				Tool.MasterTool.ReturnVerify == VerificationId;
		}

		public VerificationRequest(int toolId, VerificationType requestType)
		{
			ToolId = toolId;
			RequestType = requestType;
		}

		public VerificationRequest(ToolDisplay tool, VerificationType requestType)
		{
			Tool = tool;
			ToolId = tool.Id;
			RequestType = requestType;
		}

		public void LoadTool(ToolDisplay tool)
		{
			// A tool with another id is rejected. BeingIssued and BeingReturned set the
			// in-progress flags on the loaded tool, so the candidate tests see the action under
			// way.
			if (tool.Id != ToolId)
			{
				throw new System.ArgumentException("ID of tool does not match preloaded toolID");
			}
			Tool = tool;
			if (RequestType == VerificationType.BeingIssued)
			{
				Tool.VerificationUpdate_ToolIssued();
			}
			else if (RequestType == VerificationType.BeingReturned)
			{
				Tool.VerificationUpdate_ToolReturned();
			}
		}

		public void UpdateToolWithResult(bool? verified, WcfEmployee respEmp)
		{
			Verified = verified;
			mHandled = true;

			Tool.UpdateVerificationAfterResponse(verified, respEmp, VerificationId);
		}

		/// <summary>
		/// Checks if 'otherRequests' contains a request matching *this* request and if
		/// so provides its stored resultState
		/// </summary>
		/// <param name="otherRequests"></param>
		/// <returns></returns>
		public bool WasPreviouslyHandled(List<VerificationRequest> otherRequests, out bool? previousResult)
		{
			// The first handled request with the same tool id and verification id wins. This
			// request's tool must be loaded, because its VerificationId is read for every handled
			// request on the same tool. previousResult can be null even when true is returned.
			var previous = otherRequests.FirstOrDefault(r => r.mHandled && r.ToolId == ToolId && r.VerificationId == VerificationId);
			previousResult = previous?.Verified;
			return previous != null;
		}
	}
}
