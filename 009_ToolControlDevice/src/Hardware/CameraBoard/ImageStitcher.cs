/*
 * Gathers image pieces from several cameras and joins them into whole images. Each camera's pieces
 * queue separately, indexed by camera id minus 1. When every camera has sent its set-complete
 * event, the n-th piece from each camera is drawn side by side into the n-th bitmap. The flags and
 * queues are then reset, and ImageSetCompleted receives the list. Both event handlers share one
 * lock, and stitching and raising the event happen while it is held.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class ImageStitcher : IStitchedImageSetProvider, IDisposable
    {
        /// <summary>
        /// Guards both the queues and the flags, which both handlers change.
        /// </summary>
        private readonly object mLockFlag = new object();
        private readonly Queue<byte[]>[] mImagePieceQueueSet;
        /// <summary>
        /// One flag per camera, set by its set-complete event and cleared for every camera after
        /// each stitch.
        /// </summary>
        private readonly bool[] mTransferCompleteFlags;
        private readonly int mCameraCount;
        private readonly List<IImageEventProvider> mCameras;

        public event Action<IEnumerable<DrawerImageData>> ImageSetCompleted;

        public ImageStitcher(IEnumerable<IImageEventProvider> cameras)
        {
            // The list is copied so Dispose unsubscribes from exactly the cameras subscribed here.
            mCameras = cameras.ToList();
            mCameraCount = mCameras.Count;
            mTransferCompleteFlags = new bool[mCameraCount];
            mImagePieceQueueSet = new Queue<byte[]>[mCameraCount];
            for(int i = 0; i < mCameraCount; i++)
            {
                mImagePieceQueueSet[i] = new Queue<byte[]>();
            }

            foreach (var camera in mCameras)
            {
                camera.ImagePieceReceivedEvent += OnCameraImageReceived;
                camera.ImageSetCompleteEvent += OnCameraImageSetCompleteEvent;
            }
        }

        public void Dispose()
        {
            foreach (var camera in mCameras)
            {
                camera.ImagePieceReceivedEvent -= OnCameraImageReceived;
                camera.ImageSetCompleteEvent -= OnCameraImageSetCompleteEvent;
            }
            // Pending pieces are dropped, but the complete flags are left as they are.
            foreach(var queue in mImagePieceQueueSet)
            {
                queue.Clear();
            }
        }

        private void OnCameraImageReceived(int cameraId, byte[] imageData)
        {
            lock (mLockFlag)
            {
                // Only ids above mCameraCount are rejected; an id of 0 or below reaches the array
                // index and throws.
                if (cameraId > mCameraCount)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Received invalid camera id {cameraId} > mCameraCount {mCameraCount}");
                    return;
                }

                // Pieces keep their arrival order, so the n-th piece of each camera belongs to the
                // n-th stitched image.
                mImagePieceQueueSet[cameraId - 1].Enqueue(imageData);
            }
        }

        // Camera id = [1..mCameraCount]
        private void OnCameraImageSetCompleteEvent(int cameraId)
        {
            lock (mLockFlag)
            {
                if (cameraId > mCameraCount)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Received invalid camera id {cameraId} > mCameraCount {mCameraCount}");
                    return;
                }

                // A repeated complete event from the same camera just leaves its flag set.
                mTransferCompleteFlags[cameraId - 1] = true;

                // if all flags are true, its time to stitch.
                bool stitch = true;
                for (int i = 0; i < mCameraCount; i++)
                {
                    if (!mTransferCompleteFlags[i]) { stitch = false; }
                }

                if (stitch)
                {
                    Common.Log.Write("debug : Set complete, beginning stitch");
                    IEnumerable<DrawerImageData> stitchedImages = StitchAllImagesForCurrentSet();
                    // reset flags
                    for (int i = 0; i < mCameraCount; i++)
                    {
                        mTransferCompleteFlags[i] = false;
                        // Clearing here also drops anything left when the counts did not match, so
                        // a mismatched set is discarded as a whole.
                        mImagePieceQueueSet[i].Clear();
                    }

                    // Handlers run while the lock is held, so pieces from other threads wait until
                    // they return.
                    ImageSetCompleted?.Invoke(stitchedImages);
                }
            }
        }

        private IEnumerable<DrawerImageData> StitchAllImagesForCurrentSet()
        {
            // Camera 0's queue length sets the image count, and every other camera must match it
            // exactly.
            int setCount = mImagePieceQueueSet[0].Count;
            bool countsMatchForAllSets = true;
            for (int i = 1; i < mCameraCount; i++)
            {
                if (mImagePieceQueueSet[i].Count != setCount)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"{nameof(mImagePieceQueueSet)} index {i} count {mImagePieceQueueSet[i].Count} does not match expected count from index 0 of {setCount}, aborting stitch");
                    countsMatchForAllSets = false;
                }
            }

            if (!countsMatchForAllSets)
            {
                // should never arrive here, just return for fault-tolerance
                return new List<DrawerImageData>();
            }
            else
            {
                List<DrawerImageData> stitchedImages = new List<DrawerImageData>(setCount);
                for (int imageIndex = 0; imageIndex < setCount; imageIndex++)
                {
                    List<byte[]> imagePiecesToStitch = new List<byte[]>(mCameraCount);
                    for (int cameraIndex = 0; cameraIndex < mCameraCount; cameraIndex++)
                    {
                        // The pieces are added in camera order. That order becomes idx + 1 in the
                        // decode step, and later pieces are drawn over earlier ones where they
                        // overlap.
                        imagePiecesToStitch.Add(mImagePieceQueueSet[cameraIndex].Dequeue());
                    }
                    stitchedImages.Add(StitchPiecesIntoBitmap(imagePiecesToStitch));
                }

                return stitchedImages;
            }
        }

        private DrawerImageData StitchPiecesIntoBitmap(List<byte[]> imagePieces)
        {
            if (imagePieces == null || imagePieces.Count == 0)
            {
                Common.Log.Write(Common.Log.Type.Error, "Got no imagePieces to stitch");
                return null;
            }

            Bitmap fini;
            // If any piece fails to decode, the bitmap is null, but a DrawerImageData is still
            // returned with piece 0's drawer data.
            List<DrawerImageData> decodedImagePieces = imagePieces.Select((ip, idx) => new DrawerImageData(ip, idx + 1)).ToList();
            if (decodedImagePieces.Any(dip => dip.DecodedImage == null))
            {
                fini = null;
            }
            else
            {
                // The height comes from the first piece and is used for every piece drawn.
                var maxHeight = decodedImagePieces[0].DecodedImage.Height;
                // YOffset is used as the horizontal position, and the width reaches the furthest
                // right edge. Example: two 640-wide pieces at offsets 0 and 600 give 1240.
                var maxWidth = decodedImagePieces.Max(ip => ip.YOffset + ip.DecodedImage.Width);
                if (maxWidth < 0)
                {
                    maxWidth = 0;
                }

                if (maxWidth % 4 != 0)
                {
                    // Rounds the width up to a multiple of 4 pixels; for example, 1242 becomes
                    // 1244.
                    maxWidth += (4 - maxWidth % 4);
                }

                fini = new Bitmap(maxWidth, maxHeight, decodedImagePieces[0].DecodedImage.PixelFormat);
                fini.SetResolution(96, 96);

                using (var graphics = Graphics.FromImage(fini))
                {
                    foreach (var piece in decodedImagePieces)
                    {
                        int dstXoffset = piece.YOffset;
                        int srcX = 0;
                        // A negative offset crops the piece's left side instead. Example: offset
                        // -20 takes source x from 20 and draws at x 0 with width W-20.
                        if (dstXoffset < 0)
                        {
                            srcX = -dstXoffset;
                            dstXoffset = 0;
                        }
                           
                        graphics.DrawImage(piece.DecodedImage, new Rectangle(dstXoffset, 0, piece.DecodedImage.Width - srcX, maxHeight), new Rectangle(srcX, 0, piece.DecodedImage.Width - srcX, maxHeight), GraphicsUnit.Pixel);
                    }
                }
            }
                
            // Drawer and IsClosedImage come from piece 0. The decoded pieces are disposed after
            // drawing, while fini stays owned by the result.
            var result = new DrawerImageData(fini, decodedImagePieces[0].Drawer, decodedImagePieces[0].IsClosedImage);
            foreach (var piece in decodedImagePieces)
            {
                piece.DecodedImage?.Dispose();
            }
            return result;
        }
    }
}
