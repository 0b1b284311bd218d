/*
 * Keeps a tool's VerificationStatusInfo flags in step with issue and return actions and with
 * employee answers, and derives the verification requests to raise from those flags.
 * IssuedStateChange is the entry point on issue or return. It sets or clears the in-progress
 * flags, refreshes the NeedsVerification status and may publish an audio prompt.
 * UpdateVerificationAfterResponse records an accept or decline and refreshes the same status.
 * GetVerificationRequests runs the candidate tests over the flags, and all flag edits in the class
 * go through InfoFlagSet and InfoFlagClear.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using static GuiShared.Events;
using Database;
using System.Linq;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Verifications
{
	public static class ToolVerificationExtensionMethods
	{
		/// <summary>
		/// Convert a list of tools into a list of verification requests
		/// </summary>
		public static List<VerificationRequest> GetVerificationRequests(this IEnumerable<ToolDisplay> tools, List<VerificationType> verificationTypes,
			int? employeeId)
		{
			// The outer loop runs over the types, so the result is grouped in the order of
			// verificationTypes, then in tool order, and tools is enumerated once per type. A tool
			// matching two types yields two requests. Example: types [BeingIssued, BeingReturned]
			// with tool A verifying issue and tool B verifying return give [A/BeingIssued,
			// B/BeingReturned].
			return verificationTypes
				.SelectMany(vt => tools
					.Where(t => {
						switch (vt)
						{
							case VerificationType.Preverify_Return:
								return IsVerificationPreverifyReturnCandidate(t, employeeId);
							case VerificationType.PreviouslyDeclined_Issue:
								return IsVerificationPreviouslyDeclinedIssueCandidate(t, employeeId);
							case VerificationType.PreviouslyDeclined_Return:
								return IsVerificationPreviouslyDeclinedReturnCandidate(t, employeeId);
							case VerificationType.BeingIssued:
								return IsVerificationBeingIssuedCandidate(t);
							case VerificationType.BeingReturned:
								return IsVerificationBeingReturnedCandidate(t);
							// A master tool names only issue and return verifications, so no tool
							// has a location or usage verification to ask for.
							case VerificationType.Location:
							case VerificationType.Usage:
								return false;
						}
						// Any type not named in the switch throws, so a new VerificationType must
						// be handled here.
						throw new NotImplementedException(vt.ToString());
					})
					.Select(t => new VerificationRequest(t, vt)))
				.ToList();
		}

		public static void PlayAudioPrompt(this WcfVerification verification, IDisplayManagerInfo info)
		{
			// Publishes the verification's custom text with no sound file; playing it is left to
			// the event's subscribers.
			info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, verification.CustomText.ToString()));
		}

		/// <summary>
		/// Only for use with "PreverifyReturn" "pass-type"
		/// </summary>
		public static bool IsVerificationPreverifyReturnCandidate(this ToolDisplay tool, int? employeeId)
		{
			// All four conditions must hold. A null employee gives false at once, so
			// IsIssuedForEmployee is not reached.
			return employeeId != null &&
				!tool.IsManagedOutOfBox &&
				tool.MasterTool.ReturnVerify != null &&
				tool.IsIssuedForEmployee(employeeId);
		}

		/// <summary>
		/// Only for use with "PreviouslyDeclinedIssue" "pass-type"
		/// </summary>
		public static bool IsVerificationPreviouslyDeclinedIssueCandidate(this ToolDisplay tool, int? employeeId)
		{
			// After the needed, out-of-box and previously-declined tests, the employee test passes
			// in any of three cases: no employee is given; the tool is not issued and its
			// NeedsVerification status belongs to that employee; or the tool is issued to that
			// employee. With no such status, ?. yields null, which never equals a non-null id.
			return tool.VerificationInfo.IsIssueVerificationNeeded() &&
				!tool.IsManagedOutOfBox &&
				tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Previously_Declined_Issue_Verification) &&
				(employeeId == null || (!tool.IsIssued && tool.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.ToolStatus.EmployeeID == employeeId) || tool.IsIssuedForEmployee(employeeId));
		}

		/// <summary>
		/// Only for use with "PreviouslyDeclinedReturn" "pass-type"
		/// </summary>
		public static bool IsVerificationPreviouslyDeclinedReturnCandidate(this ToolDisplay tool, int? employeeId)
		{
			// Same rule as the issue case, using the return flags.
			return tool.VerificationInfo.IsReturnVerificationNeeded() &&
				!tool.IsManagedOutOfBox &&
				tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Previously_Declined_Return_Verification) &&
				(employeeId == null || (!tool.IsIssued && tool.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.ToolStatus.EmployeeID == employeeId) || tool.IsIssuedForEmployee(employeeId));
		}

		/// <summary>
		/// Only for use with "BeingIssued" "pass-type"
		/// </summary>
		public static bool IsVerificationBeingIssuedCandidate(this ToolDisplay tool)
		{
			// Depends only on the flags. The in-progress flag is set by
			// VerificationUpdate_ToolIssued and cleared by VerificationUpdate_ToolIssuedCancelled,
			// and no employee or out-of-box test applies.
			return tool.VerificationInfo.IsIssueVerificationNeeded() &&
				tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verifying_Issue_Verification);
		}

		/// <summary>
		/// Only for use with "BeingReturned" "pass-type"
		/// </summary>
		public static bool IsVerificationBeingReturnedCandidate(this ToolDisplay tool)
		{
			return tool.VerificationInfo.IsReturnVerificationNeeded() &&
				tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verifying_Return_Verification);
		}

		/// <summary>
		/// Only for use after a verification request is completed (whether accepted or declined)
		/// </summary>
		public static void UpdateVerificationAfterResponse(this ToolDisplay tool, bool? result,
			WcfEmployee responsibleEmployee, int? verificationPerformedId)
		{
			// true marks completion; false counts as a decline only with a verification id; null
			// leaves the flags unchanged.
			if (result == true)
			{
				VerificationCompleted(tool, verificationPerformedId);
			}
			else if (result == false && verificationPerformedId != null)
			{
				VerificationDeclined(tool, verificationPerformedId);
			}
			// Runs even with no answer, so the NeedsVerification status always matches the flags
			// as they are after this call.
			UpdateVerificationStatus(tool, responsibleEmployee);
		}

		/// <summary>
		/// Tool may have a verification status now, or may need to have one deactivated
		/// </summary>
		/// <param name="tool"></param>
		/// <param name="responsibleEmployee">Passed along in case a new status needs to be added</param>
		public static void UpdateVerificationStatus(this ToolDisplay tool, WcfEmployee responsibleEmployee)
		{
			// The existing status is looked up first, so a needed verification reuses it instead
			// of adding a second one. When no verification is needed, an existing status is
			// cleared and a missing one is left missing.
			var verificationStatus = tool.GetToolStatusDisplay(ToolStatuses.NeedsVerification);

			if (tool.VerificationInfo.IsVerificationNeeded())
			{
				if (verificationStatus == null)
				{
					// A new status gets the full flag value as its info, as does the reactivation
					// branch.
					tool.ActivateStatus(ToolStatuses.NeedsVerification, responsibleEmployee, (int?)tool.VerificationInfo);
				}
				else
				{
					verificationStatus.Reactivate();
					// The stored info takes the full flag value, as for a new status.
					verificationStatus.ToolStatus.Info = (int)tool.VerificationInfo;
				}
			}
			else
			{
				verificationStatus?.Clear();
			}
		}

		private static bool WasAncestorIssuedWhenCreated(this ToolDisplay tool, Func<int, ToolDisplay> toolGetter)
		{
			// Walks up the ParentToolID chain and returns true at the first ancestor with an
			// issued quantity above zero. toolGetter must return a tool for each parent id, since
			// the result is dereferenced. Example: tool C is in kit B, which is in kit A, and only
			// A is issued with quantity 1. B has no issued quantity, so the recursion reaches A
			// and returns true.
			if (tool.ToolInfo.ParentToolID != null)
			{
				var parent = toolGetter(tool.ToolInfo.ParentToolID.Value);
				if (parent.IssuedTool?.IssuedTool.Quantity > 0 || WasAncestorIssuedWhenCreated(parent, toolGetter))
				{
					return true;
				}
			}
			return false;
		}

		/// <param name="toolGetter">Func that gets tools by ID</param>
		public static void IssuedStateChange(ToolDisplay tool, bool? beingIssued, IDisplayManagerInfo info, bool silentMode, Func<int, ToolDisplay> toolGetter = null)
		{
			// If a kit member is being issued while an ancestor already counts as issued, the
			// method returns before any flag, status or prompt change. Without a toolGetter this
			// check is skipped.
			if (tool.IsInKit && toolGetter != null &&
				beingIssued == true && tool.WasAncestorIssuedWhenCreated(toolGetter))
			{
				return;
			}

			int? verificationId = null;
			bool verificationComplete = false;
			// Issue is tested first, and only one direction is handled per call. A null
			// beingIssued, or a master tool lacking the verification for the given direction,
			// falls to the else branch, which cancels both in-progress states.
			if (tool.MasterTool.IssueVerify != null && beingIssued == true)
			{
				VerificationUpdate_ToolIssued(tool);
				verificationId = tool.MasterTool.IssueVerify;
				// The prompt is wanted only when neither a decline nor an acceptance is already
				// recorded for issue. A tool whose issue verification was declined before is
				// flagged again but not prompted.
				verificationComplete = !tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Declined_Issue_Verification) &&
						!tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verified_Issue_Verification);
			}
			else if (tool.MasterTool.ReturnVerify != null && beingIssued == false)
			{
				VerificationUpdate_ToolReturned(tool);
				verificationId = tool.MasterTool.ReturnVerify;
				verificationComplete = !tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Declined_Return_Verification) &&
						!tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verified_Return_Verification);
			}
			else
			{
				VerificationUpdate_ToolIssuedCancelled(tool);
				VerificationUpdate_ToolReturnCancelled(tool);
			}

			// Only the issue and return branches set an id, so a cancel changes flags without
			// refreshing the NeedsVerification status here.
			if (verificationId != null)
			{
				UpdateVerificationStatus(tool, info.CurrentEmployee);

				// silentMode suppresses only the prompt, since flags and status are already
				// updated. A missing verification record ends the call without sound.
				if (verificationComplete && !silentMode)
				{
					using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
					{
						conn.Open();
						var verification = new Database.Getters.WcfVerificationGetter(conn).GetByPrimaryKey(verificationId.Value);
						if (verification == null)
						{
							return;
						}

						verification.PlayAudioPrompt(info);
					}
				}
			}
		}

		public static void VerificationUpdate_ToolIssued(this ToolDisplay tool)
		{
			// An issue already verified is not put back into progress; otherwise the in-progress
			// and Tool_Issued flags are set together.
			if (tool.MasterTool.IssueVerify != null &&
				!tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verified_Issue_Verification))
			{
				tool.InfoFlagSet(VerificationStatusInfo.Employee_Verifying_Issue_Verification |
					VerificationStatusInfo.Tool_Issued);
			}
		}

		public static void VerificationUpdate_ToolIssuedCancelled(this ToolDisplay tool)
		{
			// The in-progress flag is always dropped. Tool_Issued is kept only when an earlier
			// decline is recorded and no acceptance is, so VerificationDeclined, which requires
			// Tool_Issued, can still record a new decline.
			tool.InfoFlagClear(VerificationStatusInfo.Employee_Verifying_Issue_Verification);
			if (tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verified_Issue_Verification) ||
				!tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Previously_Declined_Issue_Verification))
			{
				tool.InfoFlagClear(VerificationStatusInfo.Tool_Issued);
			}
		}

		public static void VerificationUpdate_ToolReturned(this ToolDisplay tool)
		{
			if (tool.MasterTool.ReturnVerify != null &&
				!tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verified_Return_Verification))
			{
				tool.InfoFlagSet(VerificationStatusInfo.Employee_Verifying_Return_Verification |
					VerificationStatusInfo.Tool_Returned);
			}
		}

		public static void VerificationUpdate_ToolReturnCancelled(this ToolDisplay tool)
		{
			// Same rule as the issue cancel, applied to the return flags.
			tool.InfoFlagClear(VerificationStatusInfo.Employee_Verifying_Return_Verification);
			if (tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Verified_Return_Verification) ||
				!tool.VerificationInfo.HasFlag(VerificationStatusInfo.Employee_Previously_Declined_Return_Verification))
			{
				tool.InfoFlagClear(VerificationStatusInfo.Tool_Returned);
			}
		}

		public static void VerificationCompleted(this ToolDisplay tool, int? verificationId)
		{
			// Both checks run, so a master tool with the same id for issue and return gets both
			// directions marked verified. A null id equals a null IssueVerify or ReturnVerify
			// under int? equality, so that branch runs too.
			if (tool.MasterTool.IssueVerify == verificationId)
			{
				tool.InfoFlagSet(VerificationStatusInfo.Employee_Verified_Issue_Verification);
				tool.InfoFlagClear(VerificationStatusInfo.Employee_Declined_Issue_Verification | VerificationStatusInfo.Tool_Issued);
			}
			if (tool.MasterTool.ReturnVerify == verificationId)
			{
				tool.InfoFlagSet(VerificationStatusInfo.Employee_Verified_Return_Verification);
				tool.InfoFlagClear(VerificationStatusInfo.Employee_Declined_Return_Verification | VerificationStatusInfo.Tool_Returned);
			}
		}

		public static void VerificationDeclined(this ToolDisplay tool, int? verificationId)
		{
			// A decline is recorded only for a direction whose Tool_Issued or Tool_Returned flag
			// is set and whose master tool verification matches the id. With neither flag set,
			// nothing changes.
			if (verificationId != null)
			{
				if (tool.VerificationInfo.HasFlag(VerificationStatusInfo.Tool_Issued))
				{
					if (tool.MasterTool.IssueVerify == verificationId)
					{
						tool.InfoFlagSet(VerificationStatusInfo.Employee_Declined_Issue_Verification);
					}
				}
				if (tool.VerificationInfo.HasFlag(VerificationStatusInfo.Tool_Returned))
				{
					if (tool.MasterTool.ReturnVerify == verificationId)
					{
						tool.InfoFlagSet(VerificationStatusInfo.Employee_Declined_Return_Verification);
					}
				}
			}
		}

		private static void InfoFlagSet(this ToolDisplay tool, VerificationStatusInfo flag)
		{
			// OR adds the given bits and keeps the rest, so several flags can be set in one call.
			tool.VerificationInfo |= flag;
		}

		private static void InfoFlagClear(this ToolDisplay tool, VerificationStatusInfo flag)
		{
			// AND with the complement removes only the given bits. Clearing Declined|Tool_Issued,
			// for example, leaves Verified set.
			tool.VerificationInfo &= ~flag;
		}
	}
}
