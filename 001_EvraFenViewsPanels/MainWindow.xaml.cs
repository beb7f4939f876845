/*
 * Builds the main window's content: a MainControl gets its menu manager and its home page, and is
 * then placed into this window with the configured title and version.
 */
using System.Windows;
using CalraNor;
using CalraNor.Views.Panels.Controls;
using EvraFen.Common;

namespace EvraFen
{
    /// <summary>
    /// 主窗体：SetMainWindows把MainControl放入窗体的标题栏面板中
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainControl main = new MainControl();
            // The result is not stored here; the base constructor hands it to the control's menu
            // bar through SetMenuManage.
            new MenuManage(main);
            main.SetHomePage(PanelMainLogger.PANEL_NAME);
            main.SetMainWindows(this, RenbeviaParams.Title, RenbeviaParams.Version);
        }
    }
}
