/*
 * A WPF panel that opens a socket client to a typed IP and port through a JsonSocketFactory,
 * always under the key "Client", shows incoming data in RecvItem and sends through SendItem. A
 * null currentClient means no channel exists yet. The first BtnLink click validates the inputs and
 * creates the channel, and later clicks either connect it or shut it down, depending on
 * tryConnection. No click reads the connection state directly: each server time tick compares
 * IsConnected with currentStatus and, only on a change, flips the button label, tryConnection and
 * the enabled state of the settings inputs. Editing the IP, port or header size while disconnected
 * discards the channel, so the next click rebuilds it with the new settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalraNor.Bussiness;
using CalraNor.Common.Eargs;
using CalraNor.Common.Net;
using CalraNor.Common.Types;
using CalraNor.Common.Utils;
using CalraNor.Services.NetClient;
using CalraNor.Services.NetClient.Eargs;
using CalraNor.Services.NetClient.Tools;
using CalraNor.Views.Common;
using CalraNor.Views.Common.Beans;
using CalraNor.Views.Items;
using CalraNor.Views.Panels.Tools;
using EvraFen.Views.Panels.Network.Items;
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace EvraFen.Views.Panels.Network
{
    /// <summary>
    /// PanelClient.xaml 的交互逻辑
    /// </summary>
    public partial class PanelClient
    {
        //类名称
        public const string PanelName = "PanelClient";
        //当前连接的client信息
        private NetChannel currentClient;
        //是否保持连接
        private bool connAlways;
        /// <summary>
        /// Guards BtnLink_Click against re-entry; it is set at the start and cleared on every exit
        /// path.
        /// </summary>
        private bool uLock;
        //控件名称唯一名称
        public String ClientName { get; set; }

        /// <summary>
        /// Last connection state seen by the tick handler; settings edits only discard the channel
        /// while this is false.
        /// </summary>
        private bool currentStatus;

        //线程刷新委托
        private readonly DelUpdateOtherTask task;

        /// <summary>
        /// Same signature as UpdateOtherTask, so Dispatcher.Invoke can run it again on the UI
        /// thread.
        /// </summary>
        private delegate void DelUpdateOtherTask(UIElement ui, string key, bool value);

        /// <summary>
        /// Holds the channel under the key "Client" together with its message handlers; every
        /// create and remove here uses that one key.
        /// </summary>
        private readonly JsonSocketFactory factory;

        public PanelClient(string clientName)
        {
            InitializeComponent();
            // For example, clientName "1" gives "PanelClient1", the key that Unloaded passes to
            // WindowManage.RemoveControl.
            ClientName = PanelName + clientName;
            InitCombox();
            // Must be set before any off-thread call to UpdateOtherTask, which hands this delegate
            // to Dispatcher.Invoke.
            task = UpdateOtherTask;
            factory = new JsonSocketFactory();
            // For example, clientName "1" gives the log name "client_1".
            RecvItem.SetLogFileName("client_" + clientName);

            SendItem.SetRecvItem(RecvItem);

            // The first subscription; UserControl_Loaded removes it before adding it again, so the
            // two never stack.
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += Instance_OnServerTimeTickEvent;

        }

        /// <summary>
        /// Each key is the value that BtnLink_Click later parses into headerSize; "0" means no
        /// length field.
        /// </summary>
        private void InitCombox()
        {
            var list = new System.Collections.Generic.Dictionary<string, ComboxItemBean>();
            list.Add("0", new ComboxItemBean("0", "无长度位"));
            list.Add("2", new ComboxItemBean("2", "2长度位"));
            list.Add("4", new ComboxItemBean("4", "4长度位"));

            PcbHeaderSize.InitComBoBox(list);

            PcbHeaderSize.RegisterSelectedHandler(PcbHeaderSize_SelectionChanged);
        }

        /// <summary>
        /// While disconnected, drops the existing channel so the next click creates one with the
        /// new header size, then turns the header-size option in both the receive and send areas
        /// off for "0" and on otherwise.
        /// </summary>
        private void PcbHeaderSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!currentStatus && currentClient != null)
            {
                this.factory.RemoveClient("Client");
                this.factory.ClearHandler("Client");

                currentClient = null;
            }

            var flag = PcbHeaderSize.GetValue();

            if (flag.Equals("0"))
            {
                RecvItem.EnableHeaderSize(false);
                SendItem.EnableHeaderSize(false);
            }
            else {
                RecvItem.EnableHeaderSize(true);
                SendItem.EnableHeaderSize(true);
            }
        }

        /// <summary>
        /// Re-invokes itself on the UI thread when called from another thread. Only the key
        /// "Enabled" has an effect: it sets the IP, port, header-size and keep-connected inputs
        /// together, and a null key returns at once.
        /// </summary>
        public void UpdateOtherTask(UIElement ui, string key, bool value)
        {
            if (key == null) return;
            if (!CheckAccess())
            {
                Dispatcher.Invoke(task, ui, key, value);
            }
            else
            {
                if ("Enabled".Equals(key)) {
                    this.IpInfo.IsEnabled = value;
                    this.PortInfo.IsEnabled = value;
                    this.PcbHeaderSize.IsEnabled = value;
                    this.CbIsConnAlways.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// 发送和接收的JSON部分数据处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void JsonMessageHandler(Object sender,EargsChannelRecv e)
        {
            // Becomes true only when an auto reply was committed through a NetClientManager
            // sender.
            bool finishSign = false;
            //先进行自动化处理
            var response = RecvItem.DoAutoCallback(e.Content);
            if (!Util.IsNull(response)) {
                NetClientManager manager = sender as NetClientManager;
                if (manager != null) {
                    // In hex send mode the reply text is converted to bytes before it is
                    // committed; otherwise it is sent as a string.
                    bool isHex = SendItem.GetIsHex();
                    if (isHex)
                    {
                        manager.CommitResponse(Util.StringToByteArray(response), false);
                    }
                    else
                    {
                        manager.CommitResponse(response, false);
                    }
                    finishSign = true;
                }
            }
            //接收JSON处理
            RecvItem.DoJsonMessageHandler(e.Content,e.ClientChannel);
            if (finishSign) {
                try
                {
                    //不加这个自动回复，服务器有可能无法收到数据？
                    Thread.Sleep(5);
                }
                catch (Exception) { 
                }

                // Produces a log line such as "A-[14:03:07 512] --> reply".
                var info = "A-[" + DateTime.Now.ToString("HH:mm:ss fff") + "] --> " + response;
                RecvItem.WriteMessage(info, Brushes.OrangeRed);
            }
        }


        /// <summary>
        /// 点击是否保持连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbIsConnAlways_Click(object sender, RoutedEventArgs e)
        {
            // Pushed to an existing channel only while disconnected; otherwise it takes effect
            // when a channel is created or when the next connect click calls SetAutoConnect.
            connAlways = CbIsConnAlways.IsChecked == true ? true : false;
            if (!currentStatus && currentClient != null)
            {
                currentClient.SetAutoConnect(connAlways);
            }
        }

        /// <summary>
        /// Editing the IP while disconnected discards the channel and stops auto-connect, so the
        /// next click creates a channel with the new address.
        /// </summary>
        private void IpInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (currentStatus || currentClient == null) return;
            this.factory.RemoveClient("Client");
            this.factory.ClearHandler("Client");
            currentClient.SetAutoConnect(false);
            currentClient = null;
        }
        /// <summary>
        /// Same discard as for the IP, so a new port takes effect on the next click.
        /// </summary>
        private void PortInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (currentStatus || currentClient == null) return;
            this.factory.RemoveClient("Client");
            this.factory.ClearHandler("Client");
            currentClient.SetAutoConnect(false);
            currentClient = null;
        }

        /// <summary>
        /// Decides what a click on an existing channel does: true connects and false shuts down.
        /// The tick handler flips it.
        /// </summary>
        private bool tryConnection = true;
        /// <summary>
        /// Acts only when IsConnected differs from currentStatus. On connect the button reads "断开",
        /// the settings lock and tryConnection becomes false; on disconnect the button reads "连接",
        /// the settings unlock and tryConnection becomes true.
        /// </summary>
        private void Instance_OnServerTimeTickEvent(object sender, EargsTimeTick e)
        {
            if (currentClient == null) return;

            if (currentClient.IsConnected())
            {
                if (currentStatus) { 
                    return;
                }
                ThreadUtil.Instance.DoOtherThreadTask(this, BtnLink, TypeOpera.KEY_SET_VALUE, "断开");
                tryConnection = false;

                RecvItem.WriteMessage("已连接到服务器");
                currentStatus = true;
                UpdateOtherTask(this, "Enabled", false);
            }
            else
            {
                if (!currentStatus) {
                    return;
                }
                ThreadUtil.Instance.DoOtherThreadTask(this, BtnLink, TypeOpera.KEY_SET_VALUE, "连接");
                tryConnection = true;
                RecvItem.WriteMessage("已断开连接", Brushes.Red);
                currentStatus = false;
                UpdateOtherTask(this, "Enabled", true);
            }
        }

        //点击连接
        private void BtnLink_Click(object sender, RoutedEventArgs e)
        {
            // A second click while one is still being handled only shows a prompt.
            if (uLock)
            {
                DialogTools.ShowPromptDialog("操作正在进行， 请稍后！");
                return;
            }
            uLock = true;
            // This branch only builds the channel; connecting or shutting it down happens on later
            // clicks in the else branch.
            if (currentClient == null)
            {
                var ip = IpInfo.Text;
                var port = PortInfo.Text;
                if (Util.IsNull(ip) || Util.IsNull(port))
                {
                    uLock = false;
                    DialogTools.ShowPromptDialog("IP地址和端口不能为空");
                 
                }
                else
                {//验证是否符合ip

                    Regex rx = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");

                    if (!rx.IsMatch(ip.Trim()))
                    {
                        uLock = false;
                        DialogTools.ShowPromptDialog("请输入有效的IP地址");
                      
                        return;
                    }

                    if (!Util.IsNumber(port))
                    {
                        uLock = false;
                        DialogTools.ShowPromptDialog("端口必须为数字");
                        return;
                    }

                    // Two to five digits, and no more than the TCP limit: "80" and "65535" pass,
                    // "8" and "65536" fail.
                    if (port.Length < 2 || port.Length > 5 || int.Parse(port) > 65535)
                    {
                        uLock = false;
                        DialogTools.ShowPromptDialog("端口范围为10-65535");
                        return;
                    }

                    // A null or non-numeric value falls back to 0; for example, "4" gives a
                    // headerSize of 4.
                    var header = PcbHeaderSize.GetValue();

                    var headerSize=0;
                    if(Util.IsNull(header))
                    {
                        headerSize = 0;
                    }else if(!Util.IsNumber(header))
                    {
                        headerSize = 0;
                    }else
                    {
                        headerSize = int.Parse(header);
                    }

                    // The handler is added to the factory and SendItem receives the factory's
                    // client list, so received data reaches JsonMessageHandler and the send area
                    // can target the new channel.
                    currentClient = this.factory.CreateClient("Client", ip, int.Parse(port), connAlways,headerSize);
                    this.factory.AddHandler(JsonMessageHandler);
                    SendItem.SetChannels(this.factory.GetClients());
                    
                    uLock = false;
                }
            }else
            {
                //显示并且连接
                if (tryConnection)
                {//尝试连接
                    // Reapplies the current keep-connected choice before connecting, because the
                    // checkbox may have changed while connected.
                    currentClient.SetAutoConnect(connAlways);
                    currentClient.Create();
                    
                }else
                {//取消连接
                    currentClient.SetAutoConnect(false);
                    currentClient.ShutDown();
                }
                uLock = false;
            }
        }
        /// <summary>
        /// Moving the panel between the main area and a window unloads and loads it again, so the
        /// tick subscription that Unloaded drops is taken up again here, once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing first leaves exactly one subscription, because the constructor has already
            // subscribed before the first Loaded.
            ServerTimeTickManager.Instance.OnServerTimeTickEvent -= Instance_OnServerTimeTickEvent;
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += Instance_OnServerTimeTickEvent;
        }

        /// <summary>
        /// Drops the "Client" entry and its handlers and the tick subscription, then removes this
        /// panel from WindowManage by ClientName.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ServerTimeTickManager.Instance.OnServerTimeTickEvent -= Instance_OnServerTimeTickEvent;
            this.factory.RemoveClient("Client");
            this.factory.ClearHandler("Client");

            // The null check covers unloading before any channel was created.
            currentClient?.SetAutoConnect(false);
            currentClient = null;
            
            WindowManage.Instance.RemoveControl(ClientName);
        }
    }
}
