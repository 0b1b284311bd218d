/*
 * Holds a display name with an id so that records sharing a name can be told apart. Equality and
 * hashing use the id only, and ToString shows the name. ConvertEnumeration lists an enum's values
 * as NameIds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.DisplayClasses
{
    // strange class to hold a display name and and Id, useful for seeing distiguishing two records with the same
    // display name
    public class NameId : IScreenObject, I_IdObject
    {
        public NameId(int id, string name)
        {
            DisplayName = name;
            Id = id;
        }

        public string DisplayName { get; }
        public int Id { get; }

        public override bool Equals(object obj)
        {
            var name = obj as NameId;
            if (name == null) return false;
            return name.Id == Id;

        }

        public override int GetHashCode()
        {
            return Id;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Names come from the enum's type converter in the current UI culture; the (int) cast
        /// needs an enum whose underlying type is int.
        /// </summary>
        public static List<NameId> ConvertEnumeration<T>()
        {
            List<NameId> temp = new List<NameId>();
            var tc = TypeDescriptor.GetConverter(typeof (T));
            foreach (var value in Enum.GetValues(typeof (T)))
            {
                temp.Add(new NameId((int)value, tc.ConvertToString(null, CultureInfo.CurrentUICulture, value)));
            }
            return temp;
        }
    }
}
