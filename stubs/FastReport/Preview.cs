/*
 * Stand-in for the report engine's preview control: it lists the text of each prepared page.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace FastReport.Preview
{
    public class PreviewControl : UserControl
    {
        /// <summary>
        /// A read-only text box stands in for the engine's drawn pages and toolbar.
        /// </summary>
        private readonly TextBox m_text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public PreviewControl()
        {
            Controls.Add(m_text);
        }

        public bool ExportMode { get; set; }

        internal void ShowPages(IEnumerable<XElement> pages)
        {
            var text = new StringBuilder();
            int number = 0;
            foreach (XElement page in pages)
            {
                text.AppendLine("--- " + ++number + " ---");
                foreach (XElement line in page.Elements()) text.AppendLine(line.Value);
            }
            m_text.Text = text.ToString();
        }
    }
}
