/*
 * Wraps one location as a read-only tree node for screen display, built either from raw values or
 * from a WcfLocation. Whether a node starts expanded depends only on its LocationType.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;


namespace ToolControlSystem.DisplayClasses
{
	public class LocationTreeDisplay : INotifyPropertyChanged, IScreenObject, I_IdObject
	{
		/// <summary>
		/// Returns Name, so DisplayName and Name always match.
		/// </summary>
		public string DisplayName { get { return Name; } }
		public string Name { get; }
		public int Id { get; }
		public int ParentId { get; }
		/// <summary>
		/// Enabled is the only settable property, and setting it raises no PropertyChanged event.
		/// </summary>
		public bool Enabled { get; set; }

		public LocationTypes LocationType { get; }

		public string CustomerId { get; }

		public bool Deactivated { get; }

		public LocationTreeDisplay(int id, string name, int parentId, LocationTypes type, string customerId, bool deactivated = false)
		{
			Id = id;
			Name = name;
			ParentId = parentId;
			LocationType = type;
			CustomerId = customerId;
			Deactivated = deactivated;
		}

		/// <summary>
		/// ParentId defaults to -1 when omitted, and Deactivated stays false because this
		/// constructor never passes it.
		/// </summary>
		public LocationTreeDisplay(WcfLocation location, int parentId = -1) :
			this(location.Id, location.DisplayName, parentId, location.LocationType, location.CustomerId)
		{

		}

		public virtual bool InitiallyExpanded()
		{
			return ShowLocationTypeAsInitiallyExpanded(LocationType);
		}

		/// <summary>
		/// Only OrgLocation expands. Any enum value without a case throws NotImplementedException
		/// carrying its name, so each new LocationTypes member needs a case here.
		/// </summary>
		public static bool ShowLocationTypeAsInitiallyExpanded(LocationTypes locType)
		{
			switch (locType)
			{
				case LocationTypes.OrgLocation:
					return true;


				case LocationTypes.ToolCrib:
				case LocationTypes.ToolCribSub:
				case LocationTypes.Portal:
					return false;


				case LocationTypes.WorkLocation:
				case LocationTypes.OpticalToolBox:
				case LocationTypes.RfidCabinet:
				case LocationTypes.LockerHub:
				case LocationTypes.KeylessEntry:
				case LocationTypes.RotaryTambour:
					return false;

				default:
					throw new NotImplementedException(locType.ToString());
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// With no subscribers, the null-conditional call does nothing.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

	}
}
