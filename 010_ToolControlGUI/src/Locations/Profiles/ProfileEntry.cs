/*
 * Holds the per-profile view objects used by the profile grid. DefaultProfileHeader wraps a
 * WcfProfile with a display name and id. ProfileEntry copies a profile's name, protection flag and
 * id, and raises change notifications for the DisplayName, Editing and Deleting values that the
 * grid's header and cell bindings watch. EffectiveProfileToColorConverter turns a two-value
 * multi-binding into a green or black brush.
 */
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlGUI.Locations.Profiles
{
    #region Profile Header and Entry Classes
    /// <summary>
    /// Defines a header that is displayed on the top column of the Profile Datagrid.
    /// Also used as the header used to select default profiles
    /// </summary>
    public class DefaultProfileHeader
    {
        public DefaultProfileHeader(string name, int id, WcfProfile profile)
        {
            DisplayName = name;
            Id = id;
            Profile = profile;
        }

        public string DisplayName
        {
            get;
        }
        public int Id
        {
            get;
        }
        public WcfProfile Profile
        {
            get;
        }

        /// <summary>
        /// Equality and hashing use only Id, so two headers with the same id but different names or
        /// profile objects compare equal and hash alike, for example in a ComboBox selection or a
        /// dictionary.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DefaultProfileHeader other)
                return other.Id == Id;
            return false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }


    public class ProfileEntry : NotifyPropertyChangedBase
    {
        //Properties
        private string mDisplayName;
        private bool mEditing;
        private bool mDeleting;


        /// <summary>
        /// Values are copied once, so later changes to the WcfProfile do not show here. Only
        /// DisplayName can be changed afterwards.
        /// </summary>
        public ProfileEntry(WcfProfile profile)
        {
            DisplayName = profile.Name;
            Protected = profile.Protected;
            Id = profile.Id;
        }


        public string DisplayName
        {
            get => mDisplayName;
            set
            {
                mDisplayName = value;
                // Property names are passed as literals, so renaming a property without updating
                // its string leaves bindings such as Profiles[n].DisplayName without refreshes.
                OnPropertyChanged("DisplayName");
            }
        }

        public bool Protected
        {
            get;
        }//Whether this profile is one of the protected profiles

        public int Id
        {
            get;
        }

        public bool Editing
        {
            get => mEditing;
            set
            {
                mEditing = value;
                OnPropertyChanged("Editing");
            }
        }

        public bool Deleting
        {
            get => mDeleting;
            set
            {
                mDeleting = value;
                OnPropertyChanged("Deleting");
            }
        }
        #endregion
    }


    public class EffectiveProfileToColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns green when values[0] is a NameId whose Id is not -1, or when values[1] is a
        /// non-empty list of InheritedProfileDisplay. It returns black for a bad binding or any
        /// other case. For example, Id -1 with an empty list gives black, and Id -1 with one
        /// inherited entry gives green.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
                return Brushes.Black;

            if (values[0] is NameId profile && profile.Id != -1)
                return Brushes.Green;

            if (values[1] is IList<InheritedProfileDisplay> inheritedProfiles && inheritedProfiles.Count > 0)
                return Brushes.Green;

            return Brushes.Black;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is one-way only, so any TwoWay binding that uses it fails on
            // write-back.
            throw new NotSupportedException();
        }
    }
}
