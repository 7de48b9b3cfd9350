/*
 * Stand-in for the report engine's settings: the environment component, whose settings are the
 * static ones of Config, the preview buttons, and the progress and login events that Report.Prepare
 * raises.
 */
using System;
using System.ComponentModel;
using FastReport.Design;
using FastReport.Utils;

namespace FastReport
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progress, int total)
        {
            Progress = progress;
            Total = total;
        }

        public int Progress { get; private set; }
        public int Total { get; private set; }
    }

    public delegate void DatabaseLoginEventHandler(object sender, DatabaseLoginEventArgs e);

    public class DatabaseLoginEventArgs : EventArgs
    {
        /// <summary>
        /// Only the connection string is carried here; the engine's login arguments also hold a
        /// user name and a password.
        /// </summary>
        public string ConnectionString { get; set; }
    }

    [Flags]
    public enum PreviewButtons
    {
        None = 0, Print = 1, Open = 2, Save = 4, Email = 8, Find = 16, Zoom = 32, Outline = 64,
        PageSetup = 128, Edit = 256, Watermark = 512, Navigator = 1024, Close = 2048, All = 4095
    }

    public class PreviewSettings
    {
        public PreviewSettings()
        {
            Buttons = PreviewButtons.All;
        }

        public bool ShowInTaskbar { get; set; }
        public PreviewButtons Buttons { get; set; }
    }

    public class ReportSettings
    {
        /// <summary>
        /// Stored but read by nothing here; the engine uses it to show preparation time and memory
        /// in the preview.
        /// </summary>
        public bool ShowPerformance { get; set; }

        public event EventHandler StartProgress;
        public event ProgressEventHandler Progress;
        public event EventHandler FinishProgress;
        public event DatabaseLoginEventHandler DatabaseLogin;

        internal void OnStartProgress(object sender)
        {
            if (StartProgress != null) StartProgress(sender, EventArgs.Empty);
        }

        internal void OnProgress(object sender, int progress, int total)
        {
            if (Progress != null) Progress(sender, new ProgressEventArgs(progress, total));
        }

        internal void OnDatabaseLogin(object sender, DatabaseLoginEventArgs e)
        {
            if (DatabaseLogin != null) DatabaseLogin(sender, e);
        }

        internal void OnFinishProgress(object sender)
        {
            if (FinishProgress != null) FinishProgress(sender, EventArgs.Empty);
        }
    }

    /// <summary>Sets the process-wide settings of Config; the last component set wins.</summary>
    public class EnvironmentSettings : Component
    {
        public DesignerSettings DesignerSettings
        {
            get { return Config.DesignerSettings; }
            set { Config.DesignerSettings = value; }
        }

        public PreviewSettings PreviewSettings
        {
            get { return Config.PreviewSettings; }
            set { Config.PreviewSettings = value; }
        }

        public ReportSettings ReportSettings
        {
            get { return Config.ReportSettings; }
            set { Config.ReportSettings = value; }
        }

        /// <summary>Asked for a connection string when a template's own connection opens; kept on
        /// the ReportSettings of Config, as the progress events are.</summary>
        public event DatabaseLoginEventHandler DatabaseLogin
        {
            add { ReportSettings.DatabaseLogin += value; }
            remove { ReportSettings.DatabaseLogin -= value; }
        }
    }
}

namespace FastReport.Design
{
    public class DesignerSettings
    {
        public bool ShowInTaskbar { get; set; }
    }
}
