/*
 * Wraps one ADOX index object that is either built new by Create or taken from a table's Indexes
 * collection by Open, which needs SetTable first. Columns are added to it by name, type and size
 * through AddField, primary-key and unique flags are set on it, and AdoxTableImpl.AddIndex appends
 * it to a table. Provider properties can be read and written by position or by name. Every member
 * works on the Index property and, when it is null or a COM call fails, logs the exception and
 * returns false, 0 or null.
 */
using System;

using ADOX;

namespace K3AdoNetImpl
{
    
    public class AdoxIndexImpl : AdoBaseImpl
    {
        /// <summary>
        /// Source table for the Open overloads; Create does not use it.
        /// </summary>
        private AdoxTableImpl m_tbl;

        /// <summary>
        /// Null until Create or Open succeeds; a failed Open keeps the earlier value.
        /// </summary>
        public Index Index { get; private set; }


        public AdoxIndexImpl()
        {
        }


        public void SetTable(AdoxTableImpl table)
        {
            m_tbl = table;
        }


        public bool Create(String name)
        {
            try
            {
                // Creates the COM object for this CLSID, cast to Index; unlike
                // AdoxColumnImpl.Create, no parent catalog is set.
                Type v_type = Type.GetTypeFromCLSID(new Guid("0000061E-0000-0010-8000-00AA006D2EA4"));
                Index v_index = (Index)Activator.CreateInstance(v_type);
                v_index.Name = name;
                Index = v_index;

                return (Index != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool Open(String name)
        {
            try
            {
                Index = m_tbl.Table.Indexes[name];
                return (Index != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool Open(int index)
        {
            try
            {
                Index = m_tbl.Table.Indexes[index];
                return (Index != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Builds a fresh column object with the given name, type and defined size and appends it
        /// to the index's own column list; Index must already be set, or the call throws and
        /// returns false.
        /// </summary>
        public bool AddField(String name, int nType, int nLen)
        {
            try
            {
                Type v_type = Type.GetTypeFromCLSID(new Guid("0000061B-0000-0010-8000-00AA006D2EA4"));
                Column v_column = (Column)Activator.CreateInstance(v_type);
                v_column.Name = name;
                v_column.Type = (DataTypeEnum)nType;
                v_column.DefinedSize = nLen;

                // Passes the column object itself, together with the fixed adVarWChar and 0 for
                // the type and size arguments.
                Index.Columns.Append(v_column, DataTypeEnum.adVarWChar, 0);

                return (v_column != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool SetPrimaryKey(bool isPrimary)
        {
            try
            {
                Index.PrimaryKey = isPrimary;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// False comes back both for a non-primary index and for a missing Index or failed read, so
        /// check Index first when the difference matters.
        /// </summary>
        public bool IsPrimaryKey()
        {
            try
            {
                return Index.PrimaryKey;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool SetUnique(bool isUnique)
        {
            try
            {
                Index.Unique = isUnique;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// As with IsPrimaryKey, false also covers a null Index or a failed read.
        /// </summary>
        public bool IsUnique()
        {
            try
            {
                return Index.Unique;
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
                return Index.Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        public bool SetName(string name)
        {
            try
            {
                Index.Name = name;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Counts columns added by AddField or already present in an opened index; 0 also stands
        /// for failure.
        /// </summary>
        public int GetCountColumns()
        {
            try
            {
                return Index.Columns.Count;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        /// <summary>
        /// Counts provider properties; GetPropNameByIndex and GetPropValueByIndex take positions 0
        /// to count minus 1.
        /// </summary>
        public int GetCountProps()
        {
            try
            {
                return Index.Properties.Count;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        public string GetPropNameByIndex(int index)
        {
            try
            {
                return Index.Properties[index].Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        public Object GetPropValueByIndex(int index)
        {
            try
            {
                return Index.Properties[index].Value;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// An unknown name throws inside the collection and gives null after logging.
        /// </summary>
        public Object GetPropValueByName(String name)
        {
            try
            {
                return Index.Properties[name].Value;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// The provider may refuse a value; that refusal is logged and gives false.
        /// </summary>
        public bool SetPropValueByIndex(int index, Object val)
        {
            try
            {
                Index.Properties[index].Value = val;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }

        public bool SetPropValueByName(String name, Object val)
        {
            try
            {
                Index.Properties[name].Value = val;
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
