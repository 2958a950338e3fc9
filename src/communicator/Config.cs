/*
 * Reads an XML settings document into a two-level lookup: each "add" element's key attribute
 * selects a map of that element's other attributes, which the Param methods return as text or
 * parse into numbers. Either constructor loads the XML and then calls LoadConfig.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace communicator
{
    public class Config
    {
        private Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();

        public Config(string configFile)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(configFile);

            LoadConfig(xml);
        }

        public Config(string xmlText, bool createFromText)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlText);

            LoadConfig(xml);
        }

        public void LoadConfig(XmlDocument xml)
        {
            XmlNodeList xnlNode = xml.GetElementsByTagName("add");

            foreach(XmlElement element in xnlNode)
            {
                Dictionary<string, string> attr = new Dictionary<string, string>();

                foreach(XmlAttribute a in element.Attributes)
                {
                    if (a.Name == "key")
                        continue;

                    attr.Add(a.Name, a.Value);
                }

                // A repeated key throws here, as does an "add" element without a key attribute.
                settings.Add(element.Attributes["key"].Value, attr);
            }
        }

        public bool ContainsKey(string key)
        {
            return settings.ContainsKey(key);
        }

        public bool ContainsAttribute(string key, string attribute)
        {
            // Throws if the key itself is absent, so call ContainsKey first.
            return settings[key].ContainsKey(attribute);
        }

        public double ParamDouble(string key, string attribute)
        {
            double tmp = 0.0;

            try
            {
                // Parses with the current culture after turning commas into dots; if that throws,
                // retries with dots turned into commas, so the file may use either separator.
                tmp = double.Parse(settings[key][attribute].Replace(",", "."));
            }
            catch
            {
                tmp = double.Parse(settings[key][attribute].Replace(".", ","));
            }

            return tmp;
        }



        public int ParamInt(string key, string attribute)
        {
            return int.Parse(settings[key][attribute]);
        }

        public string ParamString(string key, string attribute)
        {
            return settings[key][attribute];
        }
    }
}
