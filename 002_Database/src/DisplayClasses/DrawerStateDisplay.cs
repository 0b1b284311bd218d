/*
 * Holds the mutable state of one drawer for display. Only EmployeeIsValid raises a change
 * notification, and only when its value actually changes. Every other setter stores its value
 * silently. Refresh raises a notification naming RefreshMonitor so listeners can re-read the rest.
 */
using Common;
using ToolControlSystem.Wcf;

namespace Database.DisplayClasses
{
  public class DrawerStateDisplay : NotifyPropertyChangedBase
  {
    private bool mEmployeeIsValid;

    public int Id { get; }
    public int Height { get; set; }

    public bool IsTrained { get; set; }

    public bool IsOpen { get; set; }

    public bool HasPendingVerifyOrConfirm { get; set; }

    public WcfEventLog PendingIncompleteScanEventLog { get; set; }

    public bool HasAlertedTool { get; set; }

    public bool HasIssuedTools { get; set; }

    public bool HasIssuedToolsManagedOutOfBox { get; set; }

    public bool HasNeedsVerifyOrConfirmTools { get; set; }

    public bool EmployeeIsValid
    {
      get => mEmployeeIsValid;
      set
      {
        // Assigning the same value again does nothing, so no redundant notification is raised.
        if (mEmployeeIsValid != value)
        {
          mEmployeeIsValid = value;
          OnPropertyChanged(nameof(EmployeeIsValid));
        }
      }
    }

    public bool EmployeeHasAlertedTool { get; set; }

    /// <summary>
    /// Starts true, so a new drawer counts as a bad state only because IsTrained starts false.
    /// </summary>
    public bool IsGoodScan { get; set; } = true;

    public bool EmployeeHasIssuedTools { get; set; }

    public bool EmployeeHasIssuedToolsManagedOutOfBox { get; set; }

    public bool EmployeeHasNeedsVerifyOrConfirmTools { get; set; }

    public DrawerStateDisplay(int id, int height)
    {
      Id = id;
      Height = height;
    }

    /// <summary>
    /// Has no setter and always reads false. Refresh only uses its name.
    /// </summary>
    public bool RefreshMonitor { get; }

    /// <summary>
    /// True if either check fails, e.g. IsGoodScan true and IsTrained false gives true. Only a good
    /// scan on a trained drawer gives false.
    /// </summary>
    public bool GeneratesBadDrawerStateStatus => !IsGoodScan || !IsTrained;

    public void Refresh()
    {
      OnPropertyChanged(nameof(RefreshMonitor));
    }
  }
}
