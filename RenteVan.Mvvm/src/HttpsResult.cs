namespace RenteVan.Mvvm
{
    /// <summary>
    /// 云中心接口返回结果：errorcode 为 "0" 表示成功
    /// </summary>
    public class HttpsResult
    {
        public string errorcode { get; set; }

        public string errormeg { get; set; }

        public string extramsg { get; set; }

        public object data { get; set; }
    }
}
