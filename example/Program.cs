// The add-in's part, played on the Office stand-in: one command a line from standard input
// (signin, open, saveas FILE, save FILE [TEXT], detach FILE), each printing what its call returned.
using System;
using System.Collections.Generic;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;
using OfficeStandIn;
using TalnoTix.Business;

namespace TalnoTix.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Enum.Parse matches case-sensitively and throws on an unknown name, so "Excel" works
            // and "excel" fails; with no argument the type is Word.
            var type = args.Length > 0 ? (ApplicationTypes)Enum.Parse(typeof(ApplicationTypes), args[0]) : ApplicationTypes.Word;
            var office = new Application();
            var context = new LA_AppContext();
            // Maps a document's FullName to its entry, filled on open and after saveas, and read
            // by the before-save handler.
            var entries = new Dictionary<string, Entry>();
            office.DocumentOpen += d => entries[d.FullName] = DocumentManager.ApplicationDocumentOpen(d, office.Documents, type, "", context);
            // A document never recorded gets a null entry; the ref flags pass through, so the
            // handler can change them.
            office.DocumentBeforeSave += (Document d, ref bool saveAsUi, ref bool cancel) => DocumentManager.ApplicationDocumentBeforeSave(d, ref saveAsUi, ref cancel, type, entries.TryGetValue(d.FullName, out Entry entry) ? entry : null, context);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A limit of three keeps the spaces in save's text: "save a.docx hello world"
                // gives "save", "a.docx" and "hello world".
                string[] words = line.Split(new[] { ' ' }, 3);
                // A document already open under that name is reused before the file is opened
                // again.
                Document doc = words.Length > 1 ? (DocumentManager.ExistingDocument(words[1], office.Documents, type) ?? office.Documents.Open(words[1])) : null;
                Entry entry;
                switch (words[0])
                {
                    case "signin":
                        DocumentManager.Relogin(context, null);
                        Console.WriteLine(context.UserInfo == null ? "signed out" : "signed in as " + context.UserInfo.Id);
                        break;
                    case "open":
                        string path = null;
                        // Open fills path through ref; a null entry ends the command without
                        // printing.
                        entry = DocumentManager.Open(type, context, ref path);
                        if (entry == null) break;
                        doc = DocumentManager.ExistingDocument(path, office.Documents, type);
                        DocumentManager.ActivateDocument(doc, type);
                        if (doc == null)
                        {
                            DocumentManager.DownloadAttachment(context.UserInfo, entry, path);
                            context.IsSilentOpen = true;
                            // The flag is set only around this Open call, and finally clears it
                            // even if Open throws.
                            try { doc = office.Documents.Open(path); } finally { context.IsSilentOpen = false; }
                            DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, entry, context, type);
                        }
                        Console.WriteLine("opened " + path + ", version " + entry.Version);
                        break;
                    case "saveas":
                        // The lookup runs before SaveAs, and the result is stored under FullName
                        // read after it, which may be the new name.
                        entry = DocumentManager.SaveAs(doc, type, context, entries.TryGetValue(doc.FullName, out entry) ? entry : null);
                        if (entry != null) entries[doc.FullName] = entry;
                        Console.WriteLine(entry == null ? "not saved" : "saved as " + doc.FullName + ", entry " + entry.EId + ", version " + entry.Version);
                        break;
                    case "save":
                        if (words.Length > 2) doc.Text += words[2];
                        // The flag is set before Save, so the before-save handler, which receives
                        // the context, sees it; nothing here clears it.
                        context.IsFileSave = true;
                        doc.Save();
                        // A document without a tag prints an empty version.
                        Console.WriteLine("saved, version " + XmlHelper.GetFentaVik(doc)?.Version);
                        break;
                    case "detach":
                        DocumentManager.DetachFromFentaVik(doc);
                        doc.Save();
                        Console.WriteLine("detached");
                        break;
                }
                // Commands that leave no document, such as signin or a declined open, skip the
                // caption.
                if (doc == null) continue;
                DocumentManager.UpdateWindowCaption(office, doc, "", type);
                // PowerPoint's caption is the application's, and the others use the active
                // window's.
                Console.WriteLine("caption: " + (type == ApplicationTypes.PowerPoint ? office.Caption : office.ActiveWindow.Caption));
            }
        }
    }
}
