/*
 * Modes for collecting drawer signatures, converted through a dedicated localized enum converter.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(DrawerSignatureCollectionModesLocalizedEnumConverter))]
	public enum DrawerSignatureCollectionModes
	{
		/// <summary>
		/// Only this member is set explicitly, so the rest count up from Absent (1) to
		/// OnlyCollectAsIssued (5).
		/// </summary>
		DrawerImage = 0,
		Absent,
		Present,
		EmptyPallets,
		Removal,
		OnlyCollectAsIssued,
	}
}
