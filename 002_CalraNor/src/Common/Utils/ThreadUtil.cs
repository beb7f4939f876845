/*
 * Runs get, set, name and dialog operations on WPF elements on the UI thread that owns a given
 * control. DoOtherThreadTask checks the control's dispatcher. Off that thread it re-enters itself
 * through Dispatcher.Invoke, using the delegate built in the constructor. On that thread it
 * dispatches by TypeOpera to one handler. Because Invoke waits, a ParamBean filled by a get
 * handler already holds its result when the call returns to a worker thread. DoEvents separately
 * lets the current dispatcher process pending work.
 */
using CalraNor.Common.Bean;
using CalraNor.Common.Types;
using CalraNor.Views.Items;
using CalraNor.Views.Panels.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalraNor.Common.Utils
{
    /// <summary>
    /// 线程执行工具类
    /// </summary>
    public class ThreadUtil
    {
        private delegate void DelDoValue(UserControl control,UIElement element,TypeOpera key, object value);
        private static ThreadUtil instance;
        public static ThreadUtil Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ThreadUtil();
                }
                return instance;
            }
        }
        private DelDoValue delAction = null;
        /// <summary>
        /// 缺省构造
        /// </summary>
        public ThreadUtil()
        {
            // The delegate points at this instance's DoOtherThreadTask, so the marshalled call
            // runs the same switch on the UI thread.
            this.delAction = new DelDoValue(DoOtherThreadTask);
        }

        public void DoOtherThreadTask(UserControl control,UIElement element ,TypeOpera key, object value)
        {
            if (control.CheckAccess())
            {
                // Key values without a case do nothing.
                switch (key)
                {
                    case TypeOpera.KEY_SET_VALUE:
                        {
                            HandleSetValue(element,value);
                            break;
                        }
                    case TypeOpera.KEY_GET_VALUE:
                        {
                            HandleGetValue(element, value);
                            break;
                        }
                    case TypeOpera.KEY_GET_NAME:
                        {
                            HandleGetName(element, value);
                            break;
                        }
                    case TypeOpera.KEY_SHOW_DIALOG:
                        {
                            HandleShowDialog(element, value);
                            break;
                        }
                }
            }
            else
            {
                // Invoke is synchronous, so the caller blocks until the UI thread has run the
                // operation.
                control.Dispatcher.Invoke(this.delAction, control, element, key, value);
            }

        }

        private void HandleShowDialog(UIElement element, object value)
        {
            // Values that are not strings are ignored, and no dialog appears.
            if (value is string)
            {
                DialogTools.ShowPromptDialog(value.ToString());
            }
        }

        private void HandleGetName(UIElement element, object value)
        {
            // value must be a ParamBean and element a FrameworkElement, or the casts throw.
            ParamBean param = (ParamBean)value;
            param.value = ((FrameworkElement)element).Name;
        }

        private void HandleGetValue(UIElement element, object value)
        {
            ParamBean param = (ParamBean)value;
            if (element is TextBox)
            {
                param.value = ((TextBox)element).Text;
            }
            else if (element is PasswordBox)
            {
                // A PasswordBox yields its SecurePassword rather than plain text. An element of
                // none of the listed types leaves param.value unchanged.
                param.value = ((PasswordBox)element).SecurePassword;
            }
            else if (element is Label)
            {
                param.value = ((Label)element).Content;
            }
            else if (element is TextBlock)
            {
                param.value = ((TextBlock)element).Text;
            }
            else if (element is Image)
            {
                param.value = ((Image)element).Source;
            }
            else if (element is PanelCombox)
            {
                param.value = ((PanelCombox)element).GetValue();
            }
        }

        private void HandleSetValue(UIElement element, object value)
        {
            // Text-bearing elements take value.ToString(), so a null value throws. An Image needs
            // a BitmapImage, and other element types are left untouched.
            if (element is TextBox)
            {
                ((TextBox)element).Text = value.ToString();
            }
            else if (element is Label)
            {
                ((Label)element).Content = value.ToString();
            }
            else if (element is TextBlock)
            {
                ((TextBlock)element).Text = value.ToString();
            }
            else if (element is Image)
            {
                ((Image)element).Source = (BitmapImage)value;
            }else if(element is Button)
            {
                ((Button)element).Content = value.ToString();
            }
        }

        public static void DoEvents()
        {

            // Queues ExitFrames at Background priority and then runs a nested message loop.
            // Waiting work of higher priority is processed first, and the loop ends once
            // ExitFrames runs.
            DispatcherFrame nestedFrame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, 
                new DispatcherOperationCallback(ExitFrames), nestedFrame);
            try
            {
                // An InvalidOperationException from PushFrame is swallowed, so the call returns
                // without pumping.
                Dispatcher.PushFrame(nestedFrame);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static object ExitFrames(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;

            // Setting Continue to false is what makes PushFrame return.
            return null;
        }
        
    }
}
