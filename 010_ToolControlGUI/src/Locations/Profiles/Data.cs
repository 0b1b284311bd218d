/*
 * Models the rows of the profile permission grid. Each GroupHeader owns its PermRow children, and
 * both keep one entry per profile column, indexed by the column's position. GroupHeader.AddProfile
 * adds a column by recording which default profile the group matches and then appending each
 * child's allowed flag, so the lists grow in step and are cleared together. Editing a child cell
 * makes its header re-match that column; choosing a default in the header pushes that profile's
 * values into every child.
 */
using Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// Common base so headers and permission rows share one flat list; GroupNum, IsHeader and
    /// DisplayName are the values the grid sorts on.
    /// </summary>
    public class BaseRow : NotifyPropertyChangedBase
    {
        public BaseRow(string name, int id, bool isHeader, int groupNum, GroupHeader group, bool alwaysHide = false)
        {
            DisplayName = name;
            Id = id;
            IsHeader = isHeader;
            GroupNum = groupNum;
            GroupHeader = group;
            AlwaysHide = alwaysHide;
        }

        public string DisplayName { get; }
        public int Id { get; }
        public bool IsHeader { get; }
        public int GroupNum { get; }

        /// <summary>
        /// Settable because a header can only point at itself once it exists; for a child row it is
        /// the owning header.
        /// </summary>
        public GroupHeader GroupHeader { get; set; }

        public bool AlwaysHide { get; }
    }

    public class PermRow : BaseRow
    {
        /// <summary>
        /// Position n holds the value for profile column n; entries are appended in column order,
        /// so an index past the added columns throws.
        /// </summary>
        public List<bool> EnabledPermissions { get; } = new List<bool>();
        public Permissions PermType { get; }

        public PermRow(Permissions type, string displayName, GroupHeader header, bool hidden = false) : base(displayName, -1, false, header.GroupNum, header, hidden)
        {
            PermType = type;
        }

        public bool this[int key]
        {
            get
            {
                return EnabledPermissions[key];
            }
            set
            {
                EnabledPermissions[key] = value;
                // After a cell changes, the header re-checks which default the whole column now
                // matches, so its selection follows manual edits.
                GroupHeader.EvaluateDefaultProfileSelected(key);
            }
        }

        public WcfPermission GetPermissionForColumnIndex(int index)
        {
            return new WcfPermission(PermType, EnabledPermissions[index]);
        }

        public void AddProfile(WcfProfile profile)
        {
            // First throws if the profile has no entry for this row's permission type.
            bool value = profile.Permissions.First(p => p.Task == PermType).Allowed;
            EnabledPermissions.Add(value);
        }

        public void ClearAllProfiles()
        {
            EnabledPermissions.Clear();
        }

        public void GroupDefaultProfileChanged(int key, DefaultProfileHeader newDefault)
        {
            // A default with a null Profile, the custom entry, leaves the column's current values
            // as they are.
            if (newDefault.Profile != null)
            {
                EnabledPermissions[key] = newDefault.Profile.Permissions.First(p => p.Task == PermType).Allowed;
                // Item[] tells bindings on the indexer that every indexed cell may have changed.
                OnPropertyChanged("Item[]");
            }
        }
    }

    public class GroupHeader : BaseRow
    {
        public static GroupHeader GroupBuilder(string name , int groupId, List<Permissions> childPermissions, List<DefaultProfileHeader> defaultProfiles)
        {
            var head = new GroupHeader(name, groupId, defaultProfiles);
			// A header points at itself, so code that toggles or filters through row.GroupHeader
			// works the same for header rows as for children.
			head.GroupHeader = head;
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Permissions));
			foreach (var perm in childPermissions)
            {
                head.Children.Add(new PermRow(perm, converter.ConvertToString(null, CultureInfo.CurrentUICulture, perm), head));
            }
            return head;
        }

        public static void AppendStatusPermsToGroupHeader(GroupHeader groupHeader, List<WcfStatusType> statusTypes)
        {
            // Status rows take consecutive Set and Clear values from these starting points: the
            // first status by Id gets ToolStatusSet01 and ToolStatusClear01, the second the next
            // values, and so on.
            Permissions setPermission = Permissions.ToolStatusSet01;
            Permissions clearPermission = Permissions.ToolStatusClear01;
            foreach (var status in statusTypes.OrderBy(st => st.Id))
            {
                string statusName = status.NameText.ToString();
                groupHeader.Children.Add(new PermRow(setPermission++, statusName + " " + GUIStrings.Set, groupHeader, status.Protected));
                // A protected status hides both rows, except that statuses with Id 16 or 31 keep
                // their Clear row visible.
                groupHeader.Children.Add(new PermRow(clearPermission++, statusName + " " + GUIStrings.Clear, groupHeader, status.Protected && status.Id != 16 && status.Id != 31));
            }
        }

        public List<PermRow> Children { get; } = new List<PermRow>();
        /// <summary>
        /// Shared list of selectable defaults; an entry with a null Profile is taken as soon as a
        /// scan reaches it.
        /// </summary>
        private readonly IReadOnlyList<DefaultProfileHeader> mDefaultProfileList;
        private List<DefaultProfileHeader> ProfileSelections { get; } = new List<DefaultProfileHeader>();

        private GroupHeader(string name, int groupId, List<DefaultProfileHeader> defaultProfiles)
            : base(name, -1, true, groupId, null)
        {
            mDefaultProfileList = defaultProfiles;
        }

        private bool mIsExpanded;
        public bool IsExpanded { get { return mIsExpanded; } set { mIsExpanded = value; OnPropertyChanged("IsExpanded"); } }
        public DefaultProfileHeader this[int key]
        {
            get
            {
                return ProfileSelections[key];
            }
            set
            {
                ProfileSelections[key] = value;
                foreach (var child in Children)
                {
                    child.GroupDefaultProfileChanged(key, value);
                }
            }
        }

        /// <summary>
        /// Picks the first default, in list order, whose profile agrees with every child in this
        /// column, or the first null-Profile entry reached. Example: with (None), A, (Custom) and a
        /// column matching A, (None) fails and A is chosen; if nothing matches, (Custom) is. The
        /// list must be non-empty; the first entry is kept if neither case occurs.
        /// </summary>
        public void EvaluateDefaultProfileSelected(int key)
        {
            var item = mDefaultProfileList[0];
            for (int index = 0; index < mDefaultProfileList.Count; ++index)
            {
                if (mDefaultProfileList[index].Profile != null)
                {
                    bool match = true;
                    foreach (var child in Children)
                    {
                        if(child.EnabledPermissions[key] != mDefaultProfileList[index].Profile.Permissions.First(p => p.Task == child.PermType).Allowed)
                        {
                            match = false;
                        }
                    }
                    if(!match)
                    {
                        continue;
                    }

                    item = mDefaultProfileList[index];
                    break;
                }
                else
                {
                    item = mDefaultProfileList[index];
                    break;
                }
            }
            // Replaces an existing slot, so the column must already have been added through
            // AddProfile.
            ProfileSelections[key] = item;
            OnPropertyChanged("Item[]");
        }

        public void AddProfile(WcfProfile profile)
        {
            DefaultProfileHeader item = null;
            // A protected profile is tied to the default with the same display name, ignoring
            // case, without comparing permissions.
            if (profile.Protected)
            {
                item = mDefaultProfileList.FirstOrDefault(dl => string.Equals(dl.DisplayName, profile.Name, System.StringComparison.OrdinalIgnoreCase));
            }
            if (item != null)
            {
                ProfileSelections.Add(item);
            }
            else
            {
                // Same first-match scan as EvaluateDefaultProfileSelected, compared against the
                // incoming profile; nothing is preselected here, so with no match and no
                // null-Profile entry, null is added.
                for (int index = 0; index < mDefaultProfileList.Count; ++index)
                {
                    if (mDefaultProfileList[index].Profile != null)
                    {
                        bool match = true;
                        foreach (var child in Children)
                        {
                            if(profile.Permissions.First(p => p.Task == child.PermType).Allowed != mDefaultProfileList[index].Profile.Permissions.First(p => p.Task == child.PermType).Allowed)
                            {
                                match = false;
                            }
                        }
                        if(!match)
                        {
                            continue;
                        }

                        item = mDefaultProfileList[index];
                        break;
                    }
                    else
                    {
                        item = mDefaultProfileList[index];
                        break;
                    }
                }
                ProfileSelections.Add(item);
            }
            
            foreach (var child in Children)
            {
                child.AddProfile(profile);
            }
        }

        /// <summary>
        /// Empties every per-column list, so the next AddProfile call becomes column 0 again.
        /// </summary>
        public void ClearAllProfiles()
        {
            ProfileSelections.Clear();
            foreach (var child in Children)
            {
                child.ClearAllProfiles();
            }
        }
    }
}
