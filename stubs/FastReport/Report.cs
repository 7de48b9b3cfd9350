/*
 * Stand-in for the report engine's Report: it loads an .frx template (XML whose elements are
 * named after the object types below and whose attributes are their properties), keeps the
 * parameters, the template's own data connections and registered data, and prepares one page per template page that holds the place
 * and text of each visible text object, filling in the bracketed expressions. Prepared pages are saved and loaded as XML. Nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using FastReport.Data;
using FastReport.Preview;
using FastReport.Utils;

namespace FastReport
{
    public class Report : Base, IDisposable
    {
        private Dictionary m_dictionary = new Dictionary();
        private readonly List<XElement> m_prepared = new List<XElement>();
        private DataSet m_data;
        private DataSet m_own = new DataSet();
        private List<XElement> m_connections = new List<XElement>();
        private int m_page, m_totalPages, m_pagesBefore;

        public bool UseFileCache { get; set; }
        public Dictionary Dictionary { get { return m_dictionary; } }
        public PreviewControl Preview { get; set; }
        public List<ReportPage> Pages { get { return Items.OfType<ReportPage>().ToList(); } }

        public void Load(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            Items.Clear();
            m_dictionary = new Dictionary();
            m_connections = new List<XElement>();
            foreach (XElement e in root.Elements())
            {
                if (e.Name.LocalName == "Dictionary")
                {
                    foreach (XElement p in e.Elements("Parameter")) m_dictionary.Parameters.Add(ReadParameter(p));
                    m_connections.AddRange(e.Elements().Where(c => c.Name.LocalName.EndsWith("DataConnection")));
                }
                else
                    ReadObject(e, this);
            }
        }

        private static Parameter ReadParameter(XElement e)
        {
            var parameter = new Parameter();
            foreach (XAttribute a in e.Attributes()) SetProperty(parameter, a.Name.LocalName, a.Value);
            foreach (XElement child in e.Elements("Parameter")) parameter.Parameters.Add(ReadParameter(child));
            return parameter;
        }

        private static void ReadObject(XElement e, Base parent)
        {
            Assembly engine = typeof(Report).Assembly;
            Type type = engine.GetType("FastReport." + e.Name.LocalName) ?? engine.GetType("FastReport.Table." + e.Name.LocalName);
            if (type == null || !typeof(Base).IsAssignableFrom(type) || type == typeof(Report)) return;
            var obj = (Base)Activator.CreateInstance(type);
            foreach (XAttribute a in e.Attributes()) SetProperty(obj, a.Name.LocalName, a.Value);
            parent.Items.Add(obj);
            foreach (XElement child in e.Elements()) ReadObject(child, obj);
        }

        /// <summary>Sets a property by a path such as "Border.Lines"; unknown names and types are
        /// skipped.</summary>
        private static void SetProperty(object target, string path, string value)
        {
            string[] names = path.Split('.');
            for (int i = 0; i < names.Length && target != null; i++)
            {
                PropertyInfo property = target.GetType().GetProperty(names[i]);
                if (property == null) return;
                if (i < names.Length - 1)
                {
                    target = property.GetValue(target, null);
                    continue;
                }
                Type type = property.PropertyType;
                if (!property.CanWrite || !(type.IsEnum || type.IsPrimitive || type == typeof(string))) return;
                // Only enum, primitive and string properties are set, so template attributes such
                // as fonts, fills and colors are dropped, though the engine's loader reads them.
                property.SetValue(target, type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
            }
        }

        public Parameter GetParameter(string complexName)
        {
            return Parameter.Find(m_dictionary.Parameters, complexName);
        }

        /// <summary>A missing top-level parameter is created; a missing nested one is not.</summary>
        public void SetParameterValue(string complexName, object value)
        {
            Parameter parameter = GetParameter(complexName);
            if (parameter == null && complexName.IndexOf('.') < 0)
                m_dictionary.Parameters.Add(parameter = new Parameter { Name = complexName });
            if (parameter != null) parameter.Value = value;
        }

        /// <summary>TotalPages is the page count of the last Prepare.</summary>
        public object GetParameterValue(string complexName)
        {
            if (complexName == "TotalPages") return m_totalPages;
            Parameter parameter = GetParameter(complexName);
            return parameter == null ? null : parameter.Value;
        }

        public Base FindObject(string name)
        {
            return AllObjects().FirstOrDefault(o => o.Name == name);
        }

        public void RegisterData(DataSet data, string name)
        {
            // The name is ignored, and each call replaces the data set kept before, while the
            // engine keeps every data set registered with it.
            m_data = data;
        }

        /// <summary>Prepares one page per template page, after those already prepared when append
        /// is true. Progress counts the pages first with a total of 0, then with the total.</summary>
        public bool Prepare(bool append)
        {
            if (!append) m_prepared.Clear();
            List<ReportPage> pages = Pages;
            m_pagesBefore = m_prepared.Count;
            m_totalPages = pages.Count;
            ReportSettings settings = Config.ReportSettings;
            FillConnections(settings);
            settings.OnStartProgress(this);
            for (int i = 0; i < pages.Count; i++) settings.OnProgress(this, i + 1, 0);
            for (m_page = 1; m_page <= pages.Count; m_page++)
            {
                ReportPage page = pages[m_page - 1];
                var prepared = new XElement("Page", new XAttribute("Name", page.Name ?? ""),
                    new XAttribute("Width", page.PaperWidth), new XAttribute("Height", page.PaperHeight));
                PrepareObjects(page, prepared, null);
                m_prepared.Add(prepared);
                settings.OnProgress(this, m_pagesBefore + m_page, pages.Count);
            }
            settings.OnFinishProgress(this);
            return true;
        }

        /// <summary>Fills the tables of the template's own data connections through the OLE DB
        /// client, with the connection string that the DatabaseLogin handlers give.</summary>
        private void FillConnections(ReportSettings settings)
        {
            m_own = new DataSet();
            foreach (XElement connection in m_connections)
            {
                var login = new DatabaseLoginEventArgs { ConnectionString = (string)connection.Attribute("ConnectionString") };
                settings.OnDatabaseLogin(this, login);
                // Every connection is opened through the OLE DB client, whatever its element name
                // says, whereas the engine uses the client of its connection type.
                using (var c = new OleDbConnection(login.ConnectionString))
                    foreach (XElement source in connection.Elements("TableDataSource"))
                    {
                        var table = new DataTable((string)source.Attribute("Name"));
                        string sql = (string)source.Attribute("SelectCommand") ?? "select * from " + (string)source.Attribute("TableName");
                        new OleDbDataAdapter(sql, c).Fill(table);
                        m_own.Tables.Add(table);
                    }
            }
        }

        /// <summary>A registered table, else one of the template's own connections.</summary>
        private DataTable Table(string name)
        {
            return m_data != null && m_data.Tables.Contains(name) ? m_data.Tables[name] : m_own.Tables[name];
        }

        private void PrepareObjects(Base parent, XElement prepared, DataRow row)
        {
            foreach (Base obj in parent.Items)
            {
                var component = obj as ComponentBase;
                if (component != null && !component.Visible) continue;
                var band = obj as DataBand;
                DataTable table = band == null || band.DataSource == null ? null : Table(band.DataSource);
                if (table != null)
                {
                    foreach (DataRow r in table.Rows) PrepareObjects(obj, prepared, r);
                    continue;
                }
                var text = obj as TextObject;
                if (text != null)
                    prepared.Add(new XElement("Text", new XAttribute("Name", text.Name ?? ""), new XAttribute("Left", text.Left),
                        new XAttribute("Width", text.Width), Calc(text.Text, row)));
                PrepareObjects(obj, prepared, row);
            }
        }

        /// <summary>Replaces the innermost bracketed expression by its value until none is left.</summary>
        private string Calc(string text, DataRow row)
        {
            Match m;
            while ((m = Regex.Match(text, @"\[([^\[\]]*)\]")).Success)
                text = text.Substring(0, m.Index) + Value(m.Groups[1].Value.Trim(), row) + text.Substring(m.Index + m.Length);
            return text;
        }

        private string Value(string expression, DataRow row)
        {
            switch (expression)
            {
                case "Page": return m_page.ToString();
                case "TotalPages": return m_totalPages.ToString();
                case "Page#": return (m_pagesBefore + m_page).ToString();
                case "TotalPages#": return (m_pagesBefore + m_totalPages).ToString();
            }
            Parameter parameter = GetParameter(expression);
            if (parameter != null) return Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
            int dot = expression.LastIndexOf('.');
            DataTable table = dot > 0 ? Table(expression.Substring(0, dot)) : null;
            string column = dot > 0 ? expression.Substring(dot + 1) : null;
            if (table != null && table.Columns.Contains(column))
            {
                DataRow source = row != null && row.Table == table ? row : table.Rows.Count > 0 ? table.Rows[0] : null;
                return source == null ? "" : Convert.ToString(source[column], CultureInfo.InvariantCulture);
            }
            Match call = Regex.Match(expression, @"^(\w+)\((.*)\)$");
            try
            {
                // Expressions that are not page variables, parameters, table columns or function
                // calls go to DataTable.Compute, whose syntax differs from the C# expressions the
                // engine compiles; a failure here leaves the expression text in place without its
                // brackets.
                if (!call.Success) return Convert.ToString(new DataTable().Compute(expression, ""), CultureInfo.InvariantCulture);
                return Invoke(call.Groups[1].Value, call.Groups[2].Value) ?? expression;
            }
            catch (TargetInvocationException x)
            {
                // A called function's own exception leaves Prepare, as in the engine.
                ExceptionDispatchInfo.Capture(x.InnerException).Throw();
                throw;
            }
            catch (Exception)
            {
                return expression;
            }
        }

        /// <summary>Calls a registered function with literal arguments; null if none fits.</summary>
        private static string Invoke(string name, string arguments)
        {
            // Arguments are split at every comma and converted as literal text, so a quoted comma
            // splits an argument and an expression argument is not evaluated, unlike in the
            // engine.
            string[] args = arguments.Length == 0 ? new string[0] : arguments.Split(',');
            foreach (FunctionInfo function in RegisteredObjects.Functions.AllFunctions().Where(f => f.Name == name))
            {
                ParameterInfo[] types = function.Function.GetParameters();
                if (types.Length != args.Length) continue;
                object[] values = args.Select((a, i) => Convert.ChangeType(a.Trim().Trim('"'), types[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                return Convert.ToString(function.Function.Invoke(null, values), CultureInfo.InvariantCulture);
            }
            return null;
        }

        public void SavePrepared(string fileName)
        {
            new XElement("PreparedPages", m_prepared).Save(fileName);
        }

        public void LoadPrepared(string fileName)
        {
            List<XElement> pages = XDocument.Load(fileName).Root.Elements("Page").ToList();
            m_prepared.Clear();
            m_prepared.AddRange(pages);
        }

        /// <summary>Shows the prepared pages in the assigned Preview.</summary>
        public void ShowPrepared(bool modal)
        {
            // The modal flag is ignored and Preview must be assigned; the engine opens its own
            // preview window when Preview is null.
            Preview.ShowPages(m_prepared);
        }

        /// <summary>A plain window that lists the template's objects and parameters.</summary>
        public void Design(bool modal)
        {
            var form = new Form { Text = "Report designer", Width = 600, Height = 400 };
            var list = new ListBox { Dock = DockStyle.Fill };
            foreach (Base obj in AllObjects()) list.Items.Add(obj.GetType().Name + " " + obj.Name);
            foreach (Parameter p in m_dictionary.Parameters) list.Items.Add("Parameter " + p.Name + " = " + p.Value);
            form.Controls.Add(list);
            if (!modal)
            {
                form.Show();
                return;
            }
            form.ShowDialog();
            form.Dispose();
        }

        public void Dispose()
        {
            Items.Clear();
            m_prepared.Clear();
        }
    }
}
