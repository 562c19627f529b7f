/*
 * Holds a start and end time as "HH:mm" text for a dialog and checks that the range runs forward
 * within one day. The save command is enabled while the two texts differ. Save turns each text
 * into a number by removing the colon and accepts only a start strictly below the end.
 * TimeRangeValue gives the accepted range as one "begin - end" string.
 */
using System;

using RenteVan.Mvvm;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;



namespace RenteVan.LoginRestrict.ViewModel
{
    /// <summary>
    /// 时间范围对应的ViewModel
    /// </summary>
    public class JTimeRangeViewModel :DialogViewModel
    {
        #region TimeBegin 起始时间

        string timeBegin;
        /// <summary>
        /// 起始时间
        /// </summary>
        public string TimeBegin
        {
            get { return timeBegin; }
            set
            {
                if (timeBegin != value)
                {
                    timeBegin = value;
                    RaisePropertyChanged("TimeBegin");
                }
            }
        }

        #endregion


        #region TimeEnd 结束时间

        string timeEnd;
        /// <summary>
        /// 结束时间
        /// </summary>
        public string TimeEnd
        {
            get { return timeEnd; }
            set
            {
                if (timeEnd != value)
                {
                    timeEnd = value;
                    RaisePropertyChanged("TimeEnd");
                }
            }
        }

        #endregion


        #region IntTimeBegin 用Int表示的起始时间

        /// <summary>
        /// 用Int表示的起始时间
        /// </summary>
        private int IntTimeBegin
        {
            get
            {
                if (string.IsNullOrEmpty(TimeBegin)) return 0;

                // Removing the colon gives a number that orders like the clock: "08:30" becomes
                // 830 and "17:05" becomes 1705. If anything other than digits remains, int.Parse
                // throws a FormatException.
                return int.Parse(TimeBegin.Replace(":", ""));
            }
        }

        #endregion


        #region IntTimeEnd 用Int表示的结束时间

        /// <summary>
        /// 用Int表示的结束时间
        /// </summary>
        private int IntTimeEnd
        {
            get
            {
                if (string.IsNullOrEmpty(TimeEnd)) return 0;

                return int.Parse(TimeEnd.Replace(":", ""));
            }
        }

        #endregion


        #region TimeRangeValue 时间范围

        /// <summary>
        /// 时间范围
        /// </summary>
        public string TimeRangeValue
        {
            get { return string.Format("{0} - {1}", TimeBegin, TimeEnd); }
        }
        #endregion


        public JTimeRangeViewModel()
        {
            // The defaults cover the whole day, 0 to 2359 once parsed.
            timeBegin = "00:00";
            timeEnd = "23:59";
            DlgTitle = "设置时间范围";

            SaveCommand = new RelayCommand<object>(Save,
                v =>
                {
                    // This compares text only, so "8:00" and "08:00" count as different here. Both
                    // parse to 800, and Save then refuses them.
                    return TimeBegin != TimeEnd;
                });
        }

        /// <summary>
        /// 保存结果值
        /// </summary>
        private void Save(object para)
        {
            // A range that crosses midnight, such as "22:00 - 06:00" (2200 >= 600), is refused,
            // and so are equal values. DialogResult stays unset in both cases.
            if (IntTimeBegin >= IntTimeEnd)
            {
                MessageBox.Show("开始时间必须小于结束时间。");
                return;
            }

            DialogResult = true;
        }
    }
}
