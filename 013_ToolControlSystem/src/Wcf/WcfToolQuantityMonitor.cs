/*
 * Holds stock limits for one master tool at one location, along with display-only text fields, and
 * tracks edits through a manually set IsChanged flag. Deletion is expressed by clearing all four
 * limits rather than by a separate flag. Delete and IsDeleted must therefore stay in step over the
 * same four properties.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf {
	[Serializable]
	public class WcfToolQuantityMonitor : ILoggable { 
		#region Static SQL fields
		[ExcludeFromUpdateTest]
		[DataMember]
		public int LocationID { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int MasterToolID { get; set; }
		[DataMember]
		[IsDbNullable]
		public decimal? Minimum { get; set; }
		[DataMember]
		[IsDbNullable]
		public decimal? Maximum { get; set; }
		[DataMember]
		[IsDbNullable]
		public decimal? ReorderPoint { get; set; }
		[DataMember]
		[IsDbNullable]
		public decimal? ReorderQuantity { get; set; }

		// Additional non-SQL fields.
		[ExcludeFromUpdateTest]
		public string LocationPath { get; set; }
		[ExcludeFromUpdateTest]
		public string PartNumber { get; set; }
		[ExcludeFromUpdateTest]
		public string Description { get; set; }
		[ExcludeFromUpdateTest]
		public string Units { get; set; }
		#endregion

		#region Change Tracking
		[ExcludeFromUpdateTest]
		public bool IsChanged { get; set; }
		
		/// <summary>
		/// LocationID and MasterToolID are left intact, and IsChanged is set so the cleared record
		/// counts as modified.
		/// </summary>
		public void Delete() {
			// Remove the non-history parameters first, so that other processing can
			// be done before deleting the whole record.
			Minimum = null;
			Maximum = null;
			ReorderPoint = null;
			ReorderQuantity = null;
			IsChanged = true;
		}

		/// <summary>
		/// True for any record whose four limits are all null, including one that was never given
		/// limits, not only after Delete.
		/// </summary>
		[ExcludeFromUpdateTest]
		public bool IsDeleted => (
			   Minimum == null 
			&& Maximum == null 
			&& ReorderPoint == null 
			&& ReorderQuantity == null);
		#endregion

		/// <summary>
		/// Writes only the two keys and the non-null limits; the display fields and change flags
		/// are left out.
		/// </summary>
		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			builder.Append(String.Format("{0} = {1}; ", nameof(LocationID), LocationID));
			builder.Append(String.Format("{0} = {1}; ", nameof(MasterToolID), MasterToolID));
			if(Minimum != null) {
				builder.Append(String.Format("{0} = {1}; ", nameof(Minimum), Minimum.Value));
			}
			if(Maximum != null) {
				builder.Append(String.Format("{0} = {1}; ", nameof(Maximum), Maximum.Value));
			}
			if(ReorderPoint != null) {
				builder.Append(String.Format("{0} = {1}; ", nameof(ReorderPoint), ReorderPoint.Value));
			}
			if(ReorderQuantity != null) {
				builder.Append(String.Format("{0} = {1}; ", nameof(ReorderQuantity), ReorderQuantity.Value));
			}
			return builder.ToString();
		}

	}
}
