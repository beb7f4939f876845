/*
 * Keeps an editable list of key/value rules shown in a grid. The list is stored twice: a DataTable
 * for display, and a dictionary that GetRules hands out. Every add goes through AddContent, which
 * refuses a key already in the table and then writes the pair to both stores; the grid's delete
 * button removes the pair from both, so the two stay in step. Rules come either from the input
 * boxes, where the key is built from an optional name, an optional position and the rule-type
 * combo's value, or from a file read by FileUtil. The table can be saved back to such a file.
 */
using CalraNor.Common.Utils;
using CalraNor.Views.Items;
using CalraNor.Views.Panels.Tools;
using EvraFen.Views.Panels.Network.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace EvraFen.Views.Panels.Network
{
    /// <summary>
    /// Interaction logic for PanelConfig.xaml
    /// </summary>
    public partial class PanelConfig : UserControl
    {
        public const string PanelName = nameof(PanelConfig);
        /// <summary>
        /// Grid source with two string columns, key and value; its rows and the rules dictionary
        /// hold the same pairs.
        /// </summary>
        private readonly DataTable dt;
        private readonly Dictionary<string, string> rules = new Dictionary<string, string>();
        public PanelConfig()
        {
            InitializeComponent();
            dt = new DataTable();
            dt.Columns.Add("key", typeof(string));
            dt.Columns.Add("value", typeof(string));
            this.DataGridContentList.ItemsSource = dt.DefaultView;
            // The rule-type combo is filled from InterceptorTools.GetTypes(); its selected value
            // becomes part of every key built by DoAddCondition.
            PcbRule.InitComBoBox(InterceptorTools.GetTypes());
        }

        /// <summary>
        /// Returns the live dictionary itself, so later adds, loads and deletes show up in what the
        /// caller holds.
        /// </summary>
        public Dictionary<string, string> GetRules()
        {
            return rules;
        }

        private void BtnSaveRule_Click(object sender, RoutedEventArgs e)
        {
            // An empty table is not written; the prompt is shown and no file dialog opens.
            if (dt.Rows.Count < 1)
            {
                DialogTools.ShowPromptDialog("当前无数据, 导出操作取消");
            }else
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    FileName = "Rule.Config"
                };
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                string path = saveFileDialog.FileName;
                // Write errors are logged inside FileUtil and not raised, so the completion prompt
                // follows either way.
                FileUtil.WriteConfigFile(path, dt);
                DialogTools.ShowPromptDialog("操作完成");
            }
        }

        private void BtnLoadRule_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            if(openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            string path = openFileDialog.FileName;
            // A read error yields only the pairs read before it, possibly none; null and empty are
            // both treated as no data.
            var contents = FileUtil.ReadConfigFile(path);
            if(contents == null || contents.Count < 1)
            {
                DialogTools.ShowPromptDialog("无数据");
            }
            else
            {
                // Any answer other than OK clears both stores first, so the file replaces the
                // rules. OK appends, and each key already present is refused by AddContent with
                // its own prompt.
                var dialogResult = DialogTools.ShowConfirmDialog("是否追加,注意!所有重复键会被忽略", CalraNor.Views.Dialog.Type.DialogTypes.OK_CACEL);
                if(dialogResult != CalraNor.Views.Dialog.Type.DialogResult.OK)
                {
                    dt.Rows.Clear();
                    rules.Clear();
                }
                foreach(var item in contents)
                {
                    AddContent(item.Key, item.Value);
                }
            }

        }

        /// <summary>
        /// Key layout is prefix, then combo value, then condition, where prefix "0" means none.
        /// With combo value V and condition abc: index "3" gives "3Vabc", name n with no index
        /// gives "n:0Vabc", and name n with index 2 gives "n:2Vabc".
        /// </summary>
        private void DoAddCondition(string index, string condition)
        {
            string body = PcbRule.GetValue() + condition;
            string rule;
            if (index.Equals("0"))
            {
                rule = body;
            }else
            {
                rule = index + body;
            }
            AddContent(rule, TbRuleValue.Text);
        }

        private void BtnAddRule_Click(object sender, RoutedEventArgs e)
        {
            if (TbRuleValue.Text.IsNull())
            {
                DialogTools.ShowPromptDialog("内容值不能为空");
                return;
            }

            string condition = TbRuleKey.Text;
            string name = TbRuleName.Text;
            string index = TbRuleIndex.Text;
            if (condition.IsNull())
            {
                return;
            }
            // An empty position is allowed; a non-empty one must be digits that also fit an int.
            if (!index.IsNull() && (!index.IsNumber() || !int.TryParse(index, out _)))
            {
                DialogTools.ShowPromptDialog("位置下标必须为纯数字");
                return;
            }

            // Four cases, chosen by which of name and position were given. Only the bare-position
            // case further requires a value of at least 1, so "0" or "00" is refused there.
            if (name.IsNull() && index.IsNull())
            {
                DoAddCondition("0", condition);
            }else if (name.IsNull() && !index.IsNull())
            {
                // The check above has refused digit strings too long for an int.
                if (int.Parse(index) < 1)
                {
                    DialogTools.ShowPromptDialog("位置下标必须大于0");
                    return;
                }
                else
                {
                    DoAddCondition(index, condition);
                }
            }else if (!name.IsNull() && index.IsNull())
            {
                DoAddCondition(name + ":0", condition);
            }else
            {
                DoAddCondition(name + ":" + index, condition);
            }
        }

        private void AddContent(string key, string value)
        {
            // Linear scan with case-sensitive string equality. The table, not the dictionary,
            // decides duplicates, so rules.Add below cannot collide while both stores match.
            foreach (DataRow item in dt.Rows)
            {
                if (!item["key"].Equals(key))
                {
                    continue;
                }
                DialogTools.ShowPromptDialog("关键字'" + key + "'已存在");
                return;
            }
            var newRow = dt.NewRow();
            newRow["key"] = key;
            newRow["value"] = value;
            dt.Rows.Add(newRow);
            rules.Add(key, value);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row's delete button carries its DataRowView as DataContext; any other
                // sender or context is ignored.
                if (!(sender is Button button))
                {
                    return;
                }
                if(!(button.DataContext is DataRowView row))
                {
                    return;
                }
                // Both stores lose the pair; any exception is caught and shown as a prompt instead
                // of propagating.
                rules.Remove(row["key"].ToString());
                dt.Rows.Remove(row.Row);
            }
            catch (Exception ex)
            {
                DialogTools.ShowPromptDialog("删除发生异常:" + ex.Message);
            }
        }
    }
}
