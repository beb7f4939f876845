/*
 * Combines a DatePicker with hour, minute and second combo boxes into one date-time editor. Each
 * combo box's item index equals its numeric value, so SetTime and the parsing in SetDateTime can
 * select by index directly, and GetDateTime combines the date with the three combo box texts
 * through TimeUtil.
 */
using CalraNor.Common.Log;
using CalraNor.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalraNor.Views.Panels.Tools
{
    /// <summary>
    /// PanelDataTime.xaml 的交互逻辑
    /// </summary>
    public partial class PanelDataTime : UserControl
    {
        public PanelDataTime()
        {
            InitializeComponent();

            initComBoBox();
        }

        private void initComBoBox()
        {
            // Fills hours 0 to 23 and minutes and seconds 0 to 59, with each value at the index
            // equal to that value.
            for(int i = 0; i < 24; i++)
            {
                ComboBoxHour.Items.Add(TimeUtil.doGetTimeForTwo(i.ToString() + ""));
            }

            for (int i = 0; i < 60; i++)
            {
                ComboBoxMinute.Items.Add(TimeUtil.doGetTimeForTwo(i.ToString() + ""));
            }

            for (int i = 0; i < 60; i++)
            {
                ComboBoxSecond.Items.Add(TimeUtil.doGetTimeForTwo(i.ToString() + ""));
            }

            ComboBoxHour.SelectedIndex = 0;
            ComboBoxMinute.SelectedIndex = 0;
            ComboBoxSecond.SelectedIndex = 0;
        }

        public void SetTime(int hour, int minute, int second)
        {
            // Indices match the values, so SetTime(8, 5, 9) selects 08, 05 and 09 if
            // doGetTimeForTwo pads to two digits; an out-of-range value is not checked here.
            ComboBoxHour.SelectedIndex = hour;
            ComboBoxMinute.SelectedIndex = minute;
            ComboBoxSecond.SelectedIndex = second;
        }

        public void SetDate(int year, int mouth, int day)
        {
            // Adds relative offsets to the date already chosen rather than setting an absolute
            // date; if no date is selected, SelectedDate.Value throws InvalidOperationException.
            PickerDateTime.SelectedDate = PickerDateTime.SelectedDate.Value.AddYears(year).AddMonths(mouth).AddDays(day);
        }

        public void SetDateTime(string datetime)
        {
            try
            {
                if (!Util.IsDate(datetime))
                {
                    return;
                }

                DateTime time = DateTime.Parse(datetime);

                PickerDateTime.SelectedDate = time;

                // The time is taken from the text after the first space and must have three
                // colon-separated parts. A string with no time part throws here and is logged, but
                // the date set above remains.
                string midTime = datetime.Split(' ')[1];
                string[] array = midTime.Split(':');

                SetTime(int.Parse(array[0]), int.Parse(array[1]), int.Parse(array[2]));

            }
            catch(Exception e)
            {
                Logger.LogError("SetDateTime", "时间设置错误：" + e.Message);
            }

        }

        public string GetDateTime()
        {
            // The date's ToString follows the current culture and includes a time part; this whole
            // string is passed to TimeUtil together with the combo box texts.
            string selected = PickerDateTime.SelectedDate.Value.ToString();

            string hour = ComboBoxHour.Text;
            string minute = ComboBoxMinute.Text;
            string second = ComboBoxSecond.Text;

            return TimeUtil.createQueryTimeStamp(selected, hour, minute, second);
        }

    }
}
