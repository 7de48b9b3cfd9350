/*
 * Wraps one view in an ADOX catalog. The catalog is attached first; then a view is either created
 * from command text or looked up by name, and the other members read or change that view's name,
 * command and dates. Failures inside the try blocks are caught, passed to logError and reported as
 * false or null instead of being thrown.
 */
using System;
using System.Linq;
using ADOX;

namespace K3AdoNetImpl
{
    public class AdoxViewImpl : AdoBaseImpl
    {
        public View View { get; private set; }
        /// <summary>
        /// Set by SetCatalog. Create and Open read its Catalog, so SetCatalog has to run before
        /// either of them.
        /// </summary>
        private AdoxCatalogImpl m_ctg;

        public AdoxViewImpl()
        {
        }

        public void SetCatalog(AdoxCatalogImpl ctg)
        {
            m_ctg = ctg;
        }

        public bool Create(string name, string cmdText)
        {
            try
            {
                // The view's definition travels in an ADODB command holding the query text. The
                // view is then read back by name so that View refers to the catalog's own entry.
                ADODB.Command cmdObj = new ADODB.Command { CommandText = cmdText };
                m_ctg.Catalog.Views.Append(name, cmdObj);
                View = m_ctg.Catalog.Views[name];
                return View != null;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        public bool Open(string name)
        {
            try
            {
                View = m_ctg.Catalog.Views[name];
                return View != null;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        public string GetName()
        {
            try
            {
                return View.Name;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public string GetCommandName()
        {
            try
            {
                // The view's Command is a command object; its CommandText, read through dynamic,
                // holds the text. A failed read is logged and null is returned.
                return View.Command.CommandText;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public bool SetCommandName(string cmdText)
        {
            try
            {
                View.Command = cmdText;
                return true;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        public object GetObjectProperty(AdoxObjectProperty typ)
        {
            switch(typ)
            {
                case AdoxObjectProperty.eCreate:
                    return View == null ? null : View.DateCreated;
                case AdoxObjectProperty.eModified:
                    return View == null ? null : View.DateModified;
            }
            return null;
        }
    }
}
