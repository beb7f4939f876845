using System;
using System.Windows.Controls;
using CalraNor.Views.Items;
using Newtonsoft.Json.Linq;

namespace EvraFen.Views.Panels.Tools
{
    /// <summary>
    /// Json查看器：把Json文本显示为树
    /// </summary>
    public partial class PanelConvert : UserControl
    {
        /// <summary>
        /// WindowManage中的名称
        /// </summary>
        public string ConvertName { get; set; }

        public PanelConvert(string name)
        {
            InitializeComponent();
            ConvertName = "PanelConvert" + name;
        }

        /// <summary>
        /// Text that is not JSON is refused with a prompt, and the tree keeps what it showed.
        /// </summary>
        public void LoadJsonContent(string text)
        {
            JToken token;
            try
            {
                token = JToken.Parse(text);
            }
            catch (Exception)
            {
                DialogTools.ShowPromptDialog("不是有效的Json格式");
                return;
            }
            TvJsonContent.ItemsSource = new[] { token };
        }
    }
}
