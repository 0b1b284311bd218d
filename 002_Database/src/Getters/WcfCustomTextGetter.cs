/*
 * Reads CustomText rows, where each supported language has its own column named by that language's
 * culture string. Each such column also has a property of the same name on WcfCustomText. The
 * column list and the row mapping both come from one lazily built list that pairs each Languages
 * value with its culture string and PropertyInfo. A new language member therefore adds a selected
 * column and a filled property, as long as both the column and the property exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfCustomTextGetter : AbstractGetter<WcfCustomText>
    {
        /// <summary>
        /// The list is static, so every instance shares it, and it is built on first access to
        /// LanguageProperties.
        /// </summary>
        private static List<LanguageProperty> mLanguageProperties;

        public WcfCustomTextGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) :
                base(dbConnection, inheritedAlias, leftJoinToParent) { }

        private List<LanguageProperty> LanguageProperties
        {
            get
            {
                // Two threads can both find the cache null and each build the list. Both lists
                // have the same content, so whichever is stored last is equivalent.
                if (mLanguageProperties == null)
                {
                    var languageProperties = new List<LanguageProperty>();
                    foreach (Languages lang in Enum.GetValues(typeof(Languages)))
                    {
                        string cultureString = lang.ToCultureString();
                        // GetProperty returns null when WcfCustomText has no public property with
                        // this name, and the later SetValue call would then fail.
                        languageProperties.Add(new LanguageProperty(cultureString, typeof(WcfCustomText).GetProperty(cultureString)));
                    }
                    // Published only once filled, so a concurrent reader never sees a partial list.
                    mLanguageProperties = languageProperties;
                }
                return mLanguageProperties;
            }
        }

        public override string Table { get; } = "CustomText";
        protected override string LocalAlias { get; } = "ct";
        /// <summary>
        /// A new list is built on every access, with ID and Localized first and then one column per
        /// language in Enum.GetValues order.
        /// </summary>
        protected override List<string> ColumnNames
        {
            get
            {
                List<string> columns = new List<string> { "ID", "Localized" };
                columns.AddRange(LanguageProperties.Select(lp => lp.CultureString));
                return columns;
            }
        }

        public override WcfCustomText ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            var item = new WcfCustomText()
            {
                Id = id.Value,
                Localized = ReadBoolean(dr, "Localized"),
            };
            // Each language column is read as a string and assigned through reflection to the
            // property of the same name.
            LanguageProperties.ForEach(lp => lp.CultureProperty.SetValue(item, ReadString(dr, lp.CultureString)));
            return item;
        }

        private class LanguageProperty
        {
            public LanguageProperty(string cultureString, PropertyInfo cultureProperty)
            {
                CultureString = cultureString;
                CultureProperty = cultureProperty;
            }

            public string CultureString { get; }
            public PropertyInfo CultureProperty { get; }
        }
    }
}
