/*
 * Builds receive-message filter conditions from a set of input controls and checks incoming
 * messages against them. Each condition is stored under a key made from an optional rule name and
 * a 1-based position. Each key gets its own combo box in the container and can also have a
 * distributor panel shown in its own window. CheckReceive reads the selected condition of each
 * combo box and asks InterceptorTools whether the message matches. The three dictionaries share
 * keys; DoAddCondition fills them together, and the close menu item or the clear button empties
 * them.
 */
using CalraNor;
using CalraNor.Common.Bean;
using CalraNor.Common.Types;
using CalraNor.Common.Utils;
using CalraNor.Views.Common.Beans;
using CalraNor.Views.Dialog.Type;
using CalraNor.Views.Items;
using CalraNor.Views.Panels;
using CalraNor.Views.Panels.Tools;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvraFen.Views.Panels.Network.Tools
{
    public class InterceptorBuilder
    {
        /// <summary>
        /// Combo box per condition key, such as "0", "3", "A:0" or "A:3"; its entries are that
        /// key's dictionary in conditions.
        /// </summary>
        private readonly Dictionary<string, PanelCombox> comboxs = new Dictionary<string, PanelCombox>();
        /// <summary>
        /// Per key, the conditions added so far, keyed by rule prefix plus condition text; this
        /// same dictionary instance is given to that key's combo box.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, ComboxItemBean>> conditions = new Dictionary<string, Dictionary<string, ComboxItemBean>>();
        /// <summary>
        /// Distributor panels by condition key; CheckReceive forwards matching messages to these.
        /// </summary>
        private readonly Dictionary<string, PanelRecvDistribute> distributes = new Dictionary<string, PanelRecvDistribute>();
        private readonly InterceptorBuilderArgs args;
        private bool isDistribute;

        /// <summary>
        /// Subscribes to the button and check box clicks, then fills the rule combo box with the
        /// rule prefixes.
        /// </summary>
        public InterceptorBuilder(InterceptorBuilderArgs args)
        {
            this.args = args;
            this.args.Commit.Click += BtnAddCondition_Click;
            this.args.Clear.Click += BtnClearCondition_Click;
            this.args.IsDistribute.Click += CbIsDistribute_Click;
            InitCombox();
        }

        private void InitCombox()
        {
            args.Rule.InitComBoBox(InterceptorTools.GetTypes());
        }

        /// <summary>
        /// Returns true if the selected condition of any combo box matches, and false when there
        /// are none. The loop does not stop at the first match, so every matching key with a
        /// distributor receives prefix plus info.
        /// </summary>
        public bool CheckReceive(string prefix, string info, bool isHex)
        {
            if (comboxs.Count < 1) return false;
            bool isFilter = false;
            foreach (var index in comboxs.Keys)
            {
                var combox = comboxs[index];
                var valueBean = new ParamBean("");
                // The combo box's selected value comes back in valueBean and is used as the
                // condition text.
                ThreadUtil.Instance.DoOtherThreadTask(args.User, combox, TypeOpera.KEY_GET_VALUE, valueBean);
                var condition = valueBean.value.ToString();
                // The key is passed as the index: DoCheckValue turns "A:3" into position 3, and
                // "0" into a contains check.
                var filter = InterceptorTools.DoCheckValue(index, condition, info, isHex);
                isFilter |= filter;
                if (filter && distributes.ContainsKey(index))
                {
                    distributes[index].WriteMessage(prefix + info);
                }
            }
            return isFilter;
        }

        private void BtnAddCondition_Click(object sender, RoutedEventArgs e)
        {
            // The limit counts keys, not conditions, because one key's combo box can hold many
            // conditions.
            if (comboxs.Count >= 10)
            {
                DialogTools.ShowPromptDialog("最多只能添加10个条件");
                return;
            }
            string ruleName = args.RuleName.Text;
            string condition = args.Condition.Text;
            string index = args.Index.Text;
            if (Util.IsNull(condition)) return;
            // A position, if given, must be digits that fit in an int.
            if (!Util.IsNull(index) && (!Util.IsNumber(index) || !int.TryParse(index, out _)))
            {
                DialogTools.ShowPromptDialog("位置下标必须为纯数字");
                return;
            }
            // Key choice: no name and no position gives "0"; position 3 alone gives "3"; name A
            // alone gives "A:0"; both give "A:3".
            if (Util.IsNull(ruleName) && Util.IsNull(index)) DoAddCondition("0", condition);
            else if (Util.IsNull(ruleName) && !Util.IsNull(index))
            {
                // Position 0 means contains matching and positions count from 1, so an explicit
                // position must be at least 1.
                if (int.Parse(index) < 1)
                {
                    DialogTools.ShowPromptDialog("位置下标必须大于0");
                    return;
                }
                DoAddCondition(index, condition);
            }
            else if (!Util.IsNull(ruleName) && Util.IsNull(index)) DoAddCondition(ruleName + ":0", condition);
            else DoAddCondition(ruleName + ":" + index, condition);
        }

        /// <summary>
        /// Creates the combo box and context menu for a new key, sets up or drops the key's
        /// distributor according to isDistribute, then adds the prefixed condition and selects it.
        /// </summary>
        private void DoAddCondition(string index, string condition)
        {
            if (!conditions.ContainsKey(index))
            {
                var conditionNew = new Dictionary<string, ComboxItemBean>();
                conditions.Add(index, conditionNew);
                var comboxNew = new PanelCombox();
                comboxNew.InitComBoBox(conditionNew);
                comboxNew.Width = 100;
                comboxs.Add(index, comboxNew);
                args.InterceptorContainer.Children.Add(comboxNew);
                ContextMenu contextMenu = new ContextMenu();
                MenuItem menu1 = new MenuItem
                {
                    Header = "打开分发器",
                    Tag = index
                };
                menu1.Click += DistributeM_Click;
                contextMenu.Items.Add(menu1);
                MenuItem menu3 = new MenuItem
                {
                    Header = "关闭分发器",
                    Tag = index
                };
                menu3.Click += CloseM_Click;
                contextMenu.Items.Add(menu3);
                comboxNew.ContextMenu = contextMenu;
            }
            // When distribution is on, a distributor is created if needed and its window is opened
            // or brought to the front. When it is off, the key's distributor is dropped, so
            // CheckReceive stops forwarding to it.
            if (isDistribute)
            {
                if (!distributes.ContainsKey(index))
                {
                    var distributeNew = new PanelRecvDistribute();
                    distributes.Add(index, distributeNew);
                }
                MainControl mc = RenbeviaParams.Instance.AppMainWindow;
                // Returning here without a main window also skips adding the condition below.
                if (mc == null) return;
                // Window names drop colons, so key "A:3" maps to "RecvDistributeA3".
                var show = index.Replace(":", "");
                var window = mc.FindName("RecvDistribute" + show) as WindowControl;
                if (window == null) mc.LoadNewPanelControlByNewWindow(distributes[index], "RecvDistribute" + show, "消息分发:" + show);
                mc.SetWindowTop(window);
            }
            else
            {
                if (distributes.ContainsKey(index)) distributes.Remove(index);
            }
            var conditionSearch = conditions[index];
            // The selected rule prefix is prepended, so "@=:" plus "AB" gives "@=:AB", the form
            // InterceptorTools parses.
            var newValue = args.Rule.GetValue() + condition;
            if (!conditionSearch.ContainsKey(newValue))
            {
                // For keys other than "0", the shown text starts with the key, for example
                // "3@=:AB".
                conditionSearch.Add(newValue, index.Equals("0") ? new ComboxItemBean(newValue, newValue) : new ComboxItemBean(newValue, index + newValue));
                comboxs[index].Refresh();
                // SetValue takes the 0-based index, and the just-added item is the last one in
                // insertion order.
                comboxs[index].SetValue(conditionSearch.Count - 1);
            }
            else
            {
                comboxs[index].SetValue(newValue);
            }
        }

        /// <summary>
        /// Opens the distributor window for the key stored in the menu's Tag, creating the panel if
        /// needed.
        /// </summary>
        private void DistributeM_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menu)) return;
            object tag = menu.Tag;
            if (tag == null || Util.IsNull(tag.ToString())) return;
            var index = tag.ToString();

            MainControl mc = RenbeviaParams.Instance.AppMainWindow;
            if (mc == null) return;
            var show = index.Replace(":", "");
            var window = mc.FindName("RecvDistribute" + show) as WindowControl;
            if (window == null)
            {
                if (!distributes.ContainsKey(index))
                {
                    var distributeNew = new PanelRecvDistribute();
                    distributes.Add(index, distributeNew);
                }
                mc.LoadNewPanelControlByNewWindow(distributes[index], "RecvDistribute" + show, "消息分发:" + show);
            }
            mc.SetWindowTop(window);
        }

        /// <summary>
        /// Removes the key's combo box, conditions and distributor, then closes its distributor
        /// window if one is found.
        /// </summary>
        private void CloseM_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menu)) return;
            object tag = menu.Tag;
            if (tag == null || Util.IsNull(tag.ToString())) return;
            var index = tag.ToString();
            if (!comboxs.ContainsKey(index)) return;
            args.InterceptorContainer.Children.Remove(comboxs[index]);
            if (conditions.ContainsKey(index)) conditions.Remove(index);
            if (comboxs.ContainsKey(index)) comboxs.Remove(index);
            if (distributes.ContainsKey(index)) distributes.Remove(index);

            MainControl mc = RenbeviaParams.Instance.AppMainWindow;
            if (mc == null) return;
            var show = index.Replace(":", "");
            if (mc.FindName("RecvDistribute" + show) is WindowControl window) window.DoClose();
        }

        private void BtnClearCondition_Click(object sender, RoutedEventArgs e)
        {
            if (DialogTools.ShowConfirmDialog("确认清空当前所有的过滤条件？") != DialogResult.OK) return;
            conditions.Clear();
            comboxs.Clear();
            distributes.Clear();
            args.InterceptorContainer.Children.Clear();
        }

        private void CbIsDistribute_Click(object sender, RoutedEventArgs e)
        {
            isDistribute = args.IsDistribute.IsChecked == true;
        }
    }

    /// <summary>
    /// Controls the builder wires up. RuleName, Condition and Index supply the key and condition
    /// text, Rule supplies the prefix, and InterceptorContainer holds the per-key combo boxes.
    /// </summary>
    public class InterceptorBuilderArgs
    {
        public UserControl User { get; set; }
        public TextBox RuleName { get; set; }
        public TextBox Condition { get; set; }
        public TextBox Index { get; set; }
        public PanelCombox Rule { get; set; }
        public Button Commit { get; set; }
        public Button Clear { get; set; }
        public StackPanel InterceptorContainer { get; set; }
        public CheckBox IsDistribute { get; set; }
    }
}
