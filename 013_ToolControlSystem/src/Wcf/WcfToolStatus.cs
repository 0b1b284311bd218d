/*
 * Represents one status applied to a tool, with optional extra data held as compact JSON in
 * DataSerialized. The second constructor serializes a ToolStatusData object through
 * SerializeToolStatusData. The Data property turns the string back into an object on first read.
 * The JSON string is the form that travels, and the object is a local convenience.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf {
	[Serializable, DataContract]
	public class WcfToolStatus : ILoggable {
		public WcfToolStatus(int toolId,
			int statusId,
			DateTime dateApplied, 
			int? info = null,
			int? employeeId = null,
			string dataSerialized = null) {
			ToolID = toolId;
			StatusID = statusId;
			DateApplied = dateApplied;
			Info = info;
			EmployeeID = employeeId;
			DataSerialized = dataSerialized;
		}

		/// <summary>
		/// Converts data to JSON and then delegates to the first constructor, so both constructors
		/// end up storing only DataSerialized.
		/// </summary>
		public WcfToolStatus(
			int toolId,
			int statusId,
			DateTime dateApplied,
			ToolStatusData data,
			int? info = null,
			int? employeeId = null
		)
			: this(
				  toolId,
				  statusId,
				  dateApplied,
				  info,
				  employeeId,
				  SerializeToolStatusData(data)
			) { }
		protected WcfToolStatus() { }
		#region Static SQL fields
		[ExcludeFromUpdateTest]
		[DataMember]
		public int ToolID { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int StatusID { get; set; }
		[DataMember]
		public int? Info { get; set; }
		[DataMember]
		[IsDbNullable]
		public int? EmployeeID { get; set; }
		[ExcludeFromMatchTest]
		[DataMember]
		public DateTime DateApplied { get; set; }
		[DataMember]
		[IsDbNullable, ExcludeFromStringCleanup]
		public string DataSerialized { get; set; }
		#endregion
		/// <summary>
		/// Formatting.None produces single-line JSON with no whitespace.
		/// </summary>
		public static string SerializeToolStatusData(ToolStatusData data) {
			return JsonConvert.SerializeObject(data, Formatting.None);
		}

		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			builder.Append($"{nameof(ToolID)} = {ToolID}; ");
			builder.Append($"{nameof(StatusID)} = {StatusID}; ");
			if(Info != null) {
				builder.Append($"{nameof(Info)} = {Info.Value}; ");
			}
			// EmployeeID is always written, empty when null, while Info is skipped when null.
			builder.Append($"{nameof(EmployeeID)} = {EmployeeID}; ");
			builder.Append($"{nameof(DateApplied)} = {DateApplied}; ");
			builder.Append($"DataSerialized = {DataSerialized}; ");
			return builder.ToString();
		}
		/// <summary>
		/// Deserialized only once and then cached in mData, so later changes to DataSerialized do
		/// not refresh an already cached object. Returns null when DataSerialized is null.
		/// </summary>
		[ExcludeFromMatchTest,ExcludeFromUpdateTest]
		public ToolStatusData Data {
			get {
				if(mData == null && DataSerialized != null) {
					mData = DeserializeToolStatusData(DataSerialized);
				}
				return mData;
			}
		}
		/// <summary>
		/// Excluded from binary serialization and not a data member, so a received copy rebuilds it
		/// from DataSerialized.
		/// </summary>
		[NonSerialized]
		private ToolStatusData mData;
		public static ToolStatusData DeserializeToolStatusData(string serialized) {
			return JsonConvert.DeserializeObject<ToolStatusData>(serialized);
		}
	}

	public class ToolStatusData : ILoggable {
		/// <summary>
		/// Short JSON keys keep the stored string small, and null values are omitted. An object
		/// with only UserNotes therefore serializes to a single "UN" entry.
		/// </summary>
		[JsonProperty("E",NullValueHandling =NullValueHandling.Ignore)]
		public int? ExpiresAfterMinutes { get; set; }
		[JsonProperty("SN", NullValueHandling = NullValueHandling.Ignore)]
		public string SystemNotes { get; set; }
		[JsonProperty("UN", NullValueHandling = NullValueHandling.Ignore)]
		public string UserNotes { get; set; }
		/// <summary>
		/// Joins whichever of the two notes are not blank with a newline, and returns an empty
		/// string when both are blank. JsonIgnore keeps this derived text out of the stored JSON.
		/// </summary>
		[JsonIgnore]
		public string Notes {
			get {
				return string.Join(Environment.NewLine,
					new[] { SystemNotes, UserNotes }
					.Where(n => !string.IsNullOrWhiteSpace(n))
				);
			}
		}

		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			if(ExpiresAfterMinutes != null) {
				builder.Append($"{nameof(ExpiresAfterMinutes)} = {ExpiresAfterMinutes}; ");
			}
			builder.Append($"SystemNotes = {SystemNotes}; ");
			builder.Append($"UserNotes = {UserNotes}; ");
			return builder.ToString();
		}
	}
}
