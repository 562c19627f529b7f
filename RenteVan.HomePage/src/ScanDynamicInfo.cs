using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace RenteVan.HomePage
{
    /// <summary>
    /// Live state of the home page inspection. ScanSorce: -4 service unreachable, -3 scanning
    /// elsewhere, -2 not inspected, -1 interrupted, 0-100 the score. State: 0 idle, 1 scanning,
    /// 2 cancelling, 3 fixing. Every property raises its own change.
    /// </summary>
    public class ScanDynamicInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private int scanSorce;
        public int ScanSorce { get { return scanSorce; } set { Set(ref scanSorce, value, "ScanSorce"); } }

        private int state;
        public int State { get { return state; } set { Set(ref state, value, "State"); } }

        private string scanMsg;
        public string ScanMsg { get { return scanMsg; } set { Set(ref scanMsg, value, "ScanMsg"); } }

        private string scanMsg2;
        public string ScanMsg2 { get { return scanMsg2; } set { Set(ref scanMsg2, value, "ScanMsg2"); } }

        private string scanTime;
        public string ScanTime { get { return scanTime; } set { Set(ref scanTime, value, "ScanTime"); } }

        private int scanCount;
        public int ScanCount { get { return scanCount; } set { Set(ref scanCount, value, "ScanCount"); } }

        private int questionCount;
        public int QuestionCount { get { return questionCount; } set { Set(ref questionCount, value, "QuestionCount"); } }

        private int progressValue;
        public int ProgressValue { get { return progressValue; } set { Set(ref progressValue, value, "ProgressValue"); } }

        private int progressMaxValue;
        public int ProgressMaxValue { get { return progressMaxValue; } set { Set(ref progressMaxValue, value, "ProgressMaxValue"); } }

        private int previewCount;
        public int PreviewCount { get { return previewCount; } set { Set(ref previewCount, value, "PreviewCount"); } }

        private bool previewState;
        public bool PreviewState { get { return previewState; } set { Set(ref previewState, value, "PreviewState"); } }

        private bool existSysQuestion;
        public bool ExistSysQuestion { get { return existSysQuestion; } set { Set(ref existSysQuestion, value, "ExistSysQuestion"); } }

        private bool existWebQuestion;
        public bool ExistWebQuestion { get { return existWebQuestion; } set { Set(ref existWebQuestion, value, "ExistWebQuestion"); } }
    }

    /// <summary>
    /// The ScanSorce values below 0 that pick a panel of Page_S0; any other value shows the score.
    /// </summary>
    public enum ScanScoreStepE
    {
        ScanStepError = -4, // service unreachable
        Dir = -3,           // a scan is running (started elsewhere)
        File = -2,          // not inspected
        UpLoad = -1,        // inspection interrupted
    }

    public static class ByteExtensions
    {
        /// <summary>Decodes a UTF-8 byte name (the agent's file names) into a string.</summary>
        public static string ConvertUTF8ToUnicode(this byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
