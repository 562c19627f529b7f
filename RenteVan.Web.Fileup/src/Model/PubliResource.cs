/*
 * Extension methods map rule records between the service model and the notifying UI wrapper,
 * copying the path and the extension array reference. Mapping toward the service normalizes the
 * path with LinuxConvert. A null input yields null in both directions.
 */
using System;
using AsveSecModelControl = JRpc.AsveSecModelControl;
namespace RenteVan.Web.Fileup.Model
{
    public static class PubliResource
    {
        ///<summary>
        ///将webFileup转为 WebFileupInfo_UI
        ///</summary>
        public static WebAntiFileUpInfo_UI Convert(this AsveSecModelControl.WebAntiFileUpInfo webFileup)
        {
            if (webFileup == null)
                return null;
            return new WebAntiFileUpInfo_UI()
            {
                path = webFileup.path,
                filt_ext = webFileup.filt_ext
            };

        }
        ///<summary>
        ///将WebFileupInfo_UI 转为 webFileup
        ///</summary>
        public static AsveSecModelControl.WebAntiFileUpInfo Convert(this WebAntiFileUpInfo_UI webFileup)
        {
            if (webFileup == null)
                return null;
            // Writes the normalized path back into the UI object too, so the caller's item shows
            // the path as it was sent.
            webFileup.path = RenteVan.Mvvm.CommonResource.LinuxConvert(webFileup.path, "");
            return new AsveSecModelControl.WebAntiFileUpInfo()
            {
                path = webFileup.path,
                filt_ext = webFileup.filt_ext
            };
        }
    }
}
