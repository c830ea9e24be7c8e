using System;
using System.Xml.Serialization;

namespace FentaVikAPI.Domain.Xml
{
    /// <summary>
    /// The tag kept in a document's custom XML parts, linking it to its entry.
    /// </summary>
    [XmlRoot(Namespace = Namespace)]
    public class FentaVik
    {
        public const string Namespace = "urn:fentavik:document";

        public string EId { get; set; }
        public DateTime UpdatedAt { get; set; }
        public int Version { get; set; }
    }
}
