/*
 * Loads an embedded XML resource into a static element and answers key lookups from either that
 * element or Settings. The parameterless constructor finds the resource by App's namespace plus
 * ".config.xml" and replaces the shared element each time it runs. GetKey reads XML-backed keys
 * through that element, so an instance must have been built with the parameterless constructor
 * first. The two-argument constructor only writes three named flags to Settings and never loads
 * the XML.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using IMPClient_V1._0;
using IMPClient_V1._0.Helpers;

namespace IMPClient.Config
{
    public class ConfigClass
    {
        public ConfigClass()
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            string ns = typeof(App).Namespace;
            // If no resource has this name, the stream is null and the StreamReader constructor
            // throws.
            using (Stream stream = assembly.GetManifestResourceStream(ns + ".config.xml"))
            using (StreamReader sr = new StreamReader(stream))
            {
                // If the document has no "config" root element, this stores null and every later
                // XML lookup in GetKey throws.
                ConfigElement = XDocument.Parse(sr.ReadToEnd()).Element("config");
            }
        }
        /// <summary>
        /// Unknown keys are ignored, and a flag is written only when the stored value differs.
        /// </summary>
        public ConfigClass(string key, string Value)
        {
            if (key.Equals("EnableForgatePassword"))
            {
                if (Settings.EnableForgatePassword != Value)
                    Settings.EnableForgatePassword = Value;
            }
            else if (key.Equals("EnableSaveUserName"))
            {
                if (Settings.EnableSaveUserName != Value)
                    Settings.EnableSaveUserName = Value;
            }
            else if (key.Equals("EnableRegisterNewUser"))
            {
                if (Settings.EnableRegisterNewUser != Value)
                    Settings.EnableRegisterNewUser = Value;
            }
        }
        /// <summary>
        /// Static, so every ConfigClass instance shares the most recently loaded element.
        /// </summary>
        static XElement ConfigElement;

        /// <summary>
        /// Numeric keys and the three flag names are checked before the fallback, so an XML element
        /// with one of those names is never read. A null key throws at the first Equals, and a
        /// missing element throws when its Value is read.
        /// </summary>
        public string GetKey(string key)
        {
            string Value = "";
            if (key.Equals("1"))
            {
                Value = ConfigElement.Element("HttpURL").Value;
            }
            else if (key.Equals("2"))
            {
                Value = ConfigElement.Element("SSLURL").Value;
            }
            else if (key.Equals("99"))
            {
                Value = ConfigElement.Element("TestURL").Value;
            }
            else if (key.Equals("EnableForgatePassword"))
            {
                Value = Settings.EnableForgatePassword;
            }
            else if (key.Equals("EnableSaveUserName"))
            {
                Value = Settings.EnableSaveUserName;
            }
            else if (key.Equals("EnableRegisterNewUser"))
            {
                Value = Settings.EnableRegisterNewUser;
            }
            else
            {
                Value = ConfigElement.Element(key).Value;
            }

            return Value;
        }
    }
}
