/*
 * Checks that Utils turns integer codes into the System.Data enums CommandType, DbType,
 * ParameterDirection and IsolationLevel, and back again, and turns integer codes into schema
 * names. Each unmapped value must raise InvalidEnumConversionException rather than fall back to a
 * default.
 */
using System;
using System.Data;
using K3AdoNetImpl;
using NUnit.Framework;

namespace Tests.K3AdoNetImpl
{
    [TestFixture]
    public class UtilsTests
    {
        [Test]
        public void CommandTypesMapBothWaysAndOpenOptionsAreMasked()
        {
            Assert.AreEqual(CommandType.StoredProcedure, Utils.toCommandType(4));
            Assert.AreEqual(CommandType.Text, Utils.toCommandType(8));
            Assert.AreEqual(2, Utils.fromCommandType(CommandType.TableDirect));
            // The open-type overload ignores the 0x80 bit, so 2 | 0x80 (130) resolves like plain 2
            // to TableDirect, while 0x100 on its own still fails below.
            Assert.AreEqual(CommandType.TableDirect, Utils.toCommandTypeFromOpenType(2 | 0x80));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.toCommandType(3));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.fromCommandType((CommandType)0));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.toCommandTypeFromOpenType(0x100));
        }

        [Test]
        public void DataTypesMapBothWays()
        {
            Assert.AreEqual(DbType.AnsiString, Utils.toDbType(200));
            // The round trip is not the identity: 203 maps to a DbType whose reverse code is 202,
            // so more than one code shares that DbType.
            Assert.AreEqual(202, Utils.fromDbType(Utils.toDbType(203)));
            Assert.AreEqual(7, Utils.fromDataType(typeof(DateTime)));
            // A null Type yields the INVALID_VALUE sentinel instead of throwing, unlike the enum
            // conversions here.
            Assert.AreEqual(Utils.INVALID_VALUE, Utils.fromDataType(null));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.toDbType(0));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.fromDbType(DbType.Xml));
        }

        [Test]
        public void DirectionsIsolationLevelsAndSchemasMap()
        {
            Assert.AreEqual(ParameterDirection.ReturnValue, Utils.toParameterDir(4));
            Assert.AreEqual(3, Utils.fromParameterDir(ParameterDirection.InputOutput));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.toParameterDir(0));
            // Isolation-level codes are sparse: 4096 is accepted while a small value such as 5 is
            // rejected.
            Assert.AreEqual(IsolationLevel.ReadCommitted, Utils.toIsolationLevel(4096));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.toIsolationLevel(5));
            Assert.AreEqual("Tables", Utils.fromSchemaType(20));
            Assert.Throws<InvalidEnumConversionException>(() => Utils.fromSchemaType(2));
        }
    }
}
