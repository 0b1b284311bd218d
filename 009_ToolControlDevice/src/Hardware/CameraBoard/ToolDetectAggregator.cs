/*
 * Combines per-camera tool detection and tag detection payloads into one summary per drawer.
 * Queues are indexed by drawer minus 1 and camera id minus 1, with room for 14 drawers. Tag
 * payloads are only queued. A tool payload that leaves every camera with at least one queued tool
 * payload for its drawer causes one tool payload per camera, and at most one tag payload per
 * camera, to be dequeued and merged. The summary event is raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class ToolDetectAggregator : IToolDetectionSummaryEventProvider, IDisposable
    {
        private readonly object mLockFlag = new object();
        private readonly Queue<ToolDetectionRoiData>[,] mDrawerCameraRegionsQueue; // [drawer, camera] queue
        private readonly Queue<TagDetectionRoiData>[,] mDrawerCameraTagQueue; // [drawer, camera]
        private readonly int mCameraCount;
        private readonly List<IToolDetectEventProvider> mCameras;

        public event Action<ToolDetectionSummaryData> ToolDetectionSummaryEvent;

        public ToolDetectAggregator(IEnumerable<IToolDetectEventProvider> cameras)
        {
            mCameras = cameras.ToList();
            mCameraCount = mCameras.Count;
            // Drawer numbers outside 1..14 fall outside these arrays and throw on enqueue.
            mDrawerCameraRegionsQueue = new Queue<ToolDetectionRoiData>[14, mCameraCount];
            mDrawerCameraTagQueue = new Queue<TagDetectionRoiData>[14, mCameraCount];
            for (int drawer = 0; drawer < 14; drawer++)
            {
                for (int camera = 0; camera < mCameraCount; camera++)
                {
                    mDrawerCameraRegionsQueue[drawer,camera] = new Queue<ToolDetectionRoiData>();
                    mDrawerCameraTagQueue[drawer,camera] = new Queue<TagDetectionRoiData>();
                }
            }

            foreach (var camera in mCameras)
            {
                camera.ToolDetectionReceivedEvent += OnCameraToolDetectionReceivedEvent;
                camera.TagDetectionReceivedEvent += OnCameraTagDetectionReceivedEvent;
            }
        }

        public void Dispose()
        {
            foreach (var camera in mCameras)
            {
                camera.ToolDetectionReceivedEvent -= OnCameraToolDetectionReceivedEvent;
                camera.TagDetectionReceivedEvent -= OnCameraTagDetectionReceivedEvent;
            }

            for (int drawer = 0; drawer < 14; drawer++)
            {
                for (int camera = 0; camera < mCameraCount; camera++)
                {
                    mDrawerCameraRegionsQueue[drawer, camera].Clear();
                    mDrawerCameraTagQueue[drawer, camera].Clear();
                }
            }
        }

        private void OnCameraTagDetectionReceivedEvent(int cameraId, TagDetectionRoiData tagData)
        {
            lock (mLockFlag)
            {
                // Neither id is checked here, so a drawer or camera outside the arrays throws.
                mDrawerCameraTagQueue[tagData.Drawer - 1, cameraId - 1].Enqueue(tagData);
            }
        }


        private void OnCameraToolDetectionReceivedEvent(int cameraId, ToolDetectionRoiData toolData)
        {
            ToolDetectionSummaryData detectionSummary = null;
            lock (mLockFlag)
            {
                // Only ids above mCameraCount are rejected; 0 or below reaches the array index and
                // throws.
                if (cameraId > mCameraCount)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Received invalid camera id {cameraId} > mCameraCount {mCameraCount}");
                    return;
                }

                int drawerIndex = toolData.Drawer - 1;
                mDrawerCameraRegionsQueue[drawerIndex,cameraId - 1].Enqueue(toolData);

                // if each set for that drawer has at least one payload, then publish the mega payload
                bool haveAllCameraPayloadsForDrawer = true;
                // Each camera's queue for this drawer must be non-empty; one empty queue holds the
                // merge back.
                for (int i = 0; i < mCameraCount; i++)
                {
                    if (mDrawerCameraRegionsQueue[drawerIndex, i].Count == 0) { haveAllCameraPayloadsForDrawer = false; }
                }

                if (haveAllCameraPayloadsForDrawer)
                {
                    Common.Log.Write("debug : Set complete, beginning combining");
                    detectionSummary = new ToolDetectionSummaryData(toolData.Drawer);
                    for (int i = 0; i < mCameraCount; i++)
                    {
                        // Signatures are appended in camera order.
                        detectionSummary.Signatures.AddRange(mDrawerCameraRegionsQueue[drawerIndex, i].Dequeue().Signatures);
                        // Tag data is optional. A camera whose tag payload has not yet arrived
                        // adds no tags, and a later one stays queued for this drawer's next
                        // summary.
                        if (mDrawerCameraTagQueue[drawerIndex, i].Count > 0)
                        {
                            detectionSummary.TagData.AddRange(mDrawerCameraTagQueue[drawerIndex, i].Dequeue().TagData);
                        }
                    }
                }
            }
            // detectionSummary stays null when the set is incomplete or the id was rejected.
            // Raising the event outside the lock keeps handlers from running under it.
            if (detectionSummary != null)
            {
                ToolDetectionSummaryEvent?.Invoke(detectionSummary);
            }
        }
    }
}
