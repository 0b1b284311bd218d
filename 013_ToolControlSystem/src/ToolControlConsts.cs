namespace ToolControlSystem
{
    public enum TagCollisionTypes
    {
        Location,
        Tool,
        MasterTool,
        Tracking,
        Assignment,
        Item,
    }
    public static class ToolControlConsts
	{
		/// <summary>
		/// Client and server must carry the same version string to communicate, so a change here
		/// has to ship to both sides.
		/// </summary>
		public const string SoftwareVersion = "9.18.1.0403"; //Client software versions must match Server software version to be comminicationally compatible.



		#region Database Constants
		public const string ServiceWindowsNameDefault = "ToolControlService";
		/// <summary>
		/// 4194304 = 4 * 1024 * 1024 bytes.
		/// </summary>
		public const int MaxEmployeeImageSize = 4194304;//4 megs
		public const ushort ServicePortDefault = 59008;
		/// <summary>
		/// 500000 is a decimal count of bytes, not a binary multiple.
		/// </summary>
		public const int MaxLicenseFileSize = 500000; //Bytes (500k)

        /// <summary>
        /// This is the id used for the root location.
        /// </summary>
        public const int ROOT_LOCATION_ID = 1;

		public const string ServiceDefaultDatabaseName = "ToolControlSystem";
        public const string AdminClientDatabaseName = "AdminClient"; //Admin client config info is stored in this database.
        public const string DeviceDatabaseName = "Device";
		/// <summary>
		/// Concatenation of constants is folded at compile time; the value is
		/// "ToolControlSystem_User".
		/// </summary>
		public const string DefaultDatabaseUserName = "ToolControlSystem_" + "User";
		public const string DefaultNewToolCribSerialNumber = "Z99" + "AA" + "000";

        public const int MAX_TOOLBOX_DRAWERS = 14;
        public const int STREAMING_TOKEN_EXPIRATION_TIME_MINUTES = 120;
		#endregion
	}
}
