/*
 * Wraps one ADOX key object, either created by name or opened from a table's Keys collection, and
 * exposes its name, type, related table, column count and update or delete rules as integers. Open
 * needs a table from SetTable, which AdoxTableImpl.AddKey calls after appending the key and
 * DeleteKey clears after removing it. Most members catch exceptions, log them and return false, 0,
 * null or Utils.INVALID_VALUE; GetRule instead only checks for a null Key and has no try block.
 */
using System;

using ADOX;

namespace K3AdoNetImpl
{
    
    public class AdoxKeyImpl : AdoBaseImpl
    {
        /// <summary>
        /// Set by SetTable, including from AdoxTableImpl.AddKey and DeleteKey; while null, both
        /// Open overloads fail.
        /// </summary>
        private AdoxTableImpl m_tbl;

        /// <summary>
        /// Null until Create or Open succeeds; a failed Open keeps the earlier value.
        /// </summary>
        public Key Key { get; private set; }


        public AdoxKeyImpl()
        {
        }


        public bool Create(string name)
        {
            try
            {
                Type v_type = Type.GetTypeFromCLSID(new Guid("00000621-0000-0010-8000-00AA006D2EA4"));     // ADOX.Key
                Key v_key = (Key)Activator.CreateInstance(v_type);
                // Only the name is set; type and related table follow through SetKeyType and
                // SetRelatedTableName.
                v_key.Name = name;
                Key = v_key;
                return (Key != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Looks the key up by name in the linked table; an unknown name or no linked table is
        /// logged and gives false.
        /// </summary>
        public bool Open(String name)
        {
            try
            {
                Key = m_tbl.Table.Keys[name];
                return (Key != null);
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
                Key = m_tbl.Table.Keys[index];
                return (Key != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public void SetTable(AdoxTableImpl tbl)
        {
            m_tbl = tbl;
        }


        /// <summary>
        /// Name of the table the key refers to; null also stands for a missing Key or failed read.
        /// </summary>
        public string GetRelatedTableName()
        {
            try
            {
                return Key.RelatedTable;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


        public bool SetRelatedTableName(string name)
        {
            try
            {
                Key.RelatedTable = name;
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
                return Key.Name;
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
                Key.Name = name;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public int GetCountColumns()
        {
            try
            {
                return Key.Columns.Count;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return 0;
        }


        /// <summary>
        /// Returns the key type as an int, or Utils.INVALID_VALUE when Key is null or the read
        /// fails.
        /// </summary>
        public int GetKeyType()
        {
            try
            {
                return (int)(Key.Type);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return Utils.INVALID_VALUE;
        }


        /// <summary>
        /// Any int is cast to KeyTypeEnum unchecked; the COM object decides whether it is accepted.
        /// </summary>
        public bool SetKeyType(int nType)
        {
            try
            {
                Key.Type = (KeyTypeEnum)nType;
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        /// <summary>
        /// Picks UpdateRule or DeleteRule and returns it as an int; a null Key or a rule type
        /// outside the two cases gives Utils.INVALID_VALUE, but an exception from the COM read
        /// itself is not caught here and reaches the caller.
        /// </summary>
        public int GetRule(AdoxKeyRule nRuleType)
        {
            switch (nRuleType)
            {
                case AdoxKeyRule.eUpdate:
                    {
                        if (Key == null)
                        {
                            return Utils.INVALID_VALUE;
                        }
                        return (int)(Key.UpdateRule);
                    }
                case AdoxKeyRule.eDelete:
                    {
                        if (Key == null)
                        {
                            return Utils.INVALID_VALUE;
                        }
                        return (int)(Key.DeleteRule);
                    }
            }
            return Utils.INVALID_VALUE;
        }


        /// <summary>
        /// Writes nRule, cast unchecked to RuleEnum, into the rule chosen by nRuleType; an unlisted
        /// rule type returns false without logging, while a null Key or rejected value is logged.
        /// </summary>
        public bool SetRule(int nRule, AdoxKeyRule nRuleType)
        {
            try
            {
                switch (nRuleType)
                {
                    case AdoxKeyRule.eUpdate:
                        {
                            Key.UpdateRule = (RuleEnum)nRule;
                            return true;
                        }
                    case AdoxKeyRule.eDelete:
                        {
                            Key.DeleteRule = (RuleEnum)nRule;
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


    }

}
