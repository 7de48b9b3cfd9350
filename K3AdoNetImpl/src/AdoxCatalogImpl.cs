/*
 * Owns one catalog COM object, created in the constructor, and hands it to the other wrappers,
 * which read Catalog to attach tables, columns, users and procedures. Create builds a new database
 * from a connection string and opens its connection. Open instead closes any current connection
 * and gives the catalog a freshly opened one. Tables and users built by other wrappers are added
 * through AddTable and AddUser, while counts, names and deletions of tables, procedures, views,
 * users and groups all go through one type selector. Every member except the constructor catches
 * exceptions, passes them to logError and returns false, 0 or null, so callers must check results.
 */
using System;

using ADODB;
using ADOX;

namespace K3AdoNetImpl
{
    
    public class AdoxCatalogImpl : AdoBaseImpl
    {

        /// <summary>
        /// Assigned only in the constructor; AdoxTableImpl, AdoxColumnImpl, AdoxUserImpl and
        /// AdoxProcedureImpl reach it through their stored catalog reference each time they need
        /// it.
        /// </summary>
        public Catalog Catalog { get; private set; }


        public AdoxCatalogImpl()
        {
            // Creates the COM class registered under this CLSID and casts it to Catalog; the
            // constructor has no try block, so a class that cannot be created or cast throws
            // straight to the caller.
            Type v_type = Type.GetTypeFromCLSID(new Guid("00000602-0000-0010-8000-00AA006D2EA4"));
            Catalog = (Catalog)Activator.CreateInstance(v_type);
        }


        /// <summary>
        /// Creates the database described by connString, which also opens the connection the
        /// catalog attaches to itself, so that connection is opened here only while it is closed
        /// (State 0); if only the second step fails, false is returned but whatever the first step
        /// created remains.
        /// </summary>
        public bool Create(string connString)
        {
            try
            {
                Catalog.Create(connString);
                if (Catalog.ActiveConnection.State == 0)
                {
                    Catalog.ActiveConnection.Open();
                }
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Swaps the catalog's connection: the current one is closed, a new connection object is
        /// opened with connString and assigned to the catalog, so later table, user and procedure
        /// lookups run against that database.
        /// </summary>
        public bool Open(string connString)
        {
            try
            {
                // The result is ignored, so a failed close is only logged and the new connection
                // is still opened.
                closeConnection();
                Type v_type = Type.GetTypeFromCLSID(new Guid("00000514-0000-0010-8000-00AA006D2EA4"));     // ADODB.Connection
                Connection v_cConn = (Connection)Activator.CreateInstance(v_type);
                // If opening throws, the assignment below is skipped and the catalog keeps its
                // previous connection object.
                v_cConn.Open(connString, "", "", -1);

                Catalog.ActiveConnection = v_cConn;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Closes the catalog's current connection when one is attached; returns false only when
        /// Close throws.
        /// </summary>
        private bool closeConnection()
        {
            try
            {
                if (Catalog.ActiveConnection != null)
                {
                    Catalog.ActiveConnection.Close();
                }
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool AddTable(AdoxTableImpl adoxTbl)
        {
            try
            {
                // Appends the ADOX table held by the wrapper, so that wrapper's Create or Open
                // must already have set its Table; a rejected table is logged and gives false.
                Catalog.Tables.Append(adoxTbl.Table);
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool AddUser(AdoxUserImpl adoxUser, string pwd)
        {
            try
            {
                // A null password is turned into an empty string before the COM call.
                Catalog.Users.Append(adoxUser.User, pwd ?? "");
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Returns the size of the collection picked by objectType; 0 covers an empty collection, a
        /// type outside the five cases and a failure alike. With three tables,
        /// GetObjectCount(eTable) gives 3 and the by-index methods accept positions 0 to 2.
        /// </summary>
        public int GetObjectCount(AdoxObjectType objectType)
        {
            try
            {
                switch (objectType)
                {
                    case AdoxObjectType.eTable:
                        {
                            return Catalog.Tables.Count;
                        }
                    case AdoxObjectType.eProcedure:
                        {
                            return Catalog.Procedures.Count;
                        }
                    case AdoxObjectType.eView:
                        {
                            return Catalog.Views.Count;
                        }
                    case AdoxObjectType.eUser:
                        {
                            return Catalog.Users.Count;
                        }
                    case AdoxObjectType.eGroup:
                        {
                            return Catalog.Groups.Count;
                        }
                }
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        /// <summary>
        /// Returns the Name of the object at index in the chosen collection; an out-of-range index
        /// throws inside the COM call and is logged, while an unlisted type simply falls through to
        /// null.
        /// </summary>
        public object GetObjectNameByIndex(int index, AdoxObjectType objectType)
        {
            try
            {
                switch (objectType)
                {
                    case AdoxObjectType.eTable:
                        {
                            return Catalog.Tables[index].Name;
                        }
                    case AdoxObjectType.eProcedure:
                        {
                            return Catalog.Procedures[index].Name;
                        }
                    case AdoxObjectType.eView:
                        {
                            return Catalog.Views[index].Name;
                        }
                    case AdoxObjectType.eUser:
                        {
                            return Catalog.Users[index].Name;
                        }
                    case AdoxObjectType.eGroup:
                        {
                            return Catalog.Groups[index].Name;
                        }
                }
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// Looks up the object at index, then removes it, so the collection shrinks: deleting
        /// position 0 twice from three tables removes the first two. An unlisted type leaves the
        /// switch and returns false without logging.
        /// </summary>
        public bool DeleteObjectByIndex(int index, AdoxObjectType objectType)
        {
            try
            {
                switch (objectType)
                {
                    case AdoxObjectType.eTable:
                        {
                            Catalog.Tables.Delete(Catalog.Tables[index]);
                            return true;
                        }
                    case AdoxObjectType.eProcedure:
                        {
                            Catalog.Procedures.Delete(Catalog.Procedures[index]);
                            return true;
                        }
                    case AdoxObjectType.eView:
                        {
                            Catalog.Views.Delete(Catalog.Views[index]);
                            return true;
                        }
                    case AdoxObjectType.eUser:
                        {
                            Catalog.Users.Delete(Catalog.Users[index]);
                            return true;
                        }
                    case AdoxObjectType.eGroup:
                        {
                            Catalog.Groups.Delete(Catalog.Groups[index]);
                            return true;
                        }
                }
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Looks the object up by name before deleting it; an unknown name makes the indexer throw,
        /// which is logged, while an unlisted type returns false at the default case without
        /// logging.
        /// </summary>
        public bool DeleteObjectByName(string name, AdoxObjectType objectType)
        {
            try
            {
                switch (objectType)
                {
                    case AdoxObjectType.eTable:
                        {
                            Table comX = Catalog.Tables[name];
                            Catalog.Tables.Delete(comX);
                            break;
                        }
                    case AdoxObjectType.eProcedure:
                        {
                            Procedure comX = Catalog.Procedures[name];
                            Catalog.Procedures.Delete(comX);
                            break;
                        }
                    case AdoxObjectType.eView:
                        {
                            View comX = Catalog.Views[name];
                            Catalog.Views.Delete(comX);
                            break;
                        }
                    case AdoxObjectType.eUser:
                        {
                            User comX = Catalog.Users[name];
                            Catalog.Users.Delete(comX);
                            break;
                        }
                    case AdoxObjectType.eGroup:
                        {
                            Group comX = Catalog.Groups[name];
                            Catalog.Groups.Delete(comX);
                            break;
                        }
                    default:
                        {
                            return false;
                        }
                }
                // Reached only after one of the five deletions ran without throwing.
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


    }

}
