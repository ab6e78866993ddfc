/*
 * Round-trips objects through XML text with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace VALNOTRA.Common
{
    /// <summary>
    /// XML序列化帮助
    /// </summary>
    public static class XmlSerializerHelper
    {
        /// <summary>
        /// 序列化为XML文本
        /// </summary>
        public static string Serialize(object obj)
        {
            // Serializes by the runtime type, so Deserialize needs that same type; a null obj
            // throws here.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                // The XML header declares utf-16, because that is the StringWriter's encoding.
                return writer.ToString();
            }
        }

        /// <summary>
        /// 从XML文本反序列化
        /// </summary>
        public static object Deserialize(Type type, string xml)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (StringReader reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}
