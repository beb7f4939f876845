/*
 * Supplies the interface's fixed colours as shared solid brushes and loads icon files from the
 * configured image folder. A single instance is created on first use.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalraNor.Views.Common
{
    /// <summary>
    /// 界面样式：纯色画刷与图标
    /// </summary>
    public class StyleManage
    {
        #region singleton
        /// <summary>
        /// Created on first access to Instance and kept for the program's lifetime.
        /// </summary>
        private static StyleManage instance;

        public static StyleManage Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new StyleManage();
                }

                return instance;
            }
        }

        private StyleManage()
        {
        }
        #endregion

        public Brush GetTitleBackground()
        {
            return Brushes.SteelBlue;
        }

        public Brush GetDialogTitleBackground()
        {
            return Brushes.LightSteelBlue;
        }

        public Brush GetBackgroundImage()
        {
            return Brushes.WhiteSmoke;
        }

        public Brush GetFontColor()
        {
            return Brushes.Black;
        }

        public Brush GetReceiveColor()
        {
            return Brushes.DarkGreen;
        }

        /// <summary>
        /// 读取RenbeviaParams.imagePath下的图标，文件不存在时返回null
        /// </summary>
        public BitmapImage GetIconByName(string name)
        {
            // The folder and the name are joined as plain strings, so imagePath must end with a
            // separator: "Images/" plus "logo.png" gives "Images/logo.png". A relative path
            // resolves against the current directory.
            string path = Path.GetFullPath(RenbeviaParams.imagePath + name);
            if (!File.Exists(path))
            {
                return null;
            }
            return new BitmapImage(new Uri(path));
        }
    }
}
