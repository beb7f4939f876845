/*
 * Code-behind for a XAML-defined user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace CalraNor.Views.Dialog
{
    /// <summary>
    /// MaskDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MaskDialog : UserControl
    {
        public MaskDialog()
        {
            InitializeComponent();
        }
    }
}
