/*
 * Master tool manager whose list shows only tools with one of a given set of issue behaviors, and
 * whose issue behavior choices are limited to that same set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// Extends the master tool manager so that only master tools with allowed issue behaviors are shown.
    /// </summary>
    public class MasterToolsManagerTypeConstrained : MasterToolsManager
    {
        private readonly List<IssueBehavior> mAllowedIssueBehaviors;

        public MasterToolsManagerTypeConstrained(IDisplayManagerInfo info, List<IssueBehavior> allowedBehaviors)
            : base(info, false)
        {
            // A null set becomes empty, which hides every master tool from the list.
            mAllowedIssueBehaviors = allowedBehaviors ?? new List<IssueBehavior>();

            //Use a variant of filtering.
            ScreenObjectCollectionView.Filter = MasterToolsListViewFilterConstrained;
        }

        protected bool MasterToolsListViewFilterConstrained(object item)
        {
            WcfMasterTool t = item as WcfMasterTool;
            if (t != null)
            {
                // Tools with an id below 100000 are hidden whatever their behavior.
                if(t.Id < 100000)
                    return false;

                if (!mAllowedIssueBehaviors.Contains(t.IssueBehavior))
                    return false;
            }

            // Items that pass, and items that are not master tools, still go through the base
            // manager's filter.
            return MasterToolsListViewFilter(item);
        }

        protected override List<NameId> GetSelectableIssueBehaviors()
        {
            List<NameId> behaviors = new List<NameId>();

            TypeConverter typeConverter = TypeDescriptor.GetConverter(typeof(IssueBehavior));
            foreach (var b in mAllowedIssueBehaviors)
            {
                // Names come from the enum's type converter in the current UI culture, in the
                // order of the allowed list.
                behaviors.Add(new NameId((int)b, typeConverter.ConvertToString(null, CultureInfo.CurrentUICulture, b)));
            }
            return behaviors;
        }
    }
}
