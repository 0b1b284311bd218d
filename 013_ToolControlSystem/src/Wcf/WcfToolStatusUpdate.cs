/*
 * Wraps a tool status together with the acting employee, a clearing flag and a log reason. LogInfo
 * writes them on one line, starting with the status's own log text.
 */
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf {
	[DataContract]
	public class WcfToolStatusUpdate : ILoggable {
		[DataMember]
		public WcfToolStatus ToolStatus { get; set; }
		[DataMember]
		public int? EmployeeId { get; set; }
		[DataMember]
		public bool Clearing { get; set; }
		[DataMember]
		public int LogReason { get; set; }

		public WcfToolStatusUpdate(WcfToolStatus toolStatus, int? employeeId, StatusLogReasons reason = StatusLogReasons.Normal, bool clearing = false) {
			ToolStatus = toolStatus;
			EmployeeId = employeeId;
			Clearing = clearing;
			// The reason is stored as its integer value, and LogInfo casts it back to the enum to
			// print its name.
			LogReason = (int)reason;
		}
		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			if(ToolStatus != null) {
				builder.Append(ToolStatus.LogInfo());
			}
			builder.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
			builder.Append($"{nameof(Clearing)} = {Clearing}; ");
			// A reason with value zero is left out of the log.
			if(LogReason != 0) {
				builder.Append($"{nameof(LogReason)} = {(StatusLogReasons)LogReason}; ");
			}
			return builder.ToString();
		}
	}
}
