/*
 * Converts any object to a byte array and back with BinaryFormatter through an in-memory stream.
 * ToObject expects bytes in that same format, such as the output of ToByteArray, for a type that
 * can be loaded here.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace solbeBex.Service.Data
{
    public static class TypeSerialization
    {
        public static object ToObject(this byte[] array)
        {
            var ms = new MemoryStream(array);
            var bf = new BinaryFormatter();
            var obj = bf.Deserialize(ms);
            ms.Close();
            return obj;
        }

        public static byte[] ToByteArray(this object value)
        {
            var bf = new BinaryFormatter();
            var pms = new MemoryStream();
            bf.Serialize(pms, value);
            var arr = pms.ToArray();
            pms.Close();
            return arr;
        }
    }
}
