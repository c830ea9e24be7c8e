/*
 * Shows a modal sign-in form whose OK handler passes the typed login and password to
 * ApiHelper.Login. A refused login shows a warning and leaves the form open for another try. A
 * granted login stores the user id in the settings, keeps the UserInfo and closes the form with
 * OK. Authenticate shows the form, returns that UserInfo only on OK and disposes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;
using FentaVikResources.Properties;

namespace TalnoTix.Controls.Dialogs
{
    /// <summary>
    /// Sign-in dialog: a refused login keeps it open; a granted one stores the user's id.
    /// </summary>
    public class Authentication : Form
    {
        private TextBox textBoxLogin;
        private TextBox textBoxPassword;
        private Button buttonOK;
        private Button buttonCancel;

        public UserInfo UserInfo { get; private set; }

        public Authentication()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The signed-in user, or null when the user cancels.
        /// </summary>
        public static UserInfo Authenticate()
        {
            using (var authentication = new Authentication())
            {
                // UserInfo is read before the using block disposes the form; a Cancel result gives
                // null.
                return authentication.ShowDialog() == DialogResult.OK ? authentication.UserInfo : null;
            }
        }

        private void ButtonOKClick(object sender, EventArgs e)
        {
            try
            {
                UserInfo userInfo = ApiHelper.Login(textBoxLogin.Text, textBoxPassword.Text);
                if (userInfo == null)
                {
                    MessageBox.Show(Resources.AuthenticationFailed, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // DialogResult stays unset here, so the form does not close.
                    return;
                }
                // The id is written to the settings file, where LA_AppContext.GetUserId later
                // reads it back.
                ConfigHelper.ConfigUserId = userInfo.Id;
                UserInfo = userInfo;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Errors such as a failed request are logged and shown, and the form stays open.
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }

        private void InitializeComponent()
        {
            textBoxLogin = new TextBox { Name = "textBoxLogin", Location = new Point(80, 12), Size = new Size(200, 19) };
            textBoxPassword = new TextBox { Name = "textBoxPassword", Location = new Point(80, 40), Size = new Size(200, 19), UseSystemPasswordChar = true };
            buttonOK = new Button { Name = "buttonOK", Text = "OK", Location = new Point(124, 72), Size = new Size(75, 23) };
            buttonOK.Click += new EventHandler(ButtonOKClick);
            buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", Location = new Point(205, 72), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            Controls.Add(new Label { Text = "Login:", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 43), AutoSize = true });
            Controls.AddRange(new Control[] { textBoxLogin, textBoxPassword, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(292, 107);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Authentication";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Sign in";
        }
    }
}
