/*
 * Builds HTTPS endpoint URLs for APIType values. The host comes from config.xml, is read once and
 * cached in a static field, and falls back to a built-in host if reading fails.
 */
namespace RenteVan.Mvvm
{
    public static class API
    {
        const string default_api_path = "api.cloudcenter.example";

        private static string apiPath;
        private static string APIPath
        {
            get
            {
                if (string.IsNullOrEmpty(apiPath))
                {
                    try
                    {
                        var xdoc = ClientConfig.GetXmlDocument("config.xml");
                        var node = xdoc.SelectSingleNode("//rentevan/Process/Data/var[@name='cloud_center']");
                        apiPath = node.Attributes["value"].Value;
                    }
                    catch
                    {
                        // If the file, the node or its value attribute is missing, the exception
                        // is caught here and the default host is cached instead.
                        apiPath = default_api_path;
                    }
                    return apiPath;
                }
                else
                {
                    return apiPath;
                }
            }
        }
        public static string GetAPIUrl(this APIType type)
        {
            if (type == APIType.UploadImage)
            {
                return "https://" + APIPath + "/server/" + type.ToString();
            }
            else
            {
                return string.Format("https://{0}/client/{1}", APIPath, type.ToString());
            }
        }
    }
}
