using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalnoTix.Helpers
{
    public static class ThreadHelper
    {
        /// <summary>
        /// Runs the action on a worker thread behind a modal progress dialog and returns when it is
        /// done; an exception of the action is thrown again here.
        /// </summary>
        public static void ExecuteAsyncAndShowProgressDialog(IWin32Window owner, Action action)
        {
            Exception error = null;
            using (var form = new Form { Text = "Please wait", ClientSize = new Size(300, 40), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ControlBox = false })
            {
                form.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 10), Size = new Size(276, 20) });
                form.Shown += (sender, e) => Task.Run(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    form.BeginInvoke(new Action(form.Close));
                });
                form.ShowDialog(owner);
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
