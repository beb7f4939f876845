/*
 * Base class for a program's menu handling. The constructor ties the manager to a MainControl's
 * menu bar, Init builds the menus, and clicks go first to DoAutoMenuItemClick. Items with a
 * registered panel type are opened there; all others go to the subclass's DoMenuItemClick.
 * LoadNewPanelControl is the single path that opens a panel: it reuses an open task item, or finds
 * or creates the control, adds a task item and shows it. Task items can be dragged in the task
 * bar, and the drag shares the pointer's vertical position through a static field.
 */
using CalraNor.Common.Log;
using CalraNor.Views.Items;
using CalraNor.Views.Panels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CalraNor.Views.Common
{
    /// <summary>
    /// 菜单管理：程序在Init中创建菜单并注册界面类型，在DoMenuItemClick中处理自己的菜单项。
    /// MainControl的控件只在CalraNor内部可见，程序通过本类使用菜单栏和任务栏。
    /// </summary>
    public abstract class BaseMenuManage
    {
        /// <summary>
        /// 拖动任务项时鼠标相对窗体的纵坐标，PanelTaskBar放下任务项时读取
        /// </summary>
        public static double list_item_position_top = 0;

        /// <summary>
        /// 主控制
        /// </summary>
        protected readonly MainControl main;

        /// <summary>
        /// 绑定主控制，并注册为其菜单栏的菜单管理，须在主控制加载之前创建
        /// </summary>
        protected BaseMenuManage(MainControl main)
        {
            // Stored before registering, so the menu bar finds a manager that is already bound to
            // its control.
            this.main = main;
            main.MenuTop.SetMenuManage(this);
        }

        /// <summary>
        /// 顶部菜单栏
        /// </summary>
        protected PanelMenuTop MenuTop
        {
            get
            {
                return main.MenuTop;
            }
        }

        /// <summary>
        /// 创建菜单并注册界面类型
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// 处理没有注册界面类型的菜单项
        /// </summary>
        public abstract void DoMenuItemClick(string name, string header);

        /// <summary>
        /// 注册了界面类型的菜单项直接打开界面并返回false，否则返回true交给DoMenuItemClick
        /// </summary>
        public bool DoAutoMenuItemClick(string name, string header)
        {
            // For example, the log panel's type is registered, so its click opens the panel and
            // returns false; a server item has no type and returns true.
            if (MenuTop.GetTableType(name) == null)
            {
                return true;
            }
            LoadNewPanelControl(name, header, false);
            return false;
        }

        /// <summary>
        /// 打开界面：任务栏中已有时激活该任务项，否则取WindowManage中的控件或按界面类型创建，
        /// 添加任务项并在面板中显示
        /// </summary>
        public void LoadNewPanelControl(string name, string header, bool onlyPanel)
        {
            try
            {
                // An open panel is not opened twice; its existing task item is activated instead.
                if (main.TaskBar.IsItemExit(name))
                {
                    // Every item with a matching name is clicked, not just the first.
                    for (int i = 0; i < main.TaskBar.GetItemCount(); i++)
                    {
                        TaskListItem exist = main.TaskBar.GetItemById(i) as TaskListItem;
                        if (exist != null && exist.ItemName.Name == name)
                        {
                            exist.DoTaskListItemClick();
                        }
                    }
                    return;
                }
                // Controls stored earlier are reused, such as the server and client panels that
                // MenuManage adds before calling this.
                UserControl control = WindowManage.Instance.GetControlByName(name);
                if (control == null)
                {
                    Type type = MenuTop.GetTableType(name);
                    if (type == null)
                    {
                        Logger.LogWarn("BaseMenuManage.LoadNewPanelControl", "【Menu】： 未注册的界面 : " + name);
                        return;
                    }
                    // The registered type needs a public parameterless constructor; otherwise the
                    // exception is caught and logged below, and nothing opens.
                    control = (UserControl)Activator.CreateInstance(type);
                    // Stored without overwrite, so a control already stored under the name is
                    // kept.
                    WindowManage.Instance.AddControl(name, control, false);
                }
                TaskListItem item = new TaskListItem();
                item.SetItemContent(name, header, control);
                item.ShowType = TaskListItem.SHOW_TYPE_PANEL;
                // Each task item gets the drag handler, so it can be reordered in the task bar.
                item.MouseMove += TaskListItem_MouseMove;
                main.TaskBar.AddItem(name, item);
                main.LoadNewPanelControlByPanel(control, name, header, onlyPanel);
            }
            catch (Exception ex)
            {
                Logger.LogError("BaseMenuManage.LoadNewPanelControl", "【Menu】： Catch an exception : " + ex.Message);
            }
        }

        /// <summary>
        /// 按住左键移动任务项时选中并拖动它：拖动经过任务栏时记录鼠标相对窗体的纵坐标，
        /// 并让任务项的影子跟随鼠标，由PanelTaskBar在放下时移动选中项
        /// </summary>
        private void TaskListItem_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a move with the left button held starts a drag.
            TaskListItem item = sender as TaskListItem;
            if (item == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // The dragged item is selected first, so the task bar knows which item to move when it
            // is dropped.
            main.TaskBar.SetSelectIndex(item);
            ListView list = main.TaskBar.ListTask;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(list);
            MoveListItemTool tool = new MoveListItemTool(list, item, 0.5);
            // Kept in a variable so that the same delegate can be detached when the drag ends.
            DragEventHandler follow = (s, args) =>
            {
                // The vertical position is measured against the main window; the horizontal and
                // vertical offsets for the drag image are measured against the list.
                list_item_position_top = args.GetPosition(main.mainWindow).Y;
                Point point = args.GetPosition(list);
                tool.LeftOffset = point.X;
                tool.TopOffset = point.Y;
            };
            // With no adorner layer, no drag image is shown, but the drag still works.
            layer?.Add(tool);
            list.PreviewDragOver += follow;
            try
            {
                // DoDragDrop returns only when the drag ends, so the clean-up below runs after the
                // drop or cancel, even if the drag throws.
                DragDrop.DoDragDrop(item, item, DragDropEffects.Move);
            }
            finally
            {
                list.PreviewDragOver -= follow;
                layer?.Remove(tool);
            }
        }
    }
}
