/*
 * Hosts a message text and a BackgroundWorker that callers fill with work before the control is
 * shown. The worker starts once the control is loaded, and when it completes the dialog asks
 * DialogTools to close the current dialog. Text can be set directly on the UI thread, or through
 * ThreadUtil from the worker's thread.
 */
using CalraNor.Common.Types;
using CalraNor.Common.Utils;
using CalraNor.Views.Items;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CalraNor.Views.Dialog
{
    /// <summary>
    /// LoadingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingDialog : UserControl
    {
        /// <summary>
        /// Public so callers can attach DoWork handlers; attach them before the control loads,
        /// since loading starts the run.
        /// </summary>
        public BackgroundWorker worker;
        public LoadingDialog()
        {
            InitializeComponent();

            //线程处理任务
            worker = new BackgroundWorker();
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DialogTools.CloseCurrentDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The check keeps a repeated Loaded event from calling RunWorkerAsync while a run is
            // still going, which would throw.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 设置显示的文本信息
        /// </summary>
        /// <param name="message"></param>
        public void SetMessage(string message)
        {
            // Touches the text block directly, so call it only on the UI thread.
            this.TbMessages.Text = message;
        }

        /// <summary>
        /// 设置当前显示信息
        /// </summary>
        /// <param name="message"></param>
        public void SetCurrentMessage(string message)
        {
            // Meant for the DoWork handler, which runs off the UI thread; the text is handed to
            // ThreadUtil instead of being set here.
            ThreadUtil.Instance.DoOtherThreadTask(this, TbMessages, TypeOpera.KEY_SET_VALUE, message);
            ThreadUtil.DoEvents();
        }
    }
}
