/*
 * Reads and writes the admin client preferences XML file at the path FileTypesLocator gives; reads
 * pass true for the locator's restore flag, and writes leave it false.
 */
using Common;
using ToolControlSystem.FileTransfer;

namespace ToolControlGUI.AdminClient
{
    public static class AdminPreferencesFileHelper
    {
	    private static string GetFilePath(bool restoreFromDefaultIfDoesNotExist = false)
	    {
		    return new FileTypesLocator(ToolControlSystem.Enums.FileTypes.AdminClientPreferences, restoreFromDefaultIfDoesNotExist).FullPath;
	    }
		public static AdminPreferences GetFromFile()
		{
			return XmlReaderSafe.ReadFromXmlFile<AdminPreferences>(GetFilePath(true));
		}
		public static void SaveToFile(AdminPreferences preferences)
		{
			XmlReaderSafe.WriteToXmlFile(preferences, GetFilePath());
		}
	}
}
