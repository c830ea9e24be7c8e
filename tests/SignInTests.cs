/*
 * Exercises sign-in handling in DocumentManager. Relogin switches between signing in and signing
 * out, CheckUserId reuses or rejects the stored user id, and DownloadAttachment writes an entry's
 * file to disk. Dialogs are scripted through Ui in the order they should appear.
 */
using System.IO;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;
using FentaVikResources.Properties;
using TalnoTix.Business;
using Xunit;

namespace TalnoTix.Tests
{
    public class SignInTests : TestBase
    {
        [Fact]
        public void ReloginSignsInAfterAWrongPasswordThenSignsOut()
        {
            var context = new LA_AppContext();
            using (new Ui(
                ("Sign in", f => { Ui.Type(f, "textBoxLogin", "user"); Ui.Type(f, "textBoxPassword", "wrong"); Ui.Click(f, "OK"); }),
                (Resources.ApplicationName, f => Ui.Click(f, "OK")),
                ("Sign in", f => { Ui.Type(f, "textBoxPassword", "secret"); Ui.Click(f, "OK"); })))
            {
                // The context starts signed out, so Relogin prompts for credentials. The wrong
                // password brings up a message captioned with the application name, and the second
                // attempt succeeds.
                DocumentManager.Relogin(context, null);
            }
            Assert.NotNull(context.UserInfo);
            Assert.Equal(context.UserInfo.Id, ConfigHelper.ConfigUserId);

            // On a signed-in context, Relogin signs out instead, clearing both UserInfo and the
            // user id.
            DocumentManager.Relogin(context, null);
            Assert.Null(context.UserInfo);
            Assert.Null(context.GetUserId());
        }

        [Fact]
        public void StoredIdIsReusedAndARejectedOneAsksAgain()
        {
            string storedId = SignedIn().UserInfo.Id;
            var context = new LA_AppContext();
            DocumentManager.CheckUserId(context);
            Assert.Equal(storedId, context.UserInfo.Id);

            // An id the server rejects leads to a message and a fresh sign-in prompt. Cancelling
            // that prompt leaves the context signed out.
            ConfigHelper.ConfigUserId = "rejected";
            using (new Ui((Resources.ApplicationName, f => Ui.Click(f, "OK")), ("Sign in", f => Ui.Click(f, "Cancel"))))
            {
                DocumentManager.CheckUserId(context);
            }
            Assert.Null(context.UserInfo);
        }

        [Fact]
        public void DownloadReplacesTheFileInANewFolder()
        {
            var userInfo = SignedIn().UserInfo;
            var entry = ApiHelper.GetEntries(userInfo.Id, "nb1", "f3")[0];
            string path = Path.Combine(Folder, "new", entry.AttachFileName);

            DocumentManager.DownloadAttachment(userInfo, entry, path);
            // This local copy is longer than the server text, so any leftover bytes make the final
            // comparison fail unless the file is fully replaced.
            File.WriteAllText(path, "an older and longer local copy");
            DocumentManager.DownloadAttachment(userInfo, entry, path);
            Assert.Equal("Welcome to the team", File.ReadAllText(path));
        }
    }
}
