using System.Windows.Controls;

namespace TalraVia
{
    /// <summary>
    /// An IPv4 address entered in four boxes, FirstBox to FourthBox.
    /// </summary>
    public partial class CustomIpTextBox : UserControl
    {
        public CustomIpTextBox()
        {
            InitializeComponent();
        }
    }
}
