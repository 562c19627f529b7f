/*
 * Serializable, bindable data point carrying an X value, two Y values, a description, a timestamp
 * and a tag object. Each setter stores the value and raises PropertyChanged only when the new
 * value differs.
 */
using System;
using System.ComponentModel;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 坐标类
    /// </summary>
    [Serializable]
    public class PointEx : INotifyPropertyChanged
    {
        #region 字段
        double x;
        double y;
        double y2;
        string desc;
        DateTime dTime;
        object tag;
        #endregion

        public double X
        {
            get { return x; }
            set
            {
                // Doubles compare with !=, and NaN never equals itself, so assigning NaN to X, Y
                // or Y2 raises PropertyChanged each time, even when NaN is already stored.
                if (x != value)
                {
                    x = value;
                    OnPropertyChanged("X");
                }
            }
        }

        public double Y
        {
            get { return y; }
            set
            {
                if (y != value)
                {
                    y = value;
                    OnPropertyChanged("Y");
                }
            }
        }

        public double Y2
        {
            get { return y2; }
            set
            {
                if (y2 != value)
                {
                    y2 = value;
                    OnPropertyChanged("Y2");
                }
            }
        }

        public string Desc
        {
            get { return desc; }
            set
            {
                if (desc != value)
                {
                    desc = value;
                    OnPropertyChanged("Desc");
                }
            }
        }

        public DateTime DTime
        {
            get { return dTime; }
            set
            {
                // DateTime equality compares ticks only, so the same instant with a different Kind
                // counts as no change.
                if (dTime != value)
                {
                    dTime = value;
                    OnPropertyChanged("DTime");
                }
            }
        }

        public object Tag
        {
            get { return tag; }
            set
            {
                // Reference comparison: an equal but distinct object, such as another boxed copy
                // of the same number, counts as a change.
                if (tag != value)
                {
                    tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
