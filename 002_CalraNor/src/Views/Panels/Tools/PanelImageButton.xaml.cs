/*
 * Sets up an image button from an icon name, a caption and a click handler, one step each, in its
 * constructor. Each step is skipped when its argument is null or empty, or when StyleManage finds
 * no icon, and the XAML defaults are left in place.
 */
using CalraNor.Common.Utils;
using System.Windows;
using System.Windows.Controls;

namespace CalraNor.Views.Panels.Tools
{
    /// <summary>
    /// PanelImageButton.xaml 的交互逻辑
    /// </summary>
    public partial class PanelImageButton : UserControl
    {
        /// <summary>
        /// 1.设置图标， 2. 设置按钮的值， 3. 绑定事件
        /// </summary>
        /// <param name="imageName">图标名称</param>
        /// <param name="value">值</param>
        /// <param name="handler">事件</param>
        public PanelImageButton(string imageName, string value, RoutedEventHandler handler)
        {
            InitializeComponent();
            Init(imageName, value, handler);
        }

        private void Init(string imageName, string value, RoutedEventHandler handler)
        {
            if (!Util.IsNull(imageName))
            {
                var icon = Common.StyleManage.Instance.GetIconByName(imageName);
                if(null != icon)
                {
                    BtnImage.Source = icon;
                }
            }
            
            if(!Util.IsNull(value))
            {
                BtnText.Text = value;
            }

            if(null != handler)
            {
                // Adds the handler rather than replacing any others already attached to
                // BtnItem.Click.
                BtnItem.Click += handler;
            }
        }
    }
}
