/*
 * Main device window: close events and Close, mouse-down preview, the mediator, data context, and
 * swapping the main control.
 */
using System.ComponentModel;
using System.Windows.Input;
using ToolControlGUI.Shared;

namespace ToolControlDevice
{
	public interface IDeviceMainWindow
	{
		event CancelEventHandler Closing;
		event MouseButtonEventHandler PreviewMouseDown;
		void Close();
		Mediator mMediator {get;set;}
		void ReplaceMainControl();
		void SetDataContext(object context);
		void InitializeComponentDisplay();		
		IDeviceMainControl MainControl {get;}
	}
}
