/*
 * The message window of MsgFunc.PutMsg: the text with OK and Cancel buttons.
 */
using System.Windows.Forms;

namespace FReportLibrary
{
    public class FormMsg : Form
    {
        public FormMsg(string message)
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(new Label { Text = message, Dock = DockStyle.Fill });
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Text = "MessageBox";
        }
    }
}
