/*
 * Wraps one ADOX table that is either built new by Create or taken from the catalog by name or
 * position through Open, the latter needing SetCatalog first. Its columns, indexes and keys are
 * edited through the table's own collections: fields are built from a name, type and size, while
 * column, index and key wrappers hand over the COM objects they already hold. Getters expose
 * counts, names, types, sizes, dates and provider properties so callers can walk the structure by
 * position. AdoxCatalogImpl.AddTable appends a created table to the catalog, and AddKey links each
 * key wrapper back to this table. Failures are logged and reported as false, 0, null or
 * Utils.INVALID_VALUE.
 */
using System;

using ADOX;

namespace K3AdoNetImpl
{
    
    public class AdoxTableImpl : AdoBaseImpl
    {
        /// <summary>
        /// Read by Create to set ParentCatalog and required by both Open overloads.
        /// </summary>
        private AdoxCatalogImpl m_ctg = null;

        /// <summary>
        /// Null until Create or Open succeeds; a failed Open throws before the assignment, so the
        /// previous value stays.
        /// </summary>
        public Table Table { get; private set; }


        public AdoxTableImpl()
        {
        }


        public void SetCatalog(AdoxCatalogImpl ctg)
        {
            m_ctg = ctg;
        }


        public bool Create(String name)
        {
            try
            {
                Type v_type = Type.GetTypeFromCLSID(new Guid("00000609-0000-0010-8000-00AA006D2EA4"));     // ADOX.Table
                Table v_tbl = (Table)Activator.CreateInstance(v_type);
                // Only the name is set; columns, indexes and keys are added afterwards through
                // this wrapper.
                v_tbl.Name = name;
                Table = v_tbl;

                // Skipped when no catalog is set; the table is then built without a parent
                // catalog.
                if (m_ctg != null)
                {
                    Table.ParentCatalog = m_ctg.Catalog;
                }
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }

            // Reached only if nothing threw, so this is true once Table was assigned.
            return (Table != null);
        }


        public bool Open(String name)
        {
            try
            {
                // An unknown name throws inside the indexer, which is logged and returns false.
                Table = m_ctg.Catalog.Tables[name];
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }

            return (Table != null);
        }


        public bool Open(int index)
        {
            try
            {
                // Position within the catalog's Tables; together with
                // AdoxCatalogImpl.GetObjectCount(eTable) it lets a caller visit every table.
                Table = m_ctg.Catalog.Tables[index];
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }

            return (Table != null);
        }


