/*
 * Supplies the id card's data for one employee: name, customer id, photo and a small icon all come
 * from the held WcfEmployee, so name and sub-line read as null while none is set. The employee is
 * either set directly and followed by Refresh, loaded by id through a database connection, or
 * replaced by a blank WcfEmployee when a new one is being created.
 */
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using System.Data.Common;
using Database;
using Database.Update;
using System.Windows.Media.Imaging;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// View model for the top right control with an image, name, id number and a vertical strip colored for location
    /// </summary>
    public class EmployeeIdCardVM : AbstractIdCard, IAbstractIdCard<WcfEmployee>
    {
        public WcfEmployee Employee
        {
            get { return mEmployee; }
            set
            {
                mEmployee = value;
                OnPropertyChanged("Employee");
            }
        }
        WcfEmployee mEmployee = null;

        BitmapImage mMiniImageOverride = null;

        public EmployeeIdCardVM(IDisplayManagerInfo info, BitmapImage miniImageOverride = null) : base(info)
        {
            if (miniImageOverride != null)
                mMiniImageOverride = miniImageOverride;
        }

        /// <summary>
        /// Null while no employee is set, through the null-conditional operator.
        /// </summary>
        public override string DisplayName => Employee?.DisplayName;

        /// <summary>
        /// The sub-line shows the employee's CustomerId, not its database id.
        /// </summary>
        public override string SubName => Employee?.CustomerId;

        protected override System.Windows.Media.ImageSource GetImage()
        {
            // A new image getter is built on every call from the current employee, so the picture
            // always follows whatever Employee holds at that moment.
            return new EmployeeImageGetter(Employee, mInfo).ImageSource;
        }

        protected override System.Windows.Media.ImageSource GetMiniImage()
        {
            if (mMiniImageOverride != null)
                return mMiniImageOverride;
            // Without an override, every card falls back to the same shared application resource
            // icon.
            return (System.Windows.Media.ImageSource)System.Windows.Application.Current.FindResource("Employee_Image");
        }

        public void ChangeSelection(WcfEmployee employee)
        {
            Employee = employee;
            // Refresh follows the assignment so the base card re-reads its display from the new
            // employee; the id-based overload below does not call it itself.
            Refresh();
        }

        protected override void ChangeSelection(int id)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            { 
                conn.Open();
                var empDb = new EmployeeDb(conn, false);
                Employee = empDb.GetById(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            WcfEmployee emp = new WcfEmployee();
            // The homeLocationId argument is not used here; the card just gets an empty employee.
            Employee = emp;
        }
    }
}
