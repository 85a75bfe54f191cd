/*
 * Replaces the BUNDLE_ID entry under the top-level variables mapping of the .gitlab-ci.yml file in
 * the folder above the Unity Assets folder. SetBundleID reads the file into a dictionary, changes
 * that one value and writes the whole dictionary back over the file. Two helpers search a
 * mapping's keys or a sequence's scalar items for a name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using UnityEngine;


/// <summary>
/// Clase para parsear el archivo YAML de gitlab-ci.yml
///</summary>
public class YAMLBuildProjectParser
{


    private static string GetPathYAML()
    {
        string _path = Application.dataPath;
        // Dropping the last folder of the Assets path leaves the project root, so /proj/Assets
        // gives /proj/.gitlab-ci.yml.
        _path = Path.GetDirectoryName(_path);
        _path += @"/.gitlab-ci.yml";
        Debug.Log(_path);
        return _path;
    }
    public static void SetBundleID(string BUNDLE_ID)
    {


        string path = GetPathYAML();
        var str = File.ReadAllText(path);
        Debug.LogFormat("{0}", str);
        var sr = new StringReader(str);
        var stream = new YamlStream();
        stream.Load(sr);

        //Prueba deserilializar
        var deserializer = new DeserializerBuilder()
            .WithNamingConvention(new CamelCaseNamingConvention()) //propiedades de la clase toda en minuscula como en el yaml
            .Build();
        var config = default(Dictionary<string, object>);
        using (var reader = File.OpenText(path))
        {
             config = deserializer.Deserialize<Dictionary<string, object>>(reader);
        }
        // The deserializer returns nested mappings as Dictionary<object, object>; a file with no
        // variables key throws here.
        var variables = (Dictionary<object, object>)config["variables"];
        variables["BUNDLE_ID"] = BUNDLE_ID;
        config["variables"] = variables;
        var writer = new StringWriter();
        var serializer = new SerializerBuilder().Build();
        serializer.Serialize(writer, config);
        // The file is truncated and rewritten from the dictionary, so YAML comments in the
        // original are not kept.
        using (StreamWriter file = new StreamWriter(path, append: false))
        {
            file.WriteLine(writer);
        }
    }
    private static YamlNode FindNodeWithName(YamlMappingNode mapping,string Name)
    {
        // With no match, FirstOrDefault yields a default pair whose Key is null.
        return mapping.Children.FirstOrDefault(pair => {
            string key = ((YamlScalarNode)pair.Key).Value;
            Debug.Log(key);
            return key == Name;
        }).Key;
    }
    private static YamlNode FindNodeWithNameInSequence(YamlSequenceNode sequence, string Name)
    {
        return sequence.Children.FirstOrDefault(node =>
        {
            string key = ((YamlScalarNode)node).Value;
            Debug.Log(key);
            return key == Name;
        });
    }




}
public class BuildData
{
    public Dictionary<string, Dictionary<string, string>> variables { get; set; }
}
