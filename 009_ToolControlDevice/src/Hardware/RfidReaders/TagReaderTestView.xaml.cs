using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RfidReaders
{
    /// <summary>
    /// View for TagReaderTestVM, shown inside its StandardOverlayVM (registered in App.xaml).
    /// </summary>
    public partial class TagReaderTestView : UserControl
    {
        public TagReaderTestView()
        {
            InitializeComponent();
        }
    }
}
