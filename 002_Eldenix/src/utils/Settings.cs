/*
 * Reads a serialized object holding the password and fLogin strings from a file with
 * BinaryFormatter. When opening or deserializing fails, it returns a new instance whose fields are
 * both empty. The nested binder limits which type the stream may resolve to.
 */
using Eldenix.Preferences;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Eldenix.Utils
{
    /// <summary>
    /// Used for migration from ParaCrawler to FirstHand
    /// </summary>
    [Serializable]
    public sealed class Settings
    {
        public static Settings load(string _path)
        {
            FileStream fs = null;

            try
            {
                // http://stackoverflow.com/questions/4562264/binaryformatter-corrupted-stream-exception-while-deserializing-but-the-serializa
                fs = File.Open(_path, FileMode.Open);
                
                // A stream whose root is some other object also throws here and ends in the catch.
                return (Settings)new BinaryFormatter { Binder = new SettingsBinder() }.Deserialize(fs);
            }
            catch
            {
                return new Settings();
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        public string
            password    = string.Empty,
            fLogin      = string.Empty;

        public Settings() { }

        /// <summary>
        /// Allows only the settings type to be read from the stream
        /// </summary>
        sealed class SettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the full type name is compared; assemblyName is ignored.
                if (typeName == typeof(Settings).FullName)
                    return typeof(Settings);

                throw new SerializationException("Unexpected type " + typeName);
            }
        }
    }
}
