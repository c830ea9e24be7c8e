using System;
using System.IO;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Domain.Xml;
using FentaVikResources.Properties;
using TalnoTix.Business;
using Xunit;

namespace TalnoTix.Tests
{
    public class DocumentTests : TestBase
    {
        /// <summary>
        /// Every entry has the EId e42 and differs only in version, so a second tagging updates the
        /// same entry rather than adding another.
        /// </summary>
        private static Entry Entry(int version)
        {
            return new Entry { EId = "e42", Version = version, UpdatedAt = new DateTime(2026, 12, 1) };
        }

        [Fact]
        public void TaggingSavesTheEntryOnceAndSilently()
        {
            var doc = NewDocument("Report.docx");
            var context = new LA_AppContext();
            bool silentDuringSave = false;
            Office.DocumentBeforeSave += (OfficeStandIn.Document d, ref bool saveAsUi, ref bool cancel) => silentDuringSave = context.IsSilentSave;

            Assert.True(DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, Entry(1), context, ApplicationTypes.Word));
            Assert.True(DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, Entry(2), context, ApplicationTypes.Word));
            Assert.True(silentDuringSave);
            Assert.False(context.IsSilentSave);

            doc.Close();
            var reopened = Office.Documents.Open(doc.FullName);
            // The document is reopened from disk, so this count proves that the part was written
            // to the file. Tagging twice must still leave exactly one part.
            Assert.Equal(1, reopened.CustomXMLParts.SelectByNamespace(FentaVik.Namespace).Count);
            Assert.Equal("draft", reopened.Text);
            // As asserted here: an unedited copy tagged at the entry's version gives false, the
            // same copy after an edit (which clears Saved) gives true, and a blank Entry gives
            // false even after the edit.
            Assert.False(DocumentManager.GetSaveAsEnabled(reopened, Entry(2)));
            reopened.Text += "!";
            Assert.True(DocumentManager.GetSaveAsEnabled(reopened, Entry(2)));
            Assert.False(DocumentManager.GetSaveAsEnabled(reopened, new Entry()));
        }

        [Fact]
        public void PowerPointBeforeCloseIsTaggedButNotSaved()
        {
            var doc = NewDocument("Slides.pptx");
            var context = new LA_AppContext { IsBeforeClose = true };

            Assert.True(DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, Entry(1), context, ApplicationTypes.PowerPoint));
            Assert.False(context.IsBeforeClose);
            Assert.False(doc.Saved);
            Assert.Equal("draft", File.ReadAllText(doc.FullName));
        }

        [Fact]
        public void DetachedDocumentHasNoTagAfterReopen()
        {
            var doc = NewDocument("Letter.docx");
            DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, Entry(1), new LA_AppContext(), ApplicationTypes.Word);

            // Detaching only removes the part in memory. The explicit Save writes that removal to
            // the file, which the reopened copy confirms with zero parts.
            DocumentManager.DetachFromFentaVik(doc);
            doc.Save();
            doc.Close();
            Assert.Equal(0, Office.Documents.Open(doc.FullName).CustomXMLParts.SelectByNamespace(FentaVik.Namespace).Count);
        }

        [Fact]
        public void CaptionCarriesThePrefixOnlyForTaggedDocuments()
        {
            var doc = NewDocument("Report.docx");
            Office.ActiveWindow.Caption = "Report.docx";
            // The document is not tagged yet, so the caption is left unchanged.
            DocumentManager.UpdateWindowCaption(Office, doc, "", ApplicationTypes.Word);
            Assert.Equal("Report.docx", Office.ActiveWindow.Caption);

            DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, Entry(1), new LA_AppContext(), ApplicationTypes.Word);
            DocumentManager.UpdateWindowCaption(Office, doc, "", ApplicationTypes.Word);
            Assert.Equal(Resources.ApplicationCaption + ": Report.docx", Office.ActiveWindow.Caption);
            // For PowerPoint the prefixed caption is checked on the application's Caption rather
            // than on the active window.
            DocumentManager.UpdateWindowCaption(Office, doc, "", ApplicationTypes.PowerPoint);
            Assert.Equal(Resources.ApplicationCaption + ": Report.docx", Office.Caption);

            DocumentManager.DetachFromFentaVik(doc);
            // The window caption already carries the prefix here, and the call must remove it once
            // the tag is gone.
            DocumentManager.UpdateWindowCaption(Office, doc, "", ApplicationTypes.Word);
            Assert.Equal("Report.docx", Office.ActiveWindow.Caption);
        }

        [Fact]
        public void ExistingDocumentIsFoundAndActivatedByApplication()
        {
            var book = NewDocument("Budget.xlsx");
            var doc = NewDocument("Notes.docx");

            // For Excel a document is matched by file name alone: Budget.xlsx is found even though
            // the path points into the folder "other". For Word the full path must match, so
            // Notes.docx in "other" gives null.
            Assert.Same(book, DocumentManager.ExistingDocument(Path.Combine(Folder, "other", "Budget.xlsx"), Office.Documents, ApplicationTypes.Excel));
            Assert.Same(doc, DocumentManager.ExistingDocument(doc.FullName, Office.Documents, ApplicationTypes.Word));
            Assert.Null(DocumentManager.ExistingDocument(Path.Combine(Folder, "other", "Notes.docx"), Office.Documents, ApplicationTypes.Word));

            DocumentManager.ActivateDocument(book, ApplicationTypes.Excel);
            Assert.Same(book, Office.ActiveDocument);
            // A null document is accepted without an exception. The following Word call leaves
            // ActiveDocument on the workbook, as the last assertion shows.
            DocumentManager.ActivateDocument(null, ApplicationTypes.Excel);
            DocumentManager.ActivateDocument(doc, ApplicationTypes.Word);
            Assert.Same(book, Office.ActiveDocument);
        }
    }
}
