/*
 * Holds one camera's calibration and chip settings, built either empty or by decoding a
 * fixed-layout little-endian settings payload. The payload constructor first allocates 14 drawer
 * slots and the other fixed arrays, then reads every field in wire order through a single moving
 * index, keeping the raw bytes so CopyFromPayload can decode a fresh copy later.
 * IsConsistentSystemConfig and GetDrawerConfigSlotHeights read the decoded drawer counts and
 * positions. The static LogInfo lays several cameras side by side as a text table. Nested types
 * hold the nullable chip settings with a merge, the per-drawer values, and a rotation-plus-offset
 * transform.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CameraBoard
{
  /// <summary>
  /// Both constructors size every drawer-indexed array to 14 and ZoomIdColorBins to 18. Only
  /// instances built from a payload keep the raw bytes; for a default-constructed one they stay
  /// null.
  /// </summary>
  [Serializable]
  public class CameraCalibrationData
  {
    /// <summary>
    /// 14 drawers, 6 cameras for each.
    /// </summary>
    public int CameraId { get; set; }
    /// <summary>
    /// Decoded as a 32-bit value with no range check; the static LogInfo caps it at 6, the length
    /// of each drawer's Offsets.
    /// </summary>
    public int NumSystemCameras { get; set; }
    /// <summary>
    /// IsConsistentSystemConfig and GetDrawerConfigSlotHeights index DrawerCalData by this count,
    /// so it must not exceed 14.
    /// </summary>
    public int NumToolboxDrawers { get; set; }
    public CameraChipConfigData CameraChipConfig { get; set; }
    public DrawerCalibrationData[] DrawerCalData { get; set; }
    /// <summary>
    /// Set only when the payload carries the trailing section; otherwise it keeps the enum's zero
    /// value.
    /// </summary>
    public ImageStorageOptions ImagesToSend { get; set; }
    /// <summary>
    /// One signed 16-bit value per drawer position; LogInfo shows 256 minus top and bottom as the
    /// frame height.
    /// </summary>
    public int[] CutInsTop { get; set; }
    public int[] CutInsBottom { get; set; }
    /// <summary>
    /// Eighteen single-byte values, the same length as the array from GetDefaultColorTagBins.
    /// </summary>
    public int[] ZoomIdColorBins { get; set; }
    /// <summary>
    /// Builds a new 18-element array on every call, so callers may change the result without
    /// touching other copies.
    /// </summary>
    public static int[] GetDefaultColorTagBins()
    {
      return new[]
      {
        0,  22,  50,
        0,  36,  50,
        0,  20,  50,
        0,  17,  50,
        0,  13,  50,
        0,  10,  50
      };
    }

    // Don't serialize the private payload... it's only used to store a copy of what came from the board
    [JsonIgnore] private readonly byte[] mPayload;

    /// <summary>
    /// Create an empty cal-info object with arrays iniitialized
    /// </summary>
    public CameraCalibrationData()
    {
      // Arrays are allocated, but all counts and positions stay zero.
      InitFields();
    }

    /// <summary>
    /// Gives every drawer a 6-element Offsets array and an all-zero transform, so the decoder can
    /// write into them directly; the other drawer fields keep their zero or false defaults.
    /// </summary>
    private void InitFields()
    {
      CameraChipConfig = new CameraChipConfigData();
      DrawerCalData = new DrawerCalibrationData[14];
      CutInsTop = new int[14];
      CutInsBottom = new int[14];
      ZoomIdColorBins = new int[18];
      for (int i = 0; i < 14; i++)
      {
        DrawerCalData[i] = new DrawerCalibrationData()
        {
          Offsets = new int[6],
          Rcp = new AffineTransform(),
        };
      }
    }

    /// <summary>
    /// Deserialize cal info from the settings payload
    /// </summary>
    /// <param name="payload"></param>
    public CameraCalibrationData(byte[] payload, int cameraId)
    {
      // Stores the caller's array reference, not a copy, so later changes to that array show up in
      // CopyFromPayload. The mandatory section is 628 bytes; a shorter payload fails with an index
      // exception part way through decoding.
      mPayload = payload;
      // Must run before decoding, because the loops below write into the drawer objects and arrays
      // it creates.
      InitFields();
      // Every read advances this cursor, so the order of the statements below is the wire layout;
      // moving or dropping one read shifts every later field.
      var index = 0;
      for (int drawer = 0; drawer < 14; drawer++)
      {
        for (int i = 0; i < 6; ++i)
        {
          // C# evaluates operands left to right, so the low byte is read first. The cast to short
          // sign-extends, e.g. bytes 0xFE, 0xFF give 0xFFFE, which becomes -2.
          DrawerCalData[drawer].Offsets[i] = (short)(payload[index++] | (payload[index++] << 8));
        }
      }

      // Four bytes, least significant first. The payload's own camera id is not read; the caller's
      // value is used instead.
      NumSystemCameras = payload[index++] | (payload[index++] << 8) | (payload[index++] << 16) | (payload[index++] << 24);
      // CameraId is the id supplied by the caller.
      CameraId = cameraId;
      NumToolboxDrawers = payload[index++] | (payload[index++] << 8) | (payload[index++] << 16) | (payload[index++] << 24);

      for (int drawer = 0; drawer < 14; drawer++)
      {
        // One unsigned byte per drawer, 0 to 255.
        DrawerCalData[drawer].DrawerPosition = payload[index++];
      }

      // 2 Bytes of Padding
      index += 2;

      // These 16-bit chip fields have no short cast, so they stay unsigned, 0 to 65535.
      CameraChipConfig.RowStart = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.ColumnStart = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.RowSize = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.ColumnSize = payload[index++] | (payload[index++] << 8);
      // The first two bytes form the high word and the next two the low word, e.g. 01 00 02 00
      // gives (1 << 16) | 2 = 65538.
      CameraChipConfig.ShutterWidth = (payload[index++] << 16) | (payload[index++] << 24) | (payload[index++]) | (payload[index++] << 8);
      CameraChipConfig.RedGain = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.Green1Gain = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.BlueGain = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.Green2Gain = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.TargetIntensity = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.DarkTargetIntensity = payload[index++] | (payload[index++] << 8);
      CameraChipConfig.GlobalAnalogGain = payload[index++] | (payload[index++] << 8);

      // One byte per bin.
      for (int i = 0; i < 18; i++)
      {
        ZoomIdColorBins[i] = payload[index++];
      }

      for (int drawer = 0; drawer < 14; drawer++)
      {
        // Fixed point with 8 fractional bits, e.g. raw 640 (0x0280) / 256 = 2.5 pixels.
        DrawerCalData[drawer].FidSpacingInPixels = ((payload[index++] | (payload[index++] << 8)) / 256f);
        // Unsigned 16-bit, unlike the sign-extended Offsets.
        DrawerCalData[drawer].DotLocationOffset = (payload[index++] | (payload[index++] << 8));
        // A signed 32-bit value, since the top byte shifted by 24 sets the int's sign bit, scaled
        // by 2^30, e.g. raw 0x40000000 is 1.0 and 0xC0000000 is -1.0.
        DrawerCalData[drawer].Rcp.Cosine = ((payload[index++] | (payload[index++] << 8) | (payload[index++] << 16) | (payload[index++] << 24)) / Math.Pow(2, 30));
        DrawerCalData[drawer].Rcp.Sine = ((payload[index++] | (payload[index++] << 8) | (payload[index++] << 16) | (payload[index++] << 24)) / Math.Pow(2, 30));
        // Two fractional bits, e.g. raw 10 gives 2.5.
        DrawerCalData[drawer].Rcp.DeltaX = ((payload[index++] | (payload[index++] << 8) | (payload[index++] << 16) | (payload[index++] << 24)) / Math.Pow(2, 2));
        DrawerCalData[drawer].Rcp.DeltaY = ((payload[index++] | (payload[index++] << 8) | (payload[index++] << 16) | (payload[index++] << 24)) / Math.Pow(2, 2));
        // A zero word means calibrated; any nonzero value reads as not calibrated.
        DrawerCalData[drawer].IsCalibrated = ((payload[index++] | (payload[index++] << 8)) == 0x0000);
        // Unsigned 16-bit.
        DrawerCalData[drawer].CanvasWidth = (payload[index++] | (payload[index++] << 8));
      }

      for (int drawer = 0; drawer < 14; drawer++)
      {
        // Sign-extended like Offsets, so 0xFFFF reads as -1.
        CutInsTop[drawer] = (short)((payload[index++] | (payload[index++] << 8)));
      }

      for (int drawer = 0; drawer < 14; drawer++)
      {
        CutInsBottom[drawer] = (short)((payload[index++] | (payload[index++] << 8)));
      }

      // new items appended to the end, make sure we have data.
      if (index < payload.Length)
      {
        // This tail is read whenever at least one byte remains after the cut-ins, and it then
        // needs all 15 bytes (14 resolutions plus one flags byte). Payloads that end at the
        // cut-ins keep zero resolutions and ImagesToSend.
        for (int drawer = 0; drawer < 14; drawer++)
        {
          // The byte is cast to the enum without a range check.
          DrawerCalData[drawer].ResolutionSetting = (ImageResolutionSettings)payload[index++];
        }

        var genericSettingsFlag = payload[index++];
        // Only the lowest two bits are kept, e.g. a flags byte of 0x07 gives 3.
        ImagesToSend = (ImageStorageOptions)(genericSettingsFlag & 0b11);
      }
    }

    /// <summary>
    /// Specifically designed to make a new info object from the existing info object's 
    /// payload, so that an exact copy of the data is passed down from the main app and
    /// can then be monitored / propogated to the "next" version of the application,
    /// when this device "goes active"
    /// </summary>
    /// <returns></returns>
    public CameraCalibrationData CopyFromPayload()
    {
      // Decodes the stored bytes again, so the result shares no drawer or chip objects with this
      // one. It needs an instance built from a payload, because a default-constructed one holds no
      // bytes to read.
      return new CameraCalibrationData(mPayload, CameraId);
    }

    /// <summary>
    /// Returns true if the other exisiting info object refers to the
    /// same number of devices attached, in the same configuration
    /// </summary>
    /// <param name="otherData"></param>
    /// <returns></returns>
    public bool IsConsistentSystemConfig(CameraCalibrationData otherData)
    {
      // Compares only layout: the two counts and the drawer positions, not offsets, chip settings
      // or transforms. otherData must not be null.
      if (NumSystemCameras != otherData.NumSystemCameras ||
        NumToolboxDrawers != otherData.NumToolboxDrawers)
      {
        return false;
      }

      // Drawer slots beyond NumToolboxDrawers are not compared, even if their positions differ.
      for (int i = 0; i < NumToolboxDrawers; i++)
      {
        if (DrawerCalData[i].DrawerPosition != otherData.DrawerCalData[i].DrawerPosition)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Every setting is nullable so Update can treat null as "not given" and keep the current
    /// value.
    /// </summary>
    [Serializable]
    public class CameraChipConfigData
    {
      public const int ROW_START_MIN = 54;
      public const int ROW_SIZE_MAX = 1944;
      public const int COLUMN_START_MIN = 16;
      public const int COLUMN_SIZE_MAX = 2592;

      /// <summary>
      /// Inclusive range accepted by the gain setters before the register bit is added.
      /// </summary>
      public const int CAMERA_GAIN_VALUE_MAX = 31;
      public const int CAMERA_GAIN_VALUE_MIN = 8;
      /// <summary>
      /// Added to every gain stored by the Set…Gain methods.
      /// </summary>
      const int CAMERA_GAIN_REGISTER_OR_VALUE = 0x40;

      /// <summary>
      /// Keeps the low six bits when reading a gain back, so the 0x40 bit is dropped, e.g. 84
      /// (0x54) &amp; 0x3F = 20.
      /// </summary>
      public const byte CAMERA_ANALOG_GAIN_REPORT_MASK = 0x3F;

      public const int GLOBAL_ANALOG_GAIN_MAX_VALUE = 31;
      public const int GLOBAL_ANALOG_GAIN_MIN_VALUE = 0;

      [JsonIgnore]
      public int? RowStartImageSpace
      {
        // Null unless both fields are set, e.g. RowStart 54 and RowSize 1944 give -1998.
        get =>
          RowStart != null && RowSize != null
            ? (-RowStart.Value - RowSize.Value)
            : (int?)null;
        set
        {
          // Inverse of the getter: -1998 with RowSize 1944 gives RowStart 54. A null value with
          // RowSize set clears RowStart, because the lifted arithmetic yields null.
          if (RowSize != null)
          {
            var rowSize = RowSize.Value;
            RowStart = -value - rowSize;
          }
          else
          {
            // Only a non-null value without RowSize throws; a null value is then ignored.
            if (value != null)
              throw new NullReferenceException("RowSize must be defined before setting RowStartImageSpace");
          }
        }
      }

      public int? RowStart { get; set; }
      public int? ColumnStart { get; set; }
      public int? RowSize { get; set; }
      public int? ColumnSize { get; set; }
      public int? ShutterWidth { get; set; }
      public int? RedGain { get; set; }
      public int? Green1Gain { get; set; }
      public int? BlueGain { get; set; }
      public int? Green2Gain { get; set; }

      /// <summary>
      /// Both bounds inclusive, so 8 and 31 pass.
      /// </summary>
      private bool IsValidCameraGainValue(int gainValue)
      {
        return gainValue <= CAMERA_GAIN_VALUE_MAX && gainValue >= CAMERA_GAIN_VALUE_MIN;
      }

      /// <summary>
      /// Values outside 8 to 31 are ignored with no error; in range, 20 is stored as 20 | 0x40 =
      /// 84.
      /// </summary>
      public void SetRedGain(int gainValue)
      {
        if (IsValidCameraGainValue(gainValue))
        {
          RedGain = (gainValue | CAMERA_GAIN_REGISTER_OR_VALUE);
        }
      }

      /// <summary>
      /// A null register stays null through the lifted &amp; operator.
      /// </summary>
      private int? GetEffectiveGainFromRegister(int? registerValue)
      {
        return registerValue & CAMERA_ANALOG_GAIN_REPORT_MASK;
      }

      public int? GetRedGain()
      {
        return GetEffectiveGainFromRegister(RedGain);
      }

      public int? GetBlueGain()
      {
        return GetEffectiveGainFromRegister(BlueGain);
      }

      /// <summary>
      /// Reads only Green1Gain; Green2Gain is not consulted.
      /// </summary>
      public int? GetGreenGain()
      {
        return GetEffectiveGainFromRegister(Green1Gain);
      }

      public void SetBlueGain(int gainValue)
      {
        if (IsValidCameraGainValue(gainValue))
        {
          BlueGain = (gainValue | CAMERA_GAIN_REGISTER_OR_VALUE);
        }
      }

      /// <summary>
      /// Writes the same register value to both green channels, so they only differ if set
      /// directly.
      /// </summary>
      public void SetGreenGain(int gainValue)
      {
        if (IsValidCameraGainValue(gainValue))
        {
          Green1Gain = (gainValue | CAMERA_GAIN_REGISTER_OR_VALUE);
          Green2Gain = (gainValue | CAMERA_GAIN_REGISTER_OR_VALUE);
        }
      }

      public int? TargetIntensity { get; set; }
      public int? DarkTargetIntensity { get; set; }
      public int? GlobalAnalogGain { get; set; }

      public CameraChipConfigData()
      {
      }

      /// <summary>
      /// Field-by-field copy of the nullable ints; data must not be null.
      /// </summary>
      public CameraChipConfigData(CameraChipConfigData data)
      {
        ShutterWidth = data.ShutterWidth;
        RowStart = data.RowStart;
        RowSize = data.RowSize;
        ColumnStart = data.ColumnStart;
        ColumnSize = data.ColumnSize;
        BlueGain = data.BlueGain;
        RedGain = data.RedGain;
        Green1Gain = data.Green1Gain;
        Green2Gain = data.Green2Gain;
        TargetIntensity = data.TargetIntensity;
        DarkTargetIntensity = data.DarkTargetIntensity;
        GlobalAnalogGain = data.GlobalAnalogGain;
      }

      /// <summary>
      /// Update this set of camera chip configuration data
      /// with any specific settings that may be included in the
      /// parameter, but not defined in this object
      /// </summary>
      /// <param name="update">The updates to be merged together, with
      /// any values defined (e.g., not null) in update prioritized over
      /// the values defined in this object
      /// </param>
      public void Update(CameraChipConfigData update)
      {
        // Each non-null field in update replaces this one's, and nulls leave the current value, so
        // Update can never clear a field.
        ShutterWidth = update.ShutterWidth ?? ShutterWidth;
        RowStart = update.RowStart ?? RowStart;
        RowSize = update.RowSize ?? RowSize;
        ColumnStart = update.ColumnStart ?? ColumnStart;
        ColumnSize = update.ColumnSize ?? ColumnSize;
        BlueGain = update.BlueGain ?? BlueGain;
        RedGain = update.RedGain ?? RedGain;
        Green1Gain = update.Green1Gain ?? Green1Gain;
        Green2Gain = update.Green2Gain ?? Green2Gain;
        TargetIntensity = update.TargetIntensity ?? TargetIntensity;
        DarkTargetIntensity = update.DarkTargetIntensity ?? DarkTargetIntensity;
        GlobalAnalogGain = update.GlobalAnalogGain ?? GlobalAnalogGain;
      }

      /// <summary>
      /// A null field prints nothing after its colon, e.g. "RowStart:;".
      /// </summary>
      public string LogInfo()
      {
        var sb = new StringBuilder();
        sb.Append("CameraChipConfigData: ");
        sb.Append($"{nameof(RowStart)}:{RowStart};");
        sb.Append($"{nameof(ColumnStart)}:{ColumnStart};");
        sb.Append($"{nameof(RowSize)}:{RowSize};");
        sb.Append($"{nameof(ColumnSize)}:{ColumnSize};");
        sb.Append($"{nameof(ShutterWidth)}:{ShutterWidth};");
        sb.Append($"{nameof(RedGain)}:{RedGain};");
        sb.Append($"{nameof(Green1Gain)}:{Green1Gain};");
        sb.Append($"{nameof(BlueGain)}:{BlueGain};");
        sb.Append($"{nameof(Green2Gain)}:{Green2Gain};");
        sb.Append($"{nameof(TargetIntensity)}:{TargetIntensity};");
        sb.Append($"{nameof(DarkTargetIntensity)}:{DarkTargetIntensity};");
        sb.Append($"{nameof(GlobalAnalogGain)}:{GlobalAnalogGain};");
        return sb.ToString();
      }
    }

    /// <summary>
    /// One per drawer slot, filled by the payload constructor's drawer loops.
    /// </summary>
    [Serializable]
    public class DrawerCalibrationData
    {
      /// <summary>
      /// One sign-extended offset per camera, six entries from InitFields.
      /// </summary>
      public int[] Offsets { get; set; }
      public int CanvasWidth { get; set; }
      /// <summary>
      /// Zero-based; LogInfo prints it plus one, and GetDrawerConfigSlotHeights takes differences
      /// between neighbours.
      /// </summary>
      public int DrawerPosition { get; set; }
      public float FidSpacingInPixels { get; set; }
      public int DotLocationOffset { get; set; }
      public AffineTransform Rcp { get; set; }
      public bool IsCalibrated { get; set; }

      public ImageResolutionSettings ResolutionSetting { get; set; }
    }

    /// <summary>
    /// A new instance is all zero, not the identity: Cosine 0 collapses every point onto the
    /// offset.
    /// </summary>
    [Serializable]
    public class AffineTransform
    {
      public double Cosine { get; set; }
      public double Sine { get; set; }
      public double DeltaX { get; set; }
      public double DeltaY { get; set; }

      public virtual string LogInfo()
      {
        return $"{nameof(Cosine)}:{Cosine}; {nameof(Sine)}:{Sine}; {nameof(DeltaX)}:{DeltaX}; {nameof(DeltaY)}:{DeltaY};";
      }

      /// <summary>
      /// Applies affineYtoZ after affineXtoY
      /// </summary>
      /// <param name="affineXtoY"></param>
      /// <param name="affineYtoZ"></param>
      /// <returns></returns>
      public static AffineTransform Merge(AffineTransform affineXtoY, AffineTransform affineYtoZ)
      {
        // Rotates and scales the first offset by the second pair, then adds the second offset.
        // E.g. first (cos 0, sin 1, dx 1, dy 0) and second (cos 1, sin 0, dx 2, dy 3) give cos 0,
        // sin 1, dx 1·1 − 0·0 + 2 = 3, dy 0·1 + 1·0 + 3 = 3.
        return new AffineTransform()
        {
          Cosine = affineXtoY.Cosine * affineYtoZ.Cosine - affineXtoY.Sine * affineYtoZ.Sine,
          Sine = affineXtoY.Cosine * affineYtoZ.Sine + affineXtoY.Sine * affineYtoZ.Cosine,
          DeltaX = affineXtoY.DeltaX * affineYtoZ.Cosine - affineXtoY.DeltaY * affineYtoZ.Sine + affineYtoZ.DeltaX,
          DeltaY = affineXtoY.DeltaY * affineYtoZ.Cosine + affineXtoY.DeltaX * affineYtoZ.Sine + affineYtoZ.DeltaY,
        };
      }
    }

    /// <summary>
    /// The first height is the first position plus one; each later one is the gap to the previous
    /// position, e.g. positions 2, 5, 9 give 3, 3, 4. A count of zero gives an empty list.
    /// </summary>
    public List<int> GetDrawerConfigSlotHeights()
    {
      var drawerConfig = new int[NumToolboxDrawers];

      if (NumToolboxDrawers > 0)
      {
        drawerConfig[0] = DrawerCalData[0].DrawerPosition + 1;

        for (var i = 1; i < NumToolboxDrawers; ++i)
        {
          drawerConfig[i] = DrawerCalData[i].DrawerPosition - DrawerCalData[i - 1].DrawerPosition;
        }
      }

      return drawerConfig.ToList();
    }

    /// <summary>
    /// One column per object, 16 characters wide, after a 20-character label. allCalInfo is
    /// enumerated many times, so a lazily built sequence is re-evaluated on each pass.
    /// </summary>
    public static string LogInfo(IEnumerable<CameraCalibrationData> allCalInfo)
    {
      var sb = new StringBuilder();

      sb.AppendLine("Camera Calibration Data Summary:");
      if (!allCalInfo.Any())
      {
        sb.AppendLine("No information provided for logging");
        return sb.ToString();
      }

      // Caps keep indexing inside the 14-slot drawer arrays and the 6-entry Offsets.
      var highestDrawer = Math.Min(allCalInfo.Max(x => x.NumToolboxDrawers), 14);
      var highestCamera = Math.Min(allCalInfo.Max(x => x.NumSystemCameras), 6);

      sb.Append($"{"CameraId",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraId,16}")));

      sb.Append($"\n{"NumSystemCameras",20}");
      // Prints one value only when every object equals the capped maximum; otherwise one column
      // per object.
      if (allCalInfo.All(x => x.NumSystemCameras == highestCamera))
      {
        sb.Append($"{highestCamera,16}");
      }
      else
      {
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.NumSystemCameras,16}")));
      }

      sb.Append($"\n{"NumToolboxDrawers",20}");
      if (allCalInfo.All(x => x.NumToolboxDrawers == highestDrawer))
      {
        sb.Append($"{highestDrawer,16}");
      }
      else
      {
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.NumToolboxDrawers,16}")));
      }

      sb.Append($"\n-- Camera Drawer Offsets (1 indexed) --");
      for (var drawerIndex = 0; drawerIndex < highestDrawer; drawerIndex++)
      {
        sb.Append($"\n{$"Drawer {drawerIndex + 1}",20}");
        var allCamerasSame = true;

        // A mismatch in any camera slot marks the whole drawer row as differing.
        for (var cameraIndex = 0; cameraIndex < highestCamera; cameraIndex++)
        {
          var firstVal = allCalInfo.First().DrawerCalData[drawerIndex].Offsets[cameraIndex];
          var allMatch = allCalInfo.All(x => x.DrawerCalData[drawerIndex].Offsets[cameraIndex] == firstVal);
          if (!allMatch)
          {
            allCamerasSame = false;
          }
        }

        if (allCamerasSame)
        {
          // All agree, so the first object's offsets stand for every object, one column per
          // camera.
          sb.Append(string.Join("", allCalInfo.First().DrawerCalData[drawerIndex].Offsets.Take(highestCamera).Select(x => $"{x,16}")));
        }
        else
        {
          // Falls back to one labeled row per object.
          sb.Append($"  (!! different values detected between cameras !!)");

          foreach (var calInfo in allCalInfo)
          {
            sb.Append($"\n{$"-Camera {calInfo.CameraId}",20}");
            sb.Append(string.Join("", calInfo.DrawerCalData[drawerIndex].Offsets.Take(highestCamera).Select(x => $"{x,16}")));
          }
        }
      }
      sb.Append($"\n-- Drawer Positions (1 indexed) --");
      for (var drawerIndex = 0; drawerIndex < highestDrawer; drawerIndex++)
      {
        sb.Append($"\n{$"Drawer {drawerIndex + 1}",20}");
        // Shown one-based, e.g. stored position 0 prints as 1.
        var firstVal = allCalInfo.First().DrawerCalData[drawerIndex].DrawerPosition;
        var allMatch = allCalInfo.All(x => x.DrawerCalData[drawerIndex].DrawerPosition == firstVal);
        if (allMatch)
        {
          sb.Append($"{firstVal + 1,16}");
        }
        else
        {
          sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].DrawerPosition + 1,16}")));
        }
      }

      sb.Append($"\n-- Camera Chip Data --");
      sb.Append($"\n{"RowStart",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.RowStart,16}")));

      sb.Append($"\n{"ColumnStart",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.ColumnStart,16}")));

      sb.Append($"\n{"RowSize",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.RowSize,16}")));

      sb.Append($"\n{"ColumnSize",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.ColumnSize,16}")));

      sb.Append($"\n{"RedGain",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.RedGain,16}")));

      sb.Append($"\n{"Green1Gain",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.Green1Gain,16}")));

      sb.Append($"\n{"BlueGain",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.BlueGain,16}")));

      sb.Append($"\n{"Green2Gain",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.Green2Gain,16}")));

      sb.Append($"\n{"ShutterWidth",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.ShutterWidth,16}")));

      sb.Append($"\n{"TargetIntensity",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.TargetIntensity,16}")));

      sb.Append($"\n{"DarkTargetIntensity",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.DarkTargetIntensity,16}")));

      sb.Append($"\n{"GlobalAnalogGain",20}");
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CameraChipConfig.GlobalAnalogGain,16}")));

      sb.Append($"\n-- ZoomIdColorBins --");
      // One row per bin index, fixed at 18.
      for (var i = 0; i < 18; i++)
      {
        sb.Append($"\n{i,20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.ZoomIdColorBins[i],16}")));
      }

      sb.Append($"\n-- Drawer Cal Data --");
      for (var drawerIndex = 0; drawerIndex < highestDrawer; drawerIndex++)
      {
        sb.Append($"\n  Drawer {drawerIndex + 1}:");
        sb.Append($"\n{$"IsCalibrated",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].IsCalibrated,16}")));

        sb.Append($"\n{$"FidSpacingInPixels",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].FidSpacingInPixels,16:0.000}")));

        sb.Append($"\n{$"DotLocationOffset",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].DotLocationOffset,16}")));

        sb.Append($"\n{$"Cosine",20}");
        // The null-conditional prints an empty column if a drawer has no transform.
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].Rcp?.Cosine,16:0.000}")));

        sb.Append($"\n{$"Sine",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].Rcp?.Sine,16:0.000}")));

        sb.Append($"\n{$"DeltaX",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].Rcp?.DeltaX,16:0.00}")));

        sb.Append($"\n{$"DeltaY",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].Rcp?.DeltaY,16:0.00}")));

        sb.Append($"\n{$"CanvasWidth",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.DrawerCalData[drawerIndex].CanvasWidth,16}")));
      }

      sb.Append($"\n-- Drawer Cut-ins (Top/Bottom/Frame Height) --");
      // Prints all 14 positions whatever the drawer count; e.g. top 20 and bottom 30 show a frame
      // height of 206.
      for (var positionIndex = 0; positionIndex < 14; positionIndex++)
      {
        sb.Append($"\n{$"Position {positionIndex + 1}",20}");
        sb.Append(string.Join("", allCalInfo.Select(x => $"{x.CutInsTop[positionIndex]} / {x.CutInsBottom[positionIndex]} / {256 - x.CutInsTop[positionIndex] - x.CutInsBottom[positionIndex]}".PadLeft(16))));
      }

      sb.Append($"\n{"ImagesToSend",20}");
      // Prints the enum name, or the number when the two bits have no named value.
      sb.Append(string.Join("", allCalInfo.Select(x => $"{x.ImagesToSend,16}")));

      return sb.ToString();
    }
  }
}
