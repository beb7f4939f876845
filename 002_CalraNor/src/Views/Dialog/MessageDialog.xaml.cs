/*
 * Code-behind for a message dialog. It only builds the XAML content; the text and buttons are set
 * by its users.
 */
using System.Windows.Controls;

namespace CalraNor.Views.Dialog
{
    /// <summary>
    /// MessageDialog.xaml 的交互逻辑：消息文本和两个按钮，由DialogTools设置内容和事件
    /// </summary>
    public partial class MessageDialog : UserControl
    {
        public MessageDialog()
        {
            InitializeComponent();
        }
    }
}
