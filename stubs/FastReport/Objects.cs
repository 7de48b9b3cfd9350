/*
 * Stand-in for the report engine's object model: only the objects, properties and enums that
 * FReportLibrary calls. Objects carry their layout values; nothing is drawn.
 */
using System.Collections.Generic;
using System.Drawing;

namespace FastReport
{
    [System.Flags]
    public enum BorderLines { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8, All = 15 }

    [System.Flags]
    public enum PrintOn { None = 0, FirstPage = 1, LastPage = 2, OddPages = 4, EvenPages = 8, RepeatedBand = 16, SinglePage = 32 }

    public enum HorzAlign { Left, Center, Right, Justify }

    public enum VertAlign { Top, Center, Bottom }

    public class Border
    {
        public BorderLines Lines { get; set; }
    }

    public class Hyperlink
    {
        public string Value { get; set; }
    }

    public class Watermark
    {
        public bool Enabled { get; set; }
        public Image Image { get; set; }
    }

    public class FillBase
    {
    }

    public class SolidFill : FillBase
    {
        public SolidFill(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    /// <summary>Any named object of a report; Items holds the objects inside it.</summary>
    public class Base
    {
        internal readonly List<Base> Items = new List<Base>();

        public string Name { get; set; }

        internal IEnumerable<Base> AllObjects()
        {
            foreach (Base item in Items)
            {
                yield return item;
                foreach (Base inner in item.AllObjects()) yield return inner;
            }
        }
    }

    public class ComponentBase : Base
    {
        public ComponentBase()
        {
            Visible = true;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool Visible { get; set; }

        public RectangleF Bounds
        {
            get { return new RectangleF(Left, Top, Width, Height); }
            set { Left = value.Left; Top = value.Top; Width = value.Width; Height = value.Height; }
        }
    }

    public class ReportComponentBase : ComponentBase
    {
        private readonly Border m_border = new Border();

        public Border Border { get { return m_border; } }
    }

    public class TextObject : ReportComponentBase
    {
        private readonly Hyperlink m_hyperlink = new Hyperlink();

        public TextObject()
        {
            Text = "";
        }

        public string Text { get; set; }
        public Hyperlink Hyperlink { get { return m_hyperlink; } }
        public HorzAlign HorzAlign { get; set; }
        public VertAlign VertAlign { get; set; }
        /// <summary>
        /// Font and TextFill start as null here, while the engine gives a new text object a
        /// 10-point Arial font and a black solid fill.
        /// </summary>
        public Font Font { get; set; }
        public FillBase TextFill { get; set; }
    }

    public class BandBase : ReportComponentBase
    {
        public PrintOn PrintOn { get; set; }
        public List<Base> Objects { get { return Items; } }
    }

    public class PageFooterBand : BandBase
    {
    }

    /// <summary>Printed once for each row of the registered table that DataSource names.</summary>
    public class DataBand : BandBase
    {
        /// <summary>
        /// A table name string here; in the engine, DataSource holds a data source object.
        /// </summary>
        public string DataSource { get; set; }
    }

    public class ReportPage : Base
    {
        private readonly Border m_border = new Border();
        private readonly Watermark m_watermark = new Watermark();

        public ReportPage()
        {
            PaperWidth = 210;
            PaperHeight = 297;
            LeftMargin = TopMargin = RightMargin = BottomMargin = 10;
        }

        public bool Landscape { get; set; }
        public float PaperWidth { get; set; }
        public float PaperHeight { get; set; }
        public float LeftMargin { get; set; }
        public float TopMargin { get; set; }
        public float RightMargin { get; set; }
        public float BottomMargin { get; set; }
        public Border Border { get { return m_border; } }
        public Watermark Watermark { get { return m_watermark; } }
    }
}

namespace FastReport.Table
{
    /// <summary>
    /// Empty here; the engine's table object holds rows and columns of cells.
    /// </summary>
    public class TableObject : ReportComponentBase
    {
    }

    public class TableRow : ComponentBase
    {
    }
}
