// Stand-in for Office itself (Word, Excel, PowerPoint and Outlook), which cannot run here: the
// objects that the library calls late-bound, with the same member names, and Word's WdSaveFormat.
// A document keeps its text and its custom XML parts together in its own file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat
    {
        wdFormatDocument = 0,
        wdFormatText = 2,
        wdFormatRTF = 6,
        wdFormatXMLDocument = 12,
        wdFormatPDF = 17
    }
}

namespace OfficeStandIn
{
    public delegate void DocumentBeforeSaveHandler(Document doc, ref bool saveAsUi, ref bool cancel);

    public class Application
    {
        public event DocumentBeforeSaveHandler DocumentBeforeSave;
        public event Action<Document> DocumentOpen;

        public Application()
        {
            Documents = new Documents(this);
        }

        public Documents Documents { get; private set; }
        public Window ActiveWindow { get; } = new Window();
        public string Caption { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public Document ActiveDocument { get; set; }

        internal bool BeforeSave(Document doc)
        {
            bool saveAsUi = false, cancel = false;
            DocumentBeforeSave?.Invoke(doc, ref saveAsUi, ref cancel);
            return !cancel;
        }

        internal void Opened(Document doc)
        {
            DocumentOpen?.Invoke(doc);
        }
    }

    public class Window
    {
        public string Caption { get; set; }
    }

    public class Documents : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();
        private readonly Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// Finds an open document by its name or its full path; throws for one that is not open.
        /// </summary>
        public Document Item(string name)
        {
            var doc = documents.FirstOrDefault(d => string.Equals(d.FullName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            if (doc == null) throw new ArgumentException("The document is not open: " + name);
            return doc;
        }

        /// <summary>
        /// A new document that has no file yet.
        /// </summary>
        public Document Add()
        {
            var doc = new Document(application, "");
            documents.Add(doc);
            application.ActiveDocument = doc;
            return doc;
        }

        public Document Open(string fileName)
        {
            // Always adds a new Document, even for a path that is already open, so two objects can
            // stand for one file; Word's Documents.Open with default arguments activates and
            // returns the document that is already open.
            var doc = new Document(application, Path.GetFullPath(fileName));
            doc.Load();
            documents.Add(doc);
            application.ActiveDocument = doc;
            application.Opened(doc);
            return doc;
        }

        internal void Remove(Document doc)
        {
            documents.Remove(doc);
        }

        public IEnumerator GetEnumerator()
        {
            return documents.ToList().GetEnumerator();
        }
    }

    public class Document
    {
        private string text = "";

        internal Document(Application application, string fullName)
        {
            Application = application;
            FullName = fullName;
            CustomXMLParts = new CustomXMLParts(this, null);
        }

        public Application Application { get; private set; }
        public string FullName { get; private set; }
        /// <summary>
        /// Every document without a file is named Document1 here, whereas Word numbers new
        /// documents Document1, Document2 and so on.
        /// </summary>
        public string Name { get { return FullName == "" ? "Document1" : System.IO.Path.GetFileName(FullName); } }
        public string Path { get { return FullName == "" ? "" : System.IO.Path.GetDirectoryName(FullName); } }
        public bool Saved { get; set; } = true;
        public CustomXMLParts CustomXMLParts { get; private set; }
        internal List<CustomXMLPart> Parts { get; } = new List<CustomXMLPart>();

        public string Text
        {
            get { return text; }
            set { text = value; Saved = false; }
        }

        public void Save()
        {
            if (Application.BeforeSave(this)) Write();
        }

        /// <summary>
        /// The format code that the last SaveAs was given; null when it was given none.
        /// </summary>
        public object FileFormat { get; private set; }

        public void SaveAs(string FileName, object FileFormat = null)
        {
            FullName = System.IO.Path.GetFullPath(FileName);
            this.FileFormat = FileFormat;
            // Writes the same XML container whatever FileFormat says; Word writes the file in the
            // format it is given.
            Write();
        }

        public void Close()
        {
            // Drops the document at once, without asking about saving, even when Saved is false;
            // Word's Close asks about unsaved changes unless it is told what to do.
            Application.Documents.Remove(this);
        }

        public void Activate()
        {
            Application.ActiveDocument = this;
        }

        private void Write()
        {
            new XElement("Document", new XElement("Text", text), Parts.Select(p => new XElement("Part", p.XML))).Save(FullName);
            Saved = true;
        }

        /// <summary>
        /// Reads the document's file; a file of another kind is taken as plain text.
        /// </summary>
        internal void Load()
        {
            string content = File.ReadAllText(FullName);
            try
            {
                var root = XElement.Parse(content);
                text = (string)root.Element("Text");
                Parts.AddRange(root.Elements("Part").Select(p => new CustomXMLPart(this, p.Value)));
            }
            catch (System.Xml.XmlException)
            {
                text = content;
            }
        }
    }

    public class CustomXMLParts : IEnumerable
    {
        private readonly Document document;
        private readonly string namespaceUri;

        internal CustomXMLParts(Document document, string namespaceUri)
        {
            this.document = document;
            this.namespaceUri = namespaceUri;
        }

        private List<CustomXMLPart> Selected
        {
            get { return document.Parts.Where(p => namespaceUri == null || p.NamespaceURI == namespaceUri).ToList(); }
        }

        public int Count { get { return Selected.Count; } }

        public CustomXMLParts SelectByNamespace(string namespaceUri)
        {
            return new CustomXMLParts(document, namespaceUri);
        }

        public CustomXMLPart Add(string xml)
        {
            var part = new CustomXMLPart(document, xml);
            document.Parts.Add(part);
            document.Saved = false;
            return part;
        }

        public IEnumerator GetEnumerator()
        {
            return Selected.GetEnumerator();
        }
    }

    public class CustomXMLPart
    {
        private readonly Document document;

        internal CustomXMLPart(Document document, string xml)
        {
            this.document = document;
            XML = xml;
        }

        public string XML { get; private set; }
        public string NamespaceURI { get { return XElement.Parse(XML).Name.NamespaceName; } }

        public void Delete()
        {
            document.Parts.Remove(this);
            document.Saved = false;
        }
    }
}
