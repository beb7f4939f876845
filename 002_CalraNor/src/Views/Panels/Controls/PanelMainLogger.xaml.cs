/*
 * Shows the application's log in a rich text box. The constructor subscribes to
 * Logger.Instance.OnLogMessageEvent, and each message is moved onto the UI thread, coloured by its
 * level key and appended as its own bold paragraph. A counter of appended entries wipes the box
 * once it reaches MAXLINES so the document does not grow without bound, and a button clears it on
 * demand.
 */
using CalraNor.Common.Log;
using CalraNor.Common.Log.Eargs;
using CalraNor.Common.Utils;
using CalraNor.Views.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalraNor.Views.Panels.Controls
{
    /// <summary>
    /// PanelMainLogger.xaml 的交互逻辑
    /// </summary>
    public partial class PanelMainLogger : UserControl
    {
        //用于请求主面板切换回本面板的窗体
        public const string PANEL_NAME = "MainLog";
        //日志字体大小
        private const int LOG_FONT_SIZE = 12;
        private const int MAXLINES = 100;   //最多显示日志的行数
        /// <summary>
        /// Counts entries appended since DisplayLogs last wiped the box.
        /// </summary>
        private int RichCount = 0;
        //委托
        private delegate void DelDisplayLogs(string key, string msg);
        /// <summary>
        /// Points back at DisplayLogs so that Dispatcher.Invoke can re-enter it on the UI thread.
        /// </summary>
        private DelDisplayLogs dLogs = null;
        public PanelMainLogger()
        {
            InitializeComponent();
            dLogs = new DelDisplayLogs(DisplayLogs);
            Logger.Instance.OnLogMessageEvent +=LogMessageEventHandler;
        }

        /// <summary>
        /// 清除日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearLogText_Click_1(object sender, RoutedEventArgs e)
        {
            ClsDefaultRtBox();
        }

        /// <summary>
        /// 输出日志消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void LogMessageEventHandler(object sender, EargsLogMessage args)
        {
            string key = args.Key;
            string message = args.Message;
            // Runs on whatever thread raised the log event; DisplayLogs does the thread switch.
            DisplayLogs(key, message);           
        }

        /// <summary>
        /// 日志输出控制
        /// </summary>
        /// <param name="key"></param>
        /// <param name="msg"></param>
        private void DisplayLogs(string key, string msg)
        {
            if (!this.CheckAccess())
            {
                try
                {

                    Object[] objects = new Object[] { key, msg };
                    // Synchronous: the logging thread waits until the entry is shown, and the
                    // second pass takes the UI-thread branch.
                    this.Dispatcher.Invoke(dLogs, objects);
                }
                catch (Exception e)
                {
                    // Failures of the dispatcher hop are written only to the console.
                    Console.WriteLine("输出日志时捕获未知异常：【" + e.Message + "】");
                }
            }
            else
            {
                try
                {
                    //如果记录的是空值，直接返回
                    if (msg == null || msg.Equals("")) {
                        // Null or empty messages are dropped without counting toward MAXLINES.
                        return;
                    }

                    #region 跳过所有换行
                    // Only CRLF pairs are removed, which joins the lines: "a\r\nb" becomes "ab",
                    // while a lone \n stays.
                    String replaceStr = msg.Replace("\r\n", "");
                    #endregion

                    Brush strBrush = StyleManage.Instance.GetFontColor();
                    // Unknown keys keep the theme font colour, the same as Info.
                    switch (key)
                    {
                        case "Info":
                            strBrush = StyleManage.Instance.GetFontColor();
                            break;
                        case "Debug":
                            strBrush = Brushes.OrangeRed;
                            break;
                        case "Warn":
                            strBrush = Brushes.YellowGreen;
                            break;
                        case "Error":
                            strBrush = Brushes.Firebrick;
                            break;
                        case "Fatal":
                            strBrush = Brushes.DarkRed;
                            break;
                        default:
                            break;
                    }
                    //清空日志， 为了防止日志无限刷新损失资源
                    if (RichCount >= MAXLINES)
                    {
                        // Drops every block, not just the oldest ones, before the new entry is
                        // appended, so the newest entry stays visible.
                        RichTxtLogMessage.Document.Blocks.Clear();
                        // Example: entries 1 to 100 accumulate; the 101st finds RichCount at 100,
                        // wipes the box, is appended and leaves RichCount at 1.
                        RichCount = 0;
                    }
                    //调用指定样式输出日志
                    AppendTextColorful(replaceStr, strBrush);
                    RichCount++;
                }
                catch (Exception ee)
                {
                    Logger.LogError("AddColorLogMessage", "【MainLog】： Catch an exception : " + ee.Message);
                }
            }
        }
        
                
        /// <summary>
        /// 添加指定样式的文本， 并在后面换行
        /// </summary>
        /// <param name="text">需要显示的文本内容</param>
        /// <param name="brush">文本样式</param>
        /// <param name="addNewLine">true: 换行     false： 不换行</param>
        private void AppendTextColorful(String text, Brush brush, Boolean addNewLine = true)
        {
            if (addNewLine)
            {
            }

            // Each entry becomes its own Paragraph, which puts it on a separate line in the
            // document.
            Run run = new Run(text);
            //设置文本颜色
            run.Foreground = brush;
            //设置文本大小
            run.FontSize = LOG_FONT_SIZE;
            //设置文本粗细
            run.FontWeight = FontWeights.Bold;

            //创造一个结构元素
            Paragraph p = new Paragraph();
            //将文本添加到段落中
            p.Inlines.Add(run);
            //将新段落添加到文档的末尾
            RichTxtLogMessage.Document.Blocks.Add(p);
            
            //自动滚动到最后
            RichTxtLogMessage.ScrollToEnd();
        }
        
        /// <summary>
        /// 清空文本框信息
        /// </summary>
        private void ClsDefaultRtBox()
        {
            RichTxtLogMessage.Document.Blocks.Clear();
        }
    }
}
