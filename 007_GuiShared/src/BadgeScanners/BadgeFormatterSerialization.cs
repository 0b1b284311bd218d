/*
 * Converts a BadgeFormatter to and from JSON with Newtonsoft.Json default settings, adding no
 * error handling of its own.
 */
using Newtonsoft.Json;

namespace GuiShared.BadgeScanners
{
	public static class BadgeFormatterSerialization
	{
		public static string SerializeToString(BadgeFormatter item)
		{
			return JsonConvert.SerializeObject(item);
		}

		public static BadgeFormatter DeserializeFromString(string serializedString)
		{
			return JsonConvert.DeserializeObject<BadgeFormatter>(serializedString);
		}
	}

}
