/*
 * Column-filter settings for the device tool grid that also carry the filtered view, the display
 * cache's primary header and a location-emphasis flag for that grid. When a filter changes, the
 * view is refreshed through the UI-thread helper.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Database;
using Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools
{
    public class ToolGridDeviceFilteredColumns : AbstractFilteredDataGridColumns, IToolGridDevice
    {
        readonly ToolDisplayCache mToolDisplayCache;

        public ToolGridDeviceFilteredColumns(IDisplayManagerInfo info, bool emphasizeLocationDisplay = false) : base(info)
        {
            EmphasizeLocationDisplay = emphasizeLocationDisplay;
            // The cache is built only when a connection string is present, and the connection
            // stays open only while the cache is built.
            if (info.DbConnectionString != null)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    mToolDisplayCache = new ToolDisplayCache(conn, info.UserDefinedFieldCache);
                }
            }
        }

        public override bool IsFilterVisible => false;
        public ICollectionView FilteredView { get; set; }
        public string PrimaryHeader => mToolDisplayCache.PrimaryHeaderGetter();
        public bool EmphasizeLocationDisplay { get; }
        /// <summary>
        /// Re-exposes the base class's filter predicate publicly so the search view's filter can
        /// combine it with its other filters.
        /// </summary>
        public new Predicate<object> FilterPredicate => base.FilterPredicate;

        protected override void OnFilterRefresh() => BaseThreadHelper.RefreshOnUIThread(FilteredView);
    }
}
