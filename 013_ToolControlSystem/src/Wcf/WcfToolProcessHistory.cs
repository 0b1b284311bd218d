/*
 * Carries one process history record for a tool or a personal tool, with a start time, an optional
 * completion time and an originator, and renders every field as text for logging.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf {
	[Serializable, DataContract]
	public class WcfToolProcessHistory : ILoggable {
		#region Static SQL Fields
		[ExcludeFromUpdateTest]
		[DataMember]
		public int Id { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int? ToolID { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public int? PersonalToolID { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public DateTime StartTime { get; set; }
		[DataMember]
		public DateTime? CompletionTime { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public int OriginatorID { get; set; }
		#endregion

		/// <summary>
		/// Unlike the other log methods here, nothing is skipped. Null ids and a null completion
		/// time appear as empty values, and entries are separated by ";" with no following space.
		/// </summary>
		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			builder.Append($"{nameof(Id)} = {Id};");
			builder.Append($"{nameof(ToolID)} = {ToolID};");
			builder.Append($"{nameof(PersonalToolID)} = {PersonalToolID};");
			builder.Append($"{nameof(StartTime)} = {StartTime};");
			builder.Append($"{nameof(CompletionTime)} = {CompletionTime};");
			builder.Append($"{nameof(OriginatorID)} = {OriginatorID};");
			return builder.ToString();
		}
	}
}
