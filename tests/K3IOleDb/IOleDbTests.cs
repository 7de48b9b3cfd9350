/*
 * Exercises IOleDb and IOleDbRecordSet against a database file in the temp folder. Before each
 * test, setup creates that file with LocCreateBase and fills a Beam table with two rows, so every
 * test starts from the same data at the same fixed path. The tests expect failed statements and
 * scalars to come back as -1 and failed record-set reads as false, never as exceptions. Each test
 * calls Init before opening a base or a record set.
 */
using System.IO;
using K3IOleDb;
using NUnit.Framework;

namespace Tests.K3IOleDb
{
    [TestFixture]
    public class IOleDbTests
    {
        /// <summary>
        /// Path of the database file, set again on each setup run and read by every test.
        /// </summary>
        private string m_Path;

        [SetUp]
        public void CreateBase()
        {
            m_Path = Path.Combine(Path.GetTempPath(), "IOleDbTests.mdb");
            var db = new IOleDb();
            db.Init(false);
            // The statements below depend on this create succeeding, so a failed create stops
            // setup here instead of showing up later as puzzling -1 results.
            Assert.IsTrue(db.LocCreateBase(m_Path));
            db.ExecuteNonQuery("CREATE TABLE [Beam] (Id INT, Length DOUBLE, Name VARCHAR(50))");
            db.ExecuteNonQuery("INSERT INTO [Beam] VALUES (1, 2.5, 'first')");
            db.ExecuteNonQuery("INSERT INTO [Beam] VALUES (2, 4.75, 'second')");
        }

        [Test]
        public void CreatedBaseRunsStatementsAndCounts()
        {
            var db = new IOleDb();
            db.Init(true);
            db.LocOpenBase(m_Path);
            // ExecuteNonQuery returns the affected row count, and only the row with Id 1 matches.
            Assert.AreEqual(1, db.ExecuteNonQuery("UPDATE [Beam] SET Length = 3 WHERE Id = 1"));
            Assert.AreEqual(2, db.ExecuteScalar("SELECT count(*) FROM [Beam]"));
        }

        [Test]
        public void FailuresGiveMinusOne()
        {
            var db = new IOleDb();
            db.Init(false);
            db.LocOpenBase(m_Path);
            Assert.AreEqual(-1, db.ExecuteNonQuery("INSERT INTO [NoSuchTable] VALUES (1)"));
            // ExecuteScalar gives -1 both when the first value is not an Int32 and when the query
            // returns no row, so a -1 result alone does not say which case occurred.
            Assert.AreEqual(-1, db.ExecuteScalar("SELECT Name FROM [Beam]"), "not an Int32");
            Assert.AreEqual(-1, db.ExecuteScalar("SELECT Id FROM [Beam] WHERE Id = 9"), "no row");
            // The open of the missing path is not asserted; the test checks only that later
            // statements then fail with -1.
            db.LocOpenBase(m_Path + ".missing");
            Assert.AreEqual(-1, db.ExecuteNonQuery("DELETE FROM [Beam]"));
        }

        [Test]
        public void RecordSetReadsEachRow()
        {
            var rs = new IOleDbRecordSet();
            rs.Init(false);
            Assert.IsTrue(rs.Open(m_Path, "Beam"));
            Assert.AreEqual(2, rs.GetRecordCount());
            int id = 0;
            double length = 0;
            string name = null;
            // MoveFirst makes the first row current, and fields are read by zero-based column
            // index in table order: Id, Length, Name.
            rs.MoveFirst();
            Assert.IsTrue(rs.GetFieldValue(0, ref id) && rs.GetFieldValue(1, ref length) && rs.GetFieldValue(2, ref name));
            Assert.AreEqual(new object[] { 1, 2.5, "first" }, new object[] { id, length, name });
            Assert.IsTrue(rs.MoveNext());
            rs.GetFieldValue(2, ref name);
            Assert.AreEqual("second", name);
            // MoveNext returns false once it passes the last of the two rows.
            Assert.IsFalse(rs.MoveNext());
            rs.Close();
        }

        [Test]
        public void BadFieldsAndFailedOpen()
        {
            var rs = new IOleDbRecordSet();
            rs.Init(false);
            Assert.IsFalse(rs.MoveNext(), "nothing open");
            Assert.IsFalse(rs.Open(m_Path, "NoSuchTable"));
            Assert.AreEqual(-1, rs.GetRecordCount());
            rs.Close();
            Assert.IsTrue(rs.Open(m_Path, "Beam"));
            double length = 7;
            string name = "none";
            // After Open but before MoveFirst no row is current, so these reads fail.
            Assert.IsFalse(rs.GetFieldValue(1, ref length), "no row read yet");
            Assert.IsFalse(rs.GetFieldValue(2, ref name), "no row read yet");
            rs.MoveFirst();
            int id = 7;
            Assert.IsFalse(rs.GetFieldValue(3, ref id), "index past the last column");
            Assert.IsFalse(rs.GetFieldValue(2, ref id), "text is no Int32");
            // A failed read leaves the ref argument at its prior value of 7.
            Assert.AreEqual(7, id);
            rs.Close();
        }
    }
}
