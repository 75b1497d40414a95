using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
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
    /// <para>Only the types that this program's own files hold are read; see SavedFileBinder.</para>
    /// </summary>
    /// <typeparam name="T">The type of object to read from the binary file.</typeparam>
    /// <param name="filePath">The file path to read the object instance from.</param>
    /// <returns>Returns a new instance of the object read from the binary file.</returns>
    public static T ReadFromBinaryFile<T>(string filePath)
    {
        using (Stream stream = File.Open(filePath, FileMode.Open))
        {
            var binaryFormatter = new BinaryFormatter { Binder = SavedFileBinder.Instance };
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
                    using (Stream openFileStream = File.OpenRead(fileDialog.FileName))
                    {
                        BinaryFormatter deserializer = new BinaryFormatter { Binder = SavedFileBinder.Instance };
                        _config = (List<LedMatrixItem>)deserializer.Deserialize(openFileStream);
                        if (_config.Count > 0 && (_config != null))
                        { return _config; }
                        else
                            return null;
                    }
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "Error Invalid  File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return null;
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
                    using (Stream openFileStream = File.OpenRead(fileDialog.FileName))
                    {
                        BinaryFormatter deserializer = new BinaryFormatter { Binder = SavedFileBinder.Instance };
                        _config = (ObservableCollection<myFrame>)deserializer.Deserialize(openFileStream);
                        if (_config.Count > 0 && _config != null)
                        { return _config; }
                        else
                            return null;
                    }
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "Error Invalid  File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return null;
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
                BinaryFormatter serializer = new BinaryFormatter();
                try
                {
                    serializer.Serialize(openFileStream, _object);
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

/// <summary>
/// Lets BinaryFormatter build only the types that this program's own files hold (workspace,
/// message, setup and password files), so a file from elsewhere cannot create any other object.
/// Types are matched by full name, generic arguments and array ranks included; the assembly
/// names in the file are not used, so files written before ObservableCollection moved from
/// WindowsBase, or by another build, still load.
/// </summary>
public sealed class SavedFileBinder : SerializationBinder
{
    public static readonly SavedFileBinder Instance = new SavedFileBinder();

    private static readonly Dictionary<string, Type> allowed = new Dictionary<string, Type>();

    static SavedFileBinder()
    {
        Type[] types = {
            typeof(VMSStudio.MainWindow.myWorkSpace2), typeof(VMSStudio.MainWindow.SoftwareSavedData),
            typeof(VMSStudio.MainWindow.VMSSavedData), typeof(VMSStudio.MainWindow.myPassFile),
            typeof(VMSStudio.MainWindow.myUserPassCLass),
            typeof(myMessage), typeof(myFrame), typeof(myLayer), typeof(LedMatrixItem),
            typeof(ItemType), typeof(ItemDirection), typeof(ItemSpeed), typeof(MatrixSegment),
            typeof(System.Drawing.Color), typeof(System.Drawing.Point), typeof(System.Drawing.Image),
            typeof(System.Drawing.Bitmap), typeof(System.Drawing.Font), typeof(System.Drawing.FontStyle),
            typeof(System.Drawing.GraphicsUnit),
            typeof(ObservableCollection<>), typeof(ObservableCollection<>).GetNestedType("SimpleMonitor", BindingFlags.NonPublic),
            typeof(List<>), typeof(IList<>),
            typeof(string), typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float)
        };
        foreach (Type type in types)
            if (type != null) allowed[type.FullName] = type;
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        Type type = resolve(typeName.Trim());
        if (type.ContainsGenericParameters)
            throw new SerializationException("The file holds the type " + typeName + ", which this program does not save.");
        return type;
    }

    private static Type resolve(string name)
    {
        if (name.EndsWith("]") && name.IndexOf('[') > 0)
        {
            // An array ends in [] or [,...]; a generic type in [[argument, assembly],...].
            int open = name.LastIndexOf('[');
            string rank = name.Substring(open + 1, name.Length - open - 2);
            if (rank.Trim(',').Length == 0)
            {
                Type element = resolve(name.Substring(0, open));
                return rank.Length == 0 ? element.MakeArrayType() : element.MakeArrayType(rank.Length + 1);
            }
            open = name.IndexOf('[');
            Type definition = resolve(name.Substring(0, open));
            var arguments = new List<Type>();
            int depth = 0, start = 0;
            for (int i = open + 1; i < name.Length - 1; i++)
            {
                if (name[i] == '[' && depth++ == 0) start = i + 1;
                else if (name[i] == ']' && --depth == 0) arguments.Add(resolve(withoutAssembly(name.Substring(start, i - start))));
            }
            if (!definition.IsGenericTypeDefinition || definition.GetGenericArguments().Length != arguments.Count)
                throw new SerializationException("The file holds the type " + name + ", which this program does not save.");
            return definition.MakeGenericType(arguments.ToArray());
        }
        Type type;
        if (!allowed.TryGetValue(name, out type))
            throw new SerializationException("The file holds the type " + name + ", which this program does not save.");
        return type;
    }

    /// <summary>The type name of an assembly-qualified name: the text before its first top-level comma.</summary>
    private static string withoutAssembly(string qualifiedName)
    {
        int depth = 0;
        for (int i = 0; i < qualifiedName.Length; i++)
        {
            if (qualifiedName[i] == '[') depth++;
            else if (qualifiedName[i] == ']') depth--;
            else if (qualifiedName[i] == ',' && depth == 0) return qualifiedName.Substring(0, i).Trim();
        }
        return qualifiedName.Trim();
    }
}
