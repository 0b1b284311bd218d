using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Database.Validators;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /// <summary>
    /// Reads and writes foam files (DrawerN.txt). A foam file is plain text:
    /// <code>
    /// Customer: ACME           header lines "Name: value" (FoamFileInfo properties)
    /// TYPE=Silhouette	S=4	PARENT=2	PN=12-345	DESC=Wrench 10 mm	WINDOW=120,340,8,3	RUNS=0:8;1:6;2:2,5:3
    /// </code>
    /// Each entry line holds tab-separated KEY=VALUE tokens. WINDOW is X,Y,Width,Height in foam
    /// points; RUNS holds one row per window line (rows split by ';'), each row a list of
    /// offset:length strips split by ','. PARENT (pallet S number) is optional; S, PN and DESC are
    /// required for tool types only. Blank lines and lines starting with '#' are skipped.
    /// </summary>
    public static class FoamFileParser
    {
        private const string TYPE = "TYPE", S_NUMBER = "S", PARENT = "PARENT", PART_NUMBER = "PN",
            DESCRIPTION = "DESC", WINDOW = "WINDOW", RUNS = "RUNS";

        /// <summary>
        /// Parses the file; an entry with a problem keeps it in its Condition. The whole file is
        /// then validated (unique S numbers, pallet children).
        /// </summary>
        public static ParsedFoamFile ParseFoamFile(string path)
        {
            var parsed = new ParsedFoamFile { HeaderInfo = new FoamFileInfo(), FoamItems = new List<FoamFileItem>() };
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (!line.Contains("="))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        var property = typeof(FoamFileInfo).GetProperty(line.Substring(0, colon).Trim(),
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                        property?.SetValue(parsed.HeaderInfo, line.Substring(colon + 1).Trim());
                    }
                    continue;
                }
                parsed.FoamItems.Add(ParseItem(lines[i], i + 1));
            }
            parsed.Validate();
            return parsed;
        }

        private static FoamFileItem ParseItem(string lineText, int lineNumber)
        {
            var item = new FoamFileItem
            {
                LineNumber = lineNumber,
                Type = FoamObjectTypes.Error,
                Silhouette = new SilData { Ulc = new XY(0, 0), Width = 0, Height = 0, RunCodes = new List<List<Strip>>() }
            };
            var tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string token in lineText.Split('\t').Select(t => t.Trim()).Where(t => t.Length > 0))
            {
                int equals = token.IndexOf('=');
                string key = equals < 0 ? token : token.Substring(0, equals).Trim();
                if (tokens.ContainsKey(key))
                    return Fail(item, FoamFileParseConditionTypes.DuplicateToken, key, lineText);
                tokens[key] = equals < 0 ? string.Empty : token.Substring(equals + 1).Trim();
            }

            if (!tokens.TryGetValue(TYPE, out string typeText))
                return Fail(item, FoamFileParseConditionTypes.MissingToken, TYPE, lineText);
            if (!Enum.TryParse(typeText, true, out FoamObjectTypes type) || type == FoamObjectTypes.Error || int.TryParse(typeText, out _))
                return Fail(item, FoamFileParseConditionTypes.ParsingError, TYPE, lineText);
            item.Type = type;
            bool isTool = item.IsToolType();

            if (tokens.TryGetValue(S_NUMBER, out string sText))
            {
                if (!int.TryParse(sText, out item.SNumber))
                    return Fail(item, FoamFileParseConditionTypes.ParsingError, S_NUMBER, lineText);
            }
            else if (isTool)
                return Fail(item, FoamFileParseConditionTypes.MissingToken, S_NUMBER, lineText);

            if (tokens.TryGetValue(PARENT, out string parentText))
            {
                if (!int.TryParse(parentText, out int parent))
                    return Fail(item, FoamFileParseConditionTypes.ParsingError, PARENT, lineText);
                item.ParentSNumber = parent;
            }

            tokens.TryGetValue(PART_NUMBER, out item.PartNumber);
            tokens.TryGetValue(DESCRIPTION, out item.Description);
            if (isTool && string.IsNullOrEmpty(item.PartNumber))
                return Fail(item, FoamFileParseConditionTypes.MissingToken, PART_NUMBER, lineText);
            if (isTool && string.IsNullOrEmpty(item.Description))
                return Fail(item, FoamFileParseConditionTypes.NoDescription, DESCRIPTION, lineText);
            if (item.PartNumber?.Length > WcfDefaultToolValidator.TOOL_PART_NUMBER_MAX_LENGTH)
                return Fail(item, FoamFileParseConditionTypes.PartNumberExceedsMaxLength, PART_NUMBER, lineText);
            if (item.Description?.Length > WcfDefaultToolValidator.TOOL_DESCRIPTION_MAX_LENGTH)
                return Fail(item, FoamFileParseConditionTypes.DescriptionExceedsMaxLength, DESCRIPTION, lineText);

            if (!tokens.TryGetValue(WINDOW, out string windowText))
                return Fail(item, FoamFileParseConditionTypes.MissingToken, WINDOW, lineText);
            int[] window = new int[4];
            string[] windowParts = windowText.Split(',');
            if (windowParts.Length != 4 || windowParts.Where((p, n) => !int.TryParse(p.Trim(), out window[n])).Any()
                || window[2] <= 0 || window[3] <= 0)
                return Fail(item, FoamFileParseConditionTypes.InvalidWindow, windowText, lineText);
            item.Silhouette.Ulc = new XY(window[0], window[1]);
            item.Silhouette.Width = window[2];
            item.Silhouette.Height = window[3];

            if (!tokens.TryGetValue(RUNS, out string runsText))
                return Fail(item, FoamFileParseConditionTypes.MissingToken, RUNS, lineText);
            var rows = new List<List<Strip>>();
            foreach (string rowText in runsText.Split(';'))
            {
                var row = new List<Strip>();
                foreach (string stripText in rowText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = stripText.Split(':');
                    if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out int offset) || !int.TryParse(parts[1].Trim(), out int length)
                        || offset < 0 || length <= 0)
                        return Fail(item, FoamFileParseConditionTypes.RunCodeParsingError, stripText, lineText);
                    if (offset + length > item.Silhouette.Width)
                        return Fail(item, FoamFileParseConditionTypes.RunCodeExceedsWindow, stripText, lineText);
                    row.Add(new Strip(offset, length));
                }
                rows.Add(row);
            }
            // One row per window line: more rows run past the window, fewer leave it undefined.
            if (rows.Count > item.Silhouette.Height)
                return Fail(item, FoamFileParseConditionTypes.RunCodeExceedsWindow, $"{rows.Count} > {item.Silhouette.Height}", lineText);
            if (rows.Count < item.Silhouette.Height)
                return Fail(item, FoamFileParseConditionTypes.RunCodeParsingError, $"{rows.Count} < {item.Silhouette.Height}", lineText);
            item.Silhouette.RunCodes = rows;
            return item;
        }

        private static FoamFileItem Fail(FoamFileItem item, FoamFileParseConditionTypes condition, string extraInfo, string lineText)
        {
            item.AssignCondition(condition, item.LineNumber, extraInfo, lineText);
            return item;
        }

        /// <summary>
        /// Writes the foam file in the format ParseFoamFile reads, with the given drawer number in
        /// its header. Entries that could not be classified are left out.
        /// </summary>
        public static void WriteToFile(string path, int drawerNumber, ParsedFoamFile foamFile)
        {
            var lines = new List<string>();
            foreach (PropertyInfo property in typeof(FoamFileInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                string value = property.Name == nameof(FoamFileInfo.Drawer)
                    ? drawerNumber.ToString()
                    : foamFile.HeaderInfo == null ? null : (string)property.GetValue(foamFile.HeaderInfo);
                if (!string.IsNullOrEmpty(value))
                    lines.Add($"{property.Name}: {value}");
            }
            foreach (FoamFileItem item in foamFile.FoamItems.Where(fi => fi.Type != FoamObjectTypes.Error))
            {
                var tokens = new List<string> { $"{TYPE}={item.Type}", $"{S_NUMBER}={item.SNumber}" };
                if (item.ParentSNumber != null)
                    tokens.Add($"{PARENT}={item.ParentSNumber}");
                if (!string.IsNullOrEmpty(item.PartNumber))
                    tokens.Add($"{PART_NUMBER}={item.PartNumber}");
                if (!string.IsNullOrEmpty(item.Description))
                    tokens.Add($"{DESCRIPTION}={item.Description}");
                SilData sil = item.Silhouette;
                tokens.Add($"{WINDOW}={sil.Ulc.X},{sil.Ulc.Y},{sil.Width},{sil.Height}");
                tokens.Add($"{RUNS}=" + string.Join(";", sil.RunCodes.Select(row => string.Join(",", row.Select(s => $"{s.Offset}:{s.Length}")))));
                lines.Add(string.Join("\t", tokens));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, lines);
        }
    }
}
