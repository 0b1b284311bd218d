/*
 * Holds the device dialog font size and the glyph strings used as indicator and toolbar icons.
 * Each is a compile-time constant, so callers embed the value, and a change takes effect only
 * after those callers are recompiled.
 */
namespace ToolControlSystem
{
	public static class StringConstants {
		public const double DEVICE_DIALOG_DEFAULT_FONT_SIZE = 28d;

		#region Indicator Icons
		public const string INDICATOR_OK_ICON = "✓";
		public const string INDICATOR_ISSUED_ICON = "🔧";
		public const string INDICATOR_DEVICE_ALERT_ICON =  "🏴";
		public const string INDICATOR_ALERT_ICON = "!";
		public const string INDICATOR_STATUS_ONLY_ICON = "i";
		public const string INDICATOR_ISSUED_CONSUMABLE_ICON = "🧤";
		public const string INDICATOR_MANAGED_OUT_ICON = "@";
		public const string INDICATOR_NEEDS_VERIFY_ICON = "?";

        public const string INDICATOR_MAINTENANCE_ALERT_ICON = "⚠\uFE0F";
        public const string INDICATOR_MAINTENANCE_WARNED_ICON = "⚠\uFE0F";
        public const string INDICATOR_WAITING_FOR_EMPLOYEE_ICON = "📪";
		public const string INDICATOR_WAITING_FOR_COURIER_ICON = "📮";
		public const string INDICATOR_DELIVERY_ICON = "🚚";
		public const string INDICATOR_IN_TRANSIT_ICON = "🏃";
		public const string INDICATOR_BATTERY_ERROR_ICON = "⚠\uFE0F";


		#endregion


		#region Misc Icons
		public const string FILTER_ICON = "⍒";
		public const string CLEAR_FILTER_ICON = "⍒x";
		public const string SEARCH_ICON = "🔍";
		public const string EDIT_ICON = "✏";
		public const string LOCALIZE_ICON = "🌎";
		public const string TIME_ICON = "🕑";
		public const string START_ICON = "▶";
		public const string STOP_ICON = "⏹";
		/// <summary>
		/// This code point lies beyond the Basic Multilingual Plane, so it needs a \U escape and
		/// takes two UTF-16 chars.
		/// </summary>
		public const string DISK_ICON = "\U0001f5ab";
		public const string WARNING_ICON = "⚠";
		public const string GEAR_ICON = "⚙";

		public const string LOCK_ICON = "🔒";
		/// <summary>
		/// Constant concatenation appends a lightning glyph, so this constant follows any change to
		/// LOCK_ICON.
		/// </summary>
		public const string LOCK_ACTIVE_ICON = LOCK_ICON + "⚡";

		public const string KEYBOARD_ICON = "⌨";
		public const string PEOPLE_ICON = "👥";
		public const string PERSON_ICON = "👤";


		public const string LOOP_BACK_ICON = "↩";
		#endregion
	}
}
