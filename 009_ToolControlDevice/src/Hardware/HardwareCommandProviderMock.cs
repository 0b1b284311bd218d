/*
 * Stands in for the camera board's command executor. Each command passed to SendCommandToDevice is
 * answered on a background task by a switch over its concrete type, and the reply goes back
 * through the command's own ProcessResponse. State carries from one command to the next:
 * SendCalDataCommand writes into the mock calibration data, which TakeImageCommand and
 * ReportCameraCalibrationDataCommand later read. DrawerTrainingStateToggleCommand sets the
 * training drawer that DefineCameraRoiCommand requires. HardwareErrorEvent is raised only through
 * MockErrorEvent.
 */
namespace ToolControlDevice.Hardware
{
	using System;
	using Common;
	using GuiShared.Device.Hardware.Interfaces;
	using ToolControlDevice.Hardware.Commands;
	using ToolControlDevice.Hardware.Interfaces;
	using ToolControlHardware.Communication.Commands;
	using ToolControlDevice.Hardware.CameraBoard;
	using ToolControlSystem.Enums;
	using System.Threading;

	public class HardwareCommandProviderMock : IHardwareCommandExecutorWithErrorEvent
	{
		public int DeviceId { get; }

		public event Action<ToolControlSystem.ConditionInfo> HardwareErrorEvent;
		public event Action ConnectionLostEvent;

		public CameraCalibrationData CameraCalDataMock { get; set; }
		/// <summary>
		/// One-based drawer under training, or -1 when none; only DrawerTrainingStateToggleCommand
		/// changes it, and DefineCameraRoiCommand answers IllegalContext while it is -1.
		/// </summary>
		public int DrawerTrainingNumberTarget { get; set; } = -1;

		public HardwareCommandProviderMock (int deviceId = 0, CameraCalibrationData mockCameraCalData = null)
		{
			this.DeviceId = deviceId;
			this.CameraCalDataMock = mockCameraCalData;
			// Without calibration data both open and closed images are enabled.
			var imageStorageOptions = mockCameraCalData?.ImagesToSend ?? ImageStorageOptions.AllNoSubFrame;
			this.SendOpenImages = imageStorageOptions.HasFlag(ImageStorageOptions.DrawerOpenImage);
			this.SendClosedImages = imageStorageOptions.HasFlag(ImageStorageOptions.DrawerClosedImage);
			// Only the first drawer's resolution setting is consulted; with null calibration data
			// the comparison becomes null == FullResolution, so SendFullResolution starts false.
			this.SendFullResolution = mockCameraCalData?.DrawerCalData[0].ResolutionSetting == CameraBoard.ImageResolutionSettings.FullResolution;
		}

		public void Dispose ()
		{
			// Nothing to dispose
		}

		public void SendCommandToDevice (IGenericCommandProvider<HardwareCommands> provider)
		{
			// Replies come asynchronously after about 10 ms. An exception from the reply, such as
			// the one TakeImageCommand throws without chip config, is logged, and Finished is
			// still reached afterwards.
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
			{
				Thread.Sleep(10);
				try
				{
					this.MockProviderResponse(provider);
				}
				catch (Exception e)
				{
					Log.Write(e);
				}
				provider.Finished();
			});
		}

