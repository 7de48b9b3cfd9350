/*
 * Wraps one SqlParameter and exposes its type, direction, size, name, precision, scale and value
 * through integer codes and plain properties. Type and direction go through Utils mappings and log
 * errors, while the other properties pass straight through to the SqlParameter. SqlParam hands out
 * the wrapped object itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace K3AdoNetImpl
{
    /// <summary>
    /// Implements Ado.Parameter concept, based on SqlParameter object.
    /// </summary>
    public class AdoParameterImpl : AdoBaseImpl
    {
        private SqlParameter m_param;

        public AdoParameterImpl()
        {
            m_param = new SqlParameter();
        }
        public AdoParameterImpl(int typ, int siz, int dir, string name, int prec, int scale)
        {
            // Utils maps the type and direction codes. The byte casts keep only the low eight bits
            // of precision and scale, and the value starts as null.
            m_param = new SqlParameter
            {
                DbType = Utils.toDbType(typ),
                Direction = Utils.toParameterDir(dir),
                ParameterName = name,
                Precision = (byte)prec,
                Scale = (byte)scale,
                Size = siz,
                SqlValue = null
            };
        }

        public SqlParameter SqlParam
        {
            get { return m_param; }
        }

        #region K3ADO interface implementation

        public object ParamValue
        {
            get { return m_param.Value; }
            // The setter is private, so callers change the value through SetValue, which logs
            // failures and reports false.
            private set { m_param.Value = value; }
        }

        public int ParamType
        {
            get
            {
                try
                {
                    // If the DbType cannot be mapped to a code, the error is logged and
                    // Utils.INVALID_VALUE is returned instead.
                    return Utils.fromDbType(m_param.DbType);
                }

                catch (Exception x)
                {
                    logError(x);
                }
                return Utils.INVALID_VALUE;
            }
            set
            {
                try
                {
                    // When the code cannot be mapped, the error is logged and the previous DbType
                    // stays in place.
                    m_param.DbType = Utils.toDbType(value);
                }
                catch (Exception x)
                {
                    logError(x);
                }
            }
        }

        public int Direction
        {
            get
            {
                try
                {
                    return Utils.fromParameterDir(m_param.Direction);
                }
                catch (Exception x)
                {
                    logError(x);
                }
                return Utils.INVALID_VALUE;

            }
            set
            {
                try
                {
                    // Direction follows the same pattern: a code that cannot be mapped is logged
                    // and leaves the current direction unchanged.
                    m_param.Direction = Utils.toParameterDir(value);
                }
                catch (Exception x)
                {
                    logError(x);
                }
            }
        }

        public int Size
        {
            get { return m_param.Size; }
            set { m_param.Size = value; }
        }

        public string Name
        {
            get { return m_param.ParameterName; }
            set { m_param.ParameterName = value; }
        }

        public int Precision
        {
            get { return m_param.Precision; }
            // Stored as a byte, so only values from 0 to 255 keep their value.
            set { m_param.Precision = (byte)value; }
        }

        public int Scale
        {
            get { return m_param.Scale; }
            set { m_param.Scale = (byte)value; }
        }

        public object GetValue()
        {
            return ParamValue;
        }

        public bool SetValue(object val)
        {
            try
            {
                ParamValue = val;
            }
            catch (Exception x)
            {
                logError(x);
                return false;
            }
            return true;
        }
        #endregion
    }
}
