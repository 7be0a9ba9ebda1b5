/*
 * Writes any XML-serializable object to an XML file and reads it back. Every failure is swallowed:
 * saving reports false and loading returns default(T). Serialization goes through a memory stream
 * and an XmlDocument before writing. Loading reads the file into an XmlDocument and deserializes
 * its text, with external resource resolution turned off on both readers.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace TopolinkUI.ProjectManagement
{
    public static class FileManager
    {
        /// <summary>
        /// Serializes an object of any type with at a certain fileName
        /// </summary>
        /// <typeparam name="T">Type of object to serialize</typeparam>
        /// <param name="serializableObject">Reference to the object to serialize</param>
        /// <param name="fileName">The new file name of the serialized file</param>
        public static bool SerializeObject<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null)

            {
                return false;

            }

            try
            {

                var xmlDocument = new XmlDocument();

                // Uses the object's runtime type rather than T, so a derived object is written
                // with its own members.
                var serializer = new XmlSerializer(serializableObject.GetType());

                using (var stream = new MemoryStream())
                {

                    serializer.Serialize(stream, serializableObject);

                    // Rewinds the stream so XmlDocument reads the XML just written instead of
                    // starting at the stream's end.
                    stream.Position = 0;

                    xmlDocument.Load(stream);

                    xmlDocument.Save(fileName);

                    stream.Close();

                }
                return true;

            }

            catch
            {
                // Any failure, including an unwritable path, yields false with no detail.
                return false;
            }
            
        }


        /// <summary>
        /// De-Serializes an object of the defined type with the defined 
        /// file name
        /// </summary>
        /// <typeparam name="T">The type of object being operated on</typeparam>
        /// <param name="fileName">The file name of the file to be deserialized</param>
        /// <returns>The de-serialized object of type T</returns>
        public static T DeSerializeObject<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return default(T);

            T objectOut = default(T);

            try
            {

                var document = new XmlDocument();
                // A null XmlResolver stops external DTDs or entities from being fetched while the
                // file loads; the reader below does the same.
                document.XmlResolver = null;
                document.Load(fileName);

                string serializedObject = document.OuterXml;

                using (StringReader reader = new StringReader(serializedObject))
                {

                    Type outType = typeof(T);

                    var serializer = new XmlSerializer(outType);
                    using (XmlReader xmlReader = new XmlTextReader(reader) { XmlResolver = null })
                    {
                        // A root element that does not match T throws here, and the exception is
                        // caught below.
                        objectOut = (T)serializer.Deserialize(xmlReader);
                        xmlReader.Close();
                    }

                    reader.Close();

                }

            }
            catch { }
            // Stays default(T), which is null for reference types, when anything fails, so callers
            // must check it.
            return objectOut;

        }


    }
}
