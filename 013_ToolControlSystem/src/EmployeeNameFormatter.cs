/*
 * Builds "Last, First M. , Title", skipping each part after the last name when that part is null
 * or empty; for example last "Doe", first "Jane" and middle "Q" give "Doe, Jane Q. " with a
 * trailing space.
 */
using System.Text;

namespace ToolControlSystem
{
    public static class EmployeeNameFormatter
    {
        public static string FormatEmployeeName(string first, string middle, string last, string title)
        {
            StringBuilder builder = new StringBuilder();

            // The last name is always appended. If it is null, StringBuilder adds nothing, and the
            // result starts with the next part's separator.
            builder.Append(last);

            if (!string.IsNullOrEmpty(first))
            {
                builder.Append(", ");
                builder.Append(first);
                builder.Append(" ");
            }
            if (!string.IsNullOrEmpty(middle))
            {
                builder.Append(middle);
                builder.Append(". ");
            }
            if (!string.IsNullOrEmpty(title))
            {
                builder.Append(", ");
                builder.Append(title);
            }

            return builder.ToString();
        }
    }
}