		public void MockErrorEvent (ToolControlSystem.ConditionInfo errorEvent)
		{
			// Raises HardwareErrorEvent off the caller's thread; handler exceptions are logged
			// rather than passed back to the caller.
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
			{
				try
				{
					HardwareErrorEvent?.Invoke(errorEvent);
				}
				catch (Exception e)
				{
					Log.Write(e);
				}
			});
		}

		private void MockProviderResponse (IGenericCommandProvider<HardwareCommands> provider)
		{
			switch (provider)
			{
				// The payload holds seven optional 16-bit fields, each led by a flag byte at 20,
				// 24, 28, 32, 36, 40 or 44. A flag of 1 applies the little-endian value two bytes
				// later; for example, bytes 22=0x10 and 23=0x02 give ShutterWidth 0x0210 = 528.
				// CameraCalDataMock must be set, or the write throws and is only logged.
				case SendCalDataCommand c:
					{
						var payload = c.GetCommandPayload();

						if (payload[20] == 1)
						{
							this.CameraCalDataMock.CameraChipConfig.ShutterWidth = (payload[23] << 8) + payload[22];
						}
						if (payload[24] == 1)
						{
							this.CameraCalDataMock.CameraChipConfig.RedGain = (payload[27] << 8) + payload[26];
						}
						if (payload[28] == 1)
						{
							this.CameraCalDataMock.CameraChipConfig.Green1Gain = (payload[31] << 8) + payload[30];
						}
						if (payload[36] == 1)
						{
							this.CameraCalDataMock.CameraChipConfig.Green1Gain = (payload[39] << 8) + payload[38];
						}
						if (payload[32] == 1)
						{
							this.CameraCalDataMock.CameraChipConfig.BlueGain = (payload[35] << 8) + payload[34];
						}
						if (payload[40] == 1)
						{
							this.CameraCalDataMock.CameraChipConfig.TargetIntensity = (payload[43] << 8) + payload[42];
						}
						if (payload[44] == 1)
						{
							this.CameraCalDataMock.CameraChipConfig.DarkTargetIntensity = (payload[47] << 8) + payload[46];
						}

						// Simulates the board's time to apply the settings before replying.
						Thread.Sleep(100);

						c.ProcessResponse(new byte[2]);
					}
					break;
				case ReportCameraCalibrationDataCommand c:
					// Without configured calibration data, an empty set tagged with this DeviceId
					// is returned.
					c.ProcessResponse(this.CameraCalDataMock ?? new CameraCalibrationData() { CameraId = this.DeviceId }, true);
					break;
				case ReportCameraDewarpAveragesDataCommand c:
					c.ProcessResponse(null, null, true);
					break;
				case DrawerTrainingStateToggleCommand stateCmd:
					{
						// Byte 0 is the one-based drawer number and byte 1 the mode: 0 starts
						// training that drawer, and any other value ends training.
						byte[] data = stateCmd.GetCommandPayload();
						byte drawerNumberOneBased = data[0];
						var mode = data[1];
						if(mode == 0)
						{
							DrawerTrainingNumberTarget = drawerNumberOneBased;
						}
						else
						{
							DrawerTrainingNumberTarget = -1;
						}
						stateCmd.ProcessResponse(new byte[2]);
					}
					break;
				case DefineCameraRoiCommand c:
                    {
						// Stays Success when training is active but no calibration data is
						// configured, since no bounds are checked then.
						HardwareResponseCodes responseCode = HardwareResponseCodes.Success;
						if(DrawerTrainingNumberTarget == -1)
                        {
							responseCode = HardwareResponseCodes.IllegalContext;
                        }
						else if(this.CameraCalDataMock != null)
						{
							// Both indexes are one-based: the training drawer selects the
							// DrawerCalData entry and DeviceId selects the per-camera Offsets
							// entry.
							var drawerCalDataLocal = this.CameraCalDataMock.DrawerCalData[this.DrawerTrainingNumberTarget - 1];
							byte[] payload = c.GetCommandPayload();

							Int32 indexLocal = 0;
							// Five little-endian 16-bit header words are read in order; indexLocal
							// advances past each byte, so the segment table starts at byte 10.
							Int32 booleanForSnippetOrRectangleCommand = payload[indexLocal++] | payload[indexLocal++] << 8;
							Int32 numRowsFromTop = payload[indexLocal++] | payload[indexLocal++] << 8;
							Int32 xLocation = payload[indexLocal++] | payload[indexLocal++] << 8;
							Int32 width = payload[indexLocal++] | payload[indexLocal++] << 8;
							Int32 pixelStep = payload[indexLocal++] | payload[indexLocal++] << 8;

							// Command limits from firmware are dependent on rectangle versus snippet
							if (booleanForSnippetOrRectangleCommand == 0xFFFF)
							{
								// Pitch rounds FidSpacingInPixels*72 + 64 up to a multiple of 32,
								// because + binds tighter than &. A spacing of 2.0 gives 144 + 64
								// = 208, then (208 + 31) & 0xFFE0 = 224.
								char pitch = (char)(((int)(drawerCalDataLocal.FidSpacingInPixels * 72)) + 64 + 31 & 0xFFE0);
								//this the constraint for a full CFA rectangle, these should be consistent with what is in firmware for rectangle command
								Int32 rectangleTopRow = pitch - numRowsFromTop - 1;
								Int32 offsetXLocation = xLocation - drawerCalDataLocal.Offsets[this.DeviceId - 1];
								Int32 rectangleBottomRow = rectangleTopRow + width;
								Int32 rectangleRightColumn = offsetXLocation + pixelStep;
								if (rectangleTopRow < 0 || rectangleBottomRow > pitch || rectangleRightColumn < 0 || offsetXLocation > drawerCalDataLocal.CanvasWidth)
								{
									responseCode = HardwareResponseCodes.OutsideValidBounds;
								}
							}
							else
							{
								char pitch = (char)(((int)(drawerCalDataLocal.FidSpacingInPixels * 72)) + 64 + 31 & 0xFFE0);
								// A snippet is checked with one extra pixel on every side: the top
								// row and x start move back by one, and both extents grow by two.
								Int32 rectangleTopRow = pitch - numRowsFromTop - 1 - 1;
								Int32 offsetXLocation = xLocation - 1 - drawerCalDataLocal.Offsets[this.DeviceId - 1];
								Int32 rectangleBottomRow = rectangleTopRow + width + 2;
								Int32 rectangleRightColumn = offsetXLocation + pixelStep + 2;
								if (rectangleTopRow < 0 || rectangleBottomRow > pitch || offsetXLocation < 0 || rectangleRightColumn > drawerCalDataLocal.CanvasWidth)
								{
									responseCode = HardwareResponseCodes.OutsideValidBounds;
								}
							}
							// For each of the pixelStep columns, the payload carries a segment
							// count followed by that many start/length pairs. Any segment ending
							// past width, or a count above width, marks the region out of bounds,
							// and reading continues to the end.
							for (int m = 0; m < pixelStep; m++)
							{
								char segmentCount = (char)(payload[indexLocal++] | payload[indexLocal++] << 8);
								for (int n = 0; n < segmentCount; n++)
								{
									int segmentStart = payload[indexLocal++] | payload[indexLocal++] << 8;
									int segmentLength = payload[indexLocal++] | payload[indexLocal++] << 8;
									if ((segmentStart + segmentLength) - 1 > width || segmentCount > width)
									{
										responseCode = HardwareResponseCodes.OutsideValidBounds;
									}
								}
							}
						}
						// The result code travels in the second byte of the two-byte reply.
						provider.ProcessResponse(new byte[] { 0, (byte)responseCode });
					}
					break;
				case TakeImageCommand c:
					{
						CameraCalibrationData.CameraChipConfigData config = this.CameraCalDataMock?.CameraChipConfig;
						if (config == null)
						{
							throw new ToolControlSystem.ToolControlException(new ToolControlSystem.ConditionInfo(ConditionCodes.MissingData, ConditionLocations.CamCalDataCmd_DecodeResults, "missing camera chip config data to emulate TakeImageCmd response"));
						}
						// Delays as an exposure would, then builds the image from the current chip
						// config, DrawerOpenOneIndexed and CalImageMockArray.
						Thread.Sleep(250);
						c.ProcessResponse(new CalibrationImage(config, this.DeviceId, this.DrawerOpenOneIndexed, this.CalImageMockArray), GuiShared.Device.Hardware.CommandResults.Success, HardwareResponseCodes.Success);
					}
					break;
				case SetAuditImageOptionsCommand c:
                    {
						var imageData = c.GetCommandPayload();
						// The options come from the payload's last three bytes: the last enables
						// open images, the second-last closed images, and a third-last of 0
						// selects full resolution.
						SendOpenImages = imageData[imageData.Length - 1] == 1;
						SendClosedImages = imageData[imageData.Length - 2] == 1;
						SendFullResolution = imageData[imageData.Length - 3] == 0;
						provider.ProcessResponse(new byte[2]);
					}
					break;
                default:
					// Any other command gets a two-byte reply of zeros.
					provider.ProcessResponse(new byte[2]);
					break;
			}
		}

		/// <summary>
		/// Raw image bytes passed to CalibrationImage with each TakeImageCommand reply; set through
		/// this property before images are requested.
		/// </summary>
		public byte[] CalImageMockArray { get; set; }

		public int DrawerOpenOneIndexed { get; set; }

		public bool SendOpenImages { get; private set; }

		public bool SendClosedImages { get; private set; }
		/// <summary>
		/// Set true to upload full frame, false to upload 3x resolution subframe
		/// </summary>
		public bool SendFullResolution { get; private set; }
    }
}
