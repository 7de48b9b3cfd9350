/*
 * Holds an OLE DB connection string for one local database file and runs single SQL commands
 * against it. Init must be called first, because it creates the builder and picks the provider.
 * LocCreateBase or LocOpenBase then sets the data source. Each query call opens its own
 * connection, runs one command and disposes the connection, and any failure comes back as -1
 * instead of an exception.
 */
using System;
using System.Data.OleDb;

namespace K3IOleDb
{
    public class IOleDb
    {
        protected OleDbConnectionStringBuilder m_ConnBuilder;

        public IOleDb()
        {
        }

        /// <summary>
        /// When bX64 is true the ACE 12.0 provider is used, otherwise Jet 4.0. Calling Init again
        /// creates a fresh builder and drops any data source set earlier.
        /// </summary>
        public bool Init(bool bX64)
        {
            m_ConnBuilder = new OleDbConnectionStringBuilder();
            if (bX64)
                m_ConnBuilder.Add("Provider", "Microsoft.ACE.OLEDB.12.0"); 
            else
                m_ConnBuilder.Add("Provider", "Microsoft.Jet.OLEDB.4.0");
            return true;
        }

        //Для запросов Update и Insert
        public int ExecuteNonQuery(string source)
        {
            int retValue = -1;
            using (OleDbConnection connection = new OleDbConnection(m_ConnBuilder.ConnectionString))
            {
                OleDbCommand cmd = new OleDbCommand(source);
                cmd.Connection = connection;

                try
                {
                    connection.Open();
                    // The value returned is the affected-row count from the provider, and -1 also
                    // stands for a failed open or command.
                    retValue = cmd.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception ex)
                {
                    retValue = -1;
                }
            }
            return retValue;
        }

        public int ExecuteScalar(string source)
        {
            int retValue = -1;
            using (OleDbConnection connection = new OleDbConnection(m_ConnBuilder.ConnectionString))
            {
                OleDbCommand cmd = new OleDbCommand(source); 
                cmd.Connection = connection;                
                try
                {
                    connection.Open();
                    // The cast only succeeds when the first column of the first row is a boxed
                    // Int32, as count(*) is. Any other type, or a null from an empty result,
                    // throws and ends in -1.
                    retValue = (Int32)cmd.ExecuteScalar();
                    connection.Close();
                }
                catch (Exception ex)
                {
                    retValue = -1;
                }
            }
            return retValue;
        }

        public bool LocCreateBase(string source)
        {
            m_ConnBuilder.Add("Data Source", source);
            string AssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string AssemblyDir = System.IO.Path.GetDirectoryName(AssemblyPath);
            AssemblyDir += "\\";
            //Проверка наличия шаблонной базы
            string TemplatePath = AssemblyDir + "TemplateBase.mdb";
            // The template is looked up beside the executing assembly. Any existing file at source
            // is deleted and replaced by the copy. When the template is missing, a message box is
            // shown and false is returned, with the data source already set.
            if (System.IO.File.Exists(TemplatePath))
            {
                //Проверяем наличие файла, и если он уже есть, то удаляем
                if (System.IO.File.Exists(source))
                {
                    System.IO.File.Delete(source);
                }
                System.IO.File.Copy(TemplatePath, source);
                m_ConnBuilder.Add("Data Source", source);
                return true;
            }
            else
            {
                string msg = "Библиотека '" + TemplatePath + "' не найдена!";
                System.Windows.Forms.MessageBox.Show(msg);

            }
            return false;
        }

        public void LocOpenBase(string source)
        {
            m_ConnBuilder.Add("Data Source", source);
        }

    }
}
