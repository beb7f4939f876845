/*
 * Code-behind for the title bar control, with only the XAML-defined layout set up.
 */
using System.Windows.Controls;

namespace CalraNor.Views.Panels
{
    /// <summary>
    /// PanelTitleBar.xaml 的交互逻辑
    /// </summary>
    public partial class PanelTitleBar : UserControl
    {
        public PanelTitleBar()
        {
            InitializeComponent();
        }
    }
}
