using System;
using System.Collections.Generic;
using System.Data.Common;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.DisplayClasses
{
    /// <summary>
    /// What every tool display of one list shares, read once from the database when the cache is
    /// made: the status types, the tool display formatting, the tool user defined field titles and
    /// the issued tool past due time.
    /// </summary>
    public class ToolDisplayCache
    {
        private readonly IUserDefinedFieldCacheProvider mUserDefinedFieldCache;

        public ToolDisplayCache(DbConnection dbConnection, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            mUserDefinedFieldCache = userDefinedFieldCache;

            StatusTypes = new WcfStatusTypeGetter(dbConnection).GetAll();

            var serviceParametersDb = new ServiceParametersDb(dbConnection);
            DisplayFormattingParameters = serviceParametersDb.GetToolDisplayFormatting();
            var titles = serviceParametersDb.GetUserDefinedFieldTitles();
            UserDefinedFieldTitle01 = titles[0];
            UserDefinedFieldTitle02 = titles[1];
            IssuedToolsPastDueTimeMinutes = serviceParametersDb.GetIssuedToolPastDueMinutes();

            PrimaryHeaderGetter = () => string.Join(" / ", ToolDisplayFormatting.GetColumnHeaderList(
                mUserDefinedFieldCache?.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool), PrimaryStringFormat));
        }

        public List<WcfStatusType> StatusTypes { get; }

        public (string primaryFormatting, string detailsFormatting) DisplayFormattingParameters { get; }

        public string PrimaryStringFormat => DisplayFormattingParameters.primaryFormatting;

        public string DetailsStringFormat => DisplayFormattingParameters.detailsFormatting;

        /// <summary>
        /// The header of the primary column: the names of the fields the primary formatting shows.
        /// </summary>
        public Func<string> PrimaryHeaderGetter { get; }

        public string UserDefinedFieldTitle01 { get; }

        public string UserDefinedFieldTitle02 { get; }

        public int IssuedToolsPastDueTimeMinutes { get; }
    }
}
