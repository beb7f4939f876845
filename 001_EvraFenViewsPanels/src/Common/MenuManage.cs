/*
 * Defines this program's menus on top of BaseMenuManage. Only the system log panel registers a
 * panel type, so its menu item is opened by the base class. The TCP server and client items have
 * no registered type, so their clicks reach DoMenuItemClick. There each click creates a new
 * numbered panel, stores it in WindowManage and opens it through LoadNewPanelControl.
 */
using CalraNor;
using CalraNor.Views.Common;
using CalraNor.Views.Panels.Controls;
using EvraFen.Views.Panels.Network;

namespace EvraFen.Common
{
    /// <summary>
    /// 本程序的菜单：系统日志、TCP服务端和TCP客户端
    /// </summary>
    public class MenuManage : BaseMenuManage
    {
        /// <summary>
        /// 已打开的服务端与客户端面板的序号
        /// </summary>
        private int serverCount = 0;
        private int clientCount = 0;

        public MenuManage(MainControl main) : base(main)
        {
        }

        /// <summary>
        /// 注册日志面板为主页，并创建菜单；菜单名去掉"Menu"即为界面名
        /// </summary>
        public override void Init()
        {
            // The log panel is stored with overwrite on, so calling Init again replaces the stored
            // panel.
            WindowManage.Instance.AddControl(PanelMainLogger.PANEL_NAME, new PanelMainLogger(), true);
            MenuTop.AddTableType(PanelMainLogger.PANEL_NAME, typeof(PanelMainLogger));
            MenuTop.CreateMenuItem("Menu" + PanelMainLogger.PANEL_NAME, "系统日志", null, null, true, true);
            // No type is registered for the server and client panels, so DoAutoMenuItemClick
            // passes their clicks on to DoMenuItemClick.
            MenuTop.CreateMenuItem("Menu" + PanelServer.PanelName, "TCP服务端", null, null, true, false);
            MenuTop.CreateMenuItem("Menu" + PanelClient.PanelName, "TCP客户端", null, null, true, false);
        }

        /// <summary>
        /// 每次点击打开一个新的服务端或客户端面板
        /// </summary>
        public override void DoMenuItemClick(string name, string header)
        {
            if (name.Equals(PanelServer.PanelName))
            {
                // The counters only grow, so numbers are never reused: the first server gets "1",
                // the next "2", even after earlier panels close.
                serverCount++;
                PanelServer server = new PanelServer(serverCount.ToString());
                WindowManage.Instance.AddControl(server.ServerName, server, true);
                // The tab header is the menu text plus the number, e.g. "TCP服务端" and 2 give
                // "TCP服务端2".
                LoadNewPanelControl(server.ServerName, header + serverCount, false);
            }
            else if (name.Equals(PanelClient.PanelName))
            {
                clientCount++;
                PanelClient client = new PanelClient(clientCount.ToString());
                WindowManage.Instance.AddControl(client.ClientName, client, true);
                LoadNewPanelControl(client.ClientName, header + clientCount, false);
            }
        }
    }
}
