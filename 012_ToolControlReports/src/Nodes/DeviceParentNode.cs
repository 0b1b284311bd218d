namespace ToolControlReports.Nodes
{
    using ToolControlOperations;
    using ToolControlSystem.Enums;

    /// <summary>
    /// Report node for device parent data fields.
    /// </summary>
    //// Do not make this class [DataContract], as reports would not serialize/deserialize correctly.
    public class DeviceParentNode : ReportTreeNode
    {
        /// <summary>
        /// The group node has width 0 and adds columns only through its children;
        /// includeOnlySelectedColumns limits output to the child columns the user selects.
        /// </summary>
        public DeviceParentNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo)
            : base(
                parent,
                ReportHeadersEnum.DeviceParentLocationObject,
                isSelected,
                0f,
                reportInfo,
                true)
        {
            // All three parent columns start unselected, so the group adds nothing to a report
            // until the user picks one of them.
            this.Children = new ObservableCollectionRange<ReportTreeNode>
                {
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.DeviceParentLocationName,
                        false,
                        2f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.DeviceParentCustomerID,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.DeviceParentNotes,
                        false,
                        2f,
                        new ReportStringFilter(),
                        true)
                };
        }

        /// <summary>
        /// This constructor is needed for WCF.  No other use is authorized.
        /// </summary>
        //// Do not delete this private constructor.
        private DeviceParentNode()
        {
        }
    }
}
