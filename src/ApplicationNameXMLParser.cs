using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine.Android;
using System.Linq;
using System.Globalization;
/// <summary>
/// Reads and writes the "app_name" string in the per-language Android strings.xml files under
/// Assets/Plugins/Android/res.
/// </summary>
public class ApplicationNameXMLParser
{
    public const string stringsPath = "Plugins/Android/res/values{0}/strings.xml";

    public static string GetNameToField(SystemLanguage lang) 
    {

        XmlNode  _App_name_node = GetApp_nameNode(lang);
                      
        if (_App_name_node != null)
        {
            return _App_name_node.InnerText;//here you read the contents between tags
        }
        return string.Empty;
    }

    /// <summary>
    /// Does nothing when the node is not found; the change is saved back to the same language file
    /// it was read from.
    /// </summary>
    public static void SetNameToXml(SystemLanguage lang, string NameValue)
    {
        XmlNode _App_name_node = GetApp_nameNode(lang);

        if (_App_name_node != null)
        {
            //set new value to node
            _App_name_node.InnerText = NameValue;

            //save your changes
            _App_name_node.OwnerDocument.Save(GetPathOnAplicationNAmeXML(lang));

        }
    }

    public static string GetPathOnAplicationNAmeXML(SystemLanguage lang)
    {


       
        string suffix = string.Empty;
        // English maps to the default "values" folder; any other language gets the two-letter code
        // of the culture with its English name, e.g. German gives "values-de". A name no culture
        // carries keeps its first two letters.
        if (lang != SystemLanguage.English)
        {
            var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .FirstOrDefault(c => c.EnglishName == lang.ToString());
            suffix = "-"+(culture != null ? culture.TwoLetterISOLanguageName : lang.ToString().Substring(0, 2).ToLower());
        }
        string filepath = string.Format(stringsPath, suffix);
        filepath = System.IO.Path.Combine(Application.dataPath, filepath);

        // Creates the folder even when the file is then reported missing, so a lookup can leave an
        // empty values folder behind.
        System.IO.Directory
        .CreateDirectory(System.IO.Path.GetDirectoryName(filepath));

        
        
        
        
        // Returns null when the file is absent, so callers must expect null rather than a path.
        if (!System.IO.File.Exists(filepath))
        {
            Debug.LogError("File NotFound");
            return null;
        }
        return filepath;

    }
    public static XmlDocument GetApplicationNameOnXml(SystemLanguage lang)
    {
        string path = GetPathOnAplicationNAmeXML(lang);
        if (path == null)
            return null; // no strings file for this language
        XmlDocument xmlDoc = new XmlDocument(); // Create an XML document object
        // Null resolver keeps Load from fetching external DTDs or entities.
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(path); // Load the XML document from the specified file
        return xmlDoc;
    }

    public static XmlNode GetApp_nameNode(SystemLanguage lang)
    {
        XmlDocument xmlDoc = GetApplicationNameOnXml(lang);
        if (xmlDoc == null)
            return null;

        //access to nood 
        XmlElement root = xmlDoc.DocumentElement; //get the root element of xmlDocument.

        //get elements by a given tag-name
        XmlNodeList nodeCollection = root.GetElementsByTagName("string");

        //search
        return FindNodeWithPairAtributeNameValue(nodeCollection, "name", "app_name");
    }
    public static XmlNode FindNodeWithPairAtributeNameValue(XmlNodeList NodeCollection, string AttributeName, string AttributesValue)
    {
        // The first match wins; later nodes with the same name are ignored.
        foreach (XmlNode node in NodeCollection)
        {
            //does this node have attributes?
            if (node.Attributes.Count == 0)
            {
                // The search stops at the first string element without attributes and reports no
                // match, even if a later element would match.
                return null;

            }
            //search if there is a pair AttributeName = AttributesValue in this node
            var attributes = node.Attributes.Cast<XmlAttribute>();
            var attributeResult = attributes.FirstOrDefault(a => a.Name == AttributeName && a.Value == AttributesValue);
            if (attributeResult != null)
            {
                return node;
            }


        }
        return null;
    }

}
