using System;
using System.IO;
using System.Xml.Serialization;


public static class XmlSerialization 
{
    /// <summary>
    /// Writes the given object instance to an XML file.
    /// <para>Object type must have a parameterless constructor.</para>
    /// <para>Only Public properties and variables will be written to the file. These can be any type though, even other classes.</para>
    /// <para>If there are public properties/variables that you do not want written to the file, decorate them with the [XmlIgnore] attribute.</para>
    /// <para>Object type can be decorated with the [XmlRoot] attribute to specify how the object will be serialized.</para>
    /// </summary>
    /// <typeparam name="T">The type of object being written to the XML file.</typeparam>
    /// <param name="filePath">The file path to write the object instance to.</param>
    /// <param name="objectToWrite">The object instance to write to the XML file.</param>
    /// <param name="append">If false the file will be overwritten if it already exists. If true the contents will be appended to the file.</param>
    public static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
    {
        TextWriter writer = null;
        try
        {
            // Built before the file is opened, so a type XmlSerializer cannot handle throws before
            // an existing file is truncated.
            var serializer = new XmlSerializer(typeof(T));
            // With append true, a further XML document is written after any existing content
            // rather than merged into it.
            writer = new StreamWriter(filePath, append);
            serializer.Serialize(writer, objectToWrite);
        }
        finally
        {
            // Stays null when the StreamWriter constructor throws; the check keeps finally from
            // raising a second exception over the first.
            if (writer != null)
                writer.Close();
        }
    }

    /// <summary>
    /// Reads an object instance from an XML file.
    /// <para>Object type must have a parameterless constructor.</para>
    /// </summary>
    /// <typeparam name="T">The type of object to read from the XML.</typeparam>
    /// <param name="filePath">The file path to read the object instance from.</param>
    /// <returns>Returns a new instance of the object read from the XML file.</returns>
    public static T ReadFromXmlFile<T>(string filePath) where T : new()
    {
        TextReader reader = null;
        try
        {
            var serializer = new XmlSerializer(typeof(T));
            reader = new StreamReader(filePath);
            // Malformed XML or a root element not matching T throws InvalidOperationException;
            // finally still closes the file.
            return (T)serializer.Deserialize(reader);
        }
        finally
        {
            // Null when the file could not be opened.
            if (reader != null)
                reader.Close();
        }
    }
}
