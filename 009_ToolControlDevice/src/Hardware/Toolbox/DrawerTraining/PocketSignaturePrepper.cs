/*
 * Prepares per-pocket signature rows in the database for the tool items produced by drawer
 * training. AssignCameraRegionIdNumbers numbers the regions. PrepareSignatures then looks up each
 * tool item's pocket by drawer and SNumber and writes a blank signature whose regions copy those
 * camera region IDs. The numbering therefore has to run first. Missing rows are added, and
 * existing rows are overwritten through Update.
 */
using Database.Getters;
using System;
using System.Collections.Generic;
using System.Linq;
using Database.Update;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.AlignedFoamFileProcessorBGW;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
	public static class PocketSignaturePrepper
	{
		public static void AssignCameraRegionIdNumbers(List<ProcessedFoamItem> processedFoamItems)
		{
			// IDs start at 1 and run on across all tool items in list order, while non-tool
			// regions get -1. Example: a tool with two regions, then a non-tool with one, then a
			// tool with one gives 1, 2, -1, 3.
			var crId = 1;
			foreach (var procItem in processedFoamItems)
			{
				if (procItem.Item.IsToolType())
				{
					foreach (var assignedRegion in procItem.AssignedRegions)
					{
						assignedRegion.AssignCameraRegionID(crId++);
					}
				}
				else
				{
					foreach (var assignedRegion in procItem.AssignedRegions)
					{
						assignedRegion.AssignCameraRegionID(-1);
					}
				}
			}
		}

		public static void PrepareSignatures(int drawer, bool isNewFoamFileTraining, List<ProcessedFoamItem> processedFoamItems,
			bool preserveExistingSignatures, int deviceLocationId, System.Data.Common.DbConnection dbConnection)
		{
			if (preserveExistingSignatures)
			{
				// A true preserveExistingSignatures always stops here, before any database object
				// is created.
				throw new ToolControlException(new ConditionInfo(ConditionCodes.NOT_YET_IMPLEMENTED, ConditionLocations.DEVICE_COMM_CONTROL, "Fast pad special training mode not yet supported"));
			}

			var addUpdateDb = new PocketSignaturesDb(dbConnection, deviceLocationId);

			var pocketGetter = new WcfPocketGetter(dbConnection, null, null);

			foreach (var toolItem in processedFoamItems.Where(pfi => pfi.Item.IsToolType()))
			{
				var pocket = pocketGetter.GetByDrawerAndSNumber(drawer, toolItem.Item.SNumber);
				if (pocket == null)
				{
					// A tool item without a pocket in this drawer aborts the loop. Rows already
					// added or updated for earlier items are not undone here.
					throw new ToolControlException(new ConditionInfo(ConditionCodes.INVALID_PARAMETER, ConditionLocations.POCKET_SIGNATURE_PREP, "drawer: " + drawer + " snumber: " + toolItem.Item.SNumber));
				}
				var existingPocketSignature = addUpdateDb.GetByPocketId(pocket.ID);

				if (existingPocketSignature == null)
				{
					// The training type follows isNewFoamFileTraining: new foam file training
					// records SPECIAL_DRAWER_TRAINING, and anything else records
					// STANDARD_TRAINING.
					existingPocketSignature = CreateNewBlankPocketSignature(pocket.ID, toolItem,
						isNewFoamFileTraining ? PocketTrainingTypes.SPECIAL_DRAWER_TRAINING : PocketTrainingTypes.STANDARD_TRAINING);
					addUpdateDb.Add(existingPocketSignature);
				}
				else
				{
					if (preserveExistingSignatures)
					{
						var sig = SignatureSerializer.DeserializeFromString(existingPocketSignature.Signature, existingPocketSignature.PocketID);

						if (sig.Regions.Count != toolItem.AssignedRegions.Count)
						{
							throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidData, ConditionLocations.BLADE_ATTACHED_CHECK));
						}

						for (int i = 0; i < sig.Regions.Count; i++)
						{
							sig.Regions[i].CameraRegionID = toolItem.AssignedRegions[i].CameraRegionID;
						}

						existingPocketSignature.Signature = SignatureSerializer.SerializeToString(sig);
					}
					else
					{
						// The existing signature is replaced by a fresh blank one for the same
						// pocket, which is then written through Update.
						existingPocketSignature = CreateNewBlankPocketSignature(pocket.ID, toolItem,
							isNewFoamFileTraining ? PocketTrainingTypes.SPECIAL_DRAWER_TRAINING : PocketTrainingTypes.STANDARD_TRAINING);
					}
					addUpdateDb.Update(existingPocketSignature);
				}
			}
		}

		/// <summary>
		/// Builds one region entry per assigned region, in the same order. Each entry holds the
		/// camera number, the camera region ID, the silhouette's pixel count and an empty
		/// stored-signature list. The result is serialized into the Signature string and stamped
		/// with the UTC time.
		/// </summary>
		private static WcfPocketSignature CreateNewBlankPocketSignature(int pocketId, ProcessedFoamItem toolItem, PocketTrainingTypes type)
		{
			var newPockSigWcf = new WcfPocketSignature
			{
				TrainingType = type,
				TimeUpdated = DateTime.UtcNow,
				PocketID = pocketId
			};

			var sig = new PocketSignature {Regions = new List<RegionSignature>(toolItem.AssignedRegions.Count)};
			foreach (var region in toolItem.AssignedRegions)
			{
				sig.Regions.Add(new RegionSignature
				{
					CameraNumber = region.CameraNumber,
					CameraRegionID = region.CameraRegionID,
					NumPixels = region.Silhouette.CountPixels(),
					StoredSignatures = new List<ColorSignature>()
				});
			}
			newPockSigWcf.Signature = SignatureSerializer.SerializeToString(sig);
			return newPockSigWcf;
		}
	}
}
