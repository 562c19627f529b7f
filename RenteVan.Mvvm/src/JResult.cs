namespace RenteVan.Mvvm
{
    /// <summary>
    /// 操作结果：成功与否、消息（云中心接口为返回的JSON）和附带对象
    /// </summary>
    public class JResult
    {
        public bool Result { get; set; }

        public string Message { get; set; }

        public object Tag { get; set; }
    }

    /// <summary>
    /// 云中心客户端，结果为 JResult
    /// </summary>
    public class JWebClient : JWCF.JWebClient<JResult>
    {
        public JWebClient()
            : base((success, message) => new JResult { Result = success, Message = message })
        {
        }
    }
}
