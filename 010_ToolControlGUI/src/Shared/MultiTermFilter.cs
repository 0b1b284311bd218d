/*
 * Matches text against a filter written as OR-separated groups of AND-separated terms; an empty or
 * null filter matches everything.
 */
using System.Linq;
using System.Collections.Generic;

namespace ToolControlGUI.Shared
{
    public class MultiTermFilter
    {
        private const string AND_KEYWORD = " AND ";
        private const string OR_KEYWORD = " OR ";

        public MultiTermFilter(string filterText)
        {
            Refresh(filterText);
        }

        public string FilterText { get; private set; }

        public void Refresh(string filterText)
        {
            this.FilterText = filterText;
            this.SplitFilter = this.FilterTextMultiTermSplitter(filterText);
        }

        public List<List<string>> SplitFilter { get; private set; }

        private List<List<string>> FilterTextMultiTermSplitter(string filterText)
        {
            if (filterText == null)
            {
                return null;
            }

            // The keywords need surrounding spaces and upper case, so "pump AND valve OR motor"
            // becomes [["pump","valve"],["motor"]], while "pump and valve" stays one term; groups
            // with only blank terms are dropped.
            return filterText.Split(new string[] { OR_KEYWORD }, System.StringSplitOptions.None)
                .Select(orTerm => SplitFilterByKeyword(AND_KEYWORD, orTerm))
                .Where(andTerms => andTerms.Count > 0).ToList();
        }

        internal static List<string> SplitFilterByKeyword(string keyword, string value)
        {
            return value.Split(new string[] { keyword }, System.StringSplitOptions.None).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
        }

        public bool IsActive => this.SplitFilter?.Count > 0;

        public bool IsMatch(string value)
        {
            // A value matches when any one group has all its trimmed terms as substrings, ignoring
            // case, so "Pump-Valve 3" matches the example above.
            return !this.IsActive || this.SplitFilter.Any(andTerms => andTerms.All(filterString => value.IndexOf(filterString.Trim(), System.StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }
}
