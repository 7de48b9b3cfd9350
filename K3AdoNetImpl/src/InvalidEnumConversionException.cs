/*
 * An exception for an integer that maps to no enumeration member; it keeps the type name and the
 * value beside a fixed message.
 */
using System;

namespace K3AdoNetImpl
{
    public class InvalidEnumConversionException : Exception
    {
        private string m_typenam;
        private int m_typeval;

        public InvalidEnumConversionException(string typenam, int typeval)
            : base("Invalid conversion of enumeration type")
        {
            m_typenam = typenam;
            m_typeval = typeval;
        }
    }
}
