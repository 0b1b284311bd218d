namespace Common
{
    public static class ExportToCsvHelper
    {
        /// <summary>
        /// The text as one CSV field: quoted, with inner quotes doubled, when it holds a comma, a
        /// quote or a line break; null gives an empty field.
        /// </summary>
        public static string FormatStringForCsv(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }
    }
}
