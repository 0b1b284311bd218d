/*
 * Describes one download of the badge scanner config file. The constructor builds a
 * BadgeScannerConfig transfer request stamped with the format's ConfigFileTimeStamp. Execute logs
 * and hands this object to FileGetter.ExecuteGetter, and GetStream pulls the file through the
 * supplied IStreamingInfo. ProcessStream and Cleanup do nothing, and all three flags are false.
 */
using System;
using System.IO;
using Common;
using GuiShared.FileManagement;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.BadgeScanners
{
	public class BadgeScannerConfigFileGetter : IFileGetter
	{
		public IStreamingInfo StreamInfo { get; }
		public WcfFileTransferRequest FileInfo { get; internal set; }
		public bool ExtractFromZip => false;
		public bool ForceServiceUpdate => false;
		public bool LocalSaveOverride => false;
		
		public BadgeScannerConfigFileGetter(WcfBadgeScannerFormat formatInfo, IStreamingInfo streamInfo)
		{
			StreamInfo = streamInfo;
			FileInfo = new WcfFileTransferRequest()
			{
				Type = FileTypes.BadgeScannerConfig,
				StartTime = formatInfo.ConfigFileTimeStamp
			};
		}
		
		public void Execute()
		{
			Log.Write("Retrieving badge scanner config file");
			FileGetter.ExecuteGetter(this);
		}

		public void Cleanup()
		{ }

		public Stream GetStream()
		{
			return StreamInfo.PullFileFromService(FileInfo);
		}

		public void ProcessStream(Stream theStream)
		{ }
	}
}
