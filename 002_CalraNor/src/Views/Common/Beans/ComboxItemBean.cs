/*
 * A dropdown option that pairs the value to store with the text to show.
 */
namespace CalraNor.Views.Common.Beans
{
    /// <summary>
    /// 下拉列表选项：Key为选中值，Value为显示文本
    /// </summary>
    public class ComboxItemBean
    {
        public ComboxItemBean(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
