/*
 * Code-behind for a user control defined in XAML; the constructor only loads that markup through
 * InitializeComponent and adds no behaviour of its own.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;


namespace CalraNor.Views.Dialog
{
    /// <summary>
    /// CircleProgress.xaml 的交互逻辑
    /// </summary>
    public partial class CircleProgress : UserControl
    {
        public CircleProgress()
        {
            InitializeComponent();
        }
    }
}
