/*
 * Parses search text into OR groups of AND terms and tests values against them. A value matches
 * when, for some group, it contains every term, ignoring case. The keywords count only in
 * uppercase with a space on each side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
            FilterText = filterText;
            SplitFilter = FilterTextMultiTermSplitter(filterText);
        }

        public List<List<string>> SplitFilter { get; private set; }
        private List<List<string>> FilterTextMultiTermSplitter(string filterText)
        {
            if (filterText == null)
                return null;

            return SplitTerms(OR_KEYWORD, filterText).Select(orTerm =>
            {
                return SplitTerms(AND_KEYWORD, orTerm);
            }).Where(andTerms => andTerms.Count > 0).ToList();
        }

        /// <summary>
        /// False for null text or text containing only blank terms; IsMatch then accepts every
        /// value.
        /// </summary>
        public bool IsActive => SplitFilter?.Count > 0;
        public bool IsMatch(string value)
        {
            // Example: "a AND b OR c" becomes [[a, b], [c]], so "Bay" matches through the first
            // group.
            return !IsActive || SplitFilter.Any(andTerms => andTerms.All(filterString => value.IndexOf(filterString.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
        }

        internal static List<string> SplitTerms(string keyword, string value)
        {
            // Blank pieces are dropped, so "a OR  OR b" yields two groups.
            return value.Split(new string[] { keyword }, StringSplitOptions.None).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
        }
    }
}
