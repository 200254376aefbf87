using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MireNex
{
    /// <summary>
    /// Base of the objects the program keeps in its own files (trailer states, the trailer index,
    /// the search gadgets). The whole object is written with BinaryFormatter, so every field of a
    /// subclass must be serializable or marked NonSerialized.
    /// </summary>
    [Serializable]
    public abstract class SerializableObject<T>
    {
        /// <summary>
        /// FileMode.Create replaces any earlier file of the same name.
        /// </summary>
        public void Serialize(string fileName)
        {
            Stream stream = File.Open(fileName, FileMode.Create);
            new BinaryFormatter().Serialize(stream, this);
            stream.Close();
        }

        /// <summary>
        /// Throws when the file is missing or holds something else, so callers catch and start anew.
        /// </summary>
        public static T FromFile(string fileName)
        {
            Stream stream = File.Open(fileName, FileMode.Open);
            try
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
            finally
            {
                stream.Close();
            }
        }
    }
}
