/*
 * Exercises FReport against two bases that MakeBases builds before every test in a temp folder,
 * plus the sample.frx template copied next to the test assembly. Loaded joins a report to both
 * bases and a template. Prepare raises the ready flag and then prepares "Walls". Pages saves the
 * prepared pages and reads them back as XML, so assertions can pick Text objects by Name. Closing
 * runs a call while a timer shuts every modal window it opens, so message boxes, error boxes and
 * the designer cannot block the run. Tests share static state: MsgFunc.conn and repNum,
 * Config.PreviewSettings, RegisteredObjects and the forms listed in Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using FastReport;
using FastReport.Table;
using FastReport.Utils;
using FReportLibrary;
using K3IOleDb;
using NUnit.Framework;

namespace Tests.FReportLibrary
{
    /// <summary>FReport as the example joins it: the bases it makes, the sample template, the
    /// ready flag raised before each prepare, and the CAD program's window as the preview's owner.</summary>
    [TestFixture]
    public class FReportTests
    {
        /// <summary>
        /// Never shown; reading Handle creates its window handle, which ShowReport takes as the
        /// owner of the preview.
        /// </summary>
        private static readonly Form Host = new Form { Text = "CAD program" };
        /// <summary>
        /// Set afresh by MakeBases before each test; m_Dir is the same folder on every run, so
        /// files from earlier tests can remain there.
        /// </summary>
        private string m_Dir, m_Project, m_Strings, m_Template;

        [SetUp]
        public void MakeBases()
        {
            m_Dir = Path.Combine(Path.GetTempPath(), "FReportTests");
            Directory.CreateDirectory(m_Dir);
            m_Project = Path.Combine(m_Dir, "project.mdb");
            m_Strings = Path.Combine(m_Dir, "strings.mdb");
            // Asserted so that a failed build stops the test here instead of surfacing later as a
            // LoadReport or PrepareReport result of 0.
            Assert.IsTrue(global::Program.MakeDatabases(m_Project, m_Strings));
            m_Template = Path.Combine(TestContext.CurrentContext.TestDirectory, "sample.frx");
        }

        /// <summary>
        /// Base 1 is the project and base 2 the strings file, each given as Program.Provider
        /// followed by the path; LoadReport is expected to return 1 for a template it finds.
        /// </summary>
        private FReport Loaded(int mode, string template)
        {
            var report = new FReport(mode);
            report.SetDataBase(1, global::Program.Provider + m_Project);
            report.SetDataBase(2, global::Program.Provider + m_Strings);
            Assert.AreEqual(1, report.LoadReport(template));
            return report;
        }

        /// <summary>A copy of the sample template with another IdReport.</summary>
        private string Template(int idReport)
        {
            string path = Path.Combine(m_Dir, "report" + idReport + ".frx");
            // Replaces the exact text "IdReport" Expression="3" of the sample, so Template(15)
            // writes report15.frx whose IdReport expression is 15; if the sample's text differed,
            // the copy would keep 3 without any error.
            File.WriteAllText(path, File.ReadAllText(m_Template).Replace("\"IdReport\" Expression=\"3\"", "\"IdReport\" Expression=\"" + idReport + "\""));
            return path;
        }

        private int Prepare(FReport report, bool append)
        {
            // Needed before every prepare: PrepareClearsTheReadyFlagAndAppendsAnAlbum shows a
            // prepare lowers the flag, and BaseNotReadyGivesZero shows that preparing without it
            // gives an Error box and 0.
            global::Program.SetReady(m_Project);
            // append false starts a new set of pages and true adds to the pages already prepared;
            // "Walls" shows up as the progress window's title.
            return report.PrepareReport(append, "Walls");
        }

        private List<XElement> Pages(FReport report)
        {
            // Each call overwrites pages.fpx, so the list always holds every page the report has
            // prepared so far, across appends.
            string path = Path.Combine(m_Dir, "pages.fpx");
            report.SavePrepared(path);
            return XDocument.Load(path).Root.Elements("Page").ToList();
        }

        private static XElement Text(XElement page, string name)
        {
            // Gives null when the page has no Text of that name, which several tests assert to
            // show an object was left out.
            return page.Elements("Text").FirstOrDefault(t => (string)t.Attribute("Name") == name);
        }

        private int Scalar(string sql)
        {
            // Opens its own connection to the project base, apart from the report's. Statements
            // that begin with "UPDATE" (case matters) return ExecuteNonQuery's count; all others
            // return ExecuteScalar's value.
            var db = new IOleDb();
            db.Init(false);
            db.LocOpenBase(m_Project);
            return sql.StartsWith("UPDATE") ? db.ExecuteNonQuery(sql) : db.ExecuteScalar(sql);
        }

        private static FormShow LastPreview()
        {
            // Takes the last FormShow that Application.OpenForms lists as the preview just opened.
            return Application.OpenForms.OfType<FormShow>().Last();
        }

        /// <summary>Runs action and closes each modal window that it opens; returns their titles.</summary>
        private static List<string> Closing(Action action)
        {
            var titles = new List<string>();
            // A Windows Forms timer ticks through the message loop, which a modal dialog's
            // ShowDialog keeps pumping while action is blocked inside it; so the tick can close
            // the dialog and let action return. If action opens no modal window, the timer may
            // never tick and the list stays empty.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the list first because closing a form changes
                    // Application.OpenForms during the loop; the Modal filter leaves non-modal
                    // previews open.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Titles are kept in the order closed, so CancelInAFunctionEndsThePrepare
                        // can expect "MessageBox" before "Error".
                        titles.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return titles;
        }

        [Test]
        public void LoadReportFindsTheTemplateAndSetsItsDefaults()
        {
            // Asks for a .fr3 name: LoadReport is expected to find the .frx file and to keep its
            // path in sNameForm.
            FReport report = Loaded(0, Path.ChangeExtension(m_Template, ".fr3"));
            Assert.AreEqual(m_Template, report.sNameForm);
            Assert.AreEqual(1, Prepare(report, false));
            XElement page = Pages(report)[0];
            // Width is in millimetres: 210 for A4 portrait.
            Assert.AreEqual("210", (string)page.Attribute("Width"), "prmPaper.Def 1 and prmOrientPg.Def 1: A4 portrait");
            Assert.AreEqual("Walls, Stage P", Text(page, "Title1").Value, "prmTitle.sDef and vFeature.sStage");
            report.Dispose();
        }

        [Test]
        public void TemplateNameRules()
        {
            var report = new FReport(0);
            // A name with no extension gets .frx added. A missing file gives 0, yet sNameForm
            // still takes the attempted name with .frx appended.
            Assert.AreEqual(1, report.LoadReport(Path.ChangeExtension(m_Template, null)));
            Assert.AreEqual(m_Template, report.sNameForm);
            Assert.AreEqual(0, report.LoadReport(m_Template + ".missing"));
            Assert.AreEqual(m_Template + ".missing.frx", report.sNameForm);
        }

        [Test]
        public void ParametersBasesAndLogReachTheReport()
        {
            string log = Path.Combine(m_Dir, "report.log");
            // Deleted first so the text checked below can only come from this prepare.
            File.Delete(log);
            FReport report = Loaded(0, m_Template);
            report.SetSParameter("LogNameReport", log);
            report.SetSParameter("prmTitle", "House");
            report.SetIParameter("prmFrame", 1);
            Assert.AreEqual(1, Prepare(report, false));
            XElement page = Pages(report)[0];
            Assert.AreEqual("House, Stage P", Text(page, "Title1").Value);
            // With prmFrame 1 the page has no Text2 at all.
            Assert.IsNull(Text(page, "Text2"), "prmFrame 1: the framed footer");
            // Six PData2 texts, in this order, come from the strings base.
            Assert.AreEqual(new[] { "of", "Created in the K3 system, www.k3.example", "Designed by", "Draft", "Sample", "Copy" },
                page.Elements("Text").Where(t => (string)t.Attribute("Name") == "PData2").Select(t => t.Value), "strings of language 1 (Feature 8)");
            StringAssert.Contains("PrepareReport", File.ReadAllText(log));
            report.Dispose();
        }

        [Test]
        public void LocaleFileIsLoadedWhenTheReportIsShown()
        {
            string locale = Path.Combine(m_Dir, "locale.frl");
            // A minimal locale file that only rewrites the UserBreak message; its {0} is expected
            // to be filled with the dialog's name.
            File.WriteAllText(locale, "<Locale><Messages><UserBreak Text=\"{0} was stopped\"/></Messages></Locale>");
            FReport report = Loaded(0, m_Template);
            report.SetSParameter("LocateInfo", locale);
            Assert.AreEqual(1, Prepare(report, false));
            // The locale named by LocateInfo is expected to take effect here, before PutMsg below
            // reads it.
            report.ShowReport(Host.Handle);
            Exception stopped = null;
            // PutMsg opens a modal box; Closing shuts it, which PutMsg reports by throwing a
            // UserException with the localized UserBreak text.
            Closing(() => stopped = Assert.Throws<UserException>(() => MsgFunc.PutMsg("Go on?")));
            Assert.AreEqual("MessageBox was stopped", stopped.Message);
            report.Dispose();
        }

        [Test]
        public void PrepareClearsTheReadyFlagAndAppendsAnAlbum()
        {
            FReport report = Loaded(102, m_Template);
            report.SetIParameter("prmFrame", 1);
            report.SetIParameter("prmMode", 1);
            report.SetIParameter("prmNPg", 1);
            Assert.AreEqual(1, Prepare(report, false));
            // After the prepare, the flag row (Feature Type 34) holds val 0.
            Assert.AreEqual(1, Scalar("SELECT count(*) FROM Feature WHERE Type = 34 AND val = 0"));
            // A single report leaves no progress window open.
            Assert.IsEmpty(Application.OpenForms.OfType<FormProgress>(), "disposed after a single report");
            Assert.AreEqual(1, Prepare(report, true));
            // Two pages, one per prepare: the second prepare appended instead of replacing.
            Assert.AreEqual(new[] { "0", "1" }, Pages(report).Select(p => Text(p, "TextPH1").Value), "[Page] + pages before - 1");
            // AllLog has one row per prepare, as each prepare rebuilds the stored query.
            Assert.AreEqual(2, Scalar("SELECT count(*) FROM AllLog"), "the stored query that each prepare makes again");
            report.Dispose();
        }

        [Test]
        public void TemplateConnectionShowsTheLogRowsOfItsMode()
        {
            FReport report = Loaded(2, m_Template);
            Assert.AreEqual(1, Prepare(report, false));
            Func<string, IEnumerable<string>> texts = name => Pages(report)[0].Elements("Text").Where(t => (string)t.Attribute("Name") == name).Select(t => t.Value);
            // Mode 2 shows only the two log rows named here, with lengths 3 and 6.
            Assert.AreEqual(new[] { "Columns", "North wall" }, texts("LogName"), "the ALLLog query that AllLog_CS made");
            Assert.AreEqual(new[] { "3", "6" }, texts("LogLength"));
            report.Dispose();
        }

        /// <summary>
        /// Each case gives inches or not, the prmFrame value, then the expected Head1 left and
        /// width and the Head2 left and width, in millimetres.
        /// </summary>
        [TestCase(false, 0, 0f, 150f, 150f, 40f)]
        [TestCase(false, 1, 2f, 141f, 143f, 40f)]
        [TestCase(true, 0, 0f, 191.03f, 191.03f, 10.16f)]
        public void ColumnsFillThePrintableWidth(bool inch, int frame, float left1, float width1, float left2, float width2)
        {
            // Sets Feature Type 25 to 1, through the UPDATE branch of Scalar.
            if (inch) Scalar("UPDATE Feature SET val = 1 WHERE Type = 25");
            FReport report = Loaded(0, m_Template);
            report.SetIParameter("prmFrame", frame);
            Assert.AreEqual(1, Prepare(report, false));
            XElement page = Pages(report)[0];
            // Positions are saved in pixels; dividing by Units.Millimeters (pixels per millimetre)
            // gives millimetres.
            Func<string, string, float> at = (name, key) => (float)Text(page, name).Attribute(key) / Units.Millimeters;
            Assert.That(new[] { at("Head1", "Left"), at("Head1", "Width"), at("CData1", "Left"), at("Head2", "Left"), at("Head2", "Width") },
                Is.EqualTo(new[] { left1, width1, left1 + width1 / 2, left2, width2 }).Within(0.01));
            Assert.AreEqual("Name", Text(page, "Head1").Value);
            // The explicit string cast of an absent element gives null, so frame 1 expects no
            // Text4.
            Assert.AreEqual(frame == 0 ? "k3.example" : null, (string)Text(page, "Text4"), "the link caption in the plain footer only");
            report.Dispose();
        }

        [Test]
        public void BaseNotReadyGivesZero()
        {
            FReport report = Loaded(0, m_Template);
            int result = 1;
            // Calls PrepareReport directly, with no SetReady, so the flag is down.
            Assert.AreEqual(new[] { "Error" }, Closing(() => result = report.PrepareReport(false, "Walls")));
            Assert.AreEqual(0, result);
            report.Dispose();
        }

        [Test]
        public void PictureReportPreparesOnePagePerDrawing()
        {
            // Template(5) with prmMode 5 gives two drawings: A4 portrait (210x297) then A3
            // landscape (420x297).
            FReport report = Loaded(0, Template(5));
            report.SetIParameter("prmMode", 5);
            report.SetSParameter("prmTitle", "House");
            Assert.AreEqual(1, Prepare(report, false));
            Assert.AreEqual(new[] { "210x297", "420x297" },
                Pages(report).Select(p => (string)p.Attribute("Width") + "x" + (string)p.Attribute("Height")));
            Assert.AreEqual(new[] { "House, Stage P", "House, Stage P" }, Pages(report).Select(p => Text(p, "Title1").Value), "the caller's title on each drawing");
            // MsgFunc.repNum is static and is left holding the number of drawings.
            Assert.AreEqual(2, MsgFunc.repNum);
            report.Dispose();
        }

        [Test]
        public void SavedPagesLoadIntoAnotherReport()
        {
            FReport report = Loaded(0, m_Template);
            Assert.AreEqual(1, Prepare(report, false));
            string saved = Path.Combine(m_Dir, "walls.fp3");
            // Deleting the old file ensures LoadPrepared below reads what this SavePrepared wrote;
            // a .fp3 name is saved as .fpx.
            File.Delete(Path.ChangeExtension(saved, ".fpx"));
            report.SavePrepared(saved);
            Assert.AreEqual(Path.ChangeExtension(saved, ".fpx"), report.sNameForm);
            var other = new FReport(0);
            // A report with no bases or template can load and show saved pages.
            Assert.AreEqual(1, other.LoadPrepared(saved));
            other.ShowReport(Host.Handle);
            StringAssert.Contains("Walls, Stage P", LastPreview().GetPreview().Controls[0].Text);
            other.Dispose();
            report.Dispose();
        }

        [Test]
        public void PreparedFileNameRules()
        {
            var report = new FReport(0);
            // An extension other than .fp3 or .fpx is kept and .fpx appended: a.txt becomes
            // a.txt.fpx.
            report.SavePrepared(Path.Combine(m_Dir, "a.txt"));
            Assert.IsTrue(File.Exists(Path.Combine(m_Dir, "a.txt.fpx")));
            report.SavePrepared(Path.Combine(m_Dir, "b.fpx"));
            Assert.AreEqual(Path.Combine(m_Dir, "b.fpx"), report.sNameForm);
            int result = 1;
            // A missing file shows one Error box and returns 0.
            Assert.AreEqual(new[] { "Error" }, Closing(() => result = report.LoadPrepared(Path.Combine(m_Dir, "missing.fp3"))));
            Assert.AreEqual(0, result);
            Assert.AreEqual(Path.Combine(m_Dir, "b.fpx"), report.sNameForm, "kept after a failed load");
        }

        [Test]
        public void ShowReportPreviewsThePagesModalOrNot()
        {
            // Mode 205 with prmEdit 1 gives a non-modal preview whose title is the template name.
            FReport report = Loaded(205, m_Template);
            report.SetIParameter("prmEdit", 1);
            Assert.AreEqual(1, Prepare(report, false));
            report.ShowReport(Host.Handle);
            FormShow show = LastPreview();
            Assert.AreEqual(report.sNameForm, show.Text);
            Assert.IsFalse(show.GetPreview().ExportMode, "mode above 200");
            StringAssert.Contains("Walls, Stage P", show.GetPreview().Controls[0].Text);
            // prmEdit 11 makes the next preview modal, so Closing closes it and records its title.
            report.SetIParameter("prmEdit", 11);
            Assert.AreEqual(new[] { report.sNameForm }, Closing(() => report.ShowReport(Host.Handle)));
            report.Dispose();
        }

        [Test]
        public void PreviewRules()
        {
            // Config.PreviewSettings is static, so each constructor and SetIParameter below
            // overwrites the buttons for every report.
            const PreviewButtons limited = PreviewButtons.Open | PreviewButtons.Find | PreviewButtons.Zoom | PreviewButtons.Outline |
                PreviewButtons.PageSetup | PreviewButtons.Edit | PreviewButtons.Navigator | PreviewButtons.Close;
            // Mode 150 yields the limited set; mode 205 adds Print and Save.
            new FReport(150).Dispose();
            Assert.AreEqual(limited, Config.PreviewSettings.Buttons);
            var report = new FReport(205);
            Assert.AreEqual(limited | PreviewButtons.Print | PreviewButtons.Save, Config.PreviewSettings.Buttons);
            report.SetIParameter("prmEdit", 10);
            // & binds tighter than |, so this is the limited set without Edit, plus Print and
            // Save.
            Assert.AreEqual(limited & ~PreviewButtons.Edit | PreviewButtons.Print | PreviewButtons.Save, Config.PreviewSettings.Buttons);
            int shown = Application.OpenForms.OfType<FormShow>().Count();
            // IdReport 9 blocks ShowReport: the count of open previews stays the same.
            report.SetIParameter("IdReport", 9);
            report.ShowReport(Host.Handle);
            Assert.AreEqual(shown, Application.OpenForms.OfType<FormShow>().Count(), "IdReport 9 is never shown");
            report.Dispose();
        }

        [Test]
        public void DesignerOpensWithoutTheReadyFlag()
        {
            FReport report = Loaded(0, m_Template);
            // Raised by hand, as DesignerReport does not go through Prepare; the check below shows
            // the designer leaves it up.
            global::Program.SetReady(m_Project);
            int result = 0;
            Assert.AreEqual(new[] { "Report designer" }, Closing(() => result = report.DesignerReport()));
            Assert.AreEqual(1, result);
            Assert.AreEqual(1, Scalar("SELECT count(*) FROM Feature WHERE Type = 34 AND val = 1"), "the flag is left up");
            report.Dispose();
        }

        [Test]
        public void FunctionsAreRegisteredOnceAndCalledFromTheTemplate()
        {
            // A first report is made and disposed so that the second constructor runs the
            // registration again; MyFuncs must still appear once in the first function category.
            new FReport(0).Dispose();
            FReport report = Loaded(0, m_Template);
            Assert.IsTrue(report.IsCategoryFunction("MyFuncs"));
            Assert.IsFalse(report.IsCategoryFunction("Other"));
            Assert.AreEqual(1, RegisteredObjects.Functions.Items[0].Items.Count(c => c.Name == "MyFuncs"));
            Assert.AreEqual(1, Prepare(report, false));
            // The template calls a length formatter and gets the same text as MsgFunc.Inch(30.3,
            // 0, 16).
            Assert.AreEqual("Length: 2'-6 5/16\"", Text(Pages(report)[0], "Length1").Value);
            report.Dispose();
        }

        [Test]
        public void CancelInAFunctionEndsThePrepare()
        {
            string path = Path.Combine(m_Dir, "stop.frx");
            // Replaces the title expression with a PutMsg call; closing that box cancels the
            // prepare, which then shows an Error box and returns 0.
            File.WriteAllText(path, File.ReadAllText(m_Template).Replace("[prmTitle], [vFeature.sStage]", "[PutMsg(Stop here?)]"));
            FReport report = Loaded(0, path);
            int result = 1;
            Assert.AreEqual(new[] { "MessageBox", "Error" }, Closing(() => result = Prepare(report, false)));
            Assert.AreEqual(0, result);
            report.Dispose();
        }

        [Test]
        public void InchRoundsToTheStepAndFormats()
        {
            // Format 0 gives feet and inches: 30.3 × 16 = 484.8, rounded to 485 sixteenths = 30
            // 5/16 in = 2'-6 5/16".
            Assert.AreEqual("2'-6 5/16\"", MsgFunc.Inch(30.3, 0, 16), "nearest sixteenth");
            Assert.AreEqual("30.31\"", MsgFunc.Inch(30.3125, 1, 16));
            Assert.AreEqual("30.06\"", MsgFunc.Inch(30.0625, 1, 16), "a leading zero in the fraction");
            // Format 2 gives decimal feet: 30.3125 / 12 = 2.5260..., and 24.5 / 12 = 2.0416... is
            // expected as 2.041.
            Assert.AreEqual("2.526'", MsgFunc.Inch(30.3125, 2, 16));
            Assert.AreEqual("2.041'", MsgFunc.Inch(24.5, 2, 16), "leading zeros in the feet fraction");
            Assert.AreEqual("30 5/16\"", MsgFunc.Inch(30.3125, 3, 16));
            // 2.98 × 16 = 47.68, rounded to 48 sixteenths = exactly 3 in, so no fraction is
            // written.
            Assert.AreEqual("3\"", MsgFunc.Inch(2.98, 0, 16), "within half a step of the next inch");
            // With 64 as the step, 30.016 × 64 = 1921.02, rounded to 1921 = 30 1/64.
            Assert.AreEqual("30 1/64\"", MsgFunc.Inch(30.016, 3, 10), "a precision that is no power of two becomes 64");
            Assert.AreEqual("", MsgFunc.Inch(30.3, 0, 0));
        }

        [Test]
        public void FrameFieldsFillTheFooter()
        {
            // Builds the page, footer and table in code with no template; MsgFunc.conn is static
            // and is closed at the end.
            var page = new ReportPage { PaperWidth = 420 };
            var footer = new PageFooterBand();
            var table = new TableObject();
            MsgFunc.conn = new FReport(0).DataConnectionFactory(global::Program.Provider + m_Project);
            MsgFunc.repNum = 1;
            // Expected to return 0, fill the footer with four texts, give the page all border
            // lines and hide the table.
            Assert.AreEqual(0, MsgFunc.createFrameFields(page, footer, table, 7, 1, 1, 3, "Walls", 2));
            Assert.AreEqual(new[] { MsgFunc.sDisigned + "I. Builder", "Walls", "Walls of the house", "3.[Page]" + MsgFunc.sFrom + "[TotalPages]" },
                footer.Objects.Cast<TextObject>().Select(t => t.Text));
            Assert.AreEqual(BorderLines.All, page.Border.Lines);
            Assert.IsFalse(table.Visible);

            footer = new PageFooterBand();
            page.PaperWidth = 210;
            MsgFunc.createFrameFields(page, footer, table, 8, 0, 1, 5, "Walls", 0);
            // With a 210 mm page only three texts are made and the footer is 10 mm high.
            Assert.AreEqual(new[] { "[Page#]" + MsgFunc.sFrom + "[TotalPages#]", "Plan of the ground floor", "www.k3.example" },
                footer.Objects.Cast<TextObject>().Select(t => t.Text), "no note cell below 297 mm");
            Assert.AreEqual(10 * Units.Millimeters, footer.Height);
            MsgFunc.conn.Close();
        }

        [Test]
        public void LocalWordsFollowTheTableOrder()
        {
            var dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("StrRes", typeof(string));
            dt.Rows.Add(3, "three");
            dt.Rows.Add(7, "seven");
            dt.Rows.Add(9, "nine");
            var words = new string[3];
            // The ids are looked up in one pass over the table's order: 3 matches, 8 is absent and
            // ends the pass, so 9 stays empty although it is present; the result is still 3.
            Assert.AreEqual(3, MsgFunc.GetLocalWords(new[] { 3, 8, 9 }, words, dt));
            Assert.AreEqual(new[] { "three", "", "" }, words, "a missing word ends the single pass");
            // Looks the number up among the ids and gives the word at that position; 4 is not
            // among them, giving "".
            Assert.AreEqual("three", MsgFunc.GetWordByNum(new[] { 3, 8, 9 }, words, 3));
            Assert.AreEqual("", MsgFunc.GetWordByNum(new[] { 3, 8, 9 }, words, 4));
            var dict = new Dictionary<int, string>();
            // The dictionary form finds both ids, 3 and 9.
            Assert.AreEqual(2, MsgFunc.GetLocalDict(new[] { 3, 9 }, dict, dt));
            Assert.AreEqual("nine", dict[9]);
        }

        [Test]
        public void ProgressFormStaysOpenThroughAnAlbumUntilShown()
        {
            // Template(15) is an album template: its progress window, titled "Walls", stays open
            // after the prepare.
            FReport report = Loaded(0, Template(15));
            Assert.AreEqual(1, Prepare(report, false));
            FormProgress progress = Application.OpenForms.OfType<FormProgress>().Single();
            Assert.AreEqual("Walls", progress.Text);
            Assert.AreEqual(1, Prepare(report, true));
            // The appending prepare reuses the same window, and ShowReport closes it.
            Assert.AreSame(progress, Application.OpenForms.OfType<FormProgress>().Single(), "one window for the album");
            report.ShowReport(Host.Handle);
            Assert.IsEmpty(Application.OpenForms.OfType<FormProgress>());
            report.Dispose();
        }

        [Test]
        public void ADisposedAlbumLeavesTheProgressOfOtherReports()
        {
            FReport other = Loaded(0, m_Template);
            FReport album = Loaded(0, Template(15));
            Assert.AreEqual(1, Prepare(album, false));
            // Disposing the album while its progress is open must not disturb the next report,
            // whose prepare opens no modal window and returns 1.
            album.Dispose();
            int result = 0;
            Assert.IsEmpty(Closing(() => result = Prepare(other, false)));
            Assert.AreEqual(1, result);
            other.Dispose();
        }
    }
}
