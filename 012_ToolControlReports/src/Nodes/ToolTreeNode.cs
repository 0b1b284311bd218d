/*
 * Builds the tool section of a report tree: a tool node whose children are the selectable tool
 * columns, each with its own filter and, for some, a data converter. The constructor first gathers
 * a fixed set of columns, then appends optional columns chosen by its flags, then one node per
 * user-defined field that targets tools. When the caller passes no field list, the list is read
 * from the database named by the request's connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Database;
using Database.Getters;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ToolTreeNode : ReportTreeNode
    {
        /// <summary>
        /// Being private, this constructor leaves the full constructor as the only public way to
        /// create a tool node.
        /// </summary>
        private ToolTreeNode() { }

        /// <summary>
        /// Children end up in three groups, in this order: the fixed columns, then the flagged
        /// extras, then the tool user-defined fields.
        /// </summary>
        public ToolTreeNode( ReportTreeNode parent,
                             Boolean isSelected,
                             ReportFilterInfo filterInfo,
                             WcfReportRequestData request,
                             Boolean enableUiFeatures,
                             Boolean includeStackedToolStatus,
                             Boolean includeIssuedToolEmployee,
                             Boolean includeAssignedToolEmployee = true,
                             Boolean basicInfoOnly = false,
                             List<WcfUserDefinedField> userDefinedFieldInfo = null )
            : base( parent, ReportHeadersEnum.ToolObject, isSelected, 0, filterInfo, true, null, true, null, null, null, true )
        {
            // The fixed columns are built in a separate collection and assigned to Children in one
            // step. Every later addition goes straight onto that same collection.
            var newChildren = new ObservableCollectionRange<ReportTreeNode>();
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.PartNumber, true, 1,    new ReportStringFilter() ) );
            // With basicInfoOnly set, description, drawer and tool id start unselected,
            // leaving the part number as the only preselected column.
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.Description, !basicInfoOnly, 1,    new ReportStringFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.ToolCustomerID, false, 1,    new ReportStringFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.SerialNumber, false, 1,    new ReportStringFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.Drawer, !basicInfoOnly, 1,    new ReportIntFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.ToolID, !basicInfoOnly, 1,    new ReportIntFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.MasterToolID, false, 1,    new ReportIntFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.ToolHomeLocationID, false, 1,    new ReportIntFilter(), true, null, true, null, null, null, false, false, true ) );
            newChildren.Add( new UserDefinedFieldNode( this, ReportHeadersEnum.User01New, false, request ) );
            newChildren.Add( new UserDefinedFieldNode( this, ReportHeadersEnum.User02New, false, request ) );
            // Issue behavior is filtered by choosing from a list built with the request and
            // enableUiFeatures. Its values pass through the issue-behavior converter.
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.IssueBehavior, false, 1,    new ReportListFilter( ReportHeadersEnum.IssueBehavior, request, enableUiFeatures ), false, true, true, null, null, new IssueBehaviorReportDataConverter() ) );
            // Tag has no filter. Its values are shown through the hex string converter.
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.Tag, false, 1,    null, true, null, false, null, null, new HexStringReportDataConverter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.ColorTag, false, 1,    new ReportStringFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.PocketTolerance, false, 1.25f, new ReportIntFilter() ) );
            newChildren.Add( new ReportTreeNode( this, ReportHeadersEnum.MasterTolerance, false, 1.25f, new ReportIntFilter() ) );
            newChildren.Add( new ToolParentNode( this, false, null, request ) );
            this.Children = newChildren;

            // The stacked tool status column, when included, has no filter.
            if( includeStackedToolStatus )
                Children.Add( new ReportTreeNode( this, ReportHeadersEnum.ToolStatusesStacked, false, 1.25f, null, true, null, false ) );
            
            if( includeIssuedToolEmployee )
                Children.Add( new ReportTreeNode( this, ReportHeadersEnum.IssuedToolEmployeeName, false, 2.5f,    new ReportStringFilter(), true, null, true ) );

            // This flag defaults to true, unlike the stacked-status and issued-employee flags,
            // which every caller must pass.
            if( includeAssignedToolEmployee ) 
                this.Children.Add( new ReportTreeNode( this, ReportHeadersEnum.AssignedEmployeeName, false, 1, new ReportStringFilter(), true, null, true ) );

            // A null list triggers a database read, and the connection is disposed when the using
            // block ends. Any non-null list, even an empty one, skips the query. For example, an
            // empty list means no query and no user-defined field nodes.
            if( userDefinedFieldInfo == null )
            {
                using( var dbConnection = DalFactory.GetDbConnection( request.DbConnectionString ) )
                {
                    dbConnection.Open();
                    userDefinedFieldInfo = new WcfUserDefinedFieldGetter( dbConnection ).GetAll();
                }
            }
            // This check also covers the getter returning null, in which case no user-defined
            // field nodes are added.
            if( userDefinedFieldInfo != null && userDefinedFieldInfo.Count > 0 )
            {
                // Only fields targeting tools belong in this section; fields
                // for other tables are left out. ToList builds all nodes before any is added to
                // Children.
                foreach( var toolFieldNode in userDefinedFieldInfo
                    .Where( udf => udf.TargetTable == UserDefinedFieldTargets.Tool )
                    .Select( udf => new UserDefinedFieldDynamicNode( this, udf, false ) )
                    .ToList() )
                {
                    // Each user-defined field node is appended after all the built-in columns and
                    // starts unselected.
                    Children.Add( toolFieldNode );
                }
            }
        } 
    }
}
