/*
 * Runs one TCP server behind a panel. The first press of the link button builds a
 * JsonContentServer from the port and header-size inputs and wires its receive, connect and
 * disconnect events; later presses start it or shut it down. The panel does not track state from
 * those presses. Instead, a shared tick event polls IsConnected and, only when that differs from
 * currentStatus, flips the button text, the next action and whether the inputs can be edited.
 * Network callbacks reach the UI through UpdateOtherTask, which re-invokes itself on the
 * dispatcher, and each connect or disconnect rebuilds the client list shown in the grid.
 */
using CalraNor.Bussiness;
using CalraNor.Common.Eargs;
using CalraNor.Common.Net;
using CalraNor.Common.Types;
using CalraNor.Common.Utils;
using CalraNor.Services.NetServer;
using CalraNor.Services.NetServer.Eargs;
using CalraNor.Services.NetServer.Tools;
using CalraNor.Views.Common;
using CalraNor.Views.Common.Beans;
using CalraNor.Views.Items;
using CalraNor.Views.Panels.Tools;
using EvraFen.Views.Panels.Network.Items;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvraFen.Views.Panels.Network
{
    /// <summary>
    /// PanelServer.xaml 的交互逻辑
    /// </summary>
    public partial class PanelServer : UserControl
    {
        public const string PanelName = nameof(PanelServer);
        /// <summary>
        /// Panel name plus the constructor argument; it is the key under which the panel
        /// unregisters itself on unload.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Set while a link-button press is handled and cleared on every exit path; a press seen
        /// while it is set only shows a prompt.
        /// </summary>
        private bool uLock = false;
        /// <summary>
        /// Chooses what a press does once the server exists: true starts it, false shuts it down.
        /// Only the tick handler changes it.
        /// </summary>
        private bool tryConnection = true;
        /// <summary>
        /// Built on the first press, and dropped whenever the server is stopped and the port or
        /// header size changes, so the next press rebuilds it with the new inputs.
        /// </summary>
        private JsonContentServer server;
        /// <summary>
        /// Last connection state the tick handler acted on; comparing it with IsConnected makes
        /// each change handled once.
        /// </summary>
        private bool currentStatus = false;
        /// <summary>
        /// Bound to the client grid on the first refresh and refilled from the server's channels on
        /// each connect or disconnect.
        /// </summary>
        private readonly ObservableCollection<NetChannel> clients = new ObservableCollection<NetChannel>();
        /// <summary>
        /// Holds UpdateOtherTask as a delegate so it can be passed to Dispatcher.Invoke.
        /// </summary>
        private readonly DelUpdateOtherTask task;

        public PanelServer(string serverName)
        {
            InitializeComponent();
            ServerName = PanelName + serverName;
            InitCombox();
            task = UpdateOtherTask;
            RecvItem.SetLogFileName("server_" + serverName);
            SendItem.SetRecvItem(RecvItem);
            // Subscribed here as well as in Loaded; Loaded removes before adding, so the handler
            // stays attached once.
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += OnServerTimeTickEvent;
        }

        private void InitCombox()
        {
            // Combo keys are the header lengths parsed later in BtnLink_Click: 0, 2 or 4.
            Dictionary<string, ComboxItemBean> dicDatas = new Dictionary<string, ComboxItemBean>
            {
                { "0", new ComboxItemBean("0", "无长度位") },
                { "2", new ComboxItemBean("2", "2长度位") },
                { "4", new ComboxItemBean("4", "4长度位") },
            };
            PcbHeaderSize.InitComBoBox(dicDatas);
            PcbHeaderSize.RegisterSelectedHandler(PcbHeaderSize_SelectionChanged);
        }

        private void PcbHeaderSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A server that exists but is not running is discarded, so the next press rebuilds it
            // with the new header size; a running server keeps its size.
            if (!currentStatus && server != null)
            {
                server = null;
            }
            String value  = PcbHeaderSize.GetValue();
            // A size of 0 turns off header-size handling in both the receive and send panes; 2 and
            // 4 turn it on.
            if (value.Equals("0"))
            {
                RecvItem.EnableHeaderSize(false);
                SendItem.EnableHeaderSize(false);
            }
            else
            {
                RecvItem.EnableHeaderSize(true);
                SendItem.EnableHeaderSize(true);
            }

        }

        public void UpdateOtherTask(UIElement ui, string key, bool value)
        {
            if (key == null)
            {
                return;
            }

            // Off the UI thread, the call repeats itself through Dispatcher.Invoke, which waits
            // for the UI thread to run it, so the branches below always run on the UI thread.
            if (!CheckAccess())
            {
                Dispatcher.Invoke(task, ui, key, value);
            }
            else
            {
                if (key.Equals("Enabled"))
                {
                    PortInfo.IsEnabled = value;
                    PcbHeaderSize.IsEnabled = value;
                }else if (key.Equals("RefreshLinkList"))
                {
                    // The grid is bound lazily, on the first refresh.
                    if(DataGridLinkList.ItemsSource == null)
                    {
                        DataGridLinkList.ItemsSource = clients;
                    }
                    if(server == null)
                    {
                        return;
                    }
                    // The displayed collection is cleared and refilled from the server's current
                    // channels, so each connect or disconnect shows the whole list rather than a
                    // single change.
                    ICollection<NetChannel> client = server.GetClients().Values;
                    clients.Clear();
                    foreach(var item in client)
                    {
                        clients.Add(item);
                    }
                }
            }
        }

        private void BtnLink_Click(object sender, RoutedEventArgs e)
        {
            if (uLock)
            {
                DialogTools.ShowPromptDialog("操作正在进行， 请稍后！");
            }
            else
            {
                uLock = true;
                // The first press only builds and wires the server; starting it takes a further
                // press, handled by the else branch.
                if (server == null)
                {
                    string portStr = PortInfo.Text;
                    if (portStr.IsNull())
                    {
                        uLock = false;
                        DialogTools.ShowPromptDialog("端口不能为空");
                        return;
                    }
                    if (!portStr.IsNumber())
                    {
                        uLock = false;
                        DialogTools.ShowPromptDialog("端口必须为数字");
                        return;
                    }
                    // Two to five digits, and no more than the TCP port limit of 65535.
                    if(portStr.Length < 2 || portStr.Length > 5 || int.Parse(portStr) > 65535)
                    {
                        uLock = false;
                        DialogTools.ShowPromptDialog("端口范围为10-65535");
                        return;
                    }
                    string sizeValue = PcbHeaderSize.GetValue();
                    int size;
                    // An empty or non-numeric combo value falls back to 0, meaning no length
                    // header.
                    if (sizeValue.IsNull())
                    {
                        size = 0;
                    }else if(!sizeValue.IsNumber())
                    {
                        size = 0;
                    }else
                    {
                        size = int.Parse(sizeValue);
                    }
                    server = new JsonContentServer(int.Parse(portStr), size);
                    server.AddRecvEvent(JsonMessageHandler);
                    server.AddActiveEvent(ChannelActiveHandler);
                    server.AddInActionEvent(ChannelInActiveHandler);
                    SendItem.SetChannels(server.GetClients());
                    uLock = false;
                }
                else
                {
                    // Neither call changes the panel state directly. The tick handler updates the
                    // button, tryConnection and the inputs once IsConnected changes.
                    if (tryConnection)
                    {
                        server.Create();
                    }
                    else
                    {
                        server.ShutDown();
                    }
                    uLock = false;
                }
            }
        }

        private void ChannelActiveHandler(object sender, EargsChannelActive e)
        {
            UpdateOtherTask(DataGridLinkList, "RefreshLinkList", true);
        }

        private void ChannelInActiveHandler(object sender, EargsChannelInActive e)
        {
            UpdateOtherTask(DataGridLinkList, "RefreshLinkList", true);
        }

        private void JsonMessageHandler(object sender, EargsChannelRecv e)
        {
            bool needWrite = false;
            // The receive pane decides any automatic reply from the content; an empty result means
            // no reply.
            string respond = RecvItem.DoAutoCallback(e.Content);
            if (!respond.IsNull())
            {
                // A reply is sent only when the event comes from a NetServerManager.
                if (sender is NetServerManager)
                {
                    // The send pane's hex setting chooses the encoding: the reply text becomes
                    // bytes parsed as hex, or UTF-8 otherwise. The bytes are wrapped in a DotNetty
                    // buffer and written on the channel the message came from, without waiting for
                    // the write to finish.
                    byte[] byteSend = SendItem.GetIsHex() ? Util.StringToByteArray(respond) : Encoding.UTF8.GetBytes(respond);
                    var output = DotNetty.Buffers.Unpooled.WrappedBuffer(byteSend);
                    e.ConnectionChannel.WriteAndFlushAsync(output);
                    needWrite = true;
                }
            }
            // The incoming message goes to the receive pane in every case, before any reply entry
            // is logged.
            RecvItem.DoJsonMessageHandler(e.Content, e.ConnectionChannel);
            if (needWrite)
            {
                try
                {
                    Thread.Sleep(5);
                }
                catch (Exception)
                {
                }
                // The reply entry is stamped with local time to the millisecond, for example
                // "A-[09:15:02 047] --> pong", and shown in orange red.
                string recvMsg = "A-[" + DateTime.Now.ToString("HH:mm:ss fff") + "] --> " + respond;
                RecvItem.WriteMessage(recvMsg, Brushes.OrangeRed);
            }
            
        }

        private void OnServerTimeTickEvent(object sender, EargsTimeTick e)
        {
            if (server == null)
            {
                return;
            }
            // Edge-triggered: each branch returns at once unless the connection state differs from
            // currentStatus, so the button and inputs change once per start or stop.
            if (server.IsConnected())
            {
                if (currentStatus)
                {
                    return;
                }
                // Once running, the button shows the stop label, the next press shuts the server
                // down, and the port and header size are locked.
                ThreadUtil.Instance.DoOtherThreadTask(this, BtnLink, TypeOpera.KEY_SET_VALUE, "停止");
                tryConnection = false;
                RecvItem.WriteMessage("已启动服务");
                currentStatus = true;
                UpdateOtherTask(this, "Enabled", false);
            }
            else
            {
                
                if (!currentStatus)
                {
                    return;
                }
                // After a stop, the button shows the start label again, the next press calls
                // Create, and the inputs become editable.
                ThreadUtil.Instance.DoOtherThreadTask(this, BtnLink, TypeOpera.KEY_SET_VALUE, "启动");
                tryConnection = true;

                RecvItem.WriteMessage("已停止服务", Brushes.Red);
                currentStatus = false;
                UpdateOtherTask(this, "Enabled", true);
            }
        }

        private void PortInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the port discards a stopped server so the next press rebuilds it on the new
            // port; a running server is left alone.
            if (!currentStatus && server != null)
            {
                server = null;
            }
        }

        private void DataGridLinkList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (DataGridLinkList.SelectedItem == null)
                {
                    return;
                }
                if (!(DataGridLinkList.SelectedItem is JsonServerClient client))
                {
                    return;
                }
                // A selection change on a JsonServerClient row flips its IsSelected flag, and
                // Refresh redraws the grid to show it; rows of any other type are ignored.
                client.IsSelected = !client.IsSelected;
                DataGridLinkList.Items.Refresh();
            }
            catch (Exception ex)
            {
                DialogTools.ShowPromptDialog(ex.Message);
            }
        }

        private void DataGridLinkList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (DataGridLinkList.SelectedItem == null)
                {
                    return;
                }
                if (!(DataGridLinkList.SelectedItem is JsonServerClient client))
                {
                    return;
                }
                // Same toggle as the selection handler, run on left button down.
                client.IsSelected = !client.IsSelected;
                DataGridLinkList.Items.Refresh();
            }
            catch (Exception ex)
            {
                DialogTools.ShowPromptDialog(ex.Message);
            }
        }
        /// <summary>
        /// Moving the panel between the main area and a window unloads and loads it again, so the
        /// tick subscription that Unloaded drops is taken up again here, once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ServerTimeTickManager.Instance.OnServerTimeTickEvent -= OnServerTimeTickEvent;
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += OnServerTimeTickEvent;
        }

        /// <summary>
        /// Stops the server when the panel leaves the view, so the port is released, drops the
        /// tick subscription and unregisters the panel by name.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ServerTimeTickManager.Instance.OnServerTimeTickEvent -= OnServerTimeTickEvent;
            if (server != null)
            {
                server.ShutDown();
                server = null;
            }
            WindowManage.Instance.RemoveControl(ServerName);
        }

        /// <summary>
        /// Matches UpdateOtherTask so Dispatcher.Invoke can call it with the same three arguments.
        /// </summary>
        private delegate void DelUpdateOtherTask(UIElement ui, string key, bool value);
    }
}
