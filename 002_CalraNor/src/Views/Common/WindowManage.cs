/*
 * Keeps interface controls in a single name-to-control table, created on first use, so that panels
 * can be stored once and found again by name.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace CalraNor.Views.Common
{
    /// <summary>
    /// 按名称管理界面控件
    /// </summary>
    public class WindowManage
    {
        #region singleton
        private static WindowManage instance;

        public static WindowManage Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WindowManage();
                }

                return instance;
            }
        }

        private WindowManage()
        {
        }
        #endregion

        /// <summary>
        /// 控件列表： controlName, control
        /// </summary>
        private readonly Dictionary<string, UserControl> controls = new Dictionary<string, UserControl>();

        /// <summary>
        /// 添加控件，已存在同名控件时只有isCover为true才替换
        /// </summary>
        public void AddControl(string name, UserControl control, bool isCover)
        {
            // With "A" already stored, isCover false keeps the old control, and true replaces it.
            if (controls.ContainsKey(name) && !isCover)
            {
                return;
            }
            controls[name] = control;
        }

        /// <summary>
        /// 获取控件，不存在时返回null
        /// </summary>
        public UserControl GetControlByName(string name)
        {
            UserControl control;
            // An unknown name gives null; a null name makes the dictionary throw.
            controls.TryGetValue(name, out control);
            return control;
        }

        public void RemoveControl(string name)
        {
            // Removing a name that is not stored does nothing.
            controls.Remove(name);
        }
    }
}
