/*
 * Drives DocumentManager.SaveAs end to end against a signed-in context. Ui scripts the dialogs it
 * is expected to open: each pair names a window caption and the actions to take on it, in the
 * order the windows should appear. Each test then checks the returned Entry, the server listing
 * read back through CountInLetters, and the local document's path, tag and format. The cases cover
 * name normalization, a spreadsheet, replacing a listed file, a refused name and a read-only
 * entry.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;
using FentaVikResources.Properties;
using TalnoTix.Business;
using Xunit;

namespace TalnoTix.Tests
{
    public class SaveAsTests : TestBase
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own signed-in
        /// context.
        /// </summary>
        private readonly LA_AppContext context;

        public SaveAsTests()
        {
            context = SignedIn();
        }

        private int CountInLetters(string fileName)
        {
            // Matches the attachment name exactly, so a count above one would mean a duplicate
            // upload rather than a replacement.
            return ApiHelper.GetEntries(context.UserInfo.Id, "nb1", "f3").Count(e => e.AttachFileName == fileName);
        }

        [Fact]
        public void SaveAsUploadsUnderTheNormalizedNameAndTagsTheDocument()
        {
            var doc = NewDocument("My report (v2).docx");
            string initialName = null;
            bool disabledWithoutFolder = false, disabledWhenBlank = false;
            Entry entry;
            using (new Ui(("Save As", f =>
            {
                // Read before any typing, so it captures the name the dialog proposes from the
                // document.
                initialName = Ui.Find<TextBox>(f, t => t.Name == "textBoxName").Text;
                var save = Ui.Find<Button>(f, b => b.Text == "Save");
                // Checked before a folder is chosen, while Save is expected to stay disabled.
                disabledWithoutFolder = !save.Enabled;
                Ui.SelectFolder(f, "Letters");
                // A lone space must count as blank and disable Save again, even though a folder is
                // now selected.
                Ui.Type(f, "textBoxName", " ");
                disabledWhenBlank = !save.Enabled;
                // Restores the proposed name so the save goes through with it unchanged.
                Ui.Type(f, "textBoxName", initialName);
                Ui.Click(f, "Save");
            }), ("Info", f => Ui.Click(f, "OK"))))
            {
                entry = DocumentManager.SaveAs(doc, ApplicationTypes.Word, context, null);
            }
            // The proposal drops the extension: "My report (v2).docx" becomes "My report (v2)".
            Assert.Equal("My report (v2)", initialName);
            Assert.True(disabledWithoutFolder && disabledWhenBlank);
            // The stored name turns each run of spaces and parentheses into one underscore: " ("
            // and ")" each become "_", giving "My_report_v2_" plus the original ".docx".
            Assert.Equal("My_report_v2_.docx", entry.AttachFileName);
            Assert.Equal(1, entry.Version);
            Assert.Equal(1, CountInLetters("My_report_v2_.docx"));
            // The local copy is expected below the temp documents path, under "Projects" and then
            // the chosen folder.
            Assert.Equal(Path.Combine(ConfigHelper.TempDocumentsPath, "Projects", "Letters", "My_report_v2_.docx"), doc.FullName);
            // The EId embedded in the document must match the entry the server returned.
            Assert.Equal(entry.EId, XmlHelper.GetFentaVik(doc).EId);
            Assert.Equal(Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLDocument, doc.FileFormat);
        }

        [Fact]
        public void SpreadsheetIsSavedWithoutWordsFormat()
        {
            var doc = NewDocument("Budget.xlsx");
            Entry entry;
            using (new Ui(("Save As", f => { Ui.SelectFolder(f, "Letters"); Ui.Click(f, "Save"); }), ("Info", f => Ui.Click(f, "OK"))))
            {
                entry = DocumentManager.SaveAs(doc, ApplicationTypes.Excel, context, null);
            }
            Assert.Equal("Budget.xlsx", entry.AttachFileName);
            // An Excel document gets no Word save format, so the format stays null.
            Assert.Null(doc.FileFormat);
        }

        [Fact]
        public void NamingAListedFileAsksBeforeReplacingIt()
        {
            var doc = NewDocument("Plan.docx");
            Entry first, second;
            using (new Ui(("Save As", f => { Ui.SelectFolder(f, "Letters"); Ui.Click(f, "Save"); }),
                ("Info", f => { Ui.Find<CheckBox>(f).Checked = true; Ui.Click(f, "OK"); })))
            {
                first = DocumentManager.SaveAs(doc, ApplicationTypes.Word, context, null);
            }
            // The second save passes first as the current entry and names the same file. The first
            // overwrite prompt is cancelled, which is expected to reopen Save As, and only the
            // second prompt confirms.
            using (new Ui(("Save As", f => { Ui.SelectFolder(f, "Letters"); Ui.Click(f, "Save"); }),
                (Resources.SaveOverwriteExistingFileCaption, f => Ui.Click(f, "Cancel")),
                ("Save As", f => Ui.Click(f, "Save")),
                (Resources.SaveOverwriteExistingFileCaption, f => Ui.Click(f, "OK"))))
            {
                second = DocumentManager.SaveAs(doc, ApplicationTypes.Word, context, first);
            }
            // Replacing keeps the same EId and raises the version from 1 to 2 without adding a
            // second listing.
            Assert.Equal(first.EId, second.EId);
            Assert.Equal(2, second.Version);
            Assert.Equal(1, CountInLetters("Plan.docx"));
        }

        [Fact]
        public void InvalidNameIsRefusedAndANewDocumentTakesTheDefaultExtension()
        {
            // A new blank document has no name or extension yet.
            var doc = Office.Documents.Add();
            Entry entry;
            // The slash makes "a/b" invalid, so an error prompt appears. The dialog then reopens
            // and "Fresh" is accepted.
            using (new Ui(("Save As", f => { Ui.SelectFolder(f, "Letters"); Ui.Type(f, "textBoxName", "a/b"); Ui.Click(f, "Save"); }),
                (Resources.SaveInvalidFileNameCaption, f => Ui.Click(f, "OK")),
                ("Save As", f => { Ui.Type(f, "textBoxName", "Fresh"); Ui.Click(f, "Save"); }),
                ("Info", f => Ui.Click(f, "OK"))))
            {
                entry = DocumentManager.SaveAs(doc, ApplicationTypes.Word, context, null);
            }
            // The new document has no extension, so ".docx" is appended.
            Assert.Equal("Fresh.docx", entry.AttachFileName);
            // Confirms the invalid name was refused outright rather than normalized to "a_b" and
            // uploaded.
            Assert.Equal(0, CountInLetters("a_b.docx"));
        }

        [Fact]
        public void ReadOnlyEntryIsNotSaved()
        {
            using (new Ui((Resources.ReadOnlyInfoCaption, f => Ui.Click(f, "OK"))))
            {
                // For a read-only entry, SaveAs only shows the notice and returns null.
                Assert.Null(DocumentManager.SaveAs(NewDocument("Memo.docx"), ApplicationTypes.Word, context, new Entry { IsReadOnly = true }));
            }
        }
    }
}
