using System.Threading;
using System.Xml;
using JRpc.DataTransfer;
using RenteVan.Mvvm;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>
    /// Settings documents of anti-leech (RenteVan.Web.Leech), path redirect (RenteVan.Web.Redirect) and web security rules (RenteVan.Web.Security):
    /// fetched from the agent, edited as each page's job edits them, saved and read back.
    /// </summary>
    [Collection("CommonResource")]
    public class WebRulesTests
    {
        const string Leech = "script/rentevan_config_web_leech.xml";
        const string Redirect = "script/rentevan_config_web_redirect.xml";
        const string Secure = "script/rentevan_config_web_secure.xml";

        static XmlDocumentViewModel Connect(string host)
        {
            CommonResource.MainWindowType = (int)MainWindowType.Server;
            CommonResource.SelectServer = new MachineInfo { newMachineId = host, ip = host };
            return XmlDocumentViewModel.CreateInstance(host);
        }

        static XmlDocument Reread(XmlDocumentViewModel docs, string path)
        {
            docs.ClearCahceXml(path);
            return docs.GetXmlDocument(path);
        }

        /// <summary>An element holding one CDATA section, as the pages write every text.</summary>
        static XmlNode CData(XmlDocument doc, XmlNode parent, string name, string text)
        {
            XmlNode node = doc.CreateElement(name);
            node.AppendChild(doc.CreateCDataSection(text));
            return parent.AppendChild(node);
        }

        [Fact]
        public void Leech_trust_domain_extensions_and_init_field_are_kept()
        {
            var docs = Connect("leech-host");
            XmlDocument doc = docs.GetXmlDocument(Leech);

            XmlNode trust = doc.CreateElement("item");
            CData(doc, trust, "local_sites", "shop");
            CData(doc, trust, "local_path", @"D:\www\shop");
            XmlNode domains = trust.AppendChild(doc.CreateElement("trust_domain"));
            CData(doc, domains, "item", "a.example");
            CData(doc, domains, "item", "b.example");
            doc.SelectSingleNode("//config/rule_leech_trust_domain").AppendChild(trust);
            XmlNode session = doc.SelectSingleNode("//config/rule_leech_session_ext_list");
            Assert.NotNull(session.SelectSingleNode("item[text()='zip']"));
            session.RemoveChild(session.SelectSingleNode("item[text()='zip']"));
            CData(doc, session, "item", "7z");
            doc.SelectSingleNode("//config/rule_key_changed_time/@value").Value = "60";
            doc.SelectSingleNode("//config/rule_anti_session_leech_on/@bool").Value = "1";
            Assert.True(docs.SaveXmlDocument(Leech, doc));

            XmlDocument back = Reread(docs, Leech);
            XmlNode item = back.SelectSingleNode("rentevan_config/config/rule_leech_trust_domain/item");
            Assert.Equal("shop", item["local_sites"].InnerText);
            Assert.Equal(2, item.SelectNodes("trust_domain/item").Count);
            Assert.Equal("rar7z", back.SelectSingleNode("//config/rule_leech_session_ext_list").InnerText);
            Assert.Equal("60", back.SelectSingleNode("//config/rule_key_changed_time/@value").Value);
            Assert.Equal("1", back.SelectSingleNode("//config/rule_anti_session_leech_on/@bool").Value);
        }

        [Fact]
        public void Redirect_rule_is_kept_found_as_duplicate_on_its_site_only_and_deleted()
        {
            var docs = Connect("redirect-host");
            XmlDocument doc = docs.GetXmlDocument(Redirect);

            XmlElement rule = doc.CreateElement("item");
            rule.SetAttribute("item_power", "1");
            CData(doc, rule, "local_sites", "shop");
            CData(doc, rule, "local_path", @"D:\www\shop");
            CData(doc, rule, "oldname", "/admin/login.php");
            CData(doc, rule, "newname", "/door");
            doc.SelectSingleNode("//config/rule_web_redirect").AppendChild(rule);
            Assert.True(docs.SaveXmlDocument(Redirect, doc));

            // The query the page's add runs to refuse a second rule with the same old address.
            const string dup = "//config/rule_web_redirect/item[oldname[text()='{0}'] and local_sites[text()='{1}']]";
            XmlDocument back = Reread(docs, Redirect);
            Assert.NotNull(back.SelectSingleNode(string.Format(dup, "/admin/login.php", "shop")));
            Assert.Null(back.SelectSingleNode(string.Format(dup, "/admin/login.php", "Default Web Site")));

            XmlNode kept = back.SelectSingleNode("//config/rule_web_redirect/item");
            kept.ParentNode.RemoveChild(kept);
            Assert.True(docs.SaveXmlDocument(Redirect, back));
            Assert.Empty(Reread(docs, Redirect).SelectNodes("//config/rule_web_redirect/item"));
        }

        [Fact]
        public void Security_custom_rule_flags_for_all_and_method_list_are_kept()
        {
            var docs = Connect("secure-host");
            XmlDocument doc = docs.GetXmlDocument(Secure);

            XmlElement custom = doc.CreateElement("item");
            custom.SetAttribute("check_url", "1");
            custom.SetAttribute("check_cookie", "0");
            custom.SetAttribute("check_post", "1");
            custom.SetAttribute("id", "400");
            CData(doc, custom, "rule", "eval\\(");
            CData(doc, custom, "description", "eval");
            doc.SelectSingleNode("//config/rule_user_custom").AppendChild(custom);
            foreach (XmlNode item in doc.SelectNodes("//config/*[@group='rule']/item"))
                item.Attributes["check_cookie"].Value = "1";
            CData(doc, doc.SelectSingleNode("//config/anti_method_filter_on"), "item", "PUT");
            Assert.True(docs.SaveXmlDocument(Secure, doc));

            XmlDocument back = Reread(docs, Secure);
            Assert.Equal("eval\\(", back.SelectSingleNode("//config/rule_user_custom/item[@id='400']/rule").InnerText);
            Assert.Equal(5, back.SelectNodes("//config/*[@group='rule']/item[@check_cookie='1']").Count);
            Assert.Equal("GETPOSTPUT", back.SelectSingleNode("//config/anti_method_filter_on").InnerText);
        }

        [Fact]
        public void Security_reset_brings_back_the_shipped_rules()
        {
            var docs = Connect("reset-host");
            XmlDocument doc = docs.GetXmlDocument(Secure);
            CData(doc, doc.SelectSingleNode("//config/rule_user_custom"), "item", "x");
            Assert.True(docs.SaveXmlDocument(Secure, doc));

            bool restored = false;
            var done = new ManualResetEvent(false);
            var service = new DataTransfer();
            service.restore_default_config_end += (ec, user_param) => { restored = ec; done.Set(); };
            service.call_restore_default_config_async(CommonResource.GetServer("reset-host").hids, "rentevan_config_web_secure.xml", null);
            Assert.True(done.WaitOne(5000));
            Assert.True(restored);

            Assert.Empty(Reread(docs, Secure).SelectNodes("//config/rule_user_custom/item"));
        }
    }
}
