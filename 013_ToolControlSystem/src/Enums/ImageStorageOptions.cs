using System;
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[Flags, TypeConverter(typeof(ImageStorageOptionsLocalizedEnumConverter))]
	public enum ImageStorageOptions
	{
		/// <summary>
		/// Both equals Close | Open, so a check for either bit should test the flag rather than
		/// compare to Both.
		/// </summary>
		Neither = 0,

		/// <summary>
		/// Images are stored when device closes.
		/// </summary>
		Close = 0x0001,

		/// <summary>
		/// Images are stored when device opens.
		/// </summary>
		Open = 0x0002,

		/// <summary>
		/// Images are stored when device opens and closes.
		/// </summary>
		Both = 0x0003,
		WriteRoisToPng = 0x4,
		UploadFullResImageToAuditServer = 0x5,
		AllNoSubFrame = 0x6,
		DrawerOpenImage = 0x7,
		DrawerClosedImage = 0x8,
		CloseSaveBaseCompare = 0x9,
		OpenAndClosed = 0xA,
		BackViews = 0xB,
	}
}
