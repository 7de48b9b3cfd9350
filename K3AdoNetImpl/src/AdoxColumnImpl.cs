/*
 * Wraps one ADOX column object, either built new by Create or taken from a table by Open, and
 * exposes its type, size, name and provider properties. SetCatalog should come before Create so
 * the new column gets a parent catalog, and SetTable before either Open overload, because Open
 * reads that table's Columns collection. A created column is attached to a table afterwards
 * through AdoxTableImpl.AddColumn. Every getter and setter works on the Column property; if it is
 * still null or the COM call fails, the exception is logged and false, 0, null or
 * Utils.INVALID_VALUE is returned.
 */
using System;

using ADOX;

namespace K3AdoNetImpl
{
    
    public class AdoxColumnImpl : AdoBaseImpl
    {
        /// <summary>
        /// Optional; when set before Create, the new column's ParentCatalog points at this catalog.
        /// </summary>
        private AdoxCatalogImpl m_ctg;

        /// <summary>
        /// Needed by both Open overloads; when null they throw internally, log and return false.
        /// </summary>
        private AdoxTableImpl m_tbl;

        /// <summary>
        /// Null until Create or Open succeeds; a failed Open throws before the assignment, so the
        /// earlier value stays.
        /// </summary>
        public Column Column { get; private set; }


        public AdoxColumnImpl()
        {
        }


        public void SetCatalog(AdoxCatalogImpl ctg)
        {
            m_ctg = ctg;
        }


        public void SetTable(AdoxTableImpl tbl)
        {
            m_tbl = tbl;
        }


        public bool Create(String name)
        {
            try
            {
                // Builds the column from the CLSID and casts it to Column; only the name is set
                // here, type and size come later through SetColumnType and SetColumnSize.
                Type v_type = Type.GetTypeFromCLSID(new Guid("0000061B-0000-0010-8000-00AA006D2EA4"));
                Column v_column = (Column)Activator.CreateInstance(v_type);
                v_column.Name = name;
                Column = v_column;

                // Skipped when SetCatalog was not called; the column is still created and stored.
                if (m_ctg != null)
                {
                    Column.ParentCatalog = m_ctg.Catalog;
                }

                return (Column != null);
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
                // An unknown name throws inside the indexer, which is logged and leaves Column
                // unchanged.
                Column = m_tbl.Table.Columns[name];
                return (Column != null);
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
                // The position goes straight to the COM collection, so an out-of-range value
                // throws and is logged.
                Column = m_tbl.Table.Columns[index];
                return (Column != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Returns the ADOX data type as its integer value; Utils.INVALID_VALUE signals a missing
        /// column or a failed read.
        /// </summary>
        public int GetColumnType()
        {
            try
            {
                return (int)(Column.Type);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return Utils.INVALID_VALUE;
        }


        /// <summary>
        /// Any int is cast to DataTypeEnum without a range check, so it is the COM object that
        /// accepts or rejects the value; a rejection is logged and gives false.
        /// </summary>
        public bool SetColumnType(int nType)
        {
            try
            {
                Column.Type = (DataTypeEnum)nType;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// On failure 0 is returned, which cannot be told apart from a defined size of 0.
        /// </summary>
        public int GetColumnSize()
        {
            try
            {
                return Column.DefinedSize;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        public bool SetColumnSize(int nSize)
        {
            try
            {
                Column.DefinedSize = nSize;
                return true;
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
                return Column.Name;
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
                Column.Name = name;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Counts provider-specific properties; with GetPropNameByIndex and GetPropValue(int) a
        /// caller can walk positions 0 to count minus 1.
        /// </summary>
        public int GetPropCount()
        {
            try
            {
                return Column.Properties.Count;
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
                return Column.Properties[index].Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        public Object GetPropValue(int index)
        {
            try
            {
                return Column.Properties[index].Value;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// An unknown property name throws inside the collection and yields null after logging, the
        /// same as a property whose value is null.
        /// </summary>
        public Object GetPropValue(String name)
        {
            try
            {
                return Column.Properties[name].Value;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// Writes through the Properties collection; a value the provider refuses throws and is
        /// logged.
        /// </summary>
        public bool SetPropValue(int index, Object val)
        {
            try
            {
                Column.Properties[index].Value = val;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool SetPropValue(string propName, Object val)
        {
            try
            {
                Column.Properties[propName].Value = val;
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
