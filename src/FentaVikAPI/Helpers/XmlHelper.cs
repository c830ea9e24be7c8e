/*
 * Keeps one FentaVik object per document as a custom XML part in the FentaVik namespace,
 * serialized through one shared XmlSerializer. Reading deserializes the first matching part, or
 * gives null when there is none. Writing first deletes every matching part and then adds the new
 * one, so repeated writes leave a single part.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using FentaVikAPI.Domain.Xml;

namespace FentaVikAPI.Helpers
{
    /// <summary>
    /// Reads and writes the FentaVik tag in a document's custom XML parts.
    /// </summary>
    public static class XmlHelper
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(FentaVik));

        public static FentaVik GetFentaVik(dynamic document)
        {
            foreach (dynamic part in document.CustomXMLParts.SelectByNamespace(FentaVik.Namespace))
            {
                return (FentaVik)serializer.Deserialize(new StringReader((string)part.XML));
            }
            return null;
        }

        public static void AddOrUpdateFentaVik(dynamic customXmlParts, FentaVik fentaVik)
        {
            RemoveFentaVik(customXmlParts);
            var writer = new StringWriter();
            serializer.Serialize(writer, fentaVik);
            customXmlParts.Add(writer.ToString());
        }

        public static void RemoveFentaVik(dynamic customXmlParts)
        {
            // All matches are collected first and deleted afterwards, so nothing is removed from
            // the selection while it is being enumerated.
            var parts = new List<dynamic>();
            foreach (dynamic part in customXmlParts.SelectByNamespace(FentaVik.Namespace))
            {
                parts.Add(part);
            }
            foreach (dynamic part in parts)
            {
                part.Delete();
            }
        }
    }
}
