/*
 * A WPF control that shows messages received on a DotNetty channel in a rich text box and copies
 * each shown line to a file log. The receive path can drop a four-byte prefix and render bytes as
 * hex or UTF-8. It then gives each message to an interceptor built from the panel's condition
 * inputs, and only writes messages the interceptor does not claim. The checkbox click handlers set
 * flags that the network-side methods read. Writes from other threads go through the dispatcher.
 * DoAutoCallback matches incoming content against the PanelConfig rules and returns the reply
 * mapped to the first matching key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DotNetty.Transport.Channels;
using CalraNor;
using CalraNor.Common.Log;
using CalraNor.Common.Utils;
using CalraNor.Services.FileInterface;
using CalraNor.Views.Common;
using CalraNor.Views.Items;
using CalraNor.Views.Panels;
using EvraFen.Common;
using EvraFen.Views.Panels.Network.Tools;
using EvraFen.Views.Panels.Tools;

namespace EvraFen.Views.Panels.Network.Items
{
    public partial class ItemRecv : UserControl
    {
        /// <summary>
        /// Has the same signature as UpdateOtherTask, so that method can be handed to
        /// Dispatcher.Invoke with its four arguments.
        /// </summary>
        private delegate void DelUpdateOtherTask(UIElement ui, string key, string value, Brush color);

        /// <summary>
        /// Created once in the constructor and reused for each cross-thread write.
        /// </summary>
        private readonly DelUpdateOtherTask task;

        public const int FontLogSize = 14;

        /// <summary>
        /// Counts paragraphs added since the last automatic clear, and only DoLogSortInfo resets
        /// it.
        /// </summary>
        private int logLineCount;

        /// <summary>
        /// When the count reaches this value, the whole box is cleared rather than trimming the
        /// oldest lines.
        /// </summary>
        private const int MaxLogLine = 1000;

        /// <summary>
        /// These flags mirror the checkboxes. Click handlers set them on the UI thread, and the
        /// receive and callback methods read them.
        /// </summary>
        private bool isHexReceive;
        private bool isRemoveFourLength;
        private bool isAutoCallback;
        private bool isLogging;
        private bool isStopReceive;

        /// <summary>
        /// Passed to FileLogs and LogManage, so it must be set through SetLogFileName before
        /// logging is switched on.
        /// </summary>
        private string logFileName;

        private InterceptorBuilder interceptor;

        private readonly PanelConfig config;


        /// <summary>
        /// InitializeComponent must run first, because the later steps use named controls such as
        /// RtReceiveInfo and the condition inputs.
        /// </summary>
        public ItemRecv()
        {
            InitializeComponent();
            this.task = UpdateOtherTask;
            RtReceiveInfo.Document.Blocks.Clear();
            BuilderInterceptor();
            this.config = new PanelConfig();
        }

        public void SetLogFileName(string fileName)
        {
            this.logFileName = fileName;
        }

        /// <summary>
        /// Either way the prefix stripping is switched off and unchecked. With enable true the
        /// option also becomes unavailable; with false it can be chosen again.
        /// </summary>
        public void EnableHeaderSize(bool enable)
        {
            CbIsRemoveFourLength.IsChecked = false;
            this.isRemoveFourLength = false;
            this.CbIsRemoveFourLength.IsEnabled = !enable;
        }

        public Dictionary<string,string> GetAutoCallbackRules()
        {
            return this.config?.GetRules();
        }

        /// <summary>
        /// Hands the rule-name, condition, index and rule inputs, the add and clear buttons, the
        /// condition container and the distribute checkbox to InterceptorBuilder, whose
        /// CheckReceive later decides which messages are diverted.
        /// </summary>
        private void BuilderInterceptor()
        {
            var args = new InterceptorBuilderArgs
            {
                User = this,
                RuleName = TbRuleName,
                Condition = TbCondition,
                Index = TbIndex,
                Rule = PcbRule,
                Commit = BtnAddCondition,
                Clear = BtnClearCondition,
                InterceptorContainer = SpConditions,

                IsDistribute = CbIsDistribute
            };
            interceptor = new InterceptorBuilder(args);
        }

        /// <summary>
        /// Returns without output while receiving is stopped. Any exception, for example a remote
        /// address that is not an IPEndPoint, is logged and not rethrown.
        /// </summary>
        public void DoJsonMessageHandler(byte[] message, IChannel channel)
        {
            try
            {
                if (this.isStopReceive)
                {
                    return;
                }

                var realMsg = message;
                if (isRemoveFourLength)
                {
                    // Only frames longer than four bytes are cut. A 10-byte frame becomes the 6
                    // bytes from offset 4, while a frame of 4 bytes or fewer is shown whole.
                    if (message.Length>4)
                    {
                        realMsg = new byte[message.Length - 4];
                        Array.Copy(message, 4, realMsg, 0, realMsg.Length);
                    }
                }
                string msgStr = isHexReceive ? Util.ByteArrayToString(realMsg) : System.Text.Encoding.UTF8.GetString(realMsg);
                var remoteAddress = channel.RemoteAddress;
                var x = (IPEndPoint)remoteAddress;
                // An IPv4 peer on a dual-stack socket arrives as an IPv4-mapped IPv6 address;
                // mapping back keeps the prefix readable as a plain dotted address. A real IPv6
                // peer keeps its own address.
                var ip4 = x.Address.IsIPv4MappedToIPv6 ? x.Address.MapToIPv4() : x.Address;
                string receiveLogMsg = "R-[" + DateTime.Now.ToString("HH:mm:ss fff") + "]-[" + ip4 + ":" + x.Port + "] --> ";

                // A true result means the interceptor has taken the message, so nothing is written
                // to the box or the file here.
                if (interceptor.CheckReceive(receiveLogMsg, msgStr, isHexReceive))
                {
                    return;
                }
                this.WriteMessage(receiveLogMsg + msgStr);
            }
            catch (Exception e)
            {
                Logger.LogError("DoJsonMessageHandler", "Catch an exception : " + e.Message);
            }
        }

        /// <summary>
        /// Both overloads update the display first and then pass the same text to FileLogs under
        /// logFileName. This one uses the style's receive color.
        /// </summary>
        public void WriteMessage(string message)
        {
            UpdateOtherTask(RtReceiveInfo, "", message, StyleManage.Instance.GetReceiveColor());
            FileLogs.LogInfo(logFileName, message);
        }

        public void WriteMessage(string message, Brush color)
        {
            UpdateOtherTask(RtReceiveInfo, "", message, color);
            FileLogs.LogInfo(logFileName, message);
        }

        /// <summary>
        /// Only a null key stops the call, and an empty key passes. Off the UI thread,
        /// Dispatcher.Invoke blocks until the write is done. The ui argument must be a RichTextBox,
        /// or the cast throws.
        /// </summary>
        public void UpdateOtherTask(UIElement ui, string key, string value, Brush color)
        {
            if (key == null)
            {
                return;
            }
            if (!CheckAccess())
            {
                Dispatcher?.Invoke(task, ui, key, value, color);
            }
            else
            {
                DoLogSortInfo((RichTextBox) ui, value,color);
            }
        }

        public string DoAutoCallback(byte[] content)
        {
            if (!isAutoCallback)
            {
                return null;
            }

            if (content == null || content.Length == 0)
            {
                return null;
            }

            var rule = GetAutoCallbackRules();
            foreach (var k in rule.Keys)
            {
                var keys = k.Split('@');
                if (keys.Length < 2)
                {
                    continue;
                }
                var strContent = isHexReceive ? Util.ByteArrayToString(content) : System.Text.Encoding.UTF8.GetString(content);
                
                var isFind = InterceptorTools.DoCheckValue(keys[0], "@" + keys[1], strContent,isHexReceive);
                if (isFind)
                {
                    return rule[k];
                }
            }

            return null;
        }

        /// <summary>
        /// Each message becomes its own paragraph. The 1000th message is still added normally, and
        /// the 1001st clears the box first and then appears alone, so the box holds 1 to 1000
        /// entries.
        /// </summary>
        private void DoLogSortInfo(RichTextBox richTxtBox, string info, Brush color)
        {
            if (Util.IsNull(info)) return;

            if (this.logLineCount >= MaxLogLine)
            {
                richTxtBox.Document.Blocks.Clear();
                this.logLineCount = 0;
            }
            this.logLineCount++;
            var run = new Run(info)
            {
                Foreground = color,
                FontSize = FontLogSize,
                FontWeight = FontWeights.Normal
            };
            var para = new Paragraph
            {
                LineHeight = 2
            };
            para.Inlines.Add(run);
            richTxtBox.Document.Blocks.Add(para);
            // Keeps the newest line in view after each append.
            richTxtBox.ScrollToEnd();
        }
        
        private void BtnClean_Click(object sender, RoutedEventArgs e)
        {
            RtReceiveInfo.Document.Blocks.Clear();
        }

        private void CbIsHexReceive_Click(object sender, RoutedEventArgs e)
        {
            isHexReceive = CbIsHexReceive.IsChecked == true;
        }

        private void CbIsRemoveFourLength_Click(object sender, RoutedEventArgs e)
        {
            isRemoveFourLength = CbIsRemoveFourLength.IsChecked == true;
        }

        private void CbIsAutoCallback_Click(object sender, RoutedEventArgs e)
        {
            isAutoCallback = CbIsAutoCallback.IsChecked == true;
        }

        /// <summary>
        /// Looks up an existing config window by name and loads this control's config into a new
        /// window when none is found, then asks the main window to bring it to the front.
        /// </summary>
        private void BtnCallBackRule_Click(object sender, RoutedEventArgs e)
        {
            var main = RenbeviaParams.Instance.AppMainWindow;
            if (main == null) return;
            var item = main.FindName("PanelConfig") as WindowControl;
            if (item == null)
            {
                main.LoadNewPanelControlByNewWindow(this.config, "PanelConfig", "规则配置", false);
            }
            main.SetWindowTop(item);
        }

        /// <summary>
        /// Creates or cancels the log file named logFileName to match the checkbox.
        /// </summary>
        private void CbIsLogging_Click(object sender, RoutedEventArgs e)
        {
            isLogging = CbIsLogging.IsChecked == true;
            if (isLogging)
            {
                LogManage.Instance.CreateLogFile(logFileName);
            }
            else
            {
                LogManage.Instance.CancelLogFile(logFileName);
            }
        }

        private void CbIsStopReceive_Click(object sender, RoutedEventArgs e)
        {
            isStopReceive = CbIsStopReceive.IsChecked == true;
        }

        /// <summary>
        /// Returns the text of the current selection, which is empty when nothing is selected.
        /// </summary>
        private string GetSelectedText()
        {
            var selectedText = RtReceiveInfo.Selection;
            return selectedText.Text;
        }

        /// <summary>
        /// Clipboard access can throw, for example when another process holds the clipboard, so a
        /// prompt is shown instead of failing.
        /// </summary>
        private void MenuCopyText_OnClick(object sender, RoutedEventArgs e)
        {
            string text = GetSelectedText();
            if (Util.IsNull(text)) return;

            try
            {
                Clipboard.SetDataObject(text);
            }
            catch (Exception )
            {
                DialogTools.ShowPromptDialog("复制失败");
            }
        }

        /// <summary>
        /// Makes sure a default converter window exists and is brought forward. The selected text
        /// then loads into the control WindowManage holds under "PanelConvertDefault", if that
        /// control is a PanelConvert.
        /// </summary>
        private void MenuParseText_OnClick(object sender, RoutedEventArgs e)
        {
            string text = GetSelectedText();
            if (Util.IsNull(text)) return;
            var main = RenbeviaParams.Instance.AppMainWindow;
            if (main == null) return;
            var item = main.FindName("PanelConvertDefault") as WindowControl;
            if (item == null)
            {
                var convert = new PanelConvert("Default");
                WindowManage.Instance.AddControl(convert.ConvertName, convert, true);
                main.LoadNewPanelControlByNewWindow(convert, convert.ConvertName, "Json查看器", false);
            }
            main.SetWindowTop(item);
            var c = WindowManage.Instance.GetControlByName("PanelConvertDefault");
            if (c is PanelConvert panelConvert)
            {
                panelConvert.LoadJsonContent(text);
            }
        }
    }
}
