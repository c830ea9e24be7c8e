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
                DocumentManager.Relogin(context, null);
            }
            Assert.NotNull(context.UserInfo);
            Assert.Equal(context.UserInfo.Id, ConfigHelper.ConfigUserId);

            DocumentManager.Relogin(context, null);
            Assert.Null(context.UserInfo);
            Assert.Null(context.GetUserId());
        }
    }
}
