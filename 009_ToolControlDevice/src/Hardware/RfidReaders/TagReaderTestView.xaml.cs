using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RfidReaders
{
    public partial class TagReaderTestView : UserControl
    {
        public TagReaderTestView()
        {
            InitializeComponent();
        }
    }
}
