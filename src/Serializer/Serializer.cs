/*
 * Writes objects to files with BinaryFormatter and reads them back. One write method appends each
 * object after whatever the file already holds, and the other replaces the file's contents. The
 * read method returns the first object in the file, or null when the file is empty.
 */
using System;
using System.Linq;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Serializer
{
    [Serializable]
    public class Serializer
    {
 
        public Serializer()
        {

        }

        public void SerializeObject(string filename, object objectToSerialize)
        {
            // FileMode.Append creates a missing file and writes at its end, so repeated calls
            // stack objects one after another.
            using (Stream stream = File.Open(filename, FileMode.Append))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(stream, objectToSerialize);
                stream.Close();
            }
        }

        public void SerializeObjectOnNewSingleObject(string filename, object objectToSerialize)
        {
            // FileMode.Create truncates an existing file, so afterwards it holds only this object.
            using (Stream stream = File.Open(filename, FileMode.Create))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(stream, objectToSerialize);
                stream.Close();
            }
        }

        public object DeSerializeObject(string filename, object objectToDeserialize)
        {
            using (Stream stream = File.Open(filename, FileMode.Open))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                // A zero-length file returns null here instead of reaching Deserialize, which
                // would fail on an empty stream.
                if (stream.Length > 0)
                {
                    // Reads one object graph from the start of the file, so later appended objects
                    // are not read.
                    objectToDeserialize = bFormatter.Deserialize(stream);
                    stream.Close();
                    return objectToDeserialize;
                    
                }
                stream.Close();
                
                return null;
            }
        }
    }
}
