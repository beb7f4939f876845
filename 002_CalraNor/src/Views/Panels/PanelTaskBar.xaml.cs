/*
 * Holds the task bar that lists open pages as TaskListItem entries. The ListTask view and the map
 * from control name to item are kept in step by AddItem and RemoveItemByName, and lookups,
 * show-type changes and close requests go through the map. Items can be reordered by dragging
 * within the list, and the border colour shows while a drag is over it.
 */
using CalraNor.Common.Log;
using CalraNor.Views.Common;
using CalraNor.Views.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalraNor.Views.Panels
{
    /// <summary>
    /// PanelTaskBar.xaml 的交互逻辑
    /// </summary>
    public partial class PanelTaskBar : UserControl
    {
        private MainControl main;
        private Dictionary<string, TaskListItem> map = new Dictionary<string, TaskListItem>();
        //最近关闭的任务记录
        private Stack<TaskListItem> hiddenItemList = new Stack<TaskListItem>();

        public PanelTaskBar()
        {
            InitializeComponent();
            main = RenbeviaParams.Instance.AppMainWindow;
        }

        public void AddItem(string controlName, TaskListItem item)
        {
            if (null == item)
            {
                return;
            }
            ListTask.Items.Add(item);

            // Dictionary.Add throws when controlName is already present.
            map.Add(controlName, item);
        }

        public void RemoveItemByName(string itemName)
        {
            if(itemName == null || itemName.Equals(""))
            {
                return;
            }
            // An unknown name causes a KeyNotFoundException on the indexer, which is caught and
            // logged, and nothing is removed.
            try
            {
                ListTask.Items.Remove(map[itemName]);
                map.Remove(itemName);
            }
            catch (Exception e)
            {
                Logger.LogError("[RemoveItemByName]", "catch a exception: " + e.Message);
            }
           
        }

        /// <summary>
        /// 获取任务数量
        /// </summary>
        /// <returns></returns>
        public int GetItemCount()
        {
            // Returns 0 when the list is empty.
            if (null != ListTask.Items && ListTask.Items.Count > 0)
            {
                return ListTask.Items.Count;
            }

            return 0;
        }

        public object GetItemById(int id)
        {
            if (null != ListTask.Items && ListTask.Items.Count > 0)
            {
                return ListTask.Items[id];
            }

            return null;
        }

        public void SetSelectIndex(TaskListItem nextItem)
        {
            ListTask.SelectedItem = nextItem;
        }

        /// <summary>
        /// 关闭所有任务项
        /// </summary>
        public void CloseAllItem()
        {
            // Closing goes over a copy of the keys, so changes made to map while CloseItem runs do
            // not break the loop.
            var array = new List<string>(map.Keys).ToArray();

            for (int i = 0; i < array.Length; i++)
            {
                map[array[i]].CloseItem();
            }
        }

        /// <summary>
        /// 关闭某个任务项
        /// </summary>
        /// <param name="key"></param>
        public void CloseItemByName(string key)
        {
            if(map.ContainsKey(key))
            {
                map[key].CloseItem();
            }
        }

        
        public void SetItemShowType(string itemName, string showType)
        {
            if (!map.ContainsKey(itemName))
            {
                return;
            }

            map[itemName].ShowType = showType;
            // The context menu offers the opposite mode: an item shown as "window" is offered
            // "open in panel", and any other show type is offered "open in new window".
            if (showType.Equals("window"))
            {
                map[itemName].ItemOpen.Header = "在面板打开";
            }
            else
            {
                map[itemName].ItemOpen.Header = "在新窗口打开";
            }
        }

        public Boolean IsItemExit(string controlName)
        {
            if (map.ContainsKey(controlName))
            {
                return true;
            }

            return false;
        }

        private void ListTask_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The drop row comes from the stored drop Y minus the list's top, given in root
                // coordinates because TranslatePoint is passed null, divided by the row height and
                // rounded. For example, 70 / 25 = 2.8 becomes 3, and the item is inserted at
                // zero-based index 2.
                double point = BaseMenuManage.list_item_position_top - ListTask.TranslatePoint(new Point(0, 0), null).Y;
                // The dragged item is taken to be the selected item; if none is selected, the null
                // access throws and the catch below ends the drop.
                TaskListItem item = ListTask.SelectedItem as TaskListItem;
                double itemHeight = item.ActualHeight;
                double mindex = point / itemHeight;
                int index = (int)(mindex + 0.5);

                // Clamps the one-based row to the range from 1 to Items.Count, so Insert(index -
                // 1) always gets a valid position after the item is removed.
                if (index < 1)
                {
                    index = 1;
                }
                if (!(index < ListTask.Items.Count))
                {
                    index = ListTask.Items.Count;
                }
                IDataObject ido = e.Data;
                if (ido.GetDataPresent(typeof(TaskListItem)))
                {
                    ListTask.Items.Remove(item);
                    ListTask.Items.Insert(index - 1, item);
                }
                ListTask.BorderBrush = Brushes.Gray;
            }
            catch(Exception)
            {
                //拖拽过程中的异常不进行处理
            }         
        }

        private void ListTask_DragOver(object sender, DragEventArgs e)
        {
            ListTask.BorderBrush = Brushes.Coral;
            // Rejects anything that is not a TaskListItem, so only task entries can be dropped
            // here.
            if(!e.Data.GetDataPresent(typeof(TaskListItem)))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void ListTask_DragLeave(object sender, DragEventArgs e)
        {
            ListTask.BorderBrush = Brushes.Gray;
        }
    }
}
