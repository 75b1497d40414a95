using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Forms = System.Windows.Forms;
using LedmatrixControl;
using LedmatrixControl.VMSStudioClasses;
using System.Windows.Controls;

public static class BinarySerialization
{
    /// <summary>
    /// Writes the given object instance to a binary file.
    /// <para>Object type (and all child types) must be decorated with the [Serializable] attribute.</para>
    /// <para>To prevent a variable from being serialized, decorate it with the [NonSerialized] attribute; cannot be applied to properties.</para>
    /// </summary>
    /// <typeparam name="T">The type of object being written to the binary file.</typeparam>
    /// <param name="filePath">The file path to write the object instance to.</param>
    /// <param name="objectToWrite">The object instance to write to the binary file.</param>
    /// <param name="append">If false the file will be overwritten if it already exists. If true the contents will be appended to the file.</param>
    public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
    {
        using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(stream, objectToWrite);
        }
    }

    /// <summary>
    /// Reads an object instance from a binary file.
    /// </summary>
    /// <typeparam name="T">The type of object to read from the binary file.</typeparam>
    /// <param name="filePath">The file path to read the object instance from.</param>
    /// <returns>Returns a new instance of the object read from the binary file.</returns>
    public static T ReadFromBinaryFile<T>(string filePath)
    {
        using (Stream stream = File.Open(filePath, FileMode.Open))
        {
            var binaryFormatter = new BinaryFormatter();
            return (T)binaryFormatter.Deserialize(stream);
        }
    }

    public static List<LedMatrixItem> LoadFileListItem(List<LedMatrixItem> _config, string filename)
    {
        Forms.OpenFileDialog fileDialog = new Forms.OpenFileDialog();
        fileDialog.Filter = "XML files (*.xml)|*.xml";
        fileDialog.Title = "Open Vms Message File";

        fileDialog.ShowDialog();


        if (fileDialog.FileName != "" || fileDialog != null)
            if (File.Exists(fileDialog.FileName))
            {
                try
                {
                    Stream openFileStream = File.OpenRead(fileDialog.FileName);
                    BinaryFormatter deserializer = new BinaryFormatter();
                    _config = (List<LedMatrixItem>)deserializer.Deserialize(openFileStream);
                    if (_config.Count > 0 && (_config != null))
                    { openFileStream.Close(); return _config; }
                    else
                        return null;
                }
                catch
                {

                }
            }
            else  { return null; }


        System.Windows.Forms.MessageBox.Show("You Must select a Valid File", "Error Invalid  File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        return null; 
        
    }
    public static ObservableCollection<myFrame> LoadFileFrames(ObservableCollection<myFrame> _config, string filename)
    {
        Forms.OpenFileDialog fileDialog = new Forms.OpenFileDialog();
        fileDialog.Filter = "XML files (*.xml)|*.xml";
        fileDialog.Title = "Open Vms Message File";
        fileDialog.ShowDialog();


        if (fileDialog.FileName != "" || fileDialog != null)
            if (File.Exists(fileDialog.FileName))
            {
                try
                {
                    Stream openFileStream = File.OpenRead(fileDialog.FileName);
                    BinaryFormatter deserializer = new BinaryFormatter();
                    _config = (ObservableCollection<myFrame>)deserializer.Deserialize(openFileStream);
                    if (_config.Count > 0 && _config != null)
                    { openFileStream.Close(); return _config; }
                    else
                        return null;
                }
                catch
                {

                }
            }
            else { return null; }


        System.Windows.Forms.MessageBox.Show("You Must select a Valid File", "Error Invalid  File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        return null;
    }

    public static void SaveFile(object _object, string defaultFileName)
    {
        Forms.SaveFileDialog fileDialog = new Forms.SaveFileDialog();
        fileDialog.Filter = "XML files (*.xml)|*.xml";
        fileDialog.Title = "Save Vms Message File";
        fileDialog.FileName = defaultFileName;
        Forms.DialogResult result = fileDialog.ShowDialog();

        if (fileDialog.FileName != "" || fileDialog != null)
            if (result == Forms.DialogResult.OK && fileDialog.FileName != "")
            {

                FileStream openFileStream = new FileStream(fileDialog.FileName, FileMode.Create);
                BinaryFormatter deserializer = new BinaryFormatter();
                try
                {
                    deserializer.Serialize(openFileStream, _object);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    Console.WriteLine("Failed to serialize. Reason: " + e.Message);
                    throw;
                }
                finally
                {
                    openFileStream.Close();
                }
                openFileStream.Close();
                
            }

       fileDialog.Dispose();
    }
}
