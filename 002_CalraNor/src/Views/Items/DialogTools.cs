/*
 * Opens popups on the application's main window: prompts, confirm boxes with OK/cancel or
 * retry/exit buttons, loading and mask dialogs that run a BackgroundWorker, and custom dialogs.
 * Every entry point first resolves the shared MainControl from RenbeviaParams and keeps it in a
 * static field, then asks it to build a WindowControl around the content. Prompt and confirm
 * requests pass through DoOtherThreadTask, which moves them onto the UI thread with a synchronous
 * Dispatcher.Invoke, so a confirm call from a worker thread waits and then reads the button result
 * from the static flag. The button handlers record their answer and close the top dialog through
 * CloseCurrentDialog. MoveListItemTool, also here, is an adorner that draws a faded copy of an
 * element, offset from its owner.
 */
using CalraNor.Common.Log;
using CalraNor.Common.Types;
using CalraNor.Common.Utils;
using CalraNor.Views.Dialog;
using CalraNor.Views.Dialog.Type;
using CalraNor.Views.Panels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalraNor.Views.Items
{
    /// <summary>
    /// 弹出框
    /// </summary>
    public class DialogTools
    {
        #region 变量声明

        /// <summary>
        /// Same signature as DoOtherThreadTask, so a request can be re-posted to the dispatcher
        /// with the same key and value.
        /// </summary>
        private delegate void DelDoValue(string key, object value);
        /// <summary>
        /// Created once in the constructor and reused for every dispatcher hop, so a call off the
        /// UI thread re-enters DoOtherThreadTask on the UI thread.
        /// </summary>
        private DelDoValue delAction;

        //用于打开弹出框的窗体
        private static MainControl control = null;
        /// <summary>
        /// Shared result of the last confirm-style button clicked. ShowConfirmDialog resets it to
        /// CACEL, the button handlers write it, and ShowConfirmDialog returns whatever it holds
        /// once the dialog has closed.
        /// </summary>
        private static DialogResult flag = DialogResult.CACEL;

        //定义操作变量
        public const string KEY_PROMPT = "prompt";
        /// <summary>
        /// Request keys read by DoOtherThreadTask: a prompt carries its message string, a confirm
        /// carries an object array of message and DialogTypes.
        /// </summary>
        public const string KEY_CONFIRM = "confirm";

        //定义实例
        private static DialogTools instance = null;
        
        #endregion

        /// <summary>
        /// 获取实例
        /// </summary>
        private static DialogTools Instance
        {
            // Created on first use; only ShowPromptDialog and ShowConfirmDialog go through this
            // instance, and the other entry points are static and never touch it.
            get
            {
                if (instance == null)
                {
                    instance = new DialogTools();
                }
                return instance;
            }
        }

        /// <summary>
        /// 初始化工具
        /// </summary>
        private DialogTools()
        {
            // Binds the delegate to this instance's DoOtherThreadTask, the target of
            // Dispatcher.Invoke.
            delAction = new DelDoValue(DoOtherThreadTask);
        }

        /// <summary>
        /// 处理非UI线程请求
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void DoOtherThreadTask(string key, object value)
        {
            //检查并赋值
            if (control == null)
            {
                // The main window is looked up lazily and cached; if it is still missing, the
                // request is logged and dropped, so a confirm call then returns CACEL.
                control = RenbeviaParams.Instance.AppMainWindow;
                if (control == null)
                {
                    Logger.LogError("CreateDialog", "创建对话框失败， 对象窗体为空");
                    return;
                }
            }

            // CheckAccess is true only on the thread that owns the main window; there the dialog
            // is built directly.
            if (control.CheckAccess())
            {
                if (key.Equals(KEY_PROMPT))
                {
                    CreatePromptDialog(value.ToString());
                }
                else if (key.Equals(KEY_CONFIRM))
                {
                    // The confirm payload is {message, DialogTypes}; for example,
                    // ShowConfirmDialog("Save?", DialogTypes.RETRY_EXIT) arrives as ["Save?",
                    // RETRY_EXIT] and builds a Retry/Exit box. A value that is not an object array
                    // is ignored.
                    object[] ar = value as object[];
                    if (ar == null) { return; }
                    CreateConfirmDialog(ar[0].ToString(), (DialogTypes)ar[1]);
                }
            }
            else
            {
                // Invoke is synchronous: the calling thread blocks until the re-entered call has
                // built and shown the dialog on the UI thread and returned.
                control.Dispatcher.Invoke(delAction, new object[] { key, value });
            }
        }

        /// <summary>
        /// 创建一个提示对话框
        /// </summary>
        /// <param name="message"></param>
        private void CreatePromptDialog(string message)
        {
            if (control == null)
            {
                control = RenbeviaParams.Instance.AppMainWindow;
            }
            if (control != null)
            {
                //创建一个提示框
                MessageDialog md = new MessageDialog();
                md.LblMassage.Text = message;
                md.LblMassage.Foreground = System.Windows.Media.Brushes.Red;
                // Only the left button stays, and it is wired to BtnClose_Click, so dismissing a
                // prompt records CACEL and closes the top dialog.
                md.BtnRight.Visibility = Visibility.Collapsed;
                md.BtnLeft.Click += BtnClose_Click;

                //创建窗体
                WindowControl window = control.CreateDialog(md, 260, 180);
                // Fixed at 260 by 180, not resizable, and kept above other windows.
                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                window.Background = System.Windows.Media.Brushes.White;
                window.Topmost = true;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// 创建一个确认框
        /// </summary>
        public void CreateConfirmDialog(string message, DialogTypes type)
        {
            if (control == null)
            {
                control = RenbeviaParams.Instance.AppMainWindow;
            }
            if (control != null)
            {
                //创建一个提示框
                MessageDialog md = new MessageDialog();
                md.LblMassage.Text = message;
                md.LblMassage.Foreground = System.Windows.Media.Brushes.Red;

                // Any DialogTypes value other than OK_CACEL and RETRY_EXIT falls to the else
                // branch and gets the same OK/cancel buttons.
                if (type == DialogTypes.OK_CACEL)
                {
                    md.BtnLeft.Content = "确定";
                    md.BtnRight.Content = "取消";
                    // The left button writes OK and the right one CACEL; both then close the top
                    // dialog.
                    md.BtnLeft.Click += BtnConfirm_Click;
                    md.BtnRight.Click += BtnClose_Click;
                }
                else if (type == DialogTypes.RETRY_EXIT)
                {
                    md.BtnLeft.Content = "重试";
                    md.BtnRight.Content = "退出";
                    // Retry writes RETRY and exit writes EXIT into the shared flag.
                    md.BtnLeft.Click += BtnRetry_Click;
                    md.BtnRight.Click += BtnExit_Click;
                }
                else
                {
                    md.BtnLeft.Content = "确定";
                    md.BtnRight.Content = "取消";
                    md.BtnLeft.Click += BtnConfirm_Click;
                    md.BtnRight.Click += BtnClose_Click;
                }
                //创建窗体
                WindowControl window = control.CreateDialog(md, 260, 180);
                window.Background = System.Windows.Media.Brushes.White;
                window.Topmost = true;
                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// 显示无权限提示框
        /// </summary>
        public static void ShowNoPermissionDialog()
        {
            ShowPromptDialog("对不起， 您无权操作！");
        }

        /// <summary>
        /// 显示一个遮罩
        /// </summary>
        /// <param name="handler"></param>
        public static void ShowMaskDialog(string message, DoWorkEventHandler handler)
        {
            ShowMaskDialog(message, handler, "#55000000");
        }

        /// <summary>
        /// 显示一个遮罩
        /// </summary>
        /// <param name="handler"></param>
        public static void ShowMaskDialog(string message, DoWorkEventHandler handler, string maskColor)
        {
            if (control == null)
            {
                control = RenbeviaParams.Instance.AppMainWindow;
            }
            if (control != null)
            {
                // The handler is attached before the window is shown because LoadingDialog starts
                // its worker from its Loaded event; when the worker completes, that dialog closes
                // the top dialog via CloseCurrentDialog.
                LoadingDialog ld = new LoadingDialog();
                ld.SetMessage(message);
                ld.worker.DoWork += handler;

                WindowControl window = control.CreateDialog(ld, 500, 500);

                // The close button, title text and icon are removed, which leaves closing to the
                // worker's completion handler.
                window.TitleBar.Cloase.Visibility = Visibility.Collapsed;
                window.TitleBar.WindowName.Text = "";
                window.TitleBar.WindowIcon.Source = null;
                // maskColor must be a string BrushConverter accepts; ConvertFromString throws on
                // one it cannot parse.
                window.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString(maskColor);
                window.BorderThickness = new Thickness(0);
                // Maximized and disabled, the mask window fills the screen area and takes no mouse
                // or keyboard input while the work runs.
                window.WindowState = WindowState.Maximized;
                window.IsEnabled = false;
                window.Margin = new Thickness(0);

                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// 当前控件开启遮罩
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="message"></param>
        /// <param name="handler"></param>
        public static LoadingDialog ShowMaskDialog(UIElement ui, string message, DoWorkEventHandler handler)
        {
            //给当前控件加上遮罩
            AdornerLayer layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(ui);
            // The adorner supplies its own LoadingDialog, whose Loaded handler starts the work
            // once the adorner is added to the layer and the dialog enters the visual tree.
            ProgressAdorner adorner = new ProgressAdorner(ui, message);
            LoadingDialog ld = adorner.GetDialog();

            ld.worker.DoWork += handler;
            layer.Add(adorner);
            // Returned so the DoWork code can report progress through SetCurrentMessage.
            return ld;
        }

        /// <summary>
        /// 弹出Loading 对话框
        /// </summary>
        /// <param name="message"></param>
        public static void ShowLoadingDialog(string message, DoWorkEventHandler handler)
        {
            if (control == null)
            {
                control = RenbeviaParams.Instance.AppMainWindow;
            }
            if (control != null)
            {
                // Same worker flow as the mask dialog, in a 300 by 200 window with the close
                // button removed.
                LoadingDialog ld = new LoadingDialog();
                ld.worker.DoWork += handler;
                ld.SetMessage(message);

                WindowControl window = control.CreateDialog(ld, 300, 200);

                window.TitleBar.Cloase.Visibility = Visibility.Collapsed;
                window.TitleBar.WindowName.Text = "";
                window.TitleBar.WindowIcon.Source = null;

                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// 创建一个提示框
        /// </summary>
        /// <param name="message"></param>
        public static void ShowPromptDialog(string message)
        {
            // Routed through the dispatcher hop, so this can be called from worker threads as well
            // as the UI thread.
            Instance.DoOtherThreadTask(KEY_PROMPT, message);
        }

        /// <summary>
        /// 创建确认消息框， 并返回点击结果
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DialogResult ShowConfirmDialog(string message, DialogTypes type = DialogTypes.OK_CACEL)
        {
            // A dialog closed without its buttons, or never shown, answers CACEL, not the last
            // answer.
            flag = DialogResult.CACEL;
            Instance.DoOtherThreadTask(KEY_CONFIRM, new object[] { message, type });
            return flag;
        }

        /// <summary>
        /// 创建自定义对话框 如果机型宽高小于0的话，以默认宽高创建窗体
        /// </summary>
        /// <param name="element"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void ShowCustomDialog(UIElement element, int width, int height)
        {
            if (control == null)
            {
                control = RenbeviaParams.Instance.AppMainWindow;
            }
            if (control != null)
            {
                // Sizing and placement are left to MainControl.CreateCenterWindow; nothing happens
                // if the main window cannot be found.
                control.CreateCenterWindow(element, width, height);
            }
        }

        /// <summary>
        /// 创建自定义弹窗控件（弹窗在当前panel里面）
        /// </summary>
        /// <param name="element"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void ShowCustomDialog(UIElement element, UserControl panel, UIElement button, int width, int height)
        {
            if (control == null)
            {
                control = RenbeviaParams.Instance.AppMainWindow;
            }
            if (control != null)
            {
                // Hands the host panel and the triggering button to
                // MainControl.CreateCurrentWindow unchanged.
                control.CreateCurrentWindow(element, panel, button, width, height);
            }
        }

        /// <summary>
        /// 关闭当前窗体
        /// </summary>
        public static void CloseCurrentDialog()
        {
            // Does not resolve the main window itself: if no dialog method has cached it yet, the
            // call does nothing.
            if (control != null)
            {
                control.CloseDialogByStack();
            }
        }

        #region 回调事件

        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The answer is stored before the dialog closes; ShowConfirmDialog returns whichever
            // answer was stored last.
            flag = DialogResult.OK;
            CloseCurrentDialog();
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            flag = DialogResult.CACEL;
            CloseCurrentDialog();
        }

        /// <summary>
        /// 重试
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            flag = DialogResult.RETRY;
            CloseCurrentDialog();
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            flag = DialogResult.EXIT;
            CloseCurrentDialog();
        }
        #endregion
    }

    /// <summary>
    /// 列表项拖动工具类
    /// </summary>
    class MoveListItemTool : Adorner
    {
        // A common way to implement an adorner's rendering behavior is to create an
        // UIElement to contain the adorner's graphics, and to allow the UIElement to
        // be rendered as a child of the adorned element.
        protected UIElement _child;

        // Dimension of the child
        protected double XCenter;
        /// <summary>
        /// Half the adorned element's desired width and height, subtracted by the offset setters so
        /// the ghost is centred on the point given.
        /// </summary>
        protected double YCenter;

        protected UIElement _owner;

        // for Scale operation
        public double Scale = 1.0;
        // Offset of the child adorner
        private double _leftOffset;
        /// <summary>
        /// Both offsets already have the half-size subtracted; GetDesiredTransform translates the
        /// ghost by them.
        /// </summary>
        private double _topOffset;

        /// <summary>
        /// adorner 的构造函数
        /// </summary>
        /// <param name="owner">被修饰物体</param>
        public MoveListItemTool(UIElement owner) : base(owner) { return; }

        /// <summary>
        /// adorner 的构造函数
        /// </summary>
        /// <param name="owner">被修饰物体</param>
        /// <param name="adornElement">修饰物体</param>
        /// <param name="opacity">透明度</param>
        public MoveListItemTool(UIElement owner, UIElement adornElement, double opacity) : base(owner)
        {
            this._owner = owner;
            //创建一个VisualBrush的“影子”放在child里，并且计算出child的矩形
            VisualBrush brush = new VisualBrush(adornElement);
            brush.Opacity = opacity;

            System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
            rect.RadiusX = 3;
            rect.RadiusY = 3;
            // Sized from DesiredSize, so adornElement must already have been measured; an
            // unmeasured element gives a zero-size ghost.
            rect.Width = adornElement.DesiredSize.Width;
            rect.Height = adornElement.DesiredSize.Height;
            XCenter = adornElement.DesiredSize.Width / 2;
            YCenter = adornElement.DesiredSize.Height / 2;
            rect.Fill = brush;
            this._child = rect;
        }

        public double LeftOffset
        {
            get { return this._leftOffset; }
            // Example: a 200 by 40 element gives XCenter 100 and YCenter 20; setting LeftOffset to
            // 150 and TopOffset to 30 stores 50 and 10, and the getters then return 50 and 10, not
            // the values set.
            set { this._leftOffset = value - XCenter; this.UpdatePosition(); }
        }

        public double TopOffset
        {
            get { return this._topOffset; }
            set { this._topOffset = value - YCenter; this.UpdatePosition(); }
        }

        #region Override

        /// <summary>
        /// 覆盖基类中的访问器
        /// </summary>
        protected override int VisualChildrenCount
        {
            // One visual child, the ghost rectangle, once the three-argument constructor made it.
            get { return this._child == null ? 0 : 1; }
        }

        /// <summary>
        /// 更新Adorner的位置
        /// </summary>
        private void UpdatePosition()
        {
            // Parent is null until the adorner is added to a layer; after that, Update makes the
            // layer re-apply the desired transform with the new offsets.
            AdornerLayer adornerLayer = (AdornerLayer)this.Parent;
            if (adornerLayer != null)
                adornerLayer.Update(this.AdornedElement);
        }

        /// <summary>
        /// 覆盖基类的GetVisualChild方法，它的目的是实现Visual关系树。
        /// 该方法在内部会被调用GetVisualChild会被调用，ArrangeOverride方法和Render方法
        /// 所有此处经常是允许返回_child对象的子元素
        /// 而不必关注此子元素写是在ArrangeOverride和Render中被调用
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected override Visual GetVisualChild(int index) { return this._child; }

        #region Arrange

        /// <summary>
        /// 提供定义adorner子元素大小的行为它
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size finalSize)
        {
            // Measures the ghost with the size offered and reports the ghost's own desired size,
            // not the full space offered.
            this._child.Measure(finalSize);
            return this._child.DesiredSize;
        }

        /// <summary>
        /// 覆盖ArrangeOverride方法来实现自定义安排
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {


            // The ghost is arranged at the origin with its desired size; its on-screen position
            // comes only from GetDesiredTransform.
            this._child.Arrange(new Rect(this._child.DesiredSize));
            return finalSize;
        }
        #endregion

        /// <summary>
        /// 重写GetDesiredTransform方法。
        /// GetDesiredTransform方法会在 arrange area for an element
        /// 时被调用。重写他可以添加变换到arrange area上，而不用修饰元素。
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            //创建一个转换用来做TranslateTransform
            GeneralTransformGroup result = new GeneralTransformGroup();

            // Order matters: the base transform places the adorner on its element, then the
            // translation moves it by the stored offsets.
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(this._leftOffset, this._topOffset));
            return result;
        }

        #endregion
    }

}
