/*
 * Writes an object to a file as XML and reads it back. On write the serializer is chosen from the
 * value's runtime type, and on read from T. File.Create replaces any existing file. A missing file
 * gives null on read, and so does one that fails to parse, after a warning is logged through
 * Logger, so every caller must handle null.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Renvarix.Utility
{
    public static class Serializer
    {
        public static void Serialize(string path, object value)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(value.GetType()).Serialize(stream, value);
            }
        }

        /// <summary>
        /// Gives null for a missing or unreadable file.
        /// </summary>
        public static T Deserialize<T>(string path) where T : class
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Could not read {path}: {e.Message}");
                return null;
            }
        }
    }
}
