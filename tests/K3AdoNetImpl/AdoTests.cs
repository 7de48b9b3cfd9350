/*
 * Exercises the K3AdoNetImpl database, command, parameter and recordset wrappers on a database
 * file that SetUp empties and refills before each test. Part gets rows bolt 10, nut 20 and washer
 * 5, with ids 1 to 3. Watch hooks a wrapper's two events: errors go to m_Errors, and repeat
 * prompts go to m_Prompts, where m_GiveUp decides whether the handler stops the repeat or
 * recreates the file so the retry can connect. Deleting the file stands for a lost connection.
 * Wrappers not passed through Watch show how failures are reported when no handler is attached.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using K3AdoNetImpl;
using NUnit.Framework;

namespace Tests.K3AdoNetImpl
{
    [TestFixture]
    public class AdoTests
    {
        private string m_Path;
        private AdoDatabaseImpl m_Db;
        private List<string> m_Errors;
        private List<string> m_Prompts;
        /// <summary>
        /// Reset to true by each SetUp, so a repeat prompt stops the action unless a test sets it
        /// to false.
        /// </summary>
        private bool m_GiveUp;

        private T Watch<T>(T obj) where T : AdoBaseImpl
        {
            // Keeps the exception's message when the event carries one, else the event's own
            // message.
            obj.ExceptionRaised += (s, e) => m_Errors.Add(e.Exception != null ? e.Exception.Message : e.Message);
            obj.RepeatActionRaised += (s, e) =>
            {
                m_Prompts.Add(e.Message);
                if (m_GiveUp) e.Stop = true;
                else File.WriteAllBytes(m_Path, new byte[0]);
            };
            return obj;
        }

        [SetUp]
        public void CreateDatabase()
        {
            m_Errors = new List<string>();
            m_Prompts = new List<string>();
            m_GiveUp = true;
            m_Path = Path.Combine(Path.GetTempPath(), "AdoTests.db");
            // Truncates the file to zero bytes so that each test starts with no tables.
            File.WriteAllBytes(m_Path, new byte[0]);
            m_Db = Watch(new AdoDatabaseImpl());
            Assert.IsTrue(m_Db.Open("Data Source=" + m_Path, null, null));
            m_Db.Execute("create table Part (Id integer primary key, Name varchar(50), Qty int)");
            m_Db.Execute("insert into Part (Name, Qty) values ('bolt', 10), ('nut', 20), ('washer', 5)");
        }

        private object Scalar(string sql)
        {
            // Opens a read-only recordset on SQL text and returns the first column of the first
            // row; counts and integers come back as long (for example 2L).
            var ro = Watch(new AdoRecordsetROImpl());
            Assert.IsTrue(ro.Open(m_Db, sql, 1));
            ro.MoveFirst();
            object value = ro.GetFieldValue(0);
            ro.Close();
            return value;
        }

        [Test]
        public void DatabaseExecutesAndKeepsOnlyCommittedTransactions()
        {
            // ExecuteEx returns the number of rows changed: all 3.
            Assert.AreEqual(3, m_Db.ExecuteEx("update Part set Qty = Qty + 1"));
            Assert.AreEqual((int)ErrorCode.eOk, m_Db.BeginTransaction(4096));
            m_Db.Execute("delete from Part");
            // The rolled-back delete leaves all three rows; the committed one removes only nut,
            // and bolt keeps the 11 from the update made outside any transaction.
            Assert.AreEqual((int)ErrorCode.eOk, m_Db.RollbackTransaction());
            m_Db.BeginTransaction(4096);
            m_Db.Execute("delete from Part where Name = 'nut'");
            m_Db.CommitTransaction();
            Assert.AreEqual(2L, Scalar("select count(*) from Part"));
            Assert.AreEqual(11L, Scalar("select Qty from Part where Name = 'bolt'"));
            // Committing with no open transaction gives eFailure without raising ExceptionRaised,
            // as m_Errors stays empty.
            Assert.AreEqual((int)ErrorCode.eFailure, m_Db.CommitTransaction());
            CollectionAssert.IsEmpty(m_Errors);
        }

        [Test]
        public void FailedOpenReportsTheSqlError()
        {
            var db = Watch(new AdoDatabaseImpl());
            Assert.IsFalse(db.Open("Data Source=" + m_Path + ".missing", "user", "pwd"));
            Assert.IsFalse(db.IsOpen());
            Assert.AreEqual(14, db.GetLastErrorCode());
            // Only the first line of the formatted message is compared, as filled with this code
            // and empty or zero values.
            StringAssert.StartsWith(string.Format(Strings.STR_SQLEXCEPTION_FMT, 14, "", 0, "").Split('\n')[0], db.GetLastErrorString());
            Assert.AreEqual(1, m_Errors.Count);
        }

        [Test]
        public void FailuresWithNoHandlerAttachedAreReturned()
        {
            var db = new AdoDatabaseImpl();
            Assert.IsFalse(db.Open("Data Source=" + m_Path + ".missing", null, null));
            Assert.AreEqual(14, db.GetLastErrorCode());
            var rs = new AdoRecordsetImpl();
            // An ordinal past the last column gives null instead of throwing.
            Assert.IsTrue(rs.Open(m_Db, "Part", 2));
            Assert.IsNull(rs.GetFieldValue(9));
            var cmd = new AdoCommandImpl();
            cmd.SetDatabase(m_Db);
            cmd.Text = "create table Log (Id int)";
            // Deleting the file after the command is bound makes its next run fail with -1 and the
            // same error code as a failed open.
            File.Delete(m_Path);
            Assert.AreEqual(-1, cmd.ExecuteEx());
            Assert.AreEqual(14, cmd.GetLastErrorCode());
        }

        [Test]
        public void LostConnectionIsRepeatedUntilTheCallerGivesUp()
        {
            var cmd = Watch(new AdoCommandImpl());
            cmd.SetDatabase(m_Db);
            cmd.Text = "create table Log (Id int)";
            File.Delete(m_Path);
            m_GiveUp = false;
            // The handler recreated the file, so the retry creates Log in the new empty database
            // and ExecuteEx returns 0 after one prompt.
            Assert.AreEqual(0, cmd.ExecuteEx());
            Assert.AreEqual(new[] { Strings.STR_ERROR_REPEAT }, m_Prompts);

            File.Delete(m_Path);
            m_GiveUp = true;
            var rs = Watch(new AdoRecordsetImpl());
            Assert.IsFalse(rs.Open(m_Db, "Part", 2));
            Assert.AreEqual(-1, cmd.ExecuteEx());
            // Giving up, the failed Open and the failed ExecuteEx add one prompt each, making 3.
            Assert.AreEqual(3, m_Prompts.Count);
        }

        [Test]
        public void UpdateAndDeleteThatTheCallerGivesUpOnFail()
        {
            var rs = Watch(new AdoRecordsetImpl());
            Assert.IsTrue(rs.Open(m_Db, "select * from Part", 1));
            rs.NewRow();
            // Id 1 already belongs to bolt, so Update fails on the key; this too is offered as a
            // repeat, and the handler gives up.
            rs.SetFieldValue("Id", 1);
            Assert.IsFalse(rs.Update());
            Assert.AreEqual(1, m_Prompts.Count);
            var del = Watch(new AdoRecordsetImpl());
            Assert.IsTrue(del.Open(m_Db, "select * from Part", 1));
            File.Delete(m_Path);
            // After the file is gone, Delete fails after one more prompt.
            Assert.IsFalse(del.Delete());
            Assert.AreEqual(2, m_Prompts.Count);
        }

        [Test]
        public void CommandWithParametersGivesAffectedCount()
        {
            var cmd = Watch(new AdoCommandImpl());
            cmd.SetDatabase(m_Db);
            cmd.Text = "update Part set Qty = Qty * @factor where Qty > @min";
            Assert.IsTrue(cmd.AddParameter("@factor", 3, 1, 0, 0, 0, 2));
            Assert.IsTrue(cmd.AddParameter("@min", 3, 1, 0, 0, 0, 6));
            Assert.AreEqual(3, cmd.GetParameterProperty(1, AdoCommandImpl.ParameterPropertyType.eType));
            // With factor 2 and min 6, bolt (10) and nut (20) match, washer (5) does not: 2 rows,
            // and nut becomes 40.
            Assert.AreEqual(2, cmd.ExecuteEx());
            Assert.AreEqual(40L, Scalar("select Qty from Part where Name = 'nut'"));

            cmd.Text = "create table Part (Id int)";
            // Part already exists, so this fails with -1; with type 999 rejected as well, two
            // errors are raised in all.
            Assert.AreEqual(-1, cmd.ExecuteEx());
            Assert.IsFalse(cmd.AddParameter("@bad", 999, 1, 0, 0, 0, 1));
            Assert.AreEqual(2, m_Errors.Count);
        }

        [Test]
        public void NewCommandAndParameterKeepTheClientDefaults()
        {
            var cmd = Watch(new AdoCommandImpl());
            Assert.AreEqual(1, cmd.CommandType);
            Assert.IsTrue(cmd.AddParameter("@price", 131, 1, 0, 10, 2, 1.5m));
            Assert.AreEqual(1, cmd.GetParameterProperty(0, AdoCommandImpl.ParameterPropertyType.eDirection));
            Assert.AreEqual(10, cmd.GetParameterProperty(0, AdoCommandImpl.ParameterPropertyType.ePrecision));
            Assert.AreEqual(2, cmd.GetParameterProperty(0, AdoCommandImpl.ParameterPropertyType.eScale));
            Assert.IsTrue(cmd.AddParameter("@total", 3, 2, 0, 0, 0, null));
            Assert.AreEqual(2, cmd.GetParameterProperty(1, AdoCommandImpl.ParameterPropertyType.eDirection));
            CollectionAssert.IsEmpty(m_Errors);
        }

        [Test]
        public void ParameterMapsTypeAndDirectionCodes()
        {
            // The first argument comes back as ParamType and the third as Direction.
            var param = Watch(new AdoParameterImpl(202, 50, 2, "@name", 0, 0));
            Assert.AreEqual(202, param.ParamType);
            Assert.AreEqual(2, param.Direction);
            param.ParamType = 999;
            param.Direction = 9;
            Assert.AreEqual(202, param.ParamType);
            Assert.AreEqual(2, param.Direction);
            // The unknown values 999 and 9 are refused, the old ones kept, and one error raised
            // for each.
            Assert.AreEqual(2, m_Errors.Count);
        }

        [Test]
        public void RecordsetNavigatesEditsAddsFindsAndDeletes()
        {
            var rs = Watch(new AdoRecordsetImpl());
            Assert.IsTrue(rs.Open(m_Db, "Part", 2));
            Assert.AreEqual(3, rs.GetRecordCount());
            Assert.AreEqual("Name", rs.GetFieldInfo(1).sName);
            // From the opening position MovePrevious fails and MoveNext lands on the first row,
            // bolt.
            Assert.IsFalse(rs.MovePrevious());
            Assert.IsTrue(rs.MoveNext());
            Assert.AreEqual("bolt", rs.GetFieldValue("Name"));
            Assert.IsTrue(rs.MoveLast());
            Assert.IsFalse(rs.MoveNext());
            // After MoveNext fails past the end, MovePrevious gives the last row again.
            Assert.IsTrue(rs.MovePrevious());
            Assert.AreEqual("washer", rs.GetFieldValue("Name"));
            // Washer's 6 is written with no Update call of its own; the checks after Close show it
            // was kept.
            Assert.IsTrue(rs.SetFieldValue("Qty", 6));
            Assert.IsTrue(rs.NewRow());
            rs.SetFieldValue("Name", "screw");
            rs.SetFieldValue("Qty", 7);
            Assert.IsTrue(rs.Update());

            Assert.IsTrue(rs.SetSort("Qty desc"));
            // Sorted by Qty desc the rows are nut 20, bolt 10, screw 7, washer 6, and SetSort
            // leaves the recordset on the first.
            Assert.AreEqual("nut", rs.GetFieldValue(1));
            Assert.IsTrue(rs.FindFirst("Qty < 10", -1));
            Assert.AreEqual("screw", rs.GetFieldValue("Name"));
            Assert.IsTrue(rs.FindNext());
            Assert.AreEqual("washer", rs.GetFieldValue("Name"));
            Assert.IsFalse(rs.FindNext());
            Assert.IsTrue(rs.FindFirst("Qty < 10", -1));
            // Requery keeps the sort: the first row is still nut.
            Assert.IsTrue(rs.Requery());
            Assert.AreEqual("nut", rs.GetFieldValue("Name"));
            // A failed FindFirst leaves the current row where it was.
            Assert.IsFalse(rs.FindFirst("Qty > 100", 1));
            Assert.AreEqual("nut", rs.GetFieldValue("Name"));

            Assert.IsTrue(rs.SetFilter("Name = 'bolt'"));
            Assert.AreEqual(1, rs.GetRecordCount());
            Assert.IsTrue(rs.Delete());
            Assert.IsTrue(rs.Close());
            // Four rows less the deleted bolt leaves 3.
            Assert.AreEqual(3L, Scalar("select count(*) from Part"));
            Assert.AreEqual(6L, Scalar("select Qty from Part where Name = 'washer'"));
            Assert.AreEqual(7L, Scalar("select Qty from Part where Name = 'screw'"));
            CollectionAssert.IsEmpty(m_Errors);
        }

        [Test]
        public void MaxRecordsLimitsTheQuery()
        {
            var rs = Watch(new AdoRecordsetImpl());
            rs.SetMaxRecords(2);
            Assert.IsTrue(rs.Open(m_Db, "Part", 2));
            // With MaxRecords 2, ordering by Qty keeps washer 5 and bolt 10.
            Assert.IsTrue(rs.Open(m_Db, "select * from Part order by Qty", 1));
            Assert.AreEqual(2, rs.GetRecordCount());
            Assert.AreEqual("washer", rs.GetFieldValue("Name"));
            Assert.AreEqual("Name", rs.GetFieldInfo(1).sName);
            Assert.IsFalse(rs.Open(m_Db, "select * from NoSuchTable", 1));
            // A missing table and option 3 with a table name both give false.
            Assert.IsFalse(rs.Open(m_Db, "Part", 3));
        }

        [Test]
        public void NextRecordsetShowsTheNextResultAfterAFind()
        {
            var rs = Watch(new AdoRecordsetImpl());
            Assert.IsTrue(rs.Open(m_Db, "select Name from Part where Qty = 10; select Name from Part where Qty = 20", 1));
            Assert.IsTrue(rs.FindFirst("Name = 'bolt'", 1));
            // The find in the first result does not stop NextRecordset from moving to the second,
            // where nut is.
            Assert.IsTrue(rs.NextRecordset());
            Assert.AreEqual("nut", rs.GetFieldValue("Name"));
        }

        [Test]
        public void SchemaRowsAreNavigatedAndRead()
        {
            var rs = Watch(new AdoRecordsetImpl());
            Assert.IsTrue(rs.Open(m_Db, "Part", 2));
            Assert.IsTrue(rs.FindFirst("Name = 'nut'", 1));
            // Schema rows replace the table rows and can be searched with FindFirst too.
            Assert.IsTrue(rs.OpenSchema(20, null));
            Assert.AreEqual("Part", rs.GetFieldValue("TABLE_NAME"));
            Assert.IsTrue(rs.FindFirst("TABLE_NAME = 'Part'", 1));
            Assert.AreEqual("Part", rs.GetFieldValue("TABLE_NAME"));
            var ro = Watch(new AdoRecordsetROImpl());
            // This read-only recordset has no Open call, so SetDatabase gives it the database
            // before OpenSchema.
            ro.SetDatabase(m_Db);
            Assert.IsTrue(ro.OpenSchema(20, null));
            Assert.IsTrue(ro.MoveFirst());
            Assert.AreEqual("Part", ro.GetFieldValue("TABLE_NAME"));
            CollectionAssert.IsEmpty(m_Errors);
        }

        [Test]
        public void ReadOnlyRecordsetReadsRows()
        {
            var ro = Watch(new AdoRecordsetROImpl());
            Assert.IsTrue(ro.Open(m_Db, "select Name, Qty from Part order by Id", 1));
            var rows = new List<string>();
            // Stops when MoveNext fails or the end is reached, reading all three rows in Id order.
            for (bool ok = ro.MoveFirst(); ok && !ro.IsEof(); ok = ro.MoveNext())
            {
                rows.Add(ro.GetFieldValue(0) + " " + ro.GetFieldValue("Qty"));
            }
            Assert.AreEqual(new[] { "bolt 10", "nut 20", "washer 5" }, rows);
            Assert.AreEqual("Qty", ro.GetFieldInfo(1).sName);
            // Reads the private m_conn field by reflection, so renaming that field breaks this
            // test; after Requery the connection is expected to be closed.
            var conn = (DbConnection)typeof(AdoRecordsetROImpl).GetField("m_conn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ro);
            Assert.IsTrue(ro.Requery());
            Assert.AreEqual(ConnectionState.Closed, conn.State);
            Assert.IsTrue(ro.Open(m_Db, "Part", 2));
            Assert.IsTrue(ro.MoveFirst());
            Assert.IsFalse(ro.IsBof());
            Assert.AreEqual("bolt", ro.GetFieldValue("Name"));
            Assert.IsTrue(ro.Close());
            // After Close, reads give null.
            Assert.IsNull(ro.GetFieldValue(0));
        }

        [Test]
        public void CompactionIsNotSupported()
        {
            // global:: is needed because, inside namespace Tests.K3AdoNetImpl, K3AdoNetImpl would
            // otherwise resolve to this test namespace.
            Assert.Throws<global::K3AdoNetImpl.NotSupportedException>(() => new JetEngineImpl().CCompactDatabase(m_Path, m_Path + ".new"));
        }
    }
}
