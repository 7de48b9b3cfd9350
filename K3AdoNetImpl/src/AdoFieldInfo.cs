/*
 * A plain data record describing one result column, filled by getFieldInfo from a schema-table
 * row.
 */
namespace K3AdoNetImpl
{
    public class AdoFieldInfo
    {
        public string sName;
        public int nType;
        public int lSize;
        public int lDefinedSize;
        public int lAttributes;
        public int nOrdinalPosition;
        public int lCollatingOrder;
        public bool bRequired;
        public bool bAllowZeroLength;
        public bool bAutoIncrement;
    }
}
