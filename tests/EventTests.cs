using System.IO;
using System.Text;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;
using FentaVikResources.Properties;
using OfficeStandIn;
using TalnoTix.Business;
using Xunit;

namespace TalnoTix.Tests
{
    /// <summary>
    /// The document events, hooked to the Office stand-in as an add-in hooks them.
    /// </summary>
    public class EventTests : TestBase
    {
        private readonly LA_AppContext context;
        /// <summary>
        /// Both handlers are lambdas over this instance. The before-save handler reads appEntry
        /// each time it fires, and the open handler overwrites it on every open.
        /// </summary>
        private Entry appEntry;

        public EventTests()
        {
            context = SignedIn();
            Office.DocumentBeforeSave += (Document d, ref bool saveAsUi, ref bool cancel) => DocumentManager.ApplicationDocumentBeforeSave(d, ref saveAsUi, ref cancel, ApplicationTypes.Word, appEntry, context);
            Office.DocumentOpen += d => appEntry = DocumentManager.ApplicationDocumentOpen(d, Office.Documents, ApplicationTypes.Word, "", context);
        }

        /// <summary>
        /// A document on the server at version 1, open and tagged.
        /// </summary>
        private Document Tagged(string name)
        {
            var doc = NewDocument(name);
            // NewDocument opens the file, which fires the open handler; an untagged "draft" file
            // must leave appEntry null.
            Assert.Null(appEntry);
            // Uploads the file as a new entry in nb1 under f2, the server's second seeded folder.
            // The server starts each new entry at version 0 and raises it to 1 on upload.
            appEntry = ApiHelper.AddAttachment(context.UserInfo.Id, name, "f2", "nb1", File.ReadAllBytes(doc.FullName));
            DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, appEntry, context, ApplicationTypes.Word);
            return doc;
        }

        private int ServerVersion(string entryId)
        {
            return ApiHelper.GetEntryInfo(context.UserInfo.Id, entryId).Version;
        }

        [Fact]
        public void SavingBackUploadsOnYesOnly()
        {
            var doc = Tagged("Back.docx");
            doc.Text += " and more";
            // IsFileSave marks the next save as the user's explicit save. It is set again before
            // each save below.
            context.IsFileSave = true;
            // Yes confirms the upload and OK closes the notice that follows. The server entry and
            // the document's tag should then both be at version 2.
            using (new Ui((Resources.SaveDocumentCaption, f => Ui.Click(f, "Yes")), (Resources.SavedInfoCaption, f => Ui.Click(f, "OK"))))
            {
                doc.Save();
            }
            Assert.Equal(2, ServerVersion(appEntry.EId));
            Assert.Equal(2, XmlHelper.GetFentaVik(doc).Version);

            context.IsFileSave = true;
            // Answering No must leave the server at version 2. No notice is expected after it.
            using (new Ui((Resources.SaveDocumentCaption, f => Ui.Click(f, "No"))))
            {
                doc.Save();
            }
            Assert.Equal(2, ServerVersion(appEntry.EId));
        }

        [Fact]
        public void SavesThatAreNotAnExplicitSaveBackUploadNothing()
        {
            var doc = Tagged("Quiet.docx");
            bool saveAsUi = true, cancel = false;
            doc.Save();
            context.IsFileSave = true;
            // With saveAsUi true the save is not treated as a save back, and the handler clears
            // IsFileSave.
            DocumentManager.ApplicationDocumentBeforeSave(doc, ref saveAsUi, ref cancel, ApplicationTypes.Word, appEntry, context);
            Assert.False(context.IsFileSave);

            saveAsUi = false;
            // The handler is also called while a silent save is in progress. The flag is then
            // cleared by hand, as the code that sets it would clear it.
            context.IsFileSave = context.IsSilentSave = true;
            DocumentManager.ApplicationDocumentBeforeSave(doc, ref saveAsUi, ref cancel, ApplicationTypes.Word, appEntry, context);
            context.IsSilentSave = false;

            context.IsFileSave = true;
            using (new Ui(("Info", f => Ui.Click(f, "OK"))))
            {
                // A read-only entry leads only to an "Info" notice. After all three cases the
                // server must still be at version 1.
                DocumentManager.ApplicationDocumentBeforeSave(doc, ref saveAsUi, ref cancel, ApplicationTypes.Word, new Entry { IsReadOnly = true }, context);
            }
            Assert.Equal(1, ServerVersion(appEntry.EId));
        }

        [Fact]
        public void OpeningAnOlderCopyOffersTheNewerVersion()
        {
            var doc = Tagged("Older.docx");
            // Moves the server entry to version 2 while the local copy stays tagged with version
            // 1.
            ApiHelper.UpdateAttachment(context.UserInfo.Id, "Older.docx", appEntry.EId, new byte[0]);
            doc.Close();
            using (new Ui((Resources.UpdateVersionQuestionCaption, f => Ui.Click(f, "No"))))
            {
                // Declining keeps the local file. appEntry is still replaced with the server's
                // version-2 entry, as the next assertion checks.
                Office.Documents.Open(doc.FullName).Close();
            }
            Assert.Equal(2, appEntry.Version);

            context.IsSilentOpen = true;
            // appEntry is cleared so that the next assertion proves the open handler set it. With
            // IsSilentOpen set, no dialog is expected, so no Ui is used.
            appEntry = null;
            Office.Documents.Open(doc.FullName);
            Assert.Equal(2, appEntry.Version);
        }

        [Fact]
        public void ReloadReplacesTheFileWithTheServersVersion()
        {
            var doc = Tagged("Reload.docx");
            var newer = ApiHelper.UpdateAttachment(context.UserInfo.Id, "Reload.docx", appEntry.EId, Encoding.UTF8.GetBytes("server text"));
            bool silentDuringOpen = false;
            // A second open handler records IsSilentOpen at the moment the reloaded document is
            // opened.
            Office.DocumentOpen += d => silentDuringOpen = context.IsSilentOpen;

            // The server's bytes carry no FentaVik part, so the version-2 tag found below comes
            // from DocumentManager. The reopened document is a new object found under the same
            // path.
            DocumentManager.DowloadUpdatedDocument(newer, doc.FullName, doc, Office.Documents, ApplicationTypes.Word, "", context);
            var reopened = Office.Documents.Item(doc.FullName);
            Assert.NotSame(doc, reopened);
            Assert.Equal("server text", reopened.Text);
            Assert.Equal(2, XmlHelper.GetFentaVik(reopened).Version);
            Assert.True(silentDuringOpen);
            Assert.False(context.IsSilentOpen);
        }
    }
}
