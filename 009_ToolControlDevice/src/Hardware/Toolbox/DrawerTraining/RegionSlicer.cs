/*
 * Assigns a silhouette to camera views and then cuts it into pieces no taller than a given size.
 * If the silhouette fits inside one or more views, it goes whole to the most centered one.
 * Otherwise it is cut at the middle of each overlap between adjacent views, and each piece is
 * assigned to a camera. Every piece is then split vertically by SilSplitter and keeps its camera
 * number. The private helpers compare horizontal extents only, with an inward pixel margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public static class RegionSlicer
    {
        /// <summary>
        /// Pixels trimmed inward from each side of a view's limits in every containment check
        /// below.
        /// </summary>
        public const int VIEW_LIMIT_EXTRA_PIXEL_MARGIN = 1;

        public static List<AssignedSilData> SliceAndAssignRegions(SilData sil, List<CameraViewData> cameraViews, int maxVerticalSize)
        {
            List<AssignedSilData> slicedIntoCameraViews = new List<AssignedSilData>();

            List<CameraViewData> views = cameraViews.Where(v => DoesSilFitCompletelyInCameraView(sil, v, VIEW_LIMIT_EXTRA_PIXEL_MARGIN)).ToList();
            if (views.Count == 1)
            {
                slicedIntoCameraViews.Add(new AssignedSilData(sil, views.First().CameraNumber));
            }
            else if (views.Count > 1)
            {
                // Keeps the view whose center is nearest the silhouette center; the strict
                // comparison means a tie keeps the earlier view in the list.
                CameraViewData mostCenteredView = null;
                int leastDistance = int.MaxValue;
                foreach (CameraViewData v in views)
                {
                    int distance = SilCenterDistanceFromViewCenter(sil, v);
                    if (distance < leastDistance)
                    {
                        leastDistance = distance;
                        mostCenteredView = v;
                    }
                }

                slicedIntoCameraViews.Add(new AssignedSilData(sil, mostCenteredView.CameraNumber));
            }
            else // not contained in a single view, so we must cut it up and split it appropriately
            {
                // Highest camera number whose view holds the left edge and lowest whose view holds
                // the right edge; Max and Min throw InvalidOperationException if no view holds
                // that edge.
                int camerasLeft = cameraViews.Where(v => IsLeftSideOfSilInCameraView(sil, v, VIEW_LIMIT_EXTRA_PIXEL_MARGIN)).Max(lv => lv.CameraNumber);
                int camerasRight = cameraViews.Where(v => IsRightSideOfSilInCameraView(sil, v, VIEW_LIMIT_EXTRA_PIXEL_MARGIN)).Min(lv => lv.CameraNumber);

                SilData remainingSil = sil;
                // Camera n is read from cameraViews[n - 1], so the list must be ordered by camera
                // number starting at 1.
                for (int alongCam = camerasLeft; alongCam < camerasRight; alongCam++)
                {
                    // Cuts halfway through the overlap of neighbouring views; for example, right
                    // limit 640 and left limit 600 give a cut at 620.
                    int seamlessCutPoint = (cameraViews[alongCam - 1].RightLimit + cameraViews[alongCam].LeftLimit) / 2;

                    List<SilData> cutSils = SilSplitter.HorizontalSplit(remainingSil, seamlessCutPoint);
                    if (cutSils.Count == 2)
                    {
                        slicedIntoCameraViews.Add(new AssignedSilData(cutSils[0], alongCam));
                        remainingSil = cutSils[1];
                    }
                    else if (cutSils.Count == 1)
                    {
                        // A single piece means the cut did not divide the remainder. If it lies
                        // within camera alongCam's view it is finished there; otherwise it carries
                        // on to the next boundary.
                        if (DoesSilFitCompletelyInCameraView(cutSils[0], cameraViews[alongCam - 1], VIEW_LIMIT_EXTRA_PIXEL_MARGIN))
                        {
                            slicedIntoCameraViews.Add(new AssignedSilData(cutSils[0], alongCam));
                            remainingSil = null;
                            break;
                        }
                        else
                        {
                            remainingSil = cutSils[0];
                        }

                    }
                    else
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.TH_DETECT, ConditionLocations.TH_ADD_TOOL_HERE, $"empty silhouette after cut @ {seamlessCutPoint}"), null);
                    }
                }
                // Whatever lies right of the last cut belongs to the camera holding the right
                // edge.
                if (remainingSil != null)
                {
                    slicedIntoCameraViews.Add(new AssignedSilData(remainingSil, camerasRight));
                }
            }

            // now we cut it horizontally to produce data for each viewing size of the GUI

            List<AssignedSilData> slices = new List<AssignedSilData>();
            foreach (AssignedSilData data in slicedIntoCameraViews)
            {
                foreach (SilData s in SilSplitter.VerticalSplit(data.Silhouette, maxVerticalSize))
                {
                    slices.Add(new AssignedSilData(s, data.CameraNumber));
                }
            }

            return slices;
        }

        private static bool DoesSilFitCompletelyInCameraView(SilData sil, CameraViewData view, int pixelMargin = 1)
        {
            // Uses the inclusive right column Ulc.X + Width - 1; with limits 0 and 639 and margin
            // 1, the silhouette must lie within columns 1 to 638.
            return
                sil.Ulc.X >= view.LeftLimit + pixelMargin &&
                sil.Ulc.X + sil.Width - 1 <= view.RightLimit - pixelMargin;
        }

        private static bool IsLeftSideOfSilInCameraView(SilData sil, CameraViewData view, int pixelMargin = 1)
        {
            // Only the left column is tested, so the rest of the silhouette may extend past the
            // view.
            return
                sil.Ulc.X >= view.LeftLimit + pixelMargin &&
                sil.Ulc.X <= view.RightLimit - pixelMargin;
        }

        private static bool IsRightSideOfSilInCameraView(SilData sil, CameraViewData view, int pixelMargin = 1)
        {
            int actualRight = sil.Ulc.X + sil.Width - 1;
            return
                actualRight >= view.LeftLimit + pixelMargin &&
                actualRight <= view.RightLimit - pixelMargin;
        }

        private static int SilCenterDistanceFromViewCenter(SilData sil, CameraViewData view)
        {
            int actualRight = sil.Ulc.X + sil.Width - 1;
            // Integer division truncates both midpoints; for example, columns 10 to 13 give a
            // center of 11.
            int silCenterX = (sil.Ulc.X + actualRight) / 2;
            int viewCenterX = (view.LeftLimit + view.RightLimit) / 2;
            return Math.Abs(silCenterX - viewCenterX);
        }
    }
}
