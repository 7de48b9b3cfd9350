/*
 * Builds report footers for FastReport pages from one row of project data. It also supplies small
 * helpers for dialogs, translated phrases, log lines, WMF-to-EMF conversion and feet-and-inch
 * text. createFrameFields reads the row through the shared static connection and picks the object
 * name from the report id. Depending on the frame and report modes, it fills the footer through
 * createCutFrame or createWithoutFr, shows the passed table in it, or shrinks it to a thin strip.
 * Both footer builders lay out fixed millimetre columns and place their cells through
 * AddTextObject or AddTextObjectT. The caller sets conn and repNum before createFrameFields runs;
 * sFrom, sDisigned and sCreated are writable fields read while the footer is built.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Data;
using System.Runtime.Serialization;
using System.IO;
using System.Text;
using FastReport;
using FastReport.Preview;
using System.Reflection;

namespace FReportLibrary
{
    public static class MsgFunc
    {
        // для конвертации wmf-файлов в emf
        [DllImport("gdiplus.dll", CharSet = CharSet.Unicode, SetLastError=true, ExactSpelling=true)]
        internal static extern int GdipConvertToEmfPlus(
            HandleRef graphics,
            HandleRef metafile,
            out bool conversionSuccess,
            EmfType emfType,
            [MarshalAs(UnmanagedType.LPWStr)]string description,
            out IntPtr convertedMetafile);

        /// <summary>
        /// Must be assigned before createFrameFields runs; that method opens it when it is not open
        /// and leaves it open afterwards.
        /// </summary>
        public static DbConnection conn = null;
        /// <summary>
        /// Chooses which Content row supplies NameReport in the footer query; it is inserted into
        /// the SQL as an integer.
        /// </summary>
        public static int repNum = 0;
        /// <summary>
        /// Separator between page number and page count, as in "[Page]" + sFrom + "[TotalPages]".
        /// </summary>
        public static string sFrom = " из ";
        /// <summary>
        /// Prefix placed before the author name in the first cell of the framed footer.
        /// </summary>
        public static string sDisigned = "Разработал ";
        /// <summary>
        /// Text of the third cell of the frameless footer, which is created only on pages at least
        /// 297 mm wide.
        /// </summary>
        public static string sCreated = "Created in MITETOR-Cottage system";

        /// <summary>
        /// Reads the first row of project data and sets up the page border, footer band and side
        /// table for one page. npage keeps the names of created text objects distinct, and nRpt and
        /// idReport choose the page-number form. The result is 0 on every path. Errors while
        /// reading the row are shown in a message box and go no further, but failures opening the
        /// connection or running the query reach the caller.
        /// </summary>
        public static int createFrameFields(ReportPage page, FastReport.BandBase footer, FastReport.Table.TableObject tbl,
            int npage, int modeFrame, int modeRep, int idReport, string sNameReport, int nRpt)
        {
            // The sub-selects put values from several tables into one row: the project name field
            // for this idReport (IdField -2), the first Content name for repNum, stage and author
            // texts from Feature, and the name of Content row 0. idReport and repNum are integers,
            // so the inserted text is numeric.
            var sqlFrame = "Select (Select NameField From RepField Where IdField = -2 and IdReport = " + idReport.ToString() + ") as PrjName, PrjCustomer, PrjAutor, ORGDEVELOP, prjNum, prjAddr, (Select First(Name) From Content Where repNum = " +
                repNum.ToString() + ") as NameReport,  (Select First(Text) From Feature Where Type = 39) as prjStadia,  (Select Name From Content Where Id = 0) as oName, (Select Text  from feature Where Type = 19 and Val = 1)  as Autor from PrjMain";

            // State is a flag set, so the mask test opens the connection only when the Open bit is
            // missing, and an open connection is reused.
            if ((conn.State & ConnectionState.Open) != ConnectionState.Open)
            {
                conn.Open();
            }
            DbCommand cmdquery = conn.CreateCommand();
            cmdquery.CommandText = sqlFrame;
            using (DbDataReader rdr = cmdquery.ExecuteReader())
            {
                try
                {
                    // Only the first row is read; with no row, the page, footer and table keep
                    // their previous settings.
                    if (rdr.Read())
                    {
                        string PrjName = getStringV(rdr, "PrjName");
                        string PrjCustomer = getStringV(rdr, "PrjCustomer");
                        string PrjAutor = getStringV(rdr, "PrjAutor");
                        string ORGDEVELOP = getStringV(rdr, "ORGDEVELOP"); // Организация-разработчик
                        string prjAddr = getStringV(rdr, "prjAddr");
                        string NameReport = getStringV(rdr, "NameReport");
                        string prjStadia = getStringV(rdr, "prjStadia");
                        string Oname = getStringV(rdr, "oName");
                        string Autor = getStringV(rdr, "Autor");
                        // Name for the object cell: report 5 uses the Content name for repNum,
                        // report 15 keeps the name of Content row 0, and every other report uses
                        // the project name.
                        if (idReport == 5) Oname = NameReport;
                        else if (idReport != 15) Oname = PrjName;

                        // modeFrame above zero draws a frame around the page; zero or below gives
                        // the frameless footer.
                        if (modeFrame > 0)
                        {
                            page.Border.Lines = FastReport.BorderLines.All;
                            //modeRep  1 - обычный отчет, 2 - кратны 2.5, 3 - отчет с координатами, без таблицы
                            if (modeRep == 1)
                            {//обычный отчет
                                // Every page kind is listed, so the framed footer appears on all
                                // pages, including a one-page report.
                                footer.PrintOn = FastReport.PrintOn.FirstPage | FastReport.PrintOn.LastPage | FastReport.PrintOn.OddPages | FastReport.PrintOn.EvenPages | FastReport.PrintOn.RepeatedBand | FastReport.PrintOn.SinglePage;
                                tbl.Visible = false;
                                footer.Visible = true;
                                createCutFrame(page, footer, npage, Autor, sNameReport, Oname, nRpt, idReport);
                            }
                            else if (modeRep == 2)
                            {//длинный отчет                                
                                // Long report: the footer carries the side table instead of text
                                // cells and is left off the first page and a single-page report.
                                tbl.Top = 0;
                                tbl.Visible = footer.Visible = true;
                                footer.PrintOn = FastReport.PrintOn.LastPage | FastReport.PrintOn.OddPages | FastReport.PrintOn.EvenPages | FastReport.PrintOn.RepeatedBand;
                                // Printable width in millimetres is converted to report units, and
                                // subtracting the table width sets the table against the right
                                // margin. For example, 210 mm paper with 10 mm margins gives 190 *
                                // Units.Millimeters - tbl.Width.
                                tbl.Left = (page.PaperWidth - page.LeftMargin - page.RightMargin) * FastReport.Utils.Units.Millimeters - tbl.Width; // с правой стороны
                                // The band takes the table's height so the table fills it.
                                footer.Height = tbl.Height;
                            }
                            else
                            {//отчет с координатми
                                footer.PrintOn = FastReport.PrintOn.FirstPage | FastReport.PrintOn.LastPage | FastReport.PrintOn.OddPages | FastReport.PrintOn.EvenPages | FastReport.PrintOn.RepeatedBand | FastReport.PrintOn.SinglePage;
                                tbl.Visible = false;
                                // Coordinate reports get no footer cells; the band shrinks to 1
                                // mm.
                                footer.Height = 1 * FastReport.Utils.Units.Millimeters;
                            }
                        }
                        else
                        {
                            page.Border.Lines = FastReport.BorderLines.None;
                            // createWithoutFr sets a 5 mm height; the 10 mm assignment below
                            // replaces it because it runs afterwards.
                            createWithoutFr(page, footer, npage, Autor, sNameReport, Oname);
                            footer.PrintOn = FastReport.PrintOn.FirstPage | FastReport.PrintOn.LastPage | FastReport.PrintOn.OddPages | FastReport.PrintOn.EvenPages | FastReport.PrintOn.RepeatedBand | FastReport.PrintOn.SinglePage;
                            tbl.Visible = false;
                            footer.Visible = true;
                            footer.Height = 10 * FastReport.Utils.Units.Millimeters;
                        }
                    }
                }
                catch (Exception ex) { MessageBox.Show("Err:" + ex.ToString(), "Error"); }
            }
            cmdquery.Dispose();

            return 0;
        }

        /// <summary>
        /// Returns the named column as text and turns a database null into an empty string;
        /// GetString expects a string column.
        /// </summary>
        private static string getStringV(DbDataReader dtReader, string fld)
        {
            int ix = dtReader.GetOrdinal(fld);
            if (dtReader.IsDBNull(ix)) return "";
            else return dtReader.GetString(ix);
        }

        /// <summary>
        /// Builds the frameless footer as a row of borderless 5 mm cells: page counter, object
        /// name, creation note and link. Widths are in millimetres.
        /// </summary>
        private static void createWithoutFr(ReportPage page, FastReport.BandBase footer, int npage, string sAutor, string sNameReport, string soName)
        {
            float[] col = new float[] { 40, 100, 100, 40 };
            // Below 297 mm paper width the creation-note column is dropped and the name column
            // takes the rest. For example, 210 mm with 10 mm margins gives 210 - 20 - 40 - 40 =
            // 110 mm.
            if (page.PaperWidth < 297) //A3
            {
                col[2] = 0;
                col[1] = page.PaperWidth - page.LeftMargin - page.RightMargin - col[0] - col[3];
            }
            else
            {
                // Wide pages keep all four columns, and the name column takes the remainder. For
                // example, 420 mm with 10 mm margins gives 420 - 20 - 40 - 100 - 40 = 220 mm.
                col[1] = page.PaperWidth - page.LeftMargin - page.RightMargin - col[3] - col[2] - col[0];
            }
            // The bracketed names are FastReport expressions, filled in with page numbers when the
            // report is prepared.
            string stotal = "[Page#]" + sFrom + "[TotalPages#]";
            string slink = "www.k3.example";

            AddTextObjectT(footer, npage, 2, 0, col[0], stotal, 10, false);
            AddTextObjectT(footer, npage, 3, col[0], col[1], soName, 10, false);
            // A zero width, set for narrow pages, means the note cell is not created.
            if (col[2] > 0) AddTextObjectT(footer, npage, 4, col[0] + col[1], col[2], sCreated, 10, false);
            AddTextObjectT(footer, npage, 5, col[0] + col[1] + col[2], col[3], slink, 10, false);
            footer.Height = 5 * FastReport.Utils.Units.Millimeters; //если маленьуий шрифт..
        }


        /// <summary>
        /// Builds the framed footer as bordered 10 mm cells: author, report name in bold, object
        /// name and page counter.
        /// </summary>
        private static void createCutFrame(ReportPage page, FastReport.BandBase footer, int npage, string sAutor, string sNameReport, string soName, int nRpt, int idReport)
        {
            float[] col = new float[] { 100, 70, 70, 40 };
            // Narrow pages get no author column, and the two name columns split what remains after
            // the 40 mm counter. For example, 210 mm with 10 mm margins gives (210 - 20 - 40) / 2
            // = 75 mm each.
            if (page.PaperWidth < 297) //A3
            {
                col[2] = col[1] = (page.PaperWidth - page.LeftMargin - page.RightMargin - col[3]) / 2;
                col[0] = 0;
            }
            else
            {
                // On wide pages each name column is 28% of the paper width less 50 mm, and the
                // author column takes the rest. For example, 420 mm with 10 mm margins gives 370 *
                // 0.28 = 103.6 mm each and 420 - 20 - 40 - 207.2 = 152.8 mm for the author.
                col[2] = col[1] = (page.PaperWidth - 10 - col[3]) * 0.28f;
                col[0] = page.PaperWidth - page.LeftMargin - page.RightMargin - col[3] - col[2] - col[1];
            }
            // The small threshold skips the author cell when its column is zero, as on narrow
            // pages, while allowing for float rounding.
            if (col[0] > 0.0001f) AddTextObject(footer, npage, 1, 0, col[0], sDisigned + sAutor, 10, false);
            AddTextObject(footer, npage, 2, col[0], col[1], sNameReport, 12, true);
            AddTextObject(footer, npage, 3, col[0] + col[1], col[2], soName, 12, false);
            string stotal = "[Page]" + sFrom + "[TotalPages]";
            // For report 15, the page number and the total are each reduced by 2 inside the
            // bracketed expressions.
            if (idReport == 15) stotal = "[[Page]-2]" + sFrom + "[[TotalPages]-2]"; 
            // With nRpt above zero the counter gets a section prefix; for example, nRpt 2 gives
            // "3.[Page]" + sFrom + "[TotalPages]". For report 5 the whole counter becomes a
            // getPageNom expression instead, such as "[getPageNom(2)]".
            if (nRpt > 0 && idReport != 5) stotal = (nRpt + 1).ToString() + "." + stotal;
            else if (nRpt > 0 && idReport == 5) stotal = "[getPageNom(" + nRpt.ToString() + ")]";
            AddTextObject(footer, npage, 4, col[0] + col[1] + col[2], col[3], stotal, 10, false);
            footer.Height = 10 * FastReport.Utils.Units.Millimeters; //если маленьуий шрифт..
        }

        /// <summary>
        /// Adds one bordered, centred Arial cell, 10 mm high, at left millimetres on the band. The
        /// name TFR{n}_{i} keeps cells distinct across pages and positions.
        /// </summary>
        private static void AddTextObject(FastReport.BandBase footer, int n, int i, float left, float width, string sText, int SizeFont, bool BoldFont)
        {
            var to = new FastReport.TextObject();
            to.Name = "TFR" + n.ToString() + "_" + i.ToString();
            to.Bounds = new RectangleF(left * FastReport.Utils.Units.Millimeters, 0 * FastReport.Utils.Units.Millimeters,
            width * FastReport.Utils.Units.Millimeters, 10 * FastReport.Utils.Units.Millimeters);
            to.Text = sText;
            to.Border.Lines = FastReport.BorderLines.All;
            to.HorzAlign = FastReport.HorzAlign.Center;
            to.VertAlign = FastReport.VertAlign.Center;
            FontStyle fs = FontStyle.Regular;
            if (BoldFont) fs |= FontStyle.Bold;
            to.Font = new Font("Arial", SizeFont, fs);
            footer.Objects.Add(to);
        }

        /// <summary>
        /// Borderless version of AddTextObject with 5 mm height, named Text{i}_{n}. Text containing
        /// the link prefix tested below becomes a blue hyperlink to itself.
        /// </summary>
        private static void AddTextObjectT(FastReport.BandBase footer, int n, int i, float left, float width, string sText, int SizeFont, bool BoldFont)
        {
            var to = new FastReport.TextObject();
            to.Name = "Text" + i.ToString() + "_" + n.ToString();
            to.Bounds = new RectangleF(left * FastReport.Utils.Units.Millimeters, 0 * FastReport.Utils.Units.Millimeters,
            width * FastReport.Utils.Units.Millimeters, 5 * FastReport.Utils.Units.Millimeters);
            to.Text = sText;
            if (sText.Contains("www.k3"))
            {
                to.Hyperlink.Value = sText;
                to.TextFill = new FastReport.SolidFill(Color.Blue);
            }
            to.Border.Lines = FastReport.BorderLines.None;
            to.HorzAlign = FastReport.HorzAlign.Center;
            to.VertAlign = FastReport.VertAlign.Center;
            FontStyle fs = FontStyle.Regular;
            if (BoldFont) fs |= FontStyle.Bold;
            to.Font = new Font("Arial", SizeFont, fs);
            footer.Objects.Add(to);
        }

        /// <summary>
        /// Shows FormMsg modally. Cancel throws UserException and ends the caller's flow; any other
        /// result is returned as its DialogResult number, so OK gives 1.
        /// </summary>
        public static int PutMsg(string s)
        {
            FormMsg form = new FormMsg(s);
            DialogResult drRes = form.ShowDialog();
            if (drRes == DialogResult.Cancel)
                throw new UserException("MessageBox");
            return (int)drRes;
        }

        /// <summary>
        /// Shows a plain message box with a fixed title; nothing is returned or thrown.
        /// </summary>
        public static void PutMsgExc(String s)
        {
            MessageBox.Show(s, "MessageBox");
        }

        /// <summary>
        /// Extract localisation phrases from file
        /// </summary>
        /// <param name="dt">таблица TXTRES</param>
        /// <param name="iWords">array of required strings</param>
        /// <param name="sLocal">array of result strings</param>
        /// <returns>number of required strings</returns>
        public static int GetLocalWords(int[] iWords, string[] sLocal, DataTable dt)
        {
            // The reader passes through the table once and is never reset, so iWords must follow
            // row order. Each word is searched for only in rows after the previous match; once a
            // word is missing, the reader is at the end and every later word becomes empty.
            var dtRdr = dt.CreateDataReader();
            int n = 0;
            for (n = 0; n < iWords.Length; n++)
            {
                bool bFound = false;
                while (dtRdr.Read())
                {
                    int i = dtRdr.GetOrdinal("StrRes");
                    string s = dtRdr.GetString(i);
                    int j = dtRdr.GetOrdinal("Id");
                    int iLocWord = dtRdr.GetInt32(j);
                    if (iLocWord == iWords[n])
                    {
                        sLocal[n] = s; bFound = true;
                        break;
                    }                    
                }
                if (!bFound)
                {
                    sLocal[n] = "";
                }
            }
            dtRdr.Close();
            // After the loop n equals iWords.Length, so the count includes words that were not
            // found.
            return n;
        }

        /// <summary>
        /// Extract localisation phrases from file
        /// </summary>
        /// <param name="dt">Table with phrasas</param>
        /// <param name="iWords">Phrase numbers</param>
        /// <param name="dLocal">Array with phrases</param>
        /// <returns>Number of localisation phrases</returns>
        public static int GetLocalDict(int[] iWords, Dictionary<int, string> dLocal, DataTable dt)
        {
            var dtRdr = dt.CreateDataReader();
            while (dtRdr.Read())
            {//Id, StrRes
                int i = dtRdr.GetOrdinal("StrRes");
                string s = dtRdr.GetString(i);
                int j = dtRdr.GetOrdinal("Id");
                int iLocWord = dtRdr.GetInt32(j);
                // BinarySearch needs iWords sorted in ascending order; with unsorted input, ids
                // present in the table can be missed.
                int iPos = Array.BinarySearch<int>(iWords, iLocWord);
                if (iPos >= 0)
                    dLocal.Add(iLocWord, s);
            }
            dtRdr.Close();
            // The count includes entries dLocal held before the call. An Id found in two rows
            // makes Add throw.
            return dLocal.Count;
        }


        /// <summary>
        /// Retrive string from array sLocal
        /// </summary>
        /// <param name="iWords">sLocal keys</param>
        /// <param name="sLocal">Array with phrases</param>
        /// <param name="Num">Number of phrase</param>
        /// <returns>"" if not phrase</returns>
        public static string GetWordByNum(int[] iWords, string[] sLocal, int Num)
        {
            // iWords must be sorted in ascending order, and sLocal must line up with it index by
            // index, as GetLocalWords fills it. For example, iWords {3, 7, 9} and Num 7 give
            // sLocal[1].
            int iPos = Array.BinarySearch<int>(iWords, Num);
            // A missing number, or an index past the end of sLocal, gives an empty string.
            if (iPos < 0 || iPos >= sLocal.Length) return "";
            return sLocal[iPos];
        }


        /// <summary>
        /// Appends s as one UTF-8 line, creating the file if needed, and returns s unchanged so the
        /// call can wrap a message inline. An empty file name skips writing.
        /// </summary>
        public static string LogWS(string s, string sLogNameFile)
        {
            if (sLogNameFile.Length < 1) return s;
            using (StreamWriter sw = new StreamWriter(sLogNameFile, true, Encoding.UTF8))
            {
                sw.WriteLine(s);
                sw.Close();
            }
            return s;
        }

        /// <summary>
        /// Only passes the path on to DrawImageToPictureBox.
        /// </summary>
        public static string Wmf2Emf(string wmfFile)
        {
           return DrawImageToPictureBox(wmfFile);         
        }

        /// <summary>
        /// Converts a .wmf file to an EMF+ file with the same name and an .emf extension, so
        /// plans/a.wmf becomes plans/a.emf; any other path comes back unchanged. Exceptions are
        /// caught and dropped, so a failure before the output path is set returns an empty string.
        /// </summary>
        public static string DrawImageToPictureBox(string pathImg)
        {
            string pathEmf = string.Empty;
            if (pathImg.EndsWith(".wmf", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Create metafile
                    var metafile = Image.FromFile(pathImg);

                    // Create metafile attributes for resize
                    var metafileAttributes = new ImageAttributes();

                    // Resize image
                    double widthPercent = 4000d / (metafile.Width);
                    // The bitmap is 4000 pixels wide and keeps the aspect ratio, so an 800 x 600
                    // metafile gives factor 5 and 4000 x 3000. Its Graphics is the reference
                    // device for the conversion.
                    var iHeight = (Int32)(metafile.Height * widthPercent);
                    var iWidth = (Int32)(metafile.Width * widthPercent);
                    var newBitmap = new Bitmap(iWidth, iHeight);

                    var graphics = Graphics.FromImage(newBitmap);
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    // Get protected field with address of GDI+ native object
                    FieldInfo metafileHandleField = typeof(Metafile).GetField("nativeImage", BindingFlags.NonPublic | BindingFlags.Instance);
                    // These member names are internal to System.Drawing. If one is absent,
                    // GetField returns null, the GetValue that follows throws, and the method
                    // falls into the empty catch.
                    FieldInfo attributesHandleField = typeof(ImageAttributes).GetField("nativeImageAttributes", BindingFlags.NonPublic | BindingFlags.Instance);
                    PropertyInfo graphicsHandlerProp = typeof(Graphics).GetProperty("NativeGraphics", BindingFlags.NonPublic | BindingFlags.Instance);
                    MethodInfo setNativeImageMethod = typeof(Image).GetMethod("SetNativeImage", BindingFlags.NonPublic | BindingFlags.Instance);

                    // Get addresses of objects
                    IntPtr metafileAddr = (IntPtr)metafileHandleField.GetValue(metafile);
                    IntPtr metafileAttributesAddr = (IntPtr)attributesHandleField.GetValue(metafileAttributes);
                    IntPtr graphicsAddr = (IntPtr)graphicsHandlerProp.GetValue(graphics, null);

                    // Use GDI+ to convert images
                    // EmfPlusOnly asks for EMF+ records only. A nonzero status means GDI+ failed,
                    // and the exception below ends in the empty catch.
                    var status = GdipConvertToEmfPlus(
                        new HandleRef(graphics, graphicsAddr),
                        new HandleRef(metafile, metafileAddr),
                        out bool converted,
                        EmfType.EmfPlusOnly,
                        string.Empty,
                        out IntPtr newMetafileAddr
                    );

                    if (status != 0)
                    {
                        graphics.Dispose(); newBitmap.Dispose(); metafileAttributes.Dispose(); metafile.Dispose();
                        throw new Exception("Can't convert " + pathImg);
                    }

                    // GetSafeUninitializedObject creates a Metafile without running a constructor;
                    // SetNativeImage then attaches the converted native handle so Save can write
                    // it.
                    using (Metafile obj = (Metafile)FormatterServices.GetSafeUninitializedObject(typeof(Metafile)))
                    {
                        // Factory Method convert IntPtr to Metafile. Can't use constructor because it is protected
                        setNativeImageMethod.Invoke(obj, new object[] { newMetafileAddr });

                        // Save to disk
                        pathEmf = Path.ChangeExtension(pathImg, ".emf");
                        obj.Save(pathEmf);
                        graphics.Dispose(); metafileAttributes.Dispose(); metafile.Dispose();
                        newBitmap.Dispose();
                    }
                }
                catch (Exception)
                {
                }
                return pathEmf;
            }
            else return pathImg;
        }

        /// <summary>
        /// Форматирование RealType в строку равномерный дробный или не равномерный дробный
        /// </summary>
        /// <param name="val">значение с плавающей точкой</param>
        /// <param name="iStyle">0 - дюймы с дробями ' ''  1 - десятичный вид." и   2 - десятична¤ бъ с точкой и '</param>
        /// <param name="iPrec">точность округления в дюймах</param>
        /// <returns>дюймы с дробями ' ''  1 - десятичный вид." и   2 - десятична¤ в с точкой и '</returns>
        public static string Inch(Double val, int iStyle, int iPrec)
        {
            double dVal;
            double dRndVal;
            double vIn, vFt, vInRest;
            double vFin;
            double dfin;
            double dfrn1, dfrnUp;
            Int32 i2Pow, nPow;
            dVal = val;
            Int32 iPrec2 = iPrec;
            Int32 iPrec1 = iPrec;
            Int32 iup = 0;
            Int32 il2 = 0;
            int iRND = 3;
            string sRes = string.Empty;
            // Only a positive precision produces text; zero or a negative value returns an empty
            // string.
            if (iPrec > 0)
            {
                i2Pow = 1; nPow = 0;
                // Precision is accepted only as a power of two from 2 to 128; any other value,
                // including 1, sets iPrec to 64.
                while (nPow < 7)
                {
                    i2Pow = i2Pow * 2;
                    if (iPrec == i2Pow) break;
                    nPow = nPow + 1;
                }
                if (!(nPow < 7))
                {
                    iPrec = iPrec1 = iPrec2 = 64;
                }
                // Size of one fraction step in inches; for example, precision 16 gives 0.0625.
                dfrn1 = (1d) / iPrec;
                // iRND is fixed at 3, so only the round-to-nearest-step branch runs.
                switch (iRND)
                {
                    case 0: break;//no round
                    case 1: dVal = dVal + dfrn1 * 0.5; break;
                    case 2: dVal = dVal - dfrn1 * 0.5; break;
                    default:  //math          
                        vIn = (int)dVal;
                        vFin = dVal - vIn;
                        // Fractions below 1/(iPrec+1), such as under 1/17 for sixteenths, round
                        // down to the whole inch.
                        if (vFin < 1d / (iPrec + 1))
                            dVal = vIn;
                        else
                        {
                            bool bCont = true;
                            // Bisection over the step indices iup..iPrec2 narrows to two adjacent
                            // steps around the fraction. For 30.3 in sixteenths the range goes
                            // 0..16, 0..8, 4..8, 4..6, 4..5.
                            while (bCont && ((iPrec2 - iup) > 1))
                            {
                                dfin = (iup) / (double)iPrec;
                                dfrnUp = (iPrec2) / (double)iPrec;

                                // A fraction within half a step of the upper bound stops early;
                                // for example, 0.98 in sixteenths is within 1/32 of 16/16 and
                                // becomes the next whole inch.
                                if (Math.Abs(vFin - dfrnUp) < 1d / (iPrec * 2))
                                    {
                                    dVal = vIn + dfrnUp; bCont = false;
                                }
                                else if (Math.Abs(dfin - vFin) < 1 / (iPrec * 2))
                                {
                                    dVal = vIn + dfin; bCont = false;
                                }
                                else
                                {
                                    var ig = iup + (iPrec2 - iup) / 2;
                                    var dIntFin = ig / (double)iPrec;
                                    if (vFin < dIntFin)
                                        iPrec2 = ig;
                                    else
                                        iup = ig;
                                }
                            }
                            // The nearer neighbouring step wins, and ties go down. For 0.3, 5/16
                            // is 0.0125 away and 4/16 is 0.05 away, so dVal becomes 30.3125.
                            dfrnUp = (iPrec2) / (double)iPrec;
                            dfin = iup / (double)iPrec;
                            if (Math.Abs(vFin - dfrnUp) < Math.Abs(dfin - vFin))
                                dVal = vIn + dfrnUp;
                            else
                                dVal = vIn + dfin;
                        }
                        break;
                }
                // dRndVal is the fractional part of the value in feet and is used only by style 2;
                // 30.3125 / 12 = 2.526 gives 0.526.
                vFt = (int)(dVal / (12f));
                dRndVal = ((dVal / 12f) - vFt);


                // Splits the rounded value: 30.3125 gives 30 whole inches, 2 feet, 6 inches left
                // over, and fraction 0.3125, which is 5 steps of 1/16.
                vIn = (int)(dVal);
                vFin = dVal - vIn;
                vFt = (int)(vIn / 12f);
                vInRest = vIn - 12f * vFt;
                dfin = vFin / dfrn1;
                il2 = (int)dfin;
                // An iStyle outside 0 to 3 leaves the result empty.
                switch (iStyle)
                {
                    // Writes feet, inches and a reduced fraction, leaving out zero parts: 30.3125
                    // at 16 gives 2'-6 5/16", and a fraction of 8/16 halves down to 1/2.
                    case 0:
                        if (il2 > 0)
                            while (il2 % 2 == 0)
                            {
                                il2 = il2 / 2; iPrec1 = iPrec1 / 2;
                            }
                        if ((int)vFt > 0) sRes = ((Int32)vFt).ToString() + '\'';
                        if ((int)vFt > 0 && (int)vInRest > 0) sRes += '-';
                        if ((int)vInRest > 0) sRes += ((Int32)vInRest).ToString();
                        if (il2 > 0) sRes = sRes + ' ' + il2.ToString() + '/' + iPrec1.ToString();
                        if ((int)vInRest > 0 || il2 > 0) sRes += '"';
                        break;
                    // Decimal inches with the fraction times 100.5 truncated; 30.3125 gives
                    // 30.31".
                    case 1:
                        sRes = ((Int32)vIn).ToString() + '.' + ((Int32)(100.5 * vFin)).ToString("00") + '"';
                        break;
                    // Decimal feet from dRndVal times 1000.5 truncated; 30.3125 gives 2.526'.
                    case 2:
                        sRes = ((Int32)vFt).ToString() + '.' + ((Int32)(1000.5 * dRndVal)).ToString("000") + '\'';
                        break;
                    // Whole inches and a reduced fraction without feet; 30.3125 gives 30 5/16".
                    // The inch mark is added only when there is a fraction.
                    case 3:
                        if (il2 > 0)
                            while (il2 % 2 == 0)
                            {
                                il2 = il2 / 2; iPrec1 = iPrec1 / 2;
                            }
                        if ((int)vIn > 0) sRes = ((Int32)vIn).ToString();
                        if (il2 > 0) sRes = sRes + ' ' + il2.ToString() + '/' + iPrec1.ToString() + '"';
                        break;
                }
            }
            return sRes;
        }
    }

    /// <summary>
    /// Thrown by PutMsg on Cancel. The message is FastReport's "Messages,UserBreak" resource, with
    /// name as its format argument, and the internal constructor limits creation to this assembly.
    /// </summary>
    public class UserException : Exception
    {
        internal UserException(string name)
         : base(string.Format(FastReport.Utils.Res.Get("Messages,UserBreak"), name))
        {
        }
    }
}
