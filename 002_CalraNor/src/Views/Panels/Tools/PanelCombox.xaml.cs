/*
 * Wraps a ComboBox whose items are ComboxItemBean objects: each item's Key is the selected value
 * and its Value is the text shown. Callers fill it with InitComBoBox, can subscribe to selection
 * changes, and read or set the selection by key, index or text.
 */
using CalraNor.Views.Common.Beans;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraNor.Views.Panels.Tools
{
    /// <summary>
    /// PanelCombox.xaml 的交互逻辑
    /// </summary>
    public partial class PanelCombox : UserControl
    {
        public PanelCombox()
        {
            InitializeComponent();

            // These paths bind by property name, so the bound items have to expose Key and Value
            // properties.
            ComBoxList.SelectedValuePath = "Key";
            ComBoxList.DisplayMemberPath = "Value";
        }

        public void RegisterSelectedHandler(SelectionChangedEventHandler handler)
        {
            if(null == handler)
            {
                return;
            }

            ComBoxList.SelectionChanged += handler;
        }

        /// <summary>
        /// 初始化下拉列表
        /// </summary>
        /// <param name="list">Key, Value</param>
        public void InitComBoBox(Dictionary<string, ComboxItemBean> list)
        {
            if(null == list)
            {
                return;
            }

            // Only the dictionary's values are bound, so its keys play no part in the binding; the
            // first entry is then selected.
            ComBoxList.ItemsSource = list.Values;
            ComBoxList.SelectedIndex = 0;
        }

        public void Refresh()
        {
            // Dictionary collections raise no change notifications, so changes made to the source
            // dictionary show only after this refresh.
            ComBoxList.Items.Refresh();
        }

        public void SetText(string text)
        {
            if(null == text)
            {
                return;
            }

            ComBoxList.Text = text;
        }

        public void SetValue(string value)
        {
            if(null == value)
            {
                return;
            }

            ComBoxList.SelectedValue = value;
        }

        public string GetValue()
        {
            // With no item selected, the typed or displayed text is returned in place of a key.
            if(null == ComBoxList.SelectedValue)
            {
                return ComBoxList.Text;
            }
            return ComBoxList.SelectedValue.ToString();
        }

        public void SetValue(int index)
        {
            if (index < 0)
            {
                // A negative index is ignored instead of clearing the selection.
                return;
            }

            ComBoxList.SelectedIndex = index;
        }
    }
}