        /// <summary>
        /// Builds a new column from name, type and defined size and appends it; AddColumn instead
        /// appends a column that a column wrapper already holds. Table must be set, or the call
        /// throws and returns false.
        /// </summary>
        public bool AddField(string fieldName, int nType, int nLength)
        {
            try
            {
                Type v_type = Type.GetTypeFromCLSID(new Guid("0000061B-0000-0010-8000-00AA006D2EA4"));
                Column v_column = (Column)Activator.CreateInstance(v_type);
                v_column.Name = fieldName;
                v_column.Type = (DataTypeEnum)nType;
                v_column.DefinedSize = nLength;

                // Passes the column object itself, together with the fixed adVarWChar and 0 for
                // the type and size arguments.
                Table.Columns.Append(v_column, DataTypeEnum.adVarWChar, 0);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool DeleteField(string fieldName)
        {
            try
            {
                // Looks the column up by name first; an unknown name throws there, is logged and
                // gives false.
                Table.Columns.Delete(Table.Columns[fieldName]);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool AddIndex(AdoxIndexImpl indexObj)
        {
            try
            {
                // Type.Missing marks the optional columns argument as omitted, so only the index
                // object, with the columns added through AdoxIndexImpl.AddField, is passed.
                Table.Indexes.Append(indexObj.Index, System.Type.Missing);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool DeleteIndex(AdoxIndexImpl indexObj)
        {
            try
            {
                // Removes the index object the wrapper holds; the wrapper itself keeps its
                // reference.
                Table.Indexes.Delete(indexObj.Index);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool DeleteIndex(string indexName)
        {
            try
            {
                Table.Indexes.Delete(Table.Indexes[indexName]);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool AddKey(AdoxKeyImpl keyObj)
        {
            try
            {
                // Alongside the key object, passes adKeyPrimary as the type argument and
                // Type.Missing for the column argument.
                Table.Keys.Append(keyObj.Key, KeyTypeEnum.adKeyPrimary, System.Type.Missing, "", "");
                // Runs only after Append succeeds, so a failed append leaves the key wrapper's
                // table link unchanged.
                keyObj.SetTable(this);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool DeleteKey(AdoxKeyImpl keyObj)
        {
            try
            {
                Table.Keys.Delete(keyObj.Key);
                // Clears the link after removal, so later AdoxKeyImpl.Open calls on this wrapper
                // fail until SetTable is called again.
                keyObj.SetTable(null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool DeleteKey(string keyName)
        {
            try
            {
                Table.Keys.Delete(Table.Keys[keyName]);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }




        public bool AddColumn(AdoxColumnImpl col)
        {
            try
            {
                // Column is null until AdoxColumnImpl.Create or Open has run, so one of those must
                // come first.
                Table.Columns.Append(col.Column, DataTypeEnum.adVarWChar, 0);
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public string GetName()
        {
            try
            {
                return Table.Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// Together with GetIndexName, a caller walks indexes by position: with a count of n,
        /// positions run from 0 to n minus 1.
        /// </summary>
        public int GetIndexCount()
        {
            try
            {
                return Table.Indexes.Count;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        public string GetIndexName(int indexIndex)
        {
            try
            {
                return Table.Indexes[indexIndex].Name;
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
                Table.Name = name;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Returns the name of the key at the given position, or null when the lookup fails.
        /// </summary>
        public string GetKeyName(int index)
        {
            try
            {
                return Table.Keys[index].Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        public int GetKeyCount()
        {
            try
            {
                return Table.Keys.Count;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        /// <summary>
        /// Together with GetColumnName, GetColumnType and GetColumnSize, a caller reads each column
        /// by position from 0 to count minus 1.
        /// </summary>
        public int GetColumnCount()
        {
            try
            {
                return Table.Columns.Count;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        public string GetColumnName(int index)
        {
            try
            {
                return Table.Columns[index].Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// Returns the type of the column at the given position as its DataTypeEnum integer, or
        /// Utils.INVALID_VALUE on failure.
        /// </summary>
        public int GetColumnType(int index)
        {
            try
            {
                return (int)(Table.Columns[index].Type);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return Utils.INVALID_VALUE;
        }


        /// <summary>
        /// 0 on failure, the same as a defined size of 0.
        /// </summary>
        public int GetColumnSize(int index)
        {
            try
            {
                return Table.Columns[index].DefinedSize;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        /// <summary>
        /// Returns DateCreated or DateModified boxed as object; null when Table is unset or the
        /// property type is unlisted. There is no try block, so an exception from the COM read
        /// reaches the caller.
        /// </summary>
        public Object GetObjectProperty(AdoxObjectProperty typ)
        {
            switch (typ)
            {
                case AdoxObjectProperty.eCreate:
                    {
                        if (Table == null)
                        {
                            return null;
                        }
                        return Table.DateCreated;
                    }
                case AdoxObjectProperty.eModified:
                    {
                        if (Table == null)
                        {
                            return null;
                        }
                        return Table.DateModified;
                    }
            }
            return null;
        }



        /// <summary>
        /// Counts provider properties; GetPropName and GetPropValue(int) take positions 0 to count
        /// minus 1.
        /// </summary>
        public int GetPropCount()
        {
            try
            {
                return Table.Properties.Count;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        public string GetPropName(int index)
        {
            try
            {
                return Table.Properties[index].Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// An unknown name throws inside the collection and gives null after logging, the same as a
        /// null value.
        /// </summary>
        public Object GetPropValue(string propName)
        {
            try
            {
                return Table.Properties[propName].Value;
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
                return Table.Properties[index].Value;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        /// <summary>
        /// A value the provider refuses throws, is logged and gives false.
        /// </summary>
        public bool SetPropValue(string propName, Object val)
        {
            try
            {
                Table.Properties[propName].Value = val;
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }


        public bool SetPropValue(int index, Object val)
        {
            try
            {
                Table.Properties[index].Value = val;
            }
            catch (Exception v_e)
            {
                logError(v_e);
                return false;
            }
            return true;
        }



        public bool CreateLink(String baseName, String tableName, String provider)
        {
            throw new NotSupportedException();
        }


    }

}
