/*
 * Loads FastReport templates, fills them from an Access project database through OLE DB, lays out
 * the page, and then prepares, previews, designs or saves the report. A caller loads a template
 * with LoadReport and sets databases and parameters. PrepareReport then waits for a flag row,
 * clears it and fills a DataSet that includes localized strings from a second database. InitPage
 * sets paper size, margins, column positions and the framed or unframed footer before Prepare.
 * Repeated PrepareReport calls can append pages, with AlbumNPage counting pages for progress and
 * page numbers. MsgFunc's static fields carry the open connection and text to report functions
 * during preparation, and FastReport's global Config holds the preview buttons and progress
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;

using FastReport;
using FastReport.Utils;
using FastReport.Data;
using FastReport.Table;
using System.Data.Common;
using System.Text;

namespace FReportLibrary
{
    /// <summary>
    /// Owns one Report, its environment settings and the progress and preview forms; several report
    /// parameters are also cached in fields so pictureReport and Show can read them after the
    /// template has been reloaded.
    /// </summary>
    public class FReport : IDisposable
    {
        /// <summary>
        /// Only FR_PREPARE is tested, in ReportSettings_FinishProgress, so the progress form
        /// survives while PrepareReport runs and PrepareReport disposes it itself.
        /// </summary>
        private enum FR_OPERATION
        {
            FR_OPER,
            FR_DESIGN,
            FR_PREPARE,
            FR_SHOW
        }

        private enum DOM_TYPE_TABLE
        {
            DOM_LOG_TABLE, DOM_PAZ_TABLE, DOM_NUMBER_TABLE, DOM_MATERIAL_TABLE, DOM_CUT_TABLE, DOM_WALL_TABLE,
            DOM_PLAN_TABLE,
            DOM_BEAM_TABLE,
            DOM_ROW_TABLE,
            DOM_SUMMARY_TABLE,
            DOM_BOARD_TABLE,
            DOM_WINDOW_TABLE,
            DOM_ROOF_TABLE,
            DOM_SLOPE_TABLE,
            DOM_FACADE_TABLE,
            DOM_ALBUM_TABLE,
            DOM_VIEW_K3_TABLE,
            DOM_VIEW_RASTR_TABLE,
            DOM_BOARD_CUT_TABLE,
            DOM_BOARD_PLAN_TABLE,
            DOM_PAZ_TABLE_BOARD,
            DOM_BOARD_NUMBER_TABLE,
            DOM_MAX_TABLE
        }

        FR_OPERATION operation = FR_OPERATION.FR_OPER;
        /// <summary>
        /// Wraps a raw window handle from the caller as an IWin32Window, so Show can pass it as the
        /// owner of the preview form.
        /// </summary>
        private class WindowHandleWrapper : IWin32Window
        {
            /// <summary>
            /// HandleRef pairs the handle with this wrapper, which keeps the wrapper alive while
            /// the handle is in use in platform calls.
            /// </summary>
            public HandleRef m_Handle;

            public IntPtr Handle
            {
                get { return m_Handle.Handle; }
            }

            public WindowHandleWrapper(IntPtr handle) { m_Handle = new HandleRef(this, handle); }
        }

        /// <summary>
        /// Mode of 100 or more turns watermarks on and restricts preview buttons, and above 200
        /// Print/Save are added and export mode is off; mode/100 picks the watermark word id;
        /// mode%100 == 2 builds the AllLog query and loads the RepField and PrjName tables.
        /// </summary>
        public int mode = 0;
        /// <summary>
        /// OLE DB connection string of the project database, set by SetDataBase(1, …); sDataBase2
        /// holds the string-resource database read in FillData.
        /// </summary>
        private string sDataBase1;
        private string sDataBase2;
        private Report report1;
        private EnvironmentSettings environmentSettings1;
        public string sNameForm;
        /// <summary>
        /// Inset in millimetres used on each side of the column area when prmFrame is above 0.
        /// </summary>
        private int smDefault = 2;
        /// <summary>
        /// Caption for the progress form; FillData replaces it with the IdReport parameter's
        /// description and PrepareReport with its text argument.
        /// </summary>
        private string sHeadProgressBar = "..";
        /// <summary>
        /// Copy of sDataBase1 that environmentSettings1_DatabaseLogin hands to FastReport when a
        /// report data connection asks for a login.
        /// </summary>
        private string ConnectionString = "";
        private FormProgress fp = null;
        private FormShow fshow = null;
        /// <summary>
        /// Stays -1 until FillData or SetDefParam reads the template's IdReport parameter; it
        /// selects the REPFIELD rows and several special layouts.
        /// </summary>
        private int IdReport = -1;
        /// <summary>
        /// Paper and orientation recorded when the IdReport 15 report is laid out; later framed
        /// reports are compared with them in InitPage.
        /// </summary>
        private int AlbumPaper = 0;
        private int AlbumOrient = 0;
        /// <summary>
        /// Running count of pages prepared by this instance; no method here resets it, so it grows
        /// across PrepareReport calls and offsets progress and the album page number.
        /// </summary>
        private int AlbumNPage = 0;
        private int ProgressValue = 0;
        /// <summary>
        /// Set when an IdReport 15 layout runs; it keeps the progress form open after PrepareReport
        /// so the following reports share it until ShowReport disposes it.
        /// </summary>
        private bool bAlbumReport = false;
        private bool bLogMode = false;
        string sLogNameFile = string.Empty;
        private string sLocate = String.Empty;
        /// <summary>
        /// Last data set built by FillData and registered with the report as "DST1"; InitPage reads
        /// its PrjName table and pictureReport passes it back to InitPage.
        /// </summary>
        DataSet dst = null;

        public string sWaterWord = "";
        /// <summary>
        /// Path of an image file loaded as the page watermark when mode is 100 or more; if the file
        /// can't be loaded, the watermark stays enabled without an image.
        /// </summary>
        public string sWatermark1 = "";
        public string sWatermark2 = "";

		//---  параметры окна предварительного просмотра ---
		public string sHiperlink = "www.timberhouse.example";
        /// <summary>
        /// Cached copies of prmMode, prmM, the tens digit of prmEdit, prmNPg and prmFrame from
        /// SetIParameter; LoadReport zeroes the first three.
        /// </summary>
        int iPrmMode = 0;
        int iPrmM = 0;
        int iModal = 0;
        int iNPage = 0;
        int iFrame = 0;

        /// <summary>
        /// SetFeature sets bCInch when Feature type 25 has val above 0.5, and it is never cleared
        /// here; SetMarginPage then uses kInch 0.254, so a REPFIELD Length of 100 becomes 25.4 mm.
        /// </summary>
        private bool bCInch = false;
		private float kInch = 1.0f;

		/// <summary>
		/// Builds designer, preview and report settings that show in the taskbar and hooks the
		/// login and progress events. FastReport's Config is static, so the button set and the
		/// progress handlers apply across the whole process, and each new instance adds its own
		/// handlers. A mode below 100 leaves the preview buttons as they already were.
		/// </summary>
		public FReport(int i)
		{
			mode = i;

			report1 = new Report();
			environmentSettings1 = new EnvironmentSettings();
            FastReport.Design.DesignerSettings designerSettings1 = new FastReport.Design.DesignerSettings();
            PreviewSettings previewSettings1 = new PreviewSettings();
            ReportSettings reportSettings1 = new ReportSettings();

            designerSettings1.ShowInTaskbar = true;
			environmentSettings1.DesignerSettings = designerSettings1;
            
            previewSettings1.ShowInTaskbar = true;
			environmentSettings1.PreviewSettings = previewSettings1;
			
            reportSettings1.ShowPerformance = true;
			environmentSettings1.ReportSettings = reportSettings1;
			environmentSettings1.DatabaseLogin +=new FastReport.DatabaseLoginEventHandler(environmentSettings1_DatabaseLogin);

			// Progress events come from the static Config, so they fire for any report prepared in
			// the process while this instance is subscribed.
			FastReport.Utils.Config.ReportSettings.StartProgress += new EventHandler(ReportSettings_StartProgress);
			FastReport.Utils.Config.ReportSettings.Progress += new ProgressEventHandler(ReportSettings_Progress);
			FastReport.Utils.Config.ReportSettings.FinishProgress += new EventHandler(ReportSettings_FinishProgress);
			RegisterOwnFunctions();
			
			// Prepared pages go to FastReport's file cache instead of memory, which keeps long
			// appended albums from holding every page in RAM.
			report1.UseFileCache = true;

			// For example, mode 150 gets Open, Find, Zoom, Outline, PageSetup, Edit, Navigator and
			// Close, and mode 205 also gets Print and Save.
			if (mode >= 100 )
				FastReport.Utils.Config.PreviewSettings.Buttons = PreviewButtons.Open | PreviewButtons.Find | PreviewButtons.Zoom |
					PreviewButtons.Outline | PreviewButtons.PageSetup | PreviewButtons.Edit | PreviewButtons.Navigator | PreviewButtons.Close;
            if (mode > 200)
                FastReport.Utils.Config.PreviewSettings.Buttons |= PreviewButtons.Print | PreviewButtons.Save;
        }

		/// <summary>
		/// An existing progress form is reused and only retitled, so several reports prepared in
		/// sequence share one window.
		/// </summary>
		private void ReportSettings_StartProgress(object sender, EventArgs e)
		{
            if (fp == null) fp = new FormProgress(sHeadProgressBar);
            else fp.Text = sHeadProgressBar;
            fp.Show();
		}

		/// <summary>
		/// While Total is 0, only rising values below 50 are taken, filling the first half of the
		/// bar. Once Total is known, pages map onto 50–100 after subtracting pages from earlier
		/// reports: Progress 12, AlbumNPage 2 and Total 20 give 10/20*50+50 = 75.
		/// </summary>
		private void ReportSettings_Progress(object sender, FastReport.ProgressEventArgs e)
		{
            if (e.Total == 0 && e.Progress < 50 && e.Progress > ProgressValue) ProgressValue = e.Progress;
            else if (e.Total > 0) ProgressValue = (int)(((float)(e.Progress - AlbumNPage) / (e.Total)) * 50 + 50);
            // The modulo keeps the value in 0–99, so an exact 100 wraps to 0.
            ProgressValue = Math.Abs(ProgressValue) % 100;
            lock (report1)
			{
				if (fp != null)
				fp.SetValue(ProgressValue);
			}
        }
		
		/// <summary>
		/// Outside PrepareReport the form is disposed here; inside it, PrepareReport or ShowReport
		/// disposes the form later.
		/// </summary>
		private void ReportSettings_FinishProgress(object sender, EventArgs e)
		{
			if (operation != FR_OPERATION.FR_PREPARE)
			{
				fp.Dispose();
				fp = null;
			}
		}

        /// <summary>
        /// Releases the settings, data set, forms and report, then forces two garbage collections
        /// around pending finalizers so that native resources held by disposed objects are freed at
        /// once.
        /// </summary>
        public void Dispose()
        {
            // The progress events are process-wide, so they must no longer reach this instance.
            FastReport.Utils.Config.ReportSettings.StartProgress -= new EventHandler(ReportSettings_StartProgress);
            FastReport.Utils.Config.ReportSettings.Progress -= new ProgressEventHandler(ReportSettings_Progress);
            FastReport.Utils.Config.ReportSettings.FinishProgress -= new EventHandler(ReportSettings_FinishProgress);
            if (environmentSettings1 != null)
                environmentSettings1.Dispose();
            if (dst != null)
            {
                dst.Dispose();
            }
            if (fp != null) fp.Dispose();
            if (fshow != null) fshow.Dispose();
            lock (report1)
			{
				if (report1 != null)
					report1.Dispose();
			}
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Opens, appends one UTF-8 line and closes the file on every call, so the log file is not
        /// held open between writes; nothing is written until SetSParameter("LogNameReport", …)
        /// sets a path.
        /// </summary>
        private void logWriteLine(string s)
        {
            if (bLogMode)
            {
                using (StreamWriter w = new StreamWriter(sLogNameFile, true, Encoding.UTF8))
                {
                    w.WriteLine(s);
                    w.Close();
                }
            }
        }
        
        /// <summary>
        /// Registers MsgFunc methods as report-script functions under the "MyFuncs" category.
        /// Registration is process-wide, so the check stops a second instance from adding the
        /// category again. The typed GetMethod calls pick the listed overloads of GetLocalWords,
        /// GetLocalDict, GetWordByNum and createFrameFields.
        /// </summary>
        private void RegisterOwnFunctions()
		{
			//Поиск функции расширения category
			if (IsCategoryFunction("MyFuncs") == false)
			{
				Type t = typeof(MsgFunc);
				FastReport.Utils.RegisteredObjects.AddFunctionCategory("MyFuncs", "MsgFunc");
				MethodInfo mi1 = t.GetMethod("PutMsg");
				MethodInfo mi2 = t.GetMethod("GetLocalWords", new Type[3] {
					typeof(int[]), typeof(string[]),
													typeof(DataTable)});
				MethodInfo mi3 = t.GetMethod("GetLocalDict", new Type[3] {
					typeof(int[]),
													typeof(Dictionary<int, string>), typeof(DataTable)});
				MethodInfo mi4 = t.GetMethod("GetWordByNum", new Type[3] {
					typeof(int[]),
					typeof(string[]), typeof(int)});
				MethodInfo mi5 = t.GetMethod("Inch");
				MethodInfo mi6 = t.GetMethod("Wmf2Emf");
				MethodInfo mi7 = t.GetMethod("LogWS");
				MethodInfo mi8 = t.GetMethod("createFrameFields", new Type[9] {
					typeof(FastReport.ReportPage),
					typeof(FastReport.BandBase), typeof(FastReport.Table.TableObject),
					typeof(int), typeof(int), typeof(int),
					typeof(int), typeof(string), typeof(int)});

				FastReport.Utils.RegisteredObjects.AddFunction(mi2, "MyFuncs");
				FastReport.Utils.RegisteredObjects.AddFunction(mi3, "MyFuncs");
				FastReport.Utils.RegisteredObjects.AddFunction(mi4, "MyFuncs");
				FastReport.Utils.RegisteredObjects.AddFunction(mi1, "MyFuncs");
				FastReport.Utils.RegisteredObjects.AddFunction(mi5, "MyFuncs");
				FastReport.Utils.RegisteredObjects.AddFunction(mi6, "MyFuncs");
				FastReport.Utils.RegisteredObjects.AddFunction(mi7, "MyFuncs");
				FastReport.Utils.RegisteredObjects.AddFunction(mi8, "MyFuncs");
			}
		}

		/// <summary>
		/// Only the first top-level entry of the registered function tree is searched, because the
		/// outer loop breaks after one pass; an empty tree returns false.
		/// </summary>
		public bool IsCategoryFunction(string nmCategory)
		{
			FunctionInfo fr = FastReport.Utils.RegisteredObjects.Functions;
			for (int j = 0; j < fr.Items.Count; j++)
			{
				FastReport.Utils.FunctionInfo root =
													  FastReport.Utils.RegisteredObjects.Functions.Items[j];
				for (int i = 0; i < root.Items.Count; i++)
				{
					if (nmCategory.CompareTo(root.Items[i].Name) == 0)
						return true;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// Normalizes the name before saving: "x.FP3" becomes "x.fpx", "x.fpx" is kept, and "x.txt"
		/// becomes "x.txt.fpx". The new name is stored in sNameForm, which becomes the preview
		/// title. A failed save is logged and shown but not returned to the caller.
		/// </summary>
		public void SavePrepared(string NmFile)
		{
            logWriteLine("SavePrepared " + NmFile);
            string extens = Path.GetExtension(NmFile).ToLower();
			string sNmFile = NmFile;
			if (extens.CompareTo(".fp3") == 0) sNmFile = Path.ChangeExtension(NmFile, ".fpx");
			else if (extens.CompareTo(".fpx") != 0) sNmFile = NmFile+".fpx";
			sNameForm = sNmFile;
			lock (report1)
			{
				try {
					report1.SavePrepared(sNmFile);
				}
				catch (Exception exp) {
                    logWriteLine("Error in SavePrepore " + exp.Message);
                    MessageBox.Show(exp.ToString(), "Error");
				}
			}
		}

		/// <summary>
		/// Uses the same extension rule as SavePrepared and returns 1 on success or 0 after showing
		/// the error; sNameForm changes only when loading succeeds.
		/// </summary>
		public int LoadPrepared(string NmFile)
		{
            logWriteLine("LoadPrepared " + NmFile);
            string extens = Path.GetExtension(NmFile).ToLower();
			string sNmFile = NmFile;
			if (extens.CompareTo(".fp3") == 0) sNmFile = Path.ChangeExtension(NmFile, ".fpx");
			else if (extens.CompareTo(".fpx") != 0) sNmFile = NmFile + ".fpx";
			int iResult = 1;
			try {
				report1.LoadPrepared(sNmFile);
				sNameForm = sNmFile;
			}
			catch (Exception exp) {
				iResult = 0;
                logWriteLine("Error in LoadPrepore " + exp.Message);

                MessageBox.Show(exp.ToString(), "Error");
			}
            return iResult;
        }
        
        /// <summary>
        /// Loads the locale file given by SetSParameter("LocateInfo", …) before showing, so preview
        /// captions use it; an IdReport of 9 returns without showing anything.
        /// </summary>
        public void ShowReport(IntPtr parentWnd)
        {
            logWriteLine("ShowReport ");

            if (IdReport == 9) return;      // отчеты на этой странице не показываются

			try
            {
                if (sLocate != String.Empty)
					Res.LoadLocale(sLocate);	// загрузить файл локализации
                Show(parentWnd);
            }
            catch(Exception e)
            {
                logWriteLine("Error in ShowReport " + e.Message);
                MessageBox.Show("Error in Save operation"+ e.Message, "Error");
            }

			// Disposes the progress form that album preparation left open (see bAlbumReport).
			if (fp != null) { fp.Dispose(); fp = null; }

		}

		/// <summary>
		/// Builds a FormShow around the prepared report and displays it with the caller's window as
		/// owner. A failure to wrap the handle is only logged, and the form then shows with a null
		/// owner.
		/// </summary>
		private void Show(IntPtr parentWnd)
		{
			fshow = new FormShow(report1, sNameForm);

			WindowHandleWrapper wnd = null;
			try
            {
                wnd = new WindowHandleWrapper(parentWnd);
            }
			catch (Exception e) {
				logWriteLine("Error start show dialog "+e.Message);
            }

			// The preview must be assigned before ShowPrepared so the pages render in FormShow's
			// control; modes above 200 turn export mode off.
			report1.Preview = fshow.GetPreview();
			if (mode > 200)
				report1.Preview.ExportMode = false;
			else
				report1.Preview.ExportMode = true;

            FastReport.Utils.Config.RestoreFormState(fshow);
			// A restored height under 30 pixels is treated as no saved state and replaced with
			// 1500×1000.
			if (fshow.Size.Height < 30) fshow.Size = new Size(1500, 1000);
			report1.ShowPrepared(true);
            fshow.Text = sNameForm;
            // iModal comes from the tens digit of prmEdit: above 0 blocks until the preview
            // closes, otherwise the call returns immediately.
            if (iModal > 0) fshow.ShowDialog(wnd);
            else fshow.Show(wnd);
		}

		/// <summary>
		/// Returns an OleDbConnection only when a Jet or ACE OLE DB provider name appears after the
		/// first character of the string; otherwise null, and the callers' following Open throws
		/// into their catch blocks.
		/// </summary>
		public DbConnection DataConnectionFactory(string sConnectionString)
		{
			DbConnection c = null;
			if ((sConnectionString.IndexOf("Microsoft.Jet.OLEDB") > 0) || (sConnectionString.IndexOf("Microsoft.ACE.OLEDB") > 0))
				c = new OleDbConnection(sConnectionString);	
			return c;
        }
        
        /// <summary>
        /// Returns 1 on success and 0 if the base isn't ready or anything throws. With Append true,
        /// the new pages follow those already prepared, which is how an album is assembled across
        /// calls. Setting operation to FR_PREPARE keeps the progress form alive through Prepare; it
        /// is reset at the end either way.
        /// </summary>
        public int PrepareReport(bool Append, string sText)
        {
            logWriteLine("PrepareReport ");
            int iResult = 1;
			ProgressValue = 0;
            DbConnection conn = null;
            operation = FR_OPERATION.FR_PREPARE;
            try
            {
                ConnectionString = sDataBase1;
                lock (report1)
                {
                    // Blocks for about 1.5 to 3.5 seconds while polling the ready flag; a null
                    // result means the flag never rose.
                    if ((conn = WaitReadyFlg(conn, ConnectionString)) != null)
                    {
                        // The connection is published to report-script functions through the
                        // static MsgFunc.conn for the length of Prepare and cleared right after.
                        MsgFunc.conn = conn;
                        // The flag is cleared before any data is read, matching the comment in
                        // PutReadyFlg.
                        PutReadyFlg(conn);

                        dst = FillData(conn);
                        // A caption must be at least two characters and not start with "..":
                        // "Walls" replaces the title, while "..x" or "A" keep the one FillData
                        // chose.
                        if (sText.Length>1 && sText.Substring(0, 2).CompareTo("..") != 0)
                            sHeadProgressBar = sText;

                        // IdReport 5 prepares one page per ReportWmf entry in pictureReport
                        // instead of a single Prepare.
                        if (IdReport == 5)
                            pictureReport(conn);
                        else
                        {
                            InitPage(conn, dst);

                            logWriteLine("Prepare ");

                            report1.Prepare(Append);

							// TotalPages holds the page count after this Prepare, which is added
							// to the album offset used by the next report's page number.
							AlbumNPage += (int)report1.GetParameterValue("TotalPages");
						}

                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                            conn = null;
                            MsgFunc.conn = null;
                        }

						// For album reports the form stays open for the next report and ShowReport
						// disposes it.
						if ((fp != null) && (bAlbumReport == false))
						{
							fp.Dispose();
							fp = null;
						}

					}
					else
                    {
                        logWriteLine("Error in PrepareReport: Base not ready" );
                        MessageBox.Show("Base not ready", "Error");
                        iResult = 0;
                    }
				}
            }
            catch (Exception exp)
            {
                logWriteLine("Error in PrepareReport " + exp.Message);
                if (conn != null)
                {
                    conn.Close();
                    MsgFunc.conn = null;
                }

                string tt = "Error: TargetSite -" + (exp.TargetSite == null ? "" : exp.TargetSite.ToString()) +
                "\r\nMessage:" + exp.Message +
                    "\r\nSource:" + exp.Source;
                MessageBox.Show(tt, "Error");
                iResult = 0;
            }
            operation = FR_OPERATION.FR_OPER;

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            return iResult;

        }

        /// <summary>
        /// Prepares one appended page set per distinct Repnum/Paper/Orient row of ReportWmf for
        /// report id iPrmMode. prmPages receives the count of matching joined rows, and prmIPage is
        /// the 1-based position of the current row. Each pass sets the page parameters, lays out
        /// the page with InitPage and calls Prepare(true), adding one to AlbumNPage.
        /// </summary>
        public void pictureReport(DbConnection conn)
        {
            logWriteLine("pictureReport ");
            int iIdReport = iPrmMode;

            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "Select count(*) as kd From ReportWmf R, Content C Where R.Repnum = C.Repnum And Level > 0 And R.Id = " + iIdReport.ToString();
            DbDataReader dbReader = cmd.ExecuteReader();
            // With no count row, the method returns before any page is prepared.
            if (!dbReader.Read()) return;
            int nPages = dbReader.GetInt32(dbReader.GetOrdinal("kd"));
            cmd.Dispose();
            dbReader.Close();

            string sq = "Select distinct R.Repnum, Paper, Orient From ReportWmf R, Content C Where R.Repnum = C.Repnum And Level > 0 And R.Id =" + iIdReport.ToString();
            DbCommand cmd1 = conn.CreateCommand();
            cmd1.CommandText = sq;
            DbDataReader dtReader = cmd1.ExecuteReader();
            int iPages = 0;
            while (dtReader.Read())
            {
                // From the second row on, the template is reloaded and its defaults are reapplied,
                // so the layout changes InitPage made for the previous page don't carry over; the
                // parameter values from before the reload, the caller's among them, are put back,
                // and the cached iPrmM, iNPage and iFrame are then set again below.
                if (iPages > 0)
                {
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    foreach (Parameter param in report1.Dictionary.Parameters)
                        values[param.Name] = param.Value;
                     report1.Load(sNameForm);
                    SetDefParam();
                    foreach (KeyValuePair<string, object> value in values)
                        report1.SetParameterValue(value.Key, value.Value);
                }
                iPages++;
                int iPaper = dtReader.GetInt32(dtReader.GetOrdinal("Paper"));
                int iOrient = dtReader.GetInt32(dtReader.GetOrdinal("Orient"));
                int iRepnum = dtReader.GetInt32(dtReader.GetOrdinal("Repnum"));
				report1.SetParameterValue("prmRepnum", iRepnum);
                report1.SetParameterValue("prmPaper", iPaper);
                report1.SetParameterValue("prmOrientPg", iOrient);
                report1.SetParameterValue("prmMode", iIdReport);
                report1.SetParameterValue("prmM", iPrmM);
                report1.SetParameterValue("prmNPg", iNPage);
                report1.SetParameterValue("prmFrame", iFrame);
                report1.SetParameterValue("prmPages", nPages);
                report1.SetParameterValue("prmIPage", iPages);

                InitPage(conn, dst);
                // Report functions read MsgFunc.repNum while this page is prepared, so it must be
                // set before Prepare.
                MsgFunc.repNum = iRepnum;
                report1.Prepare(true);

				AlbumNPage++;
            }
            cmd1.Dispose();
            dtReader.Close();
        }

        /// <summary>
        /// Sleeps 1.5 s, then opens a connection and checks Feature type 34 up to twice. It returns
        /// the open connection as soon as val is above 0.5. Between checks it closes, waits 1 s and
        /// opens a fresh connection. The incoming conn argument is replaced without being used.
        /// </summary>
        public DbConnection WaitReadyFlg(DbConnection conn, string ConnectionString)
        {
            const int WAIT_READY_FLG_TIME = 1500;

            Thread.Sleep(TimeSpan.FromMilliseconds(WAIT_READY_FLG_TIME));

            conn = DataConnectionFactory(ConnectionString);
            conn.Open();

            int iKey = 34;

            string sqFeature = "Select val From Feature Where Type = " + iKey.ToString();
            for (int i = 0; i < 2; i++)
            {
                double val = GetVFeaturePrm(conn, sqFeature);
                if (val > 0.5)
                {
                    return conn;
                }
                conn.Close();
                Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                conn = DataConnectionFactory(ConnectionString);
                conn.Open();
            }
            conn.Close();
            return null;
        }

        /// <summary>
        /// Called by PrepareReport right after WaitReadyFlg succeeds, on the same open connection.
        /// </summary>
        public void PutReadyFlg(DbConnection conn)
        {
            // путем записи val=0 освобождается основа к взаимодействию с плагином
            string cmdText = "UPDATE Feature\tSET val = 0 WHERE Type = 34";
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = cmdText;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        /// <summary>
        /// Zeroes the cached prmNPg, prmMode and prmM values, maps ".fr3" to ".frx" or appends
        /// ".frx", loads the template and applies its parameter defaults. Returns 1, or 0 without
        /// any message when loading or applying defaults throws.
        /// </summary>
        public int LoadReport(string NmReport)
        {
            logWriteLine("LoadReport " + NmReport);
            int iResult = 1;

            iNPage = iPrmMode = iPrmM = 0;
            try
            {
				string extens = Path.GetExtension(NmReport).ToLower();
				string sNmReport = NmReport;
				if (extens.CompareTo(".fr3") == 0) sNmReport = Path.ChangeExtension(NmReport, ".frx");
				else if (extens.CompareTo(".frx") != 0) sNmReport = NmReport + ".frx";
				sNameForm = sNmReport;

				report1.Load(sNmReport);

                SetDefParam();

            }
            catch (Exception)
            {
                iResult = 0;
            }
            return iResult;
        }

        /// <summary>
        /// Gives top-level parameters their starting values. IdReport takes its own expression as
        /// an integer and is cached in the field. A "prm…" parameter takes the integer expression
        /// of a child "prmX.Def", else the string expression of "prmX.sDef", else 0. For example,
        /// prmPaper with a Def of "1" gets 1. Parameter names need at least three characters, or
        /// Substring throws.
        /// </summary>
        public void SetDefParam()
        {
            string snIdReport = "IdReport";
            foreach (Parameter param in report1.Dictionary.Parameters)
            {
                string sn = param.Name.Substring(0, 3);
                if (snIdReport.CompareTo(param.Name) == 0)
                {
                    IdReport = Int32.Parse(param.GetExpressions()[0]);
                    report1.SetParameterValue(param.Name, IdReport);
                }
                else if (sn.CompareTo("prm") == 0)
                {
                    int i = 0;
                    Parameter dParam = report1.GetParameter(param.Name + ".Def");
                    Parameter dParam1 = report1.GetParameter(param.Name + ".sDef");
                    if (dParam != null)
                    {
                        i = Int32.Parse(dParam.GetExpressions()[0]);
                        report1.SetParameterValue(param.Name, i);
                    }
                    else if (dParam1 != null)
                    {
                        string s = dParam1.GetExpressions()[0];
                        report1.SetParameterValue(param.Name, s);
                    }
                    else
                        report1.SetParameterValue(param.Name, i);
                }
            }
        }

        /// <summary>
        /// Caches the listed keys in fields even when the template has no such parameter; the
        /// report value is set only if the parameter exists.
        /// </summary>
        public void SetIParameter(string sParam, int iParam)
        {
            Parameter par = report1.GetParameter(sParam);
            switch(sParam)
            {
                case "IdReport":
                    IdReport = iParam;
                    break;
                case "prmMode":
                    iPrmMode = iParam;
                    break;
                case "prmM":
                    iPrmM = iParam;
                    break;
                case "prmEdit":
                    // The units digit toggles the Edit button and the tens digit sets modality: 11
                    // gives Edit and modal, 10 modal without Edit, 1 Edit non-modal. Turning Edit
                    // off also masks out any button not in this list.
                    if((iParam % 10) > 0)
                    {
                        FastReport.Utils.Config.PreviewSettings.Buttons |= PreviewButtons.Edit;
                    }
                    else
                        FastReport.Utils.Config.PreviewSettings.Buttons &= PreviewButtons.Print | PreviewButtons.Open | PreviewButtons.Save |
                            PreviewButtons.Email | PreviewButtons.Find | PreviewButtons.Zoom | PreviewButtons.Outline | PreviewButtons.PageSetup |
                            PreviewButtons.Watermark | PreviewButtons.Navigator | PreviewButtons.Close;
                    iModal = iParam / 10;
                    break;
                case "prmNPg":
                    iNPage = iParam;
                    break;
                case "prmFrame":
                    iFrame = iParam;
                    break;
            }
            if (par != null) report1.SetParameterValue(sParam, iParam);
        }

        /// <summary>
        /// Watermark1, LogNameReport and LocateInfo only set fields and never reach the report;
        /// LogNameReport also switches logging on. Any other key is set only if the template
        /// defines it.
        /// </summary>
        public void SetSParameter(string sKey, string sParam)
        {
            Parameter par = report1.GetParameter(sKey);
            if (sKey == "Watermark1")
                sWatermark1 = sParam;
            else if (sKey.CompareTo("LogNameReport") == 0)
            {
                bLogMode = true;
                sLogNameFile = sParam;
            }
			else if (sKey.CompareTo("LocateInfo") == 0)
			{
				sLocate = sParam;
			}
			else
               if (par != null) report1.SetParameterValue(sKey, sParam);
        }

        /// <summary>
        /// Index 1 sets the project database; any other index sets the string-resource database.
        /// </summary>
        public void SetDataBase(int i, string NmDataBase)
        {
            if (i == 1) sDataBase1 = NmDataBase;
            else sDataBase2 = NmDataBase;
        }

        /// <summary>
        /// Opens the designer and always returns 1, whatever happens inside.
        /// </summary>
        public int DesignerReport()
        {
            logWriteLine("designerReport ");
            Designer();
            return 1;
        }

        /// <summary>
        /// Prepares data and layout like PrepareReport but skips the ready-flag handshake, then
        /// opens the designer modally. An error is shown in a message, and the connection closed.
        /// </summary>
        private void Designer()
        {
            operation = FR_OPERATION.FR_DESIGN;
            DbConnection conn = null;
            try
            {
                ConnectionString = sDataBase1;
                conn = DataConnectionFactory(ConnectionString);
                conn.Open();

                DataSet dst = FillData(conn);
                InitPage(conn, dst);

                MsgFunc.conn = conn;
                report1.Design(true);

                conn.Close();
                conn.Dispose();
                MsgFunc.conn = null;

            }
            catch (Exception exp)
            {
                string tt = "Error: TargetSite -" + (exp.TargetSite == null ? "" : exp.TargetSite.ToString()) +
                "\r\nMessage:" + exp.Message +
                    "\r\nSource:" + exp.Source;
                if (conn != null)
                {
                    conn.Close();
                    MsgFunc.conn = null;
                }
                MessageBox.Show(tt, "Error");
            }
            operation = FR_OPERATION.FR_OPER;
        }

        /// <summary>
        /// For each child X of the "vFeature" parameter, the integer in "vFeature.X.Def" selects a
        /// Feature row by Type. Names starting with "s" get its Text column, and others get val as
        /// a double. Children without a Def entry are left unchanged. Must run before
        /// SetMarginPage, since it can set bCInch.
        /// </summary>
        public void SetFeature(DbConnection conn)
        {
            Parameter par = report1.GetParameter("vFeature");
            if (par == null)
                return;

            foreach (Parameter i_param in par.Parameters)
            {
                Parameter dParam = report1.GetParameter("vFeature." + i_param.Name + ".Def");
                int i = 0;
                if (dParam != null)
                {
                    i = Int32.Parse(dParam.GetExpressions()[0]);
                    if (i_param.Name.Substring(0, 1) == "s")     // string
                    {
                        string sqFeature = "Select Text From Feature Where Type = " + i.ToString();
                        string sVal = GetSFeaturePrm(conn, sqFeature);
                        report1.SetParameterValue("vFeature." + i_param.Name, sVal);
                    }
                    else
                    {
                        string sqFeature = "Select val From Feature Where Type = " + i.ToString();
                        double val = GetVFeaturePrm(conn, sqFeature);
						report1.SetParameterValue("vFeature." + i_param.Name , val);
						if (i == 25 && val > 0.5)
                            bCInch = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the "Val" column of the first row, or 0 when the query returns no rows.
        /// </summary>
        double GetVFeaturePrm(DbConnection conn, string sq)
        {
            double val = 0;
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sq;
            DbDataReader dtReader = cmd.ExecuteReader();
            if (dtReader.Read()) val = dtReader.GetDouble(dtReader.GetOrdinal("Val"));
            cmd.Dispose();
            dtReader.Close();
            return val;
        }

        /// <summary>
        /// Returns the "Text" column of the first row, or an empty string when no row comes back;
        /// FillData aliases StrRes as Text so this helper can read it.
        /// </summary>
        string GetSFeaturePrm(DbConnection conn, string sq)
        {
            string val = string.Empty;
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sq;
            DbDataReader dtReader = cmd.ExecuteReader();
            if (dtReader.Read()) val = dtReader.GetString(dtReader.GetOrdinal("Text"));
            cmd.Dispose();
            dtReader.Close();
            return val;
        }
        
        /// <summary>
        /// Lays out "Page1" before Prepare: watermark, paper size, margins, column positions and
        /// the framed (prmFrame &gt; 0) or plain footer. It returns early if the page is missing or
        /// SetMarginPage gives under 1 mm. Errors from the footer part are shown and stop the
        /// remaining layout steps.
        /// </summary>
        public void InitPage(DbConnection conn, DataSet dst)
        {
            logWriteLine("initPage ");

			SetFeature(conn);

			// Width/height pairs indexed by prmPaper, so prmPaper must be 0–5: paper 1 portrait is
			// 210 wide and 297 high, and landscape swaps them.
			float[] pgWd = new float[] { 297.0f, 420.0f, 210.0f, 297.0f, 215.9f, 279.4f, 420.0f,
				594.0f, 594.0f, 840.0f, 840.0f, 1188.0f};		// определение горизонтальной ориентации (A3,A2H,A4,A3H,Letter,HalfLetter
            ReportPage page = report1.FindObject("Page1") as ReportPage;
			if (page == null) return;
			int iPaper = (int)report1.GetParameterValue("prmPaper");
            int iOrient = (int)report1.GetParameterValue("prmOrientPg");
			if (mode >= 100)
			{
				foreach (ReportPage ppage in report1.Pages)
				{
					ppage.Watermark.Enabled = true;
					try
					{
						ppage.Watermark.Image = Image.FromFile(sWatermark1);
					}
					catch (Exception)
					{
						ppage.Watermark.Image = null;
					}
				}
			}
            else
            {
				foreach (ReportPage ppage in report1.Pages)
					ppage.Watermark.Enabled = false;
			}
			// prmOrientPg 1 is portrait, 0 landscape; any other value keeps the template's size.
			if(iOrient == 1)
			{
				page.Landscape = false;
				page.PaperHeight = pgWd[iPaper * 2 + 1];
				page.PaperWidth = pgWd[iPaper * 2];
			}
			else if(iOrient == 0)
			{
				page.Landscape = true;
				page.PaperHeight = pgWd[iPaper * 2];
				page.PaperWidth = pgWd[iPaper * 2 + 1];
			}
			List< KEYVAL > fields = new List< KEYVAL >();
            // RAll is the total of column widths plus left and right margins (plus 2×smDefault
            // when framed), and fields gets one name/length pair per column.
            float RAll = SetMarginPage(conn, page, dst.Tables["REPFIELD"], fields);
            if(RAll < 1) return;
            if (IdReport == 15)
			{
				bAlbumReport = true;
				AlbumPaper = iPaper;
				AlbumOrient = iOrient;
			}
            else if ((int)report1.GetParameterValue("prmMode") > 0 && iFrame > 0)
            {
                // Same paper with another orientation, or paper 0 after an album on paper 1 in the
                // same orientation, gets margins of 5 left and 20 top, and RAll shrinks by 15 mm,
                // which gives the default column 15 mm more.
                if ((iPaper == AlbumPaper && iOrient != AlbumOrient) || (iPaper == 0 && AlbumPaper == 1 && iOrient == AlbumOrient))
                {
                    page.LeftMargin = 5;
                    page.TopMargin = 20;
                    RAll -= 15f;
				}
            }
			// Width left over after the columns and margins; the default column absorbs it.
			// Example: framed, 297 mm wide, columns 30 and 50 mm with default margins give RAll
			// 109 and rTable 188.
			float rTable = page.PaperWidth -RAll ;
			float rLess = 0;
			if ((int)report1.GetParameterValue("prmFrame") > 0) rLess = smDefault;
            int iDef = -1;
            // idDefField names the zero-based column that stretches; without it, or with no
            // columns, column layout is skipped.
            if (fields.Count > 0)
            {
                Parameter param = report1.GetParameter("idDefField");
                if (param != null)
                    iDef = Int32.Parse(param.Expression);
            }
			if (iDef >= 0)
			{
				// Continuing the example with iDef 1 and rLess starting at 2: column 0 is at 2
				// with width 30, and column 1 is at 32 with width 50+188 = 238, ending at 270 of
				// the 272 mm printable width. A field without an idFldN parameter is skipped and
				// does not advance later columns.
				for (int i = 0; i < fields.Count; i++)
				{
					string s = "idFld" + (i + 1).ToString();
					Parameter param = report1.GetParameter(s);
					if (param == null) continue;
					// The expression is a quoted list of object names: "\"T1,C1,P1\"" yields T1,
					// C1 and P1. The first name must be a TextObject that receives the column
					// caption.
					string sc = param.Expression.Substring(1, param.Expression.Length - 2);
					string[] sc0 = sc.Split(new char[] { ',' });
					float ri = rLess;
					RAll = fields[i].Val * kInch;
					if (i == iDef)
						RAll += rTable;
					if (RAll < 0)
						RAll = 0;
					// A field whose Length is 0 or less shows no caption and does not advance the
					// running offset.
					if (fields[i].Val > 0)
					{
						rLess += RAll;
						TextObject tx = report1.FindObject(sc0[0]) as TextObject;
						tx.Text = fields[i].Key;
					}
					for (int j = 0; j < sc0.Length; j++)
					{
						string sn = sc0[j];
						char[] vc = sn.ToCharArray(0, 1);
						ReportComponentBase ptop = report1.FindObject(sn) as ReportComponentBase;
						// Objects whose names start with C get Left set to the column centre, P
						// objects are inset by 1 unit on each side, and all others span the column
						// exactly; a width of 0 or less hides them.
						if (RAll > 0)
						{
							ptop.Visible = true;
							if (vc[0] == 'C')
								ptop.Left = Units.Millimeters * (ri + RAll / 2);
							else if (vc[0] == 'P')
							{
                                ptop.Left = ri * FastReport.Utils.Units.Millimeters + 1f;
                                ptop.Width = FastReport.Utils.Units.Millimeters * RAll - 2;
                            }
							else
							{
								ptop.Left = ri * FastReport.Utils.Units.Millimeters;
								ptop.Width = FastReport.Utils.Units.Millimeters * RAll;
							}
						}
						else
							ptop.Visible = false;
					}
				}
            }
            fields.Clear();
            if (IdReport == 15) return;		//--- оглавление не выводится --- 
			// Printable width in millimetres; it is converted to report units further down.
			float wpage = page.PaperWidth - page.LeftMargin - page.RightMargin;
			float xbg = 0;
			TableObject table1 = report1.FindObject("Frame_1") as TableObject;
			TableObject table2 = report1.FindObject("Frame_2") as TableObject;
			PageFooterBand pgF = report1.FindObject("PageFooter1") as PageFooterBand;
			TableRow rowf = report1.FindObject("Rowfr2_1") as TableRow;
			TableRow rowf1 = report1.FindObject("Rowfr2_2") as TableRow;
			TableRow rowf2 = report1.FindObject("Rowfr2_3") as TableRow;
			TextObject txFooter = report1.FindObject("Text1") as TextObject;
			TextObject txFooter1 = report1.FindObject("Text2") as TextObject;
			TextObject txFooter2 = report1.FindObject("Text3") as TextObject;
			TextObject txFooter3 = report1.FindObject("Text4") as TextObject;
			try
			{
				//--- Вариант печать для производства ---
				if ((int)report1.GetParameterValue("prmFrame") > 0)
				{
					// Units.Centimeters / 10 is one millimetre in report units, so the frame
					// tables end at the right edge of the printable area.
					table1.Left = wpage * Units.Centimeters / 10 - table1.Width;
					table2.Left = table1.Left;
					page.Border.Lines = BorderLines.Left | BorderLines.Bottom | BorderLines.Top | BorderLines.Right;
                    rowf.Visible = true;
					rowf.Height = 5 * Units.Centimeters / 10;
					rowf1.Visible = true;
					rowf1.Height = rowf.Height;
					rowf2.Visible = true;
					rowf2.Height = rowf.Height;
					// The framed footer omits FirstPage, so it is left off the first page; its
					// height is three 5 mm rows.
					if (pgF != null) { pgF.PrintOn = PrintOn.LastPage | PrintOn.OddPages | PrintOn.EvenPages | PrintOn.RepeatedBand; pgF.Height = 3.0f * rowf.Height; }
					txFooter1.Visible = false;
					txFooter2.Visible = false;
					txFooter3.Visible = false;
					// Keeps footer text 2 mm inside the page border on each side.
					wpage -= 4;
					xbg = 2;
				}
				//--- Вариант печать для заказчика ---
				else
				{
					page.Border.Lines = BorderLines.None;
                    rowf.Visible = false;
					rowf1.Visible = false;
					rowf2.Visible = false;
					// The plain variant prints the footer on every page, sized to fit Text2 and
					// Text3.
					if (pgF != null) { pgF.PrintOn = PrintOn.FirstPage | PrintOn.LastPage | PrintOn.OddPages | PrintOn.EvenPages | PrintOn.RepeatedBand; pgF.Height = txFooter1.Height + txFooter2.Height; }
					txFooter1.Visible = true;
					txFooter2.Visible = true;
					txFooter3.Visible = true;
				}

                xbg *= Units.Millimeters;
                wpage *= Units.Millimeters;

                // Text4 is right-aligned to the printable width, Text3 sits directly to its left,
                // and Text1 spans the whole width from xbg.
                txFooter3.Left = wpage - txFooter3.Width;
                txFooter2.Left = txFooter3.Left - txFooter2.Width;
                txFooter.Left = xbg;
				txFooter.Width = wpage;
				// Caption and link are cut from the resource string by offset after its first
				// comma: with the comma at index 10, the link starts at 12 and the caption at 16.
				txFooter3.Text = sHiperlink.Substring(sHiperlink.IndexOf(",") + 6);
				txFooter3.Hyperlink.Value = sHiperlink.Substring(sHiperlink.IndexOf(",") + 2);

                //--- Добавление номера страницы альбома --- 
				TextObject tPageH = report1.FindObject("TextPH1") as TextObject;
				// TextPH1 is cleared first, so it stays blank unless one of the two cases below
				// fills it.
				if (tPageH != null)
				{
					tPageH.Border.Lines = BorderLines.None;
					tPageH.Text = string.Empty;
					if ((int)report1.GetParameterValue("prmFrame") > 0 && (int)report1.GetParameterValue("prmMode") > 0 &&
						(int)report1.GetParameterValue("prmNPg") > 0)
					{
						tPageH.Border.Lines = BorderLines.Left | BorderLines.Bottom | 
											  BorderLines.Top | BorderLines.Right;
						tPageH.Width = 15f * Units.Millimeters;
						tPageH.Left = (page.PaperWidth - page.LeftMargin - page.RightMargin) * Units.Millimeters - tPageH.Width;
						// The outer brackets make FastReport evaluate the sum: with AlbumNPage 4,
						// page 1 prints 1 + 4 − 1 = 4.
						tPageH.Text = string.Format("[[Page] + {0} - 1]", AlbumNPage);
						tPageH.HorzAlign = HorzAlign.Center;
					}
					else if ((int)report1.GetParameterValue("prmFrame") == 0 && mode%100 == 2)
					{
						tPageH.Width = (page.PaperWidth - page.LeftMargin - page.RightMargin -4f) * Units.Millimeters;
						tPageH.Left = 2f * Units.Millimeters;
						tPageH.HorzAlign = HorzAlign.Right;
						DataTable dPrjName = dst.Tables["PrjName"];
						DataTableReader dPrj = dPrjName.CreateDataReader();
						if (dPrj.Read())
						{
                            //Выполнена проверка на пустое значение и во избежание исключения
                            //выполняется присваивание пустой строки приобраузовании значения в строковый тип.
                            object lbReport = dPrj.GetValue(dPrj.GetOrdinal("LbReport"));
                            if (lbReport is DBNull)
                            {
                                tPageH.Text = "";
                            }
                            else if (!string.IsNullOrEmpty((string)lbReport))
                                tPageH.Text = dPrj.GetString(dPrj.GetOrdinal("LbReport"));
						}
						dPrj.Close();
					}
				}
			}
			catch (Exception exp)
			{
                // Logged and shown, but the caller is not told; preparation goes on with whatever
                // layout was applied before the error.
                logWriteLine("Error in InitPage " + exp.Message);
                string tt = "Error: TargetSite -" + (exp.TargetSite == null ? "" : exp.TargetSite.ToString()) +
                "\r\nMessage:" + exp.Message +
                    "\r\nSource:" + exp.Source;
                MessageBox.Show(tt, "Error");
            }
        }

        private int GetInt32Fld(DataTableReader dtReader, int iField)
        {
            int value = 0;
            try
            {
                value = dtReader.GetInt32(iField);
            }
            catch (System.InvalidCastException)
            {
                value = Convert.ToInt32(dtReader.GetValue(iField));
            }
            return value;
        }

        /// <summary>
        /// Reads the named column as Int32, and if the provider returns another numeric type,
        /// converts it with Convert.ToInt32, which rounds half to even, so 2.5 becomes 2.
        /// </summary>
        private int GetInt32Fld (DbDataReader dtReader, string sName)
        {
            int value = 0;
            int iField = dtReader.GetOrdinal(sName);
            try
            {
                value = dtReader.GetInt32(iField);
            }
            catch (System.InvalidCastException)
            {
                value = Convert.ToInt32(dtReader.GetValue(iField));
            }
            return value;
        }

        /* устанавливает значение границ листа в зависимости от таблицы полей*/
        private float SetMarginPage(DbConnection conn, ReportPage page, DataTable dt, List< KEYVAL > fields)
        {
            // Reads REPFIELD rows for IdReport in IdField order. A row with IdField 0 or above and
            // a name of two or more characters adds a column. A row with IdField -1 sets a margin
            // named LEFT, UP, RIGHT or DOWN in any case, but only when unframed. All other rows
            // are ignored. Lengths are scaled by kInch. Returns 0 when no width results, otherwise
            // the total width plus left and right margins.
            logWriteLine("SetMarginPage ");
			int iRow = 0;
			float rAll = 0;
			float[] margins = new float[]{ 20, 5, 5, 5 }; //начальные значения границ по умолчанию , .
			int iPrmFrame = (int)report1.GetParameterValue("prmFrame");
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM REPFIELD Where IdReport = " + IdReport.ToString() + " order by IdField";
            using (DbDataReader dtReader = cmd.ExecuteReader())
            {
                // kInch is reset on each call, so only the current bCInch value counts.
                kInch = 1.0f;
                if (bCInch)
                    kInch = 0.254f;
                string sName = "";
                int iVal = 0;
                try
                {
                    while (dtReader.Read())
                    {
                        int iN = GetInt32Fld(dtReader, "IdField");
                        int iNmCol = dtReader.GetOrdinal("NameField");
                        sName = dtReader.GetString(iNmCol);
                        iVal = GetInt32Fld(dtReader, "Length");
                        iRow++;
                        if (iN >= 0 && sName.Length > 1)
                        {
                            fields.Add(new KEYVAL(sName, iVal));
                            rAll += iVal * kInch;
                        }
                        else if (iN == -1 && iPrmFrame == 0)		//--- установка отступов
                        {
                            if (sName.ToUpper().CompareTo("LEFT") == 0) margins[0] = iVal * kInch;
                            else if (sName.ToUpper().CompareTo("UP") == 0) margins[1] = iVal * kInch;
                            else if (sName.ToUpper().CompareTo("RIGHT") == 0) margins[2] = iVal * kInch;
                            else if (sName.ToUpper().CompareTo("DOWN") == 0) margins[3] = iVal * kInch;
                        }
                    }
                }
                catch (Exception exp)
                {
					// A read error shows the failing row and its values, and the columns and
					// margins read before it are still used.
					logWriteLine("Error in SetMarginPage " + exp.Message);
					MessageBox.Show("Err:" + iRow.ToString() + " :name=" + sName + " val=" + iVal.ToString() + exp.ToString(), "Error");
                }
            }

            cmd.Dispose();

			// For these reports the column total is replaced with the printable width, cut to an
			// integer, so InitPage's leftover width is about 0 unframed or −4 framed.
			if (IdReport == 2 || IdReport == 21 || IdReport == 15 || IdReport == 5 || IdReport == 8 || IdReport == 1 || IdReport == 20 || IdReport == 11)
				rAll = (int)(page.PaperWidth - margins[0] -  margins[2]);
			//--- неопределенная ошибка ---
			if (rAll == 0) return 0;
			if (iPrmFrame > 0) rAll += smDefault * 2;
			page.LeftMargin = margins[0];       //20
			page.TopMargin = margins[1];        //5
			page.RightMargin = margins[2];      //5
			page.BottomMargin = margins[3];     //5
			// Example: framed, columns 30 and 50 with default margins of 20 and 5 give 80 + 4 + 20
			// + 5 = 109.
			return(rAll + margins[0]+ margins[2]);
		}

        /// <summary>
        /// Only OLE DB connections get an adapter; any other connection gets null.
        /// </summary>
        public IDataAdapter DataAdapterFactory(string sq, DbConnection c0)
        {
            OleDbConnection c = c0 as OleDbConnection;
            if (c != null)
            {
                return new OleDbDataAdapter(sq, c);
            }
            else
                return null;
        }

        /// <summary>
        /// Builds the data set the report binds to as "DST1" and sets IdReport, the progress
        /// caption, prmLocal and the MsgFunc texts from the two databases. Must run before
        /// InitPage, whose footer uses sHiperlink and whose header uses the PrjName table.
        /// </summary>
        private DataSet FillData(DbConnection c)
        {
            logWriteLine("FillData ");

			// Recreates the AllLog stored query on each fill, so it reflects the current prmR1,
			// prmR2, prmVolume and related parameters.
			if (mode%100 == 2) AllLog_CS(c);

            // An IdReport parameter with a non-empty expression wins; if the expression is empty,
            // the cached id is written back into the template.
            Parameter id_r = report1.GetParameter("IdReport");
            string sR = id_r.Expression;
            if (sR.Length > 0) IdReport = Int32.Parse(sR);
            else id_r.Expression = sR = IdReport.ToString();

            string CModeReport = ((int)report1.GetParameterValue("prmMode")).ToString();
            if (id_r.Description.Length > 1) sHeadProgressBar = id_r.Description;

			// Feature type 8 gives the language id used for every RptStrRes lookup below.
			int lId = (int)GetVFeaturePrm(c, "Select val From Feature Where Type = 8");
			report1.SetParameterValue("prmLocal", lId);

			dst = new DataSet();

            if (mode % 100 == 2)
            {
				// Fill names a new table "Table", so the first one must be renamed before the
				// second Fill, or both queries would land in the same table.
				IDataAdapter a = DataAdapterFactory("SELECT * FROM REPFIELD Where IdReport = " + sR + " order by IdField", c);
				a.Fill(dst);
				dst.Tables[0].TableName = "RepField";

				IDataAdapter a1 = DataAdapterFactory("SELECT PrjName, PrjCustomer, PrjAutor, PrjNum, OrgHost, OrgDevelop," +
				" (Select Text From Feature Where Type = 20) as PrjStadia," +
				" (Select NameField From RepField Where IdField = -2 And IdReport = " + sR + ") as LbReport," +
				" prjNum + ' - ' + (Select Text From Feature Where Type = 39)  as Label" +
				" FROM PrjMain ", c);
				a1.Fill(dst);
				dst.Tables[1].TableName = "PrjName";
			}


			// The string-resource database always gets its own OLE DB connection, whatever
			// provider the project database uses.
			using (OleDbConnection c1 = new OleDbConnection(sDataBase2))
			{
				c1.Open();
				string sq = "Select Id, StrRes From RptStrRes Where LangId = " + lId.ToString() +
					" Order by Id";
				using (OleDbDataAdapter a1 = new OleDbDataAdapter(sq, c1))
				{
					DataTable dLocal = new DataTable();
					a1.Fill(dLocal);
					dLocal.TableName = "Local";
					dst.Tables.Add(dLocal);
				}

				//--- Выбор слова водяного знака ---
				int iwtMark = 1099 + mode/100;
				// The resource id depends on the mode's hundreds part: mode 205 reads id 1101.
				sWaterWord = GetSFeaturePrm(c1, "Select StrRes as `Text` From RptStrRes Where LangId = " + lId.ToString() +
					" And Id = " + iwtMark.ToString());

				//--- Hyperlink ---
				sq = "Select StrRes as `Text` From RptStrRes Where LangId = " + lId.ToString() +
					" And Id = 6";
				// sHiperlink keeps the full string for InitPage's offset cuts, while
				// MsgFunc.sCreated is trimmed below to the part before the first comma.
				sHiperlink = GetSFeaturePrm(c1, sq);
				MsgFunc.sCreated = sHiperlink;

				//--- CopyRight
				sq = "Select StrRes as `Text` From RptStrRes Where LangId = " + lId.ToString() +
					" And Id = 5";
				MsgFunc.sFrom = GetSFeaturePrm(c1, sq) + " ";

				//--- Designed by 
				sq = "Select StrRes as `Text` From RptStrRes Where LangId = " + lId.ToString() +
					" And Id = 173";
				MsgFunc.sDisigned = GetSFeaturePrm(c1, sq) + " ";
				MsgFunc.sCreated = MsgFunc.sCreated.Split(new char[] { ',' })[0];
			}

			report1.RegisterData(dst, "DST1");
            return dst;
        }

		/// <summary>
		/// A missing parameter, or one with a null value, counts as 0.
		/// </summary>
		private int GetParamValueByName(string key)
		{
			object lResult = report1.GetParameterValue(key);
			if (lResult == null) return 0;
			return (int)lResult;
		}

		/// <summary>
		/// Builds the SQL behind the AllLog stored query: Log rows joined to WB, plus, unless
		/// prmIgnCol is set, LogColumn rows tagged 'Columns' with WBType 509. Both sides go through
		/// outer selects that list the same columns by name, so the UNION lines up even though the
		/// inner column orders differ. iFlg 0 uses Access IIF and iFlg 1 a standard CASE.
		/// </summary>
		private string GetAllLog(int iFlg) 
		{
			string sqlTableLogColumnNmbr = string.Join(", ", new string[] { "Id", "WBId", "LogId", "CutId", "Row", "Length", "LongLog", "HalfLog", "Volume", "Material", "Wood", "Name", "WBType", "Type", "SortId", "Flag", "Scheme", "Price", "NameLog", "0 as PPaz", "0 as KPaz", "0 as StripLen", "0 as StripSq", "0 as Nagel", "0 as Pintle", "1 as KD", "LogId*10000 + SortId as KeyId", "ButtEndL", "ButtendR", "0 as prBegin", "0 as prEnd", "Square", "0 as Canal", "Weight" });
			string sqlTableLogPaz = string.Join(", ", new string[] { "Id", "WB.WBId", "LogId", "CutId", "Row", "Length", "LongLog", "HalfLog", "Volume", "Material", "Wood", "Name", "WBType", "Type", "SortId", "Flag", "Scheme", "Price", "NameLog", "Paz as PPaz", "KKPaz as KPaz", "StripLen", "StripSq", "Nagel", "Pintle", "KD", "KeyId", "ButtEndL", "ButtendR", "prBegin", "prEnd", "Square", "Canal", "Weight" });

			string sRowRange = "";
			// A missing bound counts as 0 and passes the test; prmR1 2 and prmR2 5 give " And Row
			// Between 2 And 5".
			if (GetParamValueByName("prmR1")>= 0 || GetParamValueByName("prmR2") >= 0)
				sRowRange = " And Row Between " + Convert.ToString(GetParamValueByName("prmR1")) + " And " + Convert.ToString(GetParamValueByName("prmR2"));
			string sVolume = "Volume";
			if (GetParamValueByName("prmVolume") > 0)
			{
				sVolume = "Volume2 as Volume";
			}
			string sLongLog = "0 as LongLog";
			if (GetParamValueByName("prmLongTable") > 0)
			{
				sLongLog = "Long as LongLog";
			}
			string sHalfLog = "0 as HalfLog";
			if (GetParamValueByName("prmHalfTable") > 0)
			{
				sHalfLog = "HalfLog";
			}
            StringBuilder sql = new StringBuilder("Select  " + sqlTableLogPaz + " From( Select Id, WB.WBId, LogId, CutId, Row, Length, " + sLongLog + ", " + sHalfLog + ", " + sVolume + ", Material, Wood, Name, WBType, Type, SortId, Flag, Scheme, Price, NameLog, int(PPaz) as Paz, int(KPaz) as KKPaz, StripLen, StripSq, Nagel, Pintle, 1 as KD, LogId*10000 + SortId as KeyId, ButtEndL, ButtendR, prBegin, prEnd, Square, Canal, Weight From Log, WB Where WB.WBId = Log.WBId ");
			if (GetParamValueByName("prmIgnCol") == 0)
			{
				sql.Append("union all Select " + sqlTableLogColumnNmbr + " From ( Select Id, WBId, LogId, CutId, Row, " + sLongLog + ", 0 as HalfLog, Length, " + sVolume + " , Material, Wood, Type, 'Columns' as Name, 509 as WBType, ");
				if (iFlg == 0)
					sql.Append("IIF(LogColumn.WBId = -1, LogColumn.SortId, (Select SortId from WB where WB.WBId = LogColumn.WBId )) as SortId, IIF(LogColumn.WBId = -1, LogColumn.Flag, (Select WB.Flag from WB Where WB.WBId = LogColumn.WBId)) as Flag, ");
				else if (iFlg == 1)
					sql.Append("(case LogColumn.WBId when -1 then LogColumn.SortId else (Select SortId from WB where WB.WBId = LogColumn.WBId ) end) as SortId, (case LogColumn.WBId when -1 then LogColumn.Flag   else (Select WB.Flag from WB Where WB.WBId = LogColumn.WBId) end) as Flag, ");
				sql.Append("Scheme, Price, NameLog, ButtEnd as ButtEndL, ButtEnd2 as ButtendR, Square, Weight from LogColumn)");
			}
			// Flag is used as a boolean filter on the combined rows, and the optional row range is
			// appended after it.
			sql.Append(") Where Flag" + sRowRange);
			if (GetParamValueByName("prmTypeReport") == 1)
				sql.Append(" order by LogId");
			else
				sql.Append(" order by Name, Id");
			return sql.ToString();
		}

		/// <summary>
		/// Drops the stored query AllLog, ignoring the error when it is absent, then saves the
		/// GetAllLog SQL as a stored query named ALLLog; Access object names ignore case, so the
		/// drop and the create refer to the same object.
		/// </summary>
		public void AllLog_CS (DbConnection c)
        {
            try
            {
                using (DbCommand ce = c.CreateCommand())
                {
                    ce.CommandText = "Drop Table AllLog";
                    ce.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
            }
			DbCommand c2 = c.CreateCommand();
            if (c is OleDbConnection)
                c2.CommandText = "CREATE PROCEDURE ALLLog as " + GetAllLog(0);
            c2.ExecuteNonQuery();
            c2.Dispose();
        }


        /// <summary>
        /// Gives FastReport the current database string whenever a report's own data connection
        /// asks for a login; PrepareReport and Designer set that string before the report runs.
        /// </summary>
        private void environmentSettings1_DatabaseLogin(object sender, FastReport.DatabaseLoginEventArgs e)
        {
            e.ConnectionString = ConnectionString;
        }
    }
}
