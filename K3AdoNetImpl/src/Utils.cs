/*
 * Conversions between the integer codes of the ADO interface (CommandTypeEnum, DataTypeEnum,
 * ParameterDirectionEnum, IsolationLevelEnum, SchemaEnum) and their ADO.NET counterparts. A code
 * with no counterpart throws InvalidEnumConversionException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace K3AdoNetImpl
{
    public static class Utils
    {
        public const int INVALID_VALUE = -1;

        // ADO CommandTypeEnum: adCmdText, adCmdTable, adCmdStoredProc, adCmdUnknown, adCmdTableDirect.
        private static readonly int[] s_adoCmdTypes = { 1, 2, 4, 8, 512 };
        private static readonly CommandType[] s_cmdTypes =
            { CommandType.Text, CommandType.TableDirect, CommandType.StoredProcedure, CommandType.Text, CommandType.TableDirect };
        // ADO ExecuteOptionEnum bits that may be or-ed into a recordset's open options.
        private const int OPEN_OPTION_BITS = 0xCF0;

        // ADO DataTypeEnum codes and their DbType; the first pair of a DbType is its code back.
        private static readonly KeyValuePair<int, DbType>[] s_dataTypes =
        {
            P(16, DbType.SByte), P(2, DbType.Int16), P(3, DbType.Int32), P(20, DbType.Int64),
            P(17, DbType.Byte), P(18, DbType.UInt16), P(19, DbType.UInt32), P(21, DbType.UInt64),
            P(4, DbType.Single), P(5, DbType.Double), P(6, DbType.Currency), P(14, DbType.Decimal),
            P(131, DbType.Decimal), P(139, DbType.VarNumeric), P(11, DbType.Boolean), P(12, DbType.Object),
            P(72, DbType.Guid), P(7, DbType.DateTime), P(133, DbType.Date), P(134, DbType.Time),
            P(135, DbType.DateTime), P(202, DbType.String), P(8, DbType.String), P(203, DbType.String),
            P(130, DbType.StringFixedLength), P(200, DbType.AnsiString), P(201, DbType.AnsiString),
            P(129, DbType.AnsiStringFixedLength), P(204, DbType.Binary), P(128, DbType.Binary), P(205, DbType.Binary)
        };

        private static readonly Dictionary<Type, DbType> s_clrTypes = new Dictionary<Type, DbType>
        {
            { typeof(sbyte), DbType.SByte }, { typeof(short), DbType.Int16 }, { typeof(int), DbType.Int32 },
            { typeof(long), DbType.Int64 }, { typeof(byte), DbType.Byte }, { typeof(ushort), DbType.UInt16 },
            { typeof(uint), DbType.UInt32 }, { typeof(ulong), DbType.UInt64 }, { typeof(float), DbType.Single },
            { typeof(double), DbType.Double }, { typeof(decimal), DbType.Decimal }, { typeof(bool), DbType.Boolean },
            { typeof(Guid), DbType.Guid }, { typeof(DateTime), DbType.DateTime }, { typeof(TimeSpan), DbType.Time },
            { typeof(string), DbType.String }, { typeof(byte[]), DbType.Binary }, { typeof(object), DbType.Object }
        };

        // ADO ParameterDirectionEnum: adParamInput, adParamOutput, adParamInputOutput, adParamReturnValue.
        private static readonly ParameterDirection[] s_directions =
            { ParameterDirection.Input, ParameterDirection.Output, ParameterDirection.InputOutput, ParameterDirection.ReturnValue };

        // ADO SchemaEnum codes and the GetSchema collection that holds the same rows.
        private static readonly Dictionary<int, string> s_schemas = new Dictionary<int, string>
        {
            { 1, "Databases" }, { 4, "Columns" }, { 12, "Indexes" }, { 16, "Procedures" },
            { 20, "Tables" }, { 23, "Views" }, { 27, "ForeignKeys" }
        };

        private static KeyValuePair<int, DbType> P(int ado, DbType type)
        {
            return new KeyValuePair<int, DbType>(ado, type);
        }

        public static CommandType toCommandType(int value)
        {
            int i = Array.IndexOf(s_adoCmdTypes, value);
            if (i < 0)
            {
                throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_TYPE, value);
            }
            return s_cmdTypes[i];
        }

        public static int fromCommandType(CommandType value)
        {
            int i = Array.IndexOf(s_cmdTypes, value);
            if (i < 0)
            {
                throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_TYPE, (int)value);
            }
            return s_adoCmdTypes[i];
        }

        public static CommandType toCommandTypeFromOpenType(int value)
        {
            try
            {
                return toCommandType(value & ~OPEN_OPTION_BITS);
            }
            catch (InvalidEnumConversionException)
            {
                throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_OPENRS_MODE, value);
            }
        }

        public static DbType toDbType(int value)
        {
            foreach (KeyValuePair<int, DbType> p in s_dataTypes.Where(p => p.Key == value))
            {
                return p.Value;
            }
            throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_TYPE, value);
        }

        public static int fromDbType(DbType value)
        {
            foreach (KeyValuePair<int, DbType> p in s_dataTypes.Where(p => p.Value == value))
            {
                return p.Key;
            }
            throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_TYPE, (int)value);
        }

        public static int fromDataType(Type value)
        {
            DbType type;
            return value != null && s_clrTypes.TryGetValue(value, out type) ? fromDbType(type) : INVALID_VALUE;
        }

        public static ParameterDirection toParameterDir(int value)
        {
            if (value < 1 || value > s_directions.Length)
            {
                throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_TYPE, value);
            }
            return s_directions[value - 1];
        }

        public static int fromParameterDir(ParameterDirection value)
        {
            return Array.IndexOf(s_directions, value) + 1;
        }

        // ADO IsolationLevelEnum uses the same values as IsolationLevel.
        public static IsolationLevel toIsolationLevel(int value)
        {
            if (!Enum.IsDefined(typeof(IsolationLevel), value))
            {
                throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_ISOLATION, value);
            }
            return (IsolationLevel)value;
        }

        public static string fromSchemaType(int value)
        {
            string name;
            if (!s_schemas.TryGetValue(value, out name))
            {
                throw new InvalidEnumConversionException(Strings.STR_UNKNOWN_SCHEMA_TYPE, value);
            }
            return name;
        }
    }
}
