using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalraNor.Common.Net;
using CalraNor.Common.Utils;
using CalraNor.Views.Items;

namespace EvraFen.Views.Panels.Network.Items
{
    /// <summary>
    /// 发送面板：把输入的文本（或十六进制）发送到所有选中且已连接的通道，并回显到接收面板
    /// </summary>
    public partial class ItemSend : UserControl
    {
        /// <summary>
        /// Read by the network threads for auto replies, so it is kept apart from the checkbox.
        /// </summary>
        private bool isHexSend;

        private ItemRecv recvItem;

        /// <summary>
        /// The live channel table; network threads change it, so sending goes over a copy.
        /// </summary>
        private Dictionary<string, NetChannel> channels;

        public ItemSend()
        {
            InitializeComponent();
        }

        public void SetRecvItem(ItemRecv item)
        {
            this.recvItem = item;
        }

        public void SetChannels(Dictionary<string, NetChannel> channels)
        {
            this.channels = channels;
        }

        public bool GetIsHex()
        {
            return isHexSend;
        }

        /// <summary>
        /// Framing on unchecks and locks adding the length by hand, so it is not sent twice;
        /// framing off only unlocks the checkbox.
        /// </summary>
        public void EnableHeaderSize(bool enable)
        {
            CbIsAddFourLength.IsChecked = false;
            CbIsAddFourLength.IsEnabled = !enable;
        }

        private void CbIsHexSend_Click(object sender, RoutedEventArgs e)
        {
            isHexSend = CbIsHexSend.IsChecked == true;
        }

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            string text = TbSendMessage.Text;
            if (text.IsNull())
            {
                DialogTools.ShowPromptDialog("发送内容不能为空");
                return;
            }
            byte[] content;
            try
            {
                content = isHexSend ? Util.StringToByteArray(text) : Encoding.UTF8.GetBytes(text);
            }
            catch (Exception)
            {
                DialogTools.ShowPromptDialog("十六进制格式错误");
                return;
            }
            List<NetChannel> targets = channels == null ? new List<NetChannel>()
                : channels.Values.ToList().Where(c => c.IsSelected && c.IsConnected()).ToList();
            if (targets.Count < 1)
            {
                DialogTools.ShowPromptDialog("没有已连接的通道");
                return;
            }
            int length = CbIsAddFourLength.IsChecked == true ? 4 : 0;
            foreach (NetChannel channel in targets)
            {
                channel.SendContentWithLength(content, length);
            }
            recvItem?.WriteMessage("S-[" + DateTime.Now.ToString("HH:mm:ss fff") + "] --> " + text, Brushes.RoyalBlue);
        }
    }
}
