/*
 * Compares lists of foam file items, using only the tool-type entries, either against an older
 * foam item list or against the pockets stored in the database for one drawer and device location.
 * CompareFoamItemsGrouped buckets the new items by part number and pulls the matching old items
 * into each bucket. CompareFoamItemListsToolTypes pairs new and old items one-to-one through
 * IsMatch. CompareFoamItemListToDrawerPockets logs the first mismatch it finds and returns false.
 * The nested classes are plain result holders filled by the first two methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Database.Getters;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
	public static class FoamComparer
	{
		public static FoamCompareResultsGrouped CompareFoamItemsGrouped(List<FoamFileItem> newFoamItems, List<FoamFileItem> oldFoamItems)
		{
			// Holds the old tool items. Entries are removed as their part number is claimed by a
			// group, so whatever remains afterwards has a part number absent from the new list. It
			// stays null when oldFoamItems is null.
			var newOptTools = oldFoamItems != null ? oldFoamItems.Where(ofi => ofi.IsToolType()).ToList() : null;
			var groupedToolItems = new List<FoamCompareGroup>();
			foreach (var newFoamGroup in newFoamItems.Where(fi => fi.IsToolType()).GroupBy(fi => fi.PartNumber))
			{
				var fcgp = new FoamCompareGroup
				{
					NewFoamItems = newFoamGroup.ToList(),
					PartNumber = newFoamGroup.Key
				};
				if (newOptTools != null)
				{
					fcgp.OldFoamItems = newOptTools.Where(fi => fi.PartNumber == newFoamGroup.Key).ToList();
					// Removing claimed items keeps them out of RemovedItems. Example: new tools
					// P1, P1, P2 and old tools P1, P3 give group P1 (2 new, 1 old) and group P2 (1
					// new, 0 old), with P3 left as removed.
					newOptTools.RemoveAll(fi => fi.PartNumber == newFoamGroup.Key);
				}
				else
				{
					fcgp.OldFoamItems = new List<FoamFileItem>();
				}
				groupedToolItems.Add(fcgp);
			}

			return new FoamCompareResultsGrouped
			{
				GroupedToolItems = groupedToolItems,
				RemovedItems = newOptTools
			};
		}
		
		public static FoamCompareResults CompareFoamItemListsToolTypes(List<FoamFileItem> newFoamItems, List<FoamFileItem> oldFoamItems)
		{
			var result = new FoamCompareResults();

			result.AddedItems = new List<FoamFileItem>();
			result.SameItems = new List<FoamFileItem>();

			if (oldFoamItems == null)
			{
				// A null old list yields a null RemovedItems, and every new tool item is counted
				// as added.
				result.RemovedItems = null;
				result.AddedItems = newFoamItems.Where(fi => fi.IsToolType()).ToList();
				return result;
			}

			var newToolFoamList = newFoamItems.Where(fi => fi.IsToolType()).ToList();
			var oldToolFoamList = oldFoamItems.Where(fi => fi.IsToolType()).ToList();
			
			
			foreach (var newItem in newToolFoamList)
			{
				var oldItem = oldToolFoamList.FirstOrDefault(old => newItem.IsMatch(old));

				if (oldItem != null)
				{
					result.SameItems.Add(newItem);
					// Removing the matched old item pairs items one-to-one. New A, A against old A
					// gives one same item, one added item and no removed items.
					oldToolFoamList.Remove(oldItem);
				}
				else
				{
					result.AddedItems.Add(newItem);
				}
			}

			result.RemovedItems = oldToolFoamList;

			return result;
		}

		public static bool CompareFoamItemListToDrawerPockets(List<FoamFileItem> foamItems, int drawerNumber, int deviceLocationId, System.Data.Common.DbConnection dbConnection)
		{
			var foamToolItems = foamItems.Where(fi => fi.IsToolType()).ToList();

		
			var dbToolPockets = new WcfPocketGetter(dbConnection, null, null).FilterByDrawerAndDeviceLocation(drawerNumber, deviceLocationId);


			foreach (var foamItem in foamToolItems)
			{
				// Pockets are matched by SNumber and then checked for part number. Each matched
				// pocket is removed, so two foam items with the same SNumber need two pockets.
				var pocket = dbToolPockets.FirstOrDefault(old => old.FoamFileSNumber == foamItem.SNumber);
				if (pocket != null)
				{
					if (pocket.FoamFilePartNumber != foamItem.PartNumber)
					{
						Common.Log.Write(Common.Log.Type.Error, "Database foam file part number " + pocket.FoamFilePartNumber + " does not match foam item:\n " + foamItem.LogInfo());
						return false;
					}

					dbToolPockets.Remove(pocket);
				}
				else
				{
					Common.Log.Write(Common.Log.Type.Error, "There was no matching database pocket for foam item:\n " + foamItem.LogInfo());
					return false;
				}
			}

			// A pocket left over has no foam item, and this also fails the check.
			if (dbToolPockets.Count > 0)
			{
				Common.Log.Write(Common.Log.Type.Error, "Database pockets did not have match in provided foam items: \n " + string.Join("\n", dbToolPockets.Select(ep => ep.LogInfo())));
				return false;
			}
			Common.Log.Write("Database pockets matched provided foam items");
			return true;
		}

		public class FoamCompareResults
		{
			public List<FoamFileItem> AddedItems;
			public List<FoamFileItem> SameItems;
			public List<FoamFileItem> RemovedItems;
			public string LogInfo()
			{
				return $"{nameof(FoamCompareResults)}: {AddedItems?.Count ?? 0} {nameof(AddedItems)}, {SameItems?.Count ?? 0} {nameof(SameItems)}, {RemovedItems?.Count ?? 0} {nameof(RemovedItems)}";
			}
		}

		public class FoamCompareGroup
		{
			public string PartNumber;
			public FoamObjectTypes FoamItemType;
			public List<FoamFileItem> OldFoamItems;
			public List<FoamFileItem> NewFoamItems;
		}

		public class FoamCompareResultsGrouped
		{
			public List<FoamCompareGroup> GroupedToolItems;
			public List<FoamFileItem> RemovedItems;
		}
	}

}
