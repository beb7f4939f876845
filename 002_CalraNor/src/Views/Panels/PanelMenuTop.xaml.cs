/*
 * Builds and drives the main window's top menu bar: a BaseMenuManage passed in through
 * SetMenuManage fills the menu by calling CreateMenuItem and CreateSeparator, and
 * UserControl_Loaded then picks up the main window and runs InitMenu, which initialises that
 * manager and opens the home page. Clicking an item sends its Name, with "Menu" removed, and its
 * header to the manager, which opens the matching page. SetMenuManage has to run before Loaded, or
 * InitMenu returns early and neither the menu nor the home page is set up. The tables registry
 * maps page names to types; the first type registered for a name is the one kept.
 */
using CalraNor.Common.Log;
using CalraNor.Common.Utils;
using CalraNor.Views.Common;
using CalraNor.Views.Common.Beans;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalraNor.Views.Panels
{
    /// <summary>
    /// 主界面顶部菜单栏面板
    /// </summary>
    public partial class PanelMenuTop : UserControl
    {
        /// <summary>
        /// 主窗口
        /// </summary>
        public MainControl main;
        /// <summary>
        /// 菜单管理接口
        /// </summary>
        public BaseMenuManage menuManager;

        /// <summary>
        /// 界面列表： pageName, pageType
        /// </summary>
        private Dictionary<string, Type> tables;

        /// <summary>
        /// Delegate with the same signature as DoOtherThreadTask, so that method can be queued on
        /// the dispatcher when it is called from another thread.
        /// </summary>
        private delegate void DelDoOtherThreadTask(UIElement element, string key, object value);
        private DelDoOtherThreadTask delDoOtherThreadTask;

        /// <summary>
        /// 初始化
        /// </summary>
        public PanelMenuTop()
        {
            InitializeComponent();
            tables = new Dictionary<string, Type>();

            // Kept in a field so each cross-thread call reuses one delegate instance.
            delDoOtherThreadTask = DoOtherThreadTask;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // InitMenu reads main to open the home page, so main is assigned here, before InitMenu
            // runs.
            main = RenbeviaParams.Instance.AppMainWindow;
            
            InitMenu();
        }

        /// <summary>
        /// 处理其他线程中对控件的操作
        /// </summary>
        /// <param name="element">需要更新的</param>
        /// <param name="key">要操作的行为</param>
        /// <param name="value">值</param>
        public void DoOtherThreadTask(UIElement element, string key, object value)
        {
            // A caller on a thread other than the UI thread is sent back through
            // Dispatcher.Invoke, which runs this same method on the UI thread and blocks the
            // caller until it finishes.
            if (!CheckAccess())
            {
                Dispatcher.Invoke(delDoOtherThreadTask, element, key, value);
            }
            else
            {
                switch (key)
                {
                    case "CreateTmpMenuItem":
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 获取界面
        /// </summary>
        public Type GetTableType(string key)
        {
            // Returns null rather than throwing when no type has been registered under the key.
            if (!tables.ContainsKey(key))
            {
                return null;
            }

            return tables[key];
        }

        public void AddTableType(string key, Type type)
        {
            // A duplicate key is ignored, so the first registration wins and Dictionary.Add never
            // sees an existing key.
            if (tables.ContainsKey(key))
            {
                return;
            }
            tables.Add(key, type);
        }

        public void SetMenuManage(BaseMenuManage menu)
        {
            menuManager = menu;
        }

        public void InitMenu()
        {
            // With no manager set, the menu stays empty and the home page is not loaded.
            if (menuManager == null)
            {
                return;
            }
            menuManager.Init();

            // If no control is registered under the configured home page name, nothing is opened.
            UserControl control = WindowManage.Instance.GetControlByName(RenbeviaParams.Instance.HomePage);
            if (null == control)
                return;
            main.LoadNewPanelControlByPanel(control,RenbeviaParams.Instance.HomePage, "主页", true);
        }

        /// <summary>
        /// 创建菜单间隔符
        /// </summary>
        /// <param name="parent">父节点，为null时不创建</param>
        public void CreateSeparator(MenuItem parent)
        {
            if (null != parent)
            {
                //创建菜单间隔符

                parent.Items.Add(new Separator());
            }
        }

        /// <summary>
        /// 创建临时菜单
        /// </summary>
        /// <param name="name">菜单名字</param>
        /// <param name="hearder">标题</param>
        public MenuItem CreateTmpItem(string name, string hearder)
        {
            MenuItem item = new MenuItem();
            item.Name = name;
            item.Header = hearder;
            return item;
        }

        /// <summary>
        /// 创建菜单节点
        /// </summary>
        /// <param name="name">节点名称</param>
        /// <param name="parent">父节点，如果为null，挂在根节点下</param>
        public MenuItem CreateMenuItem(string name, string header, string iconPath, MenuItem parent, bool isClick,bool isAutoCreateClick)
        {
            //创建菜单节点
            MenuItem item = new MenuItem
            {
                Name = name,
                Header = header,
                Foreground = StyleManage.Instance.GetFontColor(),
                Background = StyleManage.Instance.GetBackgroundImage()
            };
            // An icon path that can't be loaded is logged, and the item is still created and
            // added, just without an icon.
            if (!Util.IsNull(iconPath))
            {
                try
                {
                    item.Icon = new Image
                    {
                        Source = new BitmapImage(new Uri(iconPath, UriKind.RelativeOrAbsolute)),
                        Stretch = System.Windows.Media.Stretch.Uniform,
                    };
                }
                catch (Exception e)
                {
                    Logger.LogError("CreateMenuItem", "Error for init icon " + e.Message);
                }
                
            }

            // Top-level items go straight into MenuRoot with side margins; child items get a fixed
            // height of 25 and go under their parent.
            if (null == parent)
            {
                item.Margin = new Thickness(8, 0, 8, 2); 
                MenuRoot.Items.Add(item);
            }
            else
            {
                item.Height = 25;
                parent.Items.Add(item);
            }

            // When isClick is false, no handler is attached, which suits items that only open a
            // submenu; isAutoCreateClick decides between opening the page directly and going
            // through the manager's click logic.
            if (isClick)
            {
                if (isAutoCreateClick)
                {
                    item.Click += AutoItem_Click;
                }
                else
                {
                    item.Click += MenuItem_Click;
                }
            }

            return item;
        }

        private void AutoItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the TextBlock's Name and Text in the same way the MenuItem handlers use
                // Name and Header; any failure, such as a sender that is not a TextBlock, is
                // caught and logged.
                TextBlock textblock = sender as TextBlock;
                string name = textblock.Name;
                string header = textblock.Text.ToString();

                CreateAutoItemClick(name, header);
            }
            catch (Exception ex)
            {
                Logger.LogError("AutoItem_Click", "Catch Exception:" + ex.Message);
            }
        }

        private void MenuItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock textblock = sender as TextBlock;
                string name = textblock.Name;
                string header = textblock.Text.ToString();


                CreateMenuItemClick(name, header);
            }
            catch (Exception ex)
            {
                Logger.LogError("AutoItem_Click", "Catch Exception:" + ex.Message);
            }
        }

        private void AutoItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The item's Name identifies the page and its Header becomes the page title.
                MenuItem item = sender as MenuItem;
                string name = item.Name;
                string header = item.Header.ToString();

                CreateAutoItemClick(name, header);
            }
            catch (Exception ex)
            {
                Logger.LogError("AutoItem_Click", "Catch Exception:" + ex.Message);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                string name = item.Name;
                string header = item.Header.ToString();


                CreateMenuItemClick(name, header);
            }
            catch (Exception ex)
            {
                Logger.LogError("AutoItem_Click", "Catch Exception:" + ex.Message);
            }
        }


        /// <summary>
        /// 菜单点击后，生成页面
        /// </summary>
        /// <param name="name"></param>
        /// <param name="header"></param>
        private void CreateAutoItemClick(string name, string header)
        {
            try
            {
                // Replace removes every "Menu" in the name, so for example "MenuUserList" becomes
                // "UserList", which is the key passed to the manager.
                name = name.Replace("Menu", "");

                menuManager.LoadNewPanelControl(name, header, false);
            }
            catch (Exception e)
            {
                Logger.LogError("DoAutoItemClick", "Catch Exception:" + e.Message);
            }
        }

        private void CreateMenuItemClick(string name, string header)
        {
            // DoMenuItemClick is called only when DoAutoMenuItemClick, which always runs first,
            // returns true.
            string new_name = name.Replace("Menu", "");
            //先判断是否为自动生成菜单项
            bool bAutoMenuItem = menuManager.DoAutoMenuItemClick(new_name, header);

            if (null != menuManager && bAutoMenuItem)
            {
                menuManager.DoMenuItemClick(new_name, header);
            }
        }

        public void ClearItems()
        {
            // The page-type registry is cleared together with the menu, so the next menu build
            // starts from an empty registry.
            MenuRoot.Items.Clear();
            tables.Clear();
        }


    }
}
