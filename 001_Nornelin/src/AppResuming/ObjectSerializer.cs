/*
 * Converts objects to XML strings with XmlSerializer and back, and packs an array of objects into
 * one string. SerializeParameters writes each item as its assembly-qualified type name, a type
 * separator and its XML, joins the items with a parameter separator and wraps the result in start
 * and end markers. DeserializeParameters removes the markers, splits on the parameter separator,
 * resolves each type with Type.GetType and deserializes its XML. Both methods depend on the same
 * separator constants, and the XML must not contain any of them or the split goes wrong.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Nornelin.AppResuming
{
    public class ObjectSerializer
    {
        private const string PAGE_PARAMETERS_START_SEPARATOR = "#23_!@$#__*%";
        private const string PAGE_PARAMETERS_END_SEPARATOR = "#24_*@$#__*%";
        private const string PARAMETERS_SEPARATOR = "#__@$#__*%";
        private const string TYPE_SEPARATOR = "**&&3%6$#_!";

        public string Serialize(object item, Type type)
        {
            var xmlSerializer = new XmlSerializer(type);
            var output = new MemoryStream();
            xmlSerializer.Serialize(output, item);
            var bytes = output.ToArray();
            output.Dispose();
            // Decodes the whole buffer as UTF-8; the Deserialize methods encode the string back
            // with UTF-8, so the round trip yields the same bytes.
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        public valueType Deserialize<valueType>(string xml)
        {
            var xmlSerializer = new XmlSerializer(typeof(valueType));
            var input = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            return (valueType)xmlSerializer.Deserialize(input);
        }

        public object Deserialize(Type itemType, string xml)
        {
            var xmlSerializer = new XmlSerializer(itemType);
            var input = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            var result = xmlSerializer.Deserialize(input);
            return result;
        }



        public string SerializeParameters(object[] parameters)
        {
            List<string> serializedParameters = new List<string>();
            foreach (var item in parameters)
            {
                // Each item must be non-null, since its runtime type supplies both the serializer
                // and the recorded type name.
                serializedParameters.Add(item.GetType().AssemblyQualifiedName
                    + TYPE_SEPARATOR
                    + Serialize(item, item.GetType()));
            }
            // An empty array gives just the two markers, which DeserializeParameters reads back as
            // an empty array.
            var serializedString = PAGE_PARAMETERS_START_SEPARATOR
                + string.Join(PARAMETERS_SEPARATOR, serializedParameters)
                + PAGE_PARAMETERS_END_SEPARATOR;

            return serializedString;
        }

        public object[] DeserializeParameters(object serializedString)
        {
            List<object> parameters = new List<object>();
            // The argument is cast to string, which throws InvalidCastException for any other
            // type.
            foreach (var serializedParameter in ((string)serializedString).Replace(PAGE_PARAMETERS_START_SEPARATOR, "")
                .Replace(PAGE_PARAMETERS_END_SEPARATOR, "")
                .Split(new string[] { PARAMETERS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                var splittedParameter = serializedParameter.Split(new string[] { TYPE_SEPARATOR }, StringSplitOptions.None);
                // If the name cannot be resolved, Type.GetType returns null and constructing the
                // XmlSerializer then throws.
                var itemType = Type.GetType(splittedParameter[0]);
                parameters.Add(Deserialize(itemType, splittedParameter[1]));
            }
            return parameters.ToArray();
        }
    }
}
