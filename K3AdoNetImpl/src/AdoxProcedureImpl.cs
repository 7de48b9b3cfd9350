/*
 * Creates and opens stored queries in the catalog given by SetCatalog, which must come first
 * because Create and Open both read its Catalog. Create wraps the query text in a command object,
 * appends it to the catalog's Procedures collection under the given name and reads the entry back,
 * so Proc refers to the stored procedure. Name, command text and creation or modification dates
 * are then read from Proc; failures are logged and give false or null.
 */
using System;
using System.Linq;

using ADODB;
using ADOX;

namespace K3AdoNetImpl
{
    public class AdoxProcedureImpl : AdoBaseImpl
    {

        /// <summary>
        /// Required by Create and Open; while null both throw internally, log and return false.
        /// </summary>
        private AdoxCatalogImpl m_ctg = null;

        public Procedure Proc { get; private set; }




        public AdoxProcedureImpl()
        {
        }


        public void SetCatalog(AdoxCatalogImpl ctg)
        {
            m_ctg = ctg;
        }

        public bool Create(String name, String cmdText)
        {
            try
            {
                // Instantiates the COM class for this CLSID as a command that carries only the
                // query text.
                Type v_type = Type.GetTypeFromCLSID(new Guid("00000507-0000-0010-8000-00AA006D2EA4"));
                Command v_cmd = (Command)Activator.CreateInstance(v_type);
                v_cmd.CommandText = cmdText;

                m_ctg.Catalog.Procedures.Append(name, v_cmd);

                // Reading back by name gives the catalog's own Procedure object rather than the
                // command built above.
                Proc = m_ctg.Catalog.Procedures[name];
                return (Proc != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool Open(string name)
        {
            try
            {
                Proc = m_ctg.Catalog.Procedures[name];
                return (Proc != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public string GetName()
        {
            try
            {
                return Proc.Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// Returns the text of the procedure's Command object; null when Proc is unset or the read
        /// fails.
        /// </summary>
        public string GetCommandName()
        {
            try
            {
                return Proc.Command.CommandText;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        public bool SetCommandName(String cmdName)
        {
            try
            {
                Proc.Command = cmdName;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Returns DateCreated or DateModified boxed as object; null when Proc is unset or the
        /// property type is unlisted. There is no try block, so an exception from the COM read
        /// reaches the caller.
        /// </summary>
        public Object GetObjectProperty(AdoxObjectProperty typ)
        {
            switch (typ)
            {
                case AdoxObjectProperty.eCreate:
                    {
                        if (Proc == null)
                        {
                            return null;
                        }
                        return Proc.DateCreated;
                    }
                case AdoxObjectProperty.eModified:
                    {
                        if (Proc == null)
                        {
                            return null;
                        }
                        return Proc.DateModified;
                    }
            }
            return null;
        }


    }

}
