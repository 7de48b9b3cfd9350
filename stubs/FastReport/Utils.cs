/*
 * Stand-in for the report engine's utilities: the static settings, the registry of functions that
 * report texts may call, the report units and the localized strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using FastReport.Design;

namespace FastReport.Utils
{
    public static class Config
    {
        static Config()
        {
            DesignerSettings = new DesignerSettings();
            PreviewSettings = new PreviewSettings();
            ReportSettings = new ReportSettings();
        }

        public static DesignerSettings DesignerSettings { get; set; }
        public static PreviewSettings PreviewSettings { get; set; }
        public static ReportSettings ReportSettings { get; set; }

        /// <summary>No form state is saved here, so the form keeps the size it has.</summary>
        public static void RestoreFormState(Form form)
        {
        }
    }

    public class FunctionInfo
    {
        private readonly List<FunctionInfo> m_items = new List<FunctionInfo>();

        public string Name { get; set; }
        public string Text { get; set; }
        public MethodInfo Function { get; set; }
        public List<FunctionInfo> Items { get { return m_items; } }

        internal IEnumerable<FunctionInfo> AllFunctions()
        {
            return m_items.SelectMany(i => i.Function != null ? new[] { i } : i.AllFunctions());
        }
    }

    /// <summary>Functions holds one root whose items are the function categories.</summary>
    public static class RegisteredObjects
    {
        private static readonly FunctionInfo s_functions = new FunctionInfo { Name = "Functions" };

        static RegisteredObjects()
        {
            s_functions.Items.Add(new FunctionInfo { Name = "Functions" });
        }

        public static FunctionInfo Functions { get { return s_functions; } }

        public static void AddFunctionCategory(string category, string text)
        {
            s_functions.Items[0].Items.Add(new FunctionInfo { Name = category, Text = text });
        }

        public static void AddFunction(MethodInfo function, string category)
        {
            FunctionInfo parent = s_functions.Items[0].Items.Find(i => i.Name == category) ?? s_functions.Items[0];
            parent.Items.Add(new FunctionInfo { Name = function.Name, Function = function });
        }
    }

    /// <summary>Report units are screen pixels at 96 dpi.</summary>
    public static class Units
    {
        public const float Millimeters = 3.78f;
        public const float Centimeters = 37.8f;
    }

    /// <summary>Strings by comma-joined path, such as "Messages,UserBreak"; a locale file is XML
    /// whose elements carry the string in their Text attribute.</summary>
    public static class Res
    {
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>
        {
            { "Messages,UserBreak", "{0}: stopped by the user" }
        };

        public static string Get(string id)
        {
            string text;
            return s_strings.TryGetValue(id, out text) ? text : id;
        }

        public static void LoadLocale(string fileName)
        {
            foreach (XElement e in XDocument.Load(fileName).Root.Descendants().Where(d => d.Attribute("Text") != null))
                s_strings[string.Join(",", e.AncestorsAndSelf().Reverse().Skip(1).Select(a => a.Name.LocalName))] = e.Attribute("Text").Value;
        }
    }
}
