#region

using System;
using System.IO;
using System.Windows.Media;
using Common;
using GuiShared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

#endregion

namespace ToolControlGUI.Shared.Images {
  /// <summary>
  ///   Utility class that works in conjunction with the file getter to download and convert from a stream to an image when
  ///   needed
  /// </summary>
  public abstract class AbstractImageGetter : IFileGetter {
    private readonly string mFilePathOverride;
    private ImageSource mImageSource;
    private string mFilePathSaveString;

    public IStreamingInfo StreamInfo { get; }

    public WcfFileTransferRequest FileInfo { get; internal set; }

    public bool ExtractFromZip { get; }

    public bool ForceServiceUpdate { get; }

    public bool LocalSaveOverride { get; }

    public int DecodeSizeLimit { get; }

    protected abstract ImageSource DefaultImage { get; }

    /// <summary>
    ///   Whether or not the ImageSource is invalid due to the image file being corrupt.
    /// </summary>
    public bool InvalidImageFile { get; protected set; }

    /// <summary>
    ///   Image source for retrieved image. Executes a file getter and reads the stream into a bitmap object, then drops the
    ///   reference to the bitmap to allow GC collection. Only gets / creates the image when Image source is requested.
    ///   Returns the default image if the file getter was not successful.
    /// </summary>
    public ImageSource ImageSource {
      get {
        // The image is fetched only once; while FileInfo is null the default image is returned and
        // nothing is downloaded.
        if (mImageSource == null && FileInfo != null) {
          InvalidImageFile = false;
          try {
            FileGetter.ExecuteGetter(this, mFilePathOverride);
          }
          catch (ToolControlException exception) {
            // Only an InvalidArgument condition marks the file as corrupt; other service errors
            // are logged and fall back to the default image without setting the flag.
            if (exception.Condition.Condition == ConditionCodes.InvalidArgument) { InvalidImageFile = true; }
            Log.Write(exception.Condition.DevInfo());
          }
          catch (NotSupportedException) {
            InvalidImageFile = true;
            Log.Write(Log.Type.Error, "Could not convert item to image: " + FileInfo.LogInfo());
          }
          catch (Exception e) { Log.Write(e); }
        }

        var ret = mImageSource ?? DefaultImage;
        // Freezing lets the image be used from threads other than the one that created it and
        // stops it from being changed later.
        ret?.Freeze();
        return ret;
      }
      protected set { mImageSource = value; }
    }

    protected AbstractImageGetter(IStreamingInfo streamInfo, string filePathOverride, int decodeSizeLimit = 0) {
      DecodeSizeLimit = decodeSizeLimit;
      StreamInfo = streamInfo;
      mFilePathOverride = filePathOverride;
    }

    /// <summary>
    /// No stream is supplied from this side; the image data always arrives through ProcessStream.
    /// </summary>
    public Stream GetStream() { return null; }

    public void ProcessStream(Stream theStream) {
      // A non-null save path means SaveToFile started this fetch, so the raw stream goes to disk
      // rather than being decoded.
      if (mFilePathSaveString == null) {
        int width = 0;
        int height = 0;

        //When a decode size limit is set, calculate the decoded dimensions from the image header
        //and scale down if the image exceeds the limit.
        if (DecodeSizeLimit != 0) {
          (int srcWidth, int srcHeight) = ImageHelperFramework.GetImageSizeWithoutFullLoad(theStream);
          // A zero DecodeSizeLimit turns the limit off; very large dimensions can overflow this
          // int product.
          int totalPixels = srcWidth * srcHeight;
          if (totalPixels > DecodeSizeLimit) {
            // The scale factor is applied to one side only, and the other side is left at 0 so the
            // decoder keeps the aspect ratio. For example, 4000x3000 with a limit of 3,000,000
            // gives sqrt(0.25)=0.5, so width becomes 2000 and height is derived as 1500.
            double sqrt = Math.Sqrt(DecodeSizeLimit / (double)totalPixels);
            if (srcWidth < srcHeight) {
              height = (int)(srcHeight * sqrt);
            } else {
              width = (int)(srcWidth * sqrt);
            }
          }
        }

        ImageSource = ImageHelperFramework.StreamToBitmap(theStream, width, height);
      } else {
        SaveToFile(theStream, mFilePathSaveString);
      }
    }

    public void Cleanup() { FileGetter.CleanupStaleFilesWithIndex(this); }

    /// <summary>
    ///   Saves the image that would normally be loaded to the file at the path specified
    /// </summary>
    public void SaveToFile(string filePath) {
      try {
        // The path is cleared in finally so a failed save does not send later image loads to the
        // file.
        mFilePathSaveString = filePath;
        FileGetter.ExecuteGetter(this, mFilePathOverride);
      }
      finally { mFilePathSaveString = null; }
    }

    private void SaveToFile(Stream theStream, string filePath) {
      // FileMode.Create overwrites any existing file at the path.
      using (var fileStream = new FileStream(filePath, FileMode.Create)) {
        theStream.CopyTo(fileStream);
      }
    }
  }
}
