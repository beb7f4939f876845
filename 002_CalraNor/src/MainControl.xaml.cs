/*
 * Hosts the application's main content inside a custom, borderless title bar and manages the
 * windows and dialogs opened from it. SetMainWindows must run first: it stores the host Window,
 * sets its title and calls InitTitleBar, which moves this control into a PanelTitleBar that
 * becomes the window's content. Panels are shown either docked in PanelContainer or in owned
 * WindowControl windows placed in a 10-pixel cascade that DoClose steps back. Such windows are
 * registered by name in this control's name scope so FindName can reach them later. Modal windows
 * are pushed on dialogStack so CloseDialogByStack can close the newest one.
 */
using CalraNor.Common;
using CalraNor.Common.Log;
using CalraNor.Common.Utils;
using CalraNor.Views.Common;
using CalraNor.Views.Panels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalraNor
{
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// DoClose removes the taskbar entry only while this is true; ShowByPanel clears it around
        /// closing a window whose panel is moving back into the main area.
        /// </summary>
        public bool isAllClosed = true;
        private readonly WindowManage winManage;
        private readonly StyleManage styleManage;
        public Window mainWindow;  // out-injection variable

        /// <summary>
        /// Position and size before the manual maximise in MaxSize_Click, used to restore the
        /// window.
        /// </summary>
        private Rect rcnormal;
        /// <summary>
        /// LeftA and TopA are the cascade offsets for the next owned window; i counts title-bar
        /// clicks for double-click detection.
        /// </summary>
        private int TopA = 100, LeftA = 100, i = 0;
        private bool showWindowInTaskbar = true;

        private delegate void DelDoOtherThreadTask(UIElement element, string key, string value);
        private DelDoOtherThreadTask delDoOtherThreadTask;

        /// <summary>
        /// Newest modal window on top. Windows are pushed before ShowDialog blocks, so code inside
        /// a dialog can close it with CloseDialogByStack.
        /// </summary>
        public Stack<WindowControl> dialogStack;

        /// <summary>
        /// Registers this instance as RenbeviaParams.Instance.AppMainWindow, so the most recently
        /// constructed MainControl is the one reachable from there.
        /// </summary>
        public MainControl()
        {
            InitializeComponent();
            RenbeviaParams.Instance.AppMainWindow = this;
            winManage = WindowManage.Instance;
            styleManage = StyleManage.Instance;
            dialogStack = new Stack<WindowControl>();
        }

        public void SetShowWindowInTaskbar(bool show)
        {
            showWindowInTaskbar = show;
        }

        public void SetBackground(String name)
        {
            
            // The file is looked up under a Resources folder relative to the current working
            // directory.
            BitmapImage img = new BitmapImage(new Uri(Path.GetFullPath("./Resources/" + name)));
            if (img == null)
            {
                return;
            }
            ImageBrush brush = new ImageBrush(img);
            MainContrl.Background = brush;
        }
        /// <summary>
        /// Spaces are removed from the title before the version is appended, so "A B" with "1.0"
        /// gives the caption "AB 1.0". The caption is set before InitTitleBar copies it into the
        /// custom title bar.
        /// </summary>
        public void SetMainWindows(Window window, String title, String version)
        {
            if (!Util.IsNull(title))
            {
                RenbeviaParams.Title = title;
                window.Title = title.Replace(" ", "") + " " + version;
            }
            if (!Util.IsNull(version))
            {
                RenbeviaParams.Version = version;
            }
            mainWindow = window;
            mainWindow.KeyDown += MainWindow_KeyDown;
            InitTitleBar();

        }

        public void SetHomePage(String name)
        {
            RenbeviaParams.Instance.HomePage = name;
        }

        /// <summary>
        /// With the system frame removed, the custom bar's buttons and drag handling take over
        /// minimise, maximise, close and moving. This control becomes the bar's child, so this
        /// method should run only once per window.
        /// </summary>
        private void InitTitleBar()
        {
            mainWindow.WindowStyle = WindowStyle.None;
            PanelTitleBar titleBar = new PanelTitleBar();
            titleBar.Background = this.styleManage.GetTitleBackground();
            titleBar.MinSize.Click += this.MinSize_Click;
            titleBar.MaxSize.Click += this.MaxSize_Click;
            titleBar.Cloase.Click += this.Cloase_Click;
            titleBar.WindowName.MouseDown += this.TitleBar_MouseDown;
            titleBar.WindowName.MouseMove += this.TitleBar_MouseMove;
            titleBar.SizeChanged += this.Title_SizeChanged;

            titleBar.WindowIcon.Source = mainWindow.Icon;
            titleBar.WindowName.Text = mainWindow.Title;
                        
            titleBar.PanelContent.Children.Add((UIElement)this);
            mainWindow.Content = titleBar;
        }

        /// <summary>
        /// Restores the 1-pixel border in Normal state whenever the window no longer spans the
        /// work-area width but still has the zero border of the manual maximise.
        /// </summary>
        private void Title_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mainWindow.WindowState != WindowState.Normal)
                return;

            Thickness tn = mainWindow.BorderThickness;
            if (mainWindow.ActualWidth != SystemParameters.WorkArea.Width
                && tn.ToString().Equals("0,0,0,0"))
            {
                mainWindow.BorderThickness = new Thickness(1);
            }
        }

        private void MinSize_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Maximising is done by hand to the work area, which excludes the taskbar. A window as
        /// wide as the work area counts as maximised and is restored to rcnormal. Otherwise its
        /// bounds are saved to rcnormal and it is stretched to the work area with no border.
        /// </summary>
        private void MaxSize_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow.WindowState != WindowState.Normal)
                mainWindow.WindowState = WindowState.Normal;

            if (mainWindow.ActualWidth == SystemParameters.WorkArea.Width)
            {
                mainWindow.BorderThickness = new Thickness(1);
                mainWindow.Left = rcnormal.Left;
                mainWindow.Top = rcnormal.Top;
                mainWindow.Width = rcnormal.Width;
                mainWindow.Height = rcnormal.Height;
            }
            else
            {
                mainWindow.BorderThickness = new Thickness(0);
                rcnormal = new Rect(mainWindow.Left, mainWindow.Top, mainWindow.Width, mainWindow.Height);
                mainWindow.Left = SystemParameters.WorkArea.Left;
                mainWindow.Top = SystemParameters.WorkArea.Top;
                Rect rc = SystemParameters.WorkArea;
                mainWindow.Width = rc.Width;
                mainWindow.Height = rc.Height;
            }
        }

        private void Cloase_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.Close();
        }

        /// <summary>
        /// Double-click detection. Each click starts a 300 ms timer that resets the counter. Trace:
        /// the first click sets i to 1; a second click 200 ms later sets i to 2, which is even, so
        /// the state toggles and i returns to 0. If the second click comes 400 ms later, the first
        /// timer has already reset i to 0, so it counts as a new first click.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.i++;
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            timer.Tick += (s, e1) =>
            {
                timer.IsEnabled = false;
                i = 0;
            };
            timer.IsEnabled = true;
            if (i % 2 == 0)
            {
                timer.IsEnabled = false;
                i = 0;
                mainWindow.WindowState = mainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {

            // Dragging is allowed only in Normal state. A manually maximised window gets its
            // border back as the drag begins.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (mainWindow.WindowState != WindowState.Normal)
                {
                    return;
                }

                Thickness tn = mainWindow.BorderThickness;
                if (mainWindow.ActualWidth == SystemParameters.WorkArea.Width
                    && tn.ToString().Equals("0,0,0,0"))
                {
                    mainWindow.BorderThickness = new Thickness(1);
                }
                mainWindow.DragMove();
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // DoOtherThreadTask relies on this assignment, so it must not be called before the
            // control has loaded.
            delDoOtherThreadTask = (DelDoOtherThreadTask)(DoOtherThreadTask);
        }

        public WindowManage GetWindowManage()
        {
            return this.winManage;
        }

        public StyleManage GetStyleManage()
        {
            return this.styleManage;
        }

        private void DoOtherThreadTask(UIElement element, string key, string value)
        {
            // Off the UI thread, the same method is re-run through the dispatcher, where
            // CheckAccess then returns true.
            if (!CheckAccess())
            {
                Dispatcher.Invoke(delDoOtherThreadTask, new object[] { element, key, value });
                return;
            }
        }
        public void SetWindowTop(WindowControl window)
        {
            // The loop casts each owned window to WindowControl, so every owned window must be of
            // that type.
            WindowCollection Ws = mainWindow.OwnedWindows;
            foreach (WindowControl w in Ws)
            {
                w.Topmost = false;
            }
            if (window != null)
            {
                if (window.Visibility == Visibility.Collapsed) window.Visibility = Visibility.Visible;
                // Setting Topmost on and then off raises the window above the others without
                // pinning it there.
                window.Topmost = true;
                window.Topmost = false;
            }

        }

        public void SetWindowHidden()
        {
            WindowCollection Ws = mainWindow.OwnedWindows;
            foreach (WindowControl w in Ws)
            {
                w.Visibility = Visibility.Hidden;
            }
        }
        public void ShowByWindow(UserControl _control, string controlName, string controlContent
           , WindowControl window)
        {
            // A null window means the panel has no window yet, so one is created from the control.
            // Otherwise the existing window is only brought to the front.
            if (window == null)
            {
                TaskBar.SetItemShowType(controlName, "window");
                
                PanelContainer.Children.Clear();
                LoadNewPanelControlByNewWindow(_control, controlName, controlContent,false);
            }
            SetWindowTop(window);
        }

        public void ShowByPanel(UserControl _control, string controlName, string controlContent
            , WindowControl item)
        {
            if (item != null)
            {
                // isAllClosed is false while item.DoClose runs; this class's DoClose removes the
                // taskbar entry only when it is true, and the entry is then retagged as "panel".
                this.isAllClosed = false;
                item.DoClose();
                isAllClosed = true;
            }

            TaskBar.SetItemShowType(controlName, "panel");
            LoadNewPanelControlByPanel(_control, controlName, controlContent,false);
        }
        /// <summary>
        /// Restarts the cascade at offset 0 and re-lays out every owned window in order, each 10
        /// pixels right and down from the one before.
        /// </summary>
        public void SetOpenOrder()
        {
            this.LeftA = TopA = 0;
            foreach (WindowControl w in mainWindow.OwnedWindows)
            {
                SetWindowPosition(w);
                w.Topmost = false;
                w.Show();
            }
        }
        /// <summary>
        /// The startup location only applies to a window's first Show, so windows shown before
        /// are centred on the main window by hand.
        /// </summary>
        public void SetOpenCenter()
        {
            this.LeftA = TopA = 0;
            foreach (WindowControl w in mainWindow.OwnedWindows)
            {
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.Left = mainWindow.Left + (mainWindow.ActualWidth - w.ActualWidth) / 2;
                w.Top = mainWindow.Top + (mainWindow.ActualHeight - w.ActualHeight) / 2;
                w.Show();
            }
        }
        /// <summary>
        /// Places a window below the menu and steps the cascade. For example, with a 40-pixel menu
        /// the first window lands at (0, 65) and the second at (10, 75).
        /// </summary>
        private void SetWindowPosition(WindowControl w)
        {
            w.WindowStartupLocation = WindowStartupLocation.Manual;
            w.Left = LeftA;
            w.Top = PanelMenu.ActualHeight + 25 + TopA;
            LeftA = LeftA + 10;
            TopA = TopA + 10;
        }

        /// <summary>
        /// Walks up the logical Parent chain and returns null when it reaches an element with no
        /// parent.
        /// </summary>
        public WindowControl GetWindow(FrameworkElement ui)
        {
            if (ui.Parent == null)
                return null;
            if (ui.Parent is WindowControl)
                return ui.Parent as WindowControl;
            return GetWindow(ui.Parent as FrameworkElement);
        }

        /// <summary>
        /// Opens a modal window near the given button: the button's offset inside control plus the
        /// hosting window's position, moved 50 pixels down. The control must sit inside a
        /// WindowControl for the position lookup.
        /// </summary>
        public void CreateCurrentWindow(UIElement element, UserControl control, UIElement button,int width,int height)
        {
            WindowControl win = new WindowControl();
            win.TitleBar.PanelContent.Children.Add(element);
            win.Background = StyleManage.Instance.GetBackgroundImage();
            win.Width = width;
            win.Height = height;
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            Point p = button.TransformToAncestor(control).Transform(new Point());
            win.Left = p.X + GetWindow(control).Left;
            win.Top = p.Y + GetWindow(control).Top+ 50;
            dialogStack.Push(win);
            win.ShowDialog();
        }

        public void CreateCenterWindow(UIElement element,int width,int height)
        {
            WindowControl win = new WindowControl();
            win.TitleBar.PanelContent.Children.Add(element);
            // A failed icon load is only logged, and the window still opens.
            try
            {
                win.TitleBar.WindowIcon.Width = 12;
                win.TitleBar.WindowIcon.Source = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/Resources/ico_menu.ico", UriKind.RelativeOrAbsolute));
            }
            catch (System.Exception ex)
            {
                Logger.LogError("CreateCenterWindow", "Error for init icon " + ex.Message);
            }
            win.TitleBar.WindowName.Text = "操作";
            win.Background = StyleManage.Instance.GetBackgroundImage();
            win.Width = width;
            win.Height = height;
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialogStack.Push(win);
            win.ShowDialog();
        }

        /// <summary>
        /// Unlike the other creators, this does not show the window: the caller shows it, and it is
        /// already on dialogStack.
        /// </summary>
        public WindowControl CreateDialog(UIElement dialog,int width,int height)
        {
            WindowControl win = new WindowControl();
            win.ResizeMode = ResizeMode.NoResize;
            win.TitleBar.PanelContent.Children.Add(dialog);
            win.TitleBar.WindowName.Text = "提示";
            win.TitleBar.MinSize.Visibility = Visibility.Hidden;
            win.TitleBar.MaxSize.Visibility = Visibility.Hidden;
            try
            {
                win.TitleBar.WindowIcon.Source = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/Resources/ico_warning.ico", UriKind.RelativeOrAbsolute));
            }
            catch (System.Exception ex)
            {
                Logger.LogError("CreateDialog", "Error for init icon " + ex.Message);
            }
            win.Background = StyleManage.Instance.GetBackgroundImage();
            win.Width = width;
            win.Height = height;
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialogStack.Push(win);
            return win;
        }

        /// <summary>
        /// Closes only the most recently pushed window; it does nothing when the stack is empty.
        /// </summary>
        public void CloseDialogByStack()
        {
            if (dialogStack == null || dialogStack.Count < 1)
            {
                return;
            }
            WindowControl dialog = dialogStack.Pop();
            dialog.Close();
        }


        public void LoadNewPanelControlByNewWindow(UserControl _control, string controlName, string controlContent,bool onlyPanel = false)
        {
            if (_control == null)
                return;
            // The control is detached from its current parent first, because WPF elements can have
            // only one logical parent; that parent is expected to be a DockPanel.
            DependencyObject obj = _control.Parent;
            if (obj != null)
                (obj as DockPanel).Children.Clear();
            WindowControl win = new WindowControl();
            win.TitleBar.PanelContent.Children.Add(_control);
            win.Owner = mainWindow;
            win.mainControl = this;
            win.TitleBar.WindowName.Text = controlContent;
            win.TitleBar.Background = StyleManage.Instance.GetDialogTitleBackground();
            win.Name = controlName;
            win.KeyUp +=
                new System.Windows.Input.KeyEventHandler(Win_KeyUp);
            win.ShowInTaskbar = showWindowInTaskbar;
            SetWindowPosition(win);
            try
            {
                Brush b = styleManage.GetBackgroundImage();
                if (b != null)
                {
                    win.Background = b;
                }


                BitmapImage bi = styleManage.GetIconByName("MainIcon.ico");
                if (bi != null)
                {
                    win.TitleBar.WindowIcon.Source = bi;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MainWindow.LoadNewPanelControlByNewWindow", _control.Name
                    + " Catch an exception : " + ex.Message);
            }
            win.Show();
            SetWindowTop(win);
            // RegisterName fails for a name that is already registered, so an older registration
            // under controlName is removed first.
            if (FindName(controlName) != null)
                UnregisterName(controlName);
            RegisterName(controlName, win);
        }


        /// <summary>
        /// The window is hidden, not minimised, so it stays in OwnedWindows and can be shown again
        /// by name.
        /// </summary>
        public void DoMinSizeClick(WindowControl item)
        {
            if (item == null)
                return;
            item.Visibility = Visibility.Hidden;
        }
        public void DoMaxSizeClick(WindowControl item)
        {
            if (item == null)
                return;
            // Moves the window's first hosted child back into the main panel, closing the window
            // on the way through ShowByPanel.
            UserControl control = item.TitleBar.PanelContent.Children[0] as UserControl;
            String con = item.TitleBar.WindowName.Text;
            ShowByPanel(control, item.Name, con, item);
        }

        void Win_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            WindowControl win = sender as WindowControl;
            if (win.Content is PanelTitleBar)
            {
                PanelTitleBar titleBar = win.Content as PanelTitleBar;
                if (titleBar == null)
                {
                    return;
                }

                if (titleBar.PanelContent.Children.Count < 1)
                {
                    return;
                }

            }
        }

        

        public void LoadNewPanelControlByPanel(UserControl _control, string controlName, string controlContent,bool onlyPanel)
        {
            if (PanelContainer != null && PanelContainer.Children != null)
            {
                DependencyObject obj = _control.Parent;
                if (obj != null)
                    (obj as DockPanel).Children.Clear();

                // Each call adds another KeyUp subscription to the control.
                _control.KeyUp += new System.Windows.Input.KeyEventHandler(Control_KeyUp);
                PanelContainer.Children.Clear();
                PanelContainer.Children.Add(_control);
            }
        }

        private void Control_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            
        }
        public void DoClose(WindowControl item)
        {
            if (isAllClosed == true)
                TaskBar.RemoveItemByName(item.Name);
            if (FindName(item.Name) != null)
                UnregisterName(item.Name);
            // Steps the cascade back one position, so the next window reuses the closed window's
            // slot; negative offsets are reset to 0.
            this.LeftA = this.LeftA - 10;
            this.TopA = this.TopA - 10;
            if (this.LeftA < 0 || this.TopA < 0)
            {
                this.LeftA = TopA = 0;
            }
        }

        void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
            }
        }

        private void AddControlToPanel(String controlName)
        {
            // The control comes from WindowManage by name and is detached from any DockPanel
            // parent before being docked.
            UserControl control = winManage.GetControlByName(controlName);
            DependencyObject obj = control.Parent;
            if (obj != null)
                (obj as DockPanel).Children.Clear();
            PanelContainer.Children.Clear();
            PanelContainer.Children.Add(control);
        }
    }
}
