using System.Xml;
using RenteVan.Mvvm;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>
    /// Settings documents of word filter (RenteVan.Web.WordFilter), anti-CC (RenteVan.Web.Collapsar) and multi-thread download (RenteVan.Web.MultiDown):
    /// fetched from the agent, edited as each page's job edits them, saved and read back.
    /// </summary>
    public class WebXmlTests
    {
        const string Sensitive = "script/rentevan_config_web_sensitive.xml";
        const string Library = "script/rentevan_config_web_def_sensitive.xml";
        const string CC = "script/rentevan_config_web_cc.xml";
        const string MultiDown = "script/rentevan_config_web_multi_down.xml";

        static XmlDocumentViewModel Connect(string host)
        {
            return XmlDocumentViewModel.CreateInstance(TestServer.Select(host));
        }

        /// <summary>Drops the client's cache so the next read comes from the agent.</summary>
        static XmlDocument Reread(XmlDocumentViewModel docs, string path)
        {
            docs.ClearCahceXml(path);
            return docs.GetXmlDocument(path);
        }

        static void AppendCData(XmlDocument doc, string list, string word)
        {
            XmlNode item = doc.CreateElement("item");
            item.AppendChild(doc.CreateCDataSection(word));
            doc.SelectSingleNode("//config/" + list).AppendChild(item);
        }

        [Fact]
        public void WordFilter_library_word_whitelisted_and_custom_words_edited_are_kept()
        {
            var docs = Connect("wordfilter-host");
            XmlNode found = docs.GetXmlDocument(Library).SelectSingleNode("//item[contains(text(),'赌博')]");
            XmlDocument doc = docs.GetXmlDocument(Sensitive);

            AppendCData(doc, "rule_word_list", found.InnerText);
            AppendCData(doc, "rule_adv_word_list", "刷单");
            AppendCData(doc, "rule_adv_word_list", "套现");
            XmlNode custom = doc.SelectSingleNode("//config/rule_adv_word_list");
            custom.RemoveChild(PublicResource.GetChildNodeByText(custom, "刷单"));
            doc.SelectSingleNode("//config/config_power/@bool").Value = "1";
            Assert.True(docs.SaveXmlDocument(Sensitive, doc));

            XmlDocument back = Reread(docs, Sensitive);
            Assert.Equal(found.InnerText, back.SelectSingleNode("//config/rule_word_list/item").InnerText);
            Assert.Equal("套现", back.SelectSingleNode("//config/rule_adv_word_list").InnerText);
            Assert.Equal("1", back.SelectSingleNode("//config/config_power/@bool").Value);

            // Restore: the whitelisted word leaves rule_word_list.
            XmlNode white = back.SelectSingleNode("//config/rule_word_list/item");
            white.ParentNode.RemoveChild(white);
            Assert.True(docs.SaveXmlDocument(Sensitive, back));
            Assert.Empty(Reread(docs, Sensitive).SelectNodes("//config/rule_word_list/item"));
        }

        [Fact]
        public void Collapsar_settings_ports_and_switch_are_kept()
        {
            var docs = Connect("cc-host");
            XmlDocument doc = docs.GetXmlDocument(CC);

            doc.SelectSingleNode("//config/rule_anti_cc_deny_time/@value").Value = "420";
            doc.SelectSingleNode("//config/rule_anti_cc_level/@value").Value = "3";
            XmlNode ports = doc.SelectSingleNode("//config/rule_web_igno_send_out_tcp_port");
            ports.RemoveChild(ports.SelectSingleNode("item[text()='80']"));
            XmlNode port = doc.CreateElement("item");
            port.InnerText = "8080";
            ports.AppendChild(port);
            doc.SelectSingleNode("//config/config_power/@bool").Value = "0";
            Assert.True(docs.SaveXmlDocument(CC, doc));

            XmlDocument back = Reread(docs, CC);
            Assert.Equal("420", back.SelectSingleNode("//config/rule_anti_cc_deny_time/@value").Value);
            Assert.Equal("3", back.SelectSingleNode("//config/rule_anti_cc_level/@value").Value);
            Assert.Equal("4438080", back.SelectSingleNode("//config/rule_web_igno_send_out_tcp_port").InnerText);
            Assert.NotNull(back.SelectSingleNode("//config/config_power[@bool='0']"));
        }

        [Fact]
        public void MultiDown_threads_and_extensions_are_kept()
        {
            var docs = Connect("multidown-host");
            XmlDocument doc = docs.GetXmlDocument(MultiDown);

            doc.SelectSingleNode("//config/rule_multi_down_max_thread/@value").Value = "5";
            XmlNode exts = doc.SelectSingleNode("//config/rule_multi_down_ext_list");
            exts.RemoveChild(PublicResource.GetChildNodeByText(exts, "exe"));
            XmlNode ext = doc.CreateElement("item");
            ext.InnerText = "7z";
            exts.AppendChild(ext);
            Assert.True(docs.SaveXmlDocument(MultiDown, doc));

            XmlDocument back = Reread(docs, MultiDown);
            Assert.Equal("5", back.SelectSingleNode("//config/rule_multi_down_max_thread/@value").Value);
            Assert.Equal("ziprar7z", back.SelectSingleNode("//config/rule_multi_down_ext_list").InnerText);
        }
    }
}
