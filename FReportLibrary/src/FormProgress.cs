/*
 * A small window with a progress bar that FReport shows while a report is prepared.
 */
using System.Windows.Forms;

namespace FReportLibrary
{
    public class FormProgress : Form
    {
        private readonly ProgressBar m_bar = new ProgressBar { Dock = DockStyle.Fill, Minimum = 0, Maximum = 100 };

        public FormProgress(string caption)
        {
            Text = caption;
            Width = 400;
            Height = 80;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(m_bar);
        }

        public void SetValue(int value)
        {
            m_bar.Value = value;
        }
    }
}
