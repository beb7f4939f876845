/*
 * A window with a custom title bar whose minimise, maximise and close buttons either act on the
 * window directly or, when mainControl is set, hand the window to that control. Clicking the title
 * text counts presses to detect a double-click, which toggles maximise, and dragging it with the
 * left button held moves the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraNor.Views.Panels
{
    /// <summary>
    /// WindowControl.xaml 的交互逻辑
    /// </summary>
    public partial class WindowControl : Window
    {
        /// <summary>
        /// Counts title-bar presses within the 300 ms window; an even count means a double-click.
        /// </summary>
        private int i = 0;

        /// <summary>
        /// 主控制，为null时窗口自行处理最小化、最大化和关闭
        /// </summary>
        public MainControl mainControl = null;
        public WindowControl()
        {
            InitializeComponent();

            TitleBar.MinSize.Click += new RoutedEventHandler(MinSize_Click);
            TitleBar.MaxSize.Click += new RoutedEventHandler(MaxSize_Click);
            TitleBar.Cloase.Click += new RoutedEventHandler(Cloase_Click);

            TitleBar.WindowName.MouseDown += new MouseButtonEventHandler(TitleBar_MouseDown);
            TitleBar.WindowName.MouseMove += new MouseEventHandler(TitleBar_MouseMove);
        }

        private void MinSize_Click(object sender, RoutedEventArgs e)
        {
            if (null == mainControl)
            {
                this.WindowState = WindowState.Minimized;
            }
            else
                mainControl.DoMinSizeClick(this);
        }

        private void MaxSize_Click(object sender, RoutedEventArgs e)
        {
            if (null == mainControl)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                }
                else
                {
                    this.WindowState = WindowState.Maximized;
                }
            }
            else
                mainControl.DoMaxSizeClick(this);
        }

        private void Cloase_Click(object sender, RoutedEventArgs e)
        {
            if (null == mainControl)
            {
                this.Close();
            }
            else
                DoClose();
        }

        /// <summary>
        /// Needs mainControl to be set: the main control is notified first, and then the window
        /// closes itself.
        /// </summary>
        public void DoClose()
        {
            mainControl.DoClose(this);//回调进行正确的关闭不添加检测
            this.Close();//自动调用close回调
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            i++;
            // Each press starts a new 300 ms timer whose tick resets the counter, so a second
            // press counts as a double-click only if it comes before the first press's timer
            // fires.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 300);

            // 鼠标单击之后的300毫秒中检测第二次点击事件来判断是单击还是双击
            timer.Tick += new EventHandler((object s, EventArgs e1) =>
            {
                timer.IsEnabled = false;
                i = 0;
            } );
            timer.IsEnabled = true;

            // i%2==0说明是双击
            if (i % 2 == 0)
            {
                timer.IsEnabled = false;
                i = 0;

                if (null == mainControl)
                {
                    this.WindowState = (this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
                }
                else
                {
                    mainControl.DoMaxSizeClick(this);
                }
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, so a move is started only
            // while it is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
