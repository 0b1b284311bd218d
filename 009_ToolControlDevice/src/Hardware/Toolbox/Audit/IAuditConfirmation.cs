/*
 * Contract for an audit confirmation step that is started, confirmed or rejected, and then closed.
 */
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Toolbox.Audit;

public interface IAuditConfirmation
{
	void Start();
	bool CanAssumeConfirm { get; }
	void OnConfirmed(bool isConfirmed);
	bool Close();
}
