/*
 * Holds a tool's id, part number, description, tag and issued state as public fields. It formats
 * them as "Name: value; " pairs for logging.
 */
using System.Text;

namespace Database.DisplayClasses
{
    public class ToolTagStateData
    {
        public int ID;
        public string PartNumber;
        public string Description;
        public string Tag;
        public bool Issued;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0}: {1}; ", "ID", ID));
            // String concatenation turns a null field into an empty value, so a missing part
            // number prints as "PartNumber: ; ".
            sb.Append("PartNumber: " + PartNumber + "; ");
            sb.Append("Description: " + Description + "; ");
            sb.Append("Tag: " + Tag + "; ");
            sb.Append(string.Format("{0}: {1}; ", "Issued", Issued));
            return sb.ToString();
        }
    }
}
