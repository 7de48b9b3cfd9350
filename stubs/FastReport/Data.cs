/*
 * Stand-in for the report engine's data dictionary: the parameters that a template declares,
 * nested under one another, with the value that the report was given.
 */
using System.Collections.Generic;

namespace FastReport.Data
{
    public class Dictionary
    {
        private readonly List<Parameter> m_parameters = new List<Parameter>();

        public List<Parameter> Parameters { get { return m_parameters; } }
    }

    public class Parameter
    {
        private readonly List<Parameter> m_parameters = new List<Parameter>();

        public Parameter()
        {
            Expression = "";
            Description = "";
        }

        public string Name { get; set; }
        public string Expression { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
        public List<Parameter> Parameters { get { return m_parameters; } }

        public string[] GetExpressions()
        {
            return new string[] { Expression };
        }

        /// <summary>The parameter at a dotted path such as "vFeature.sName.Def", or null.</summary>
        internal static Parameter Find(List<Parameter> parameters, string path)
        {
            Parameter found = null;
            foreach (string name in path.Split('.'))
            {
                found = parameters.Find(p => p.Name == name);
                if (found == null) return null;
                parameters = found.Parameters;
            }
            return found;
        }
    }
}
