/*
 * Represents one open view in the main window's task bar. The item caches the UserControl it
 * stands for and uses ItemName.Name as the key for MainControl.FindName and the TaskBar's lookups,
 * so SetItemContent has to run before any click or close. ShowType decides the handling. For
 * window items, a click brings the named WindowControl to the top and closing calls its DoClose.
 * For panel items, a click reloads the cached control into the main panel, and closing clears the
 * panel, removes the entry and activates the first remaining one.
 */
using CalraNor.Common.Utils;
using CalraNor.Views.Panels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraNor.Views.Items
{
    /// <summary>
    /// TaskListItem.xaml 的交互逻辑
    /// </summary>
    public partial class TaskListItem : UserControl
    {
        //展示类型
        public const string SHOW_TYPE_WINDOW = "window";
        /// <summary>
        /// The two ShowType values; with any other value, clicking and closing the item do nothing.
        /// </summary>
        public const string SHOW_TYPE_PANEL = "panel";

        //绑定操作控件
        private UserControl control;
        //控制窗体
        public MainControl main;

        public TaskListItem()
        {
            InitializeComponent();
            // Read once at construction, so the main window must already be registered in
            // RenbeviaParams when items are created.
            main = RenbeviaParams.Instance.AppMainWindow;
        }

        private void TaskListItem_Loaded(object sender, RoutedEventArgs e)
        {
            //绑定相应的事件
            this.MouseLeftButtonUp -= Item_MouseLeftButtonUp;
            this.MouseLeftButtonUp += Item_MouseLeftButtonUp;
            // Loaded can fire again when the item is removed and re-added to the tree, so each
            // handler is taken off first and stays subscribed once.
            this.MouseDoubleClick -= Item_MouseDoubleClick;
            this.MouseDoubleClick += Item_MouseDoubleClick;
        }

        /// <summary>
        /// 双击内容， 显示Item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenContent();
        }

        /// <summary>
        /// 获取UserControl
        /// </summary>
        /// <returns></returns>
        public UserControl GetControl()
        {
            return this.control;
        }

        //展示类型
        public String ShowType
        {
            get;set;
        }

        /// <summary>
        /// 设置item选项内容
        /// </summary>
        /// <param name="name">控件名称</param>
        /// <param name="value">文本值</param>
        /// <param name="_control">控制UserControl</param>
        public void SetItemContent(String name, String value, UserControl _control)
        {
            //设置值，并缓存面板
            ItemName.Name = name;
            // Name holds the lookup key and Content the displayed text; the click, close and open
            // paths both read them back.
            ItemName.Content = value;
            this.control = _control;
        }

        /// <summary>
        /// 关闭Item
        /// </summary>
        public void CloseItem()
        {
            if (ShowType == SHOW_TYPE_WINDOW)
            {
                DoWindowCloseByName();
            }
            else if (ShowType == SHOW_TYPE_PANEL)
            {
                DoPanelCloseByName();
            }
        }

        /// <summary>
        /// 删除item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemDelete_Click(object sender, RoutedEventArgs e)
        {
            CloseItem();
        }

        /// <summary>
        /// 选项点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //触发item转换事件
            DoTaskListItemClick();
        }

        /// <summary> 
        /// 触发点击事件
        /// </summary>
        public void DoTaskListItemClick()
        {
            // Nothing happens unless the TaskBar still lists this name, so a click on an entry
            // that has already been removed is ignored.
            UserControl userControl = GetControl();
            String name = this.ItemName.Name;
            //判断是否传入的控件列表
            if (main.TaskBar.IsItemExit(name))
            {
                if (ShowType == SHOW_TYPE_WINDOW)
                {
                    // The window is looked up by the name it was registered under; SetWindowTop
                    // receives null when no element has that name.
                    WindowControl window = main.FindName(this.ItemName.Name.ToString()) as WindowControl;
                    main.SetWindowTop(window);
                }
                else if (ShowType == SHOW_TYPE_PANEL)
                {
                    //添加控制窗体
                    main.LoadNewPanelControlByPanel(userControl, this.ItemName.Name.ToString(), this.ItemName.Content.ToString(), true);
                    //隐藏窗体
                    main.SetWindowHidden();
                }
            }
        }

        /// <summary>
        /// 按照名称获取并关闭控件窗体
        /// 此事件只有在通过WindowControl启用的子窗体才会有效
        /// </summary>
        private void DoWindowCloseByName()
        {
            //获取窗体变量
            WindowControl window = main.FindName(this.ItemName.Name) as WindowControl;
            //如果存在窗体变量
            if (window != null)
            {
                window.DoClose();
            }
        }

        /// <summary>
        /// 通过名称获取并关闭Panel窗体
        /// 此方法存在窗体， 关闭当面那窗体，刷新下个窗体
        /// </summary>
        private void DoPanelCloseByName()
        {
            //首先判断是否是当前面板窗体
            if (main.PanelContainer != null && main.PanelContainer.Children != null)
            {
                // The panel area is emptied before the entry is removed, whether or not the closed
                // item was the one on display.
                main.PanelContainer.Children.Clear();
            }

            //根据名称来删除选中项
            main.TaskBar.RemoveItemByName(this.ItemName.Name);

            //判断TaskList的数量是否大于0
            if (main.TaskBar.GetItemCount() > 0)
            {
                // Removal happens first, so the count excludes this item; for example, closing one
                // of three entries leaves two, and the entry now at index 0 is selected and its
                // click replayed, which loads its panel or raises its window.
                TaskListItem itemTemp = main.TaskBar.GetItemById(0) as TaskListItem;
                //重设选中的窗体
                main.TaskBar.SetSelectIndex(itemTemp);
                //触发操作
                itemTemp.DoTaskListItemClick();
            }
        }

        /// <summary>
        /// 打开选项内容
        /// </summary>
        private void OpenContent()
        {
            //通过名称获取窗体
            WindowControl win = main.FindName(this.ItemName.Name) as WindowControl;
            // A window item goes to ShowByPanel and any other ShowType to ShowByWindow; both
            // receive the window found by name, which is null if none was registered.
            if (ShowType.Equals(TaskListItem.SHOW_TYPE_WINDOW))
            {
                main.ShowByPanel(this.control, this.ItemName.Name, ItemName.Content.ToString(), win);
            }
            else
            {
                main.ShowByWindow(this.control, this.ItemName.Name, ItemName.Content.ToString(), win);
            }
        }

        /// <summary>
        /// 这里执行和item的双击事件一致
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemOpen_Click(object sender, RoutedEventArgs e)
        {
            // The open button and a double-click both end in OpenContent.
            OpenContent();
        }

        /// <summary>
        /// 鼠标离开隐藏关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ImageClose.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 鼠标进入后显示关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The close image shows only while the pointer is over the item.
            ImageClose.Visibility = Visibility.Visible;
        }
    }
}
