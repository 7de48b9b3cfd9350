/*
 * The preview window: it holds the preview control into which the report shows its prepared
 * pages.
 */
using System.Windows.Forms;
using FastReport;
using FastReport.Preview;

namespace FReportLibrary
{
    public class FormShow : Form
    {
        private readonly PreviewControl m_preview = new PreviewControl { Dock = DockStyle.Fill };

        public FormShow(Report report, string name)
        {
            Text = name;
            Controls.Add(m_preview);
        }

        public PreviewControl GetPreview()
        {
            return m_preview;
        }
    }
}
