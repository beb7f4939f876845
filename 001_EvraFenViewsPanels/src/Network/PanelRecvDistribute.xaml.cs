/*
 * A receive log view. WriteMessage can be called from any thread; it is marshalled to the UI
 * thread, where each message is appended as a coloured paragraph to RtReceiveInfo. After 1000
 * messages the whole box is cleared and counting starts again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CalraNor.Common.Utils;
using CalraNor.Views.Common;

namespace EvraFen.Views.Panels.Network
{
    /// <summary>
    /// PanelRecvDistribute.xaml 的交互逻辑
    /// </summary>
    public partial class PanelRecvDistribute
    {
        //类名称
        public const string PanelName = "RecvDistribute";
        readonly DelUpdateOtherTask task;

        /// <summary>
        /// Same signature as UpdateOtherTask, for re-invoking it through the Dispatcher.
        /// </summary>
        private delegate void DelUpdateOtherTask(UIElement ui, string key, string value, Brush color);

        public PanelRecvDistribute()
        {
            InitializeComponent();
            task = UpdateOtherTask;
            RtReceiveInfo.Document.Blocks.Clear();
        }

        //清空文本
        private void ClearText_Click(object sender, RoutedEventArgs e)
        {
            RtReceiveInfo.Document.Blocks.Clear();
        }

        public void WriteMessage(string message)
        {
            // The key is passed as "" rather than null, because UpdateOtherTask ignores a null
            // key.
            UpdateOtherTask(RtReceiveInfo, "", message, StyleManage.Instance.GetReceiveColor());
        }
        public void WriteMessage(string message, Brush color)
        {
            UpdateOtherTask(RtReceiveInfo, "", message, color);
        }
        public void UpdateOtherTask(UIElement ui, string key, string value, Brush color)
        {
            // Non-UI callers are redirected through Dispatcher.Invoke; on the UI thread the ui
            // argument is cast to RichTextBox.
            if (key == null) return;
            if (!CheckAccess())
            {
                Dispatcher.Invoke(task, ui, key, value, color);
            }
            else
            {
                DoLogSortInfo(((RichTextBox)ui), value,color);
            }
        }
        private const int MaxLogLine = 1000;
        public const int FontLogSize = 14;
        private int logLineCount;
        private void DoLogSortInfo(RichTextBox richTxtBox, string info, Brush color)
        {
            //如果为空或则为 null 则不做保存操作 
            if (Util.IsNull(info)) return;

            //在控件中追加该条日志 
            if (logLineCount >= MaxLogLine)
            {
                richTxtBox.Document.Blocks.Clear();
                logLineCount = 0;
            }
            // Null or empty messages return before this point and are never counted.
            logLineCount++;

            var r = new Run(info);
            r.Foreground = color;
            r.FontSize = FontLogSize;
            r.FontWeight = FontWeights.Normal;
            var p = new Paragraph();
            p.LineHeight = 2;
            p.Inlines.Add(r);
            richTxtBox.Document.Blocks.Add(p);
            // Keeps the newest message in view.
            richTxtBox.ScrollToEnd();

        }


    }
}
