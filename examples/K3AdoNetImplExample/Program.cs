// The caller's part for K3AdoNetImpl: makes a database file, then runs statements, a
// transaction, a command with parameters, and both recordsets on it.
using System;
using System.IO;
using K3AdoNetImpl;

class Program
{
    /// <summary>
    /// Hooks both events of the given object; each object below is passed here right after it is
    /// created, before any other call on it.
    /// </summary>
    static void Watch(AdoBaseImpl obj)
    {
        // Prints the exception's message when the event carries one, and otherwise falls back to
        // the event's own Message.
        obj.ExceptionRaised += (s, e) => Console.WriteLine("error: " + (e.Exception != null ? e.Exception.Message : e.Message));
        // The caller answers the repeat prompt; this one gives up at once.
        obj.RepeatActionRaised += (s, e) => e.Stop = true;
    }

    static int Main()
    {
        string path = Path.Combine(Path.GetTempPath(), "K3AdoNetImplExample.db");
        // Creates the file, or empties one left by an earlier run, so every run starts from a
        // zero-byte file at the same temp path.
        File.WriteAllBytes(path, new byte[0]);

        var db = new AdoDatabaseImpl();
        Watch(db);
        // A false result from Open ends the program with exit code 1 before any statement runs.
        if (!db.Open("Data Source=" + path, "user", "secret")) return 1;
        db.Execute("create table Part (Id integer primary key, Name varchar(50), Qty int)");
        Console.WriteLine("inserted: " + db.ExecuteEx("insert into Part (Name, Qty) values ('bolt', 10), ('nut', 20), ('washer', 5)"));
        // Each BeginTransaction here is closed by one RollbackTransaction or CommitTransaction
        // before the next one begins.
        db.BeginTransaction(4096);
        db.Execute("update Part set Qty = 0");
        db.RollbackTransaction();
        db.BeginTransaction(4096);
        db.Execute("update Part set Qty = Qty + 1 where Name = 'nut'");
        db.CommitTransaction();

        var cmd = new AdoCommandImpl();
        Watch(cmd);
        cmd.SetDatabase(db);
        cmd.Text = "update Part set Qty = Qty * @factor where Qty > @min";
        cmd.AddParameter("@factor", 3, 1, 0, 0, 0, 2);
        cmd.AddParameter("@min", 3, 1, 0, 0, 0, 6);
        Console.WriteLine("command updated: " + cmd.ExecuteEx());

        var rs = new AdoRecordsetImpl();
        Watch(rs);
        rs.Open(db, "Part", 2);
        // The walk stops on the first false move result or when IsEof reports true; if MoveFirst
        // returns false, the body never runs.
        for (bool ok = rs.MoveFirst(); ok && !rs.IsEof(); ok = rs.MoveNext())
        {
            Console.WriteLine(rs.GetFieldValue("Name") + " " + rs.GetFieldValue("Qty"));
        }
        rs.NewRow();
        rs.SetFieldValue("Name", "screw");
        rs.SetFieldValue("Qty", 7);
        rs.Update();
        rs.SetSort("Qty desc");
        if (rs.FindFirst("Name = 'bolt'", 1))
        {
            rs.SetFieldValue("Qty", 11);
            rs.Update();
        }
        rs.FindNext();
        rs.SetFilter("Name = 'washer'");
        rs.Delete();
        rs.Close();

        var ro = new AdoRecordsetROImpl();
        Watch(ro);
        ro.SetMaxRecords(3);
        ro.Open(db, "select Name, Qty from Part order by Id", 1);
        Console.WriteLine("field: " + ro.GetFieldInfo(1).sName);
        for (bool ok = ro.MoveFirst(); ok && !ro.IsEof(); ok = ro.MoveNext())
        {
            Console.WriteLine(ro.GetFieldValue(0) + " " + ro.GetFieldValue("Qty"));
        }
        ro.Close();
        db.Close();

        // This second database gets no Watch handlers, and its path has ".missing" appended, a
        // file this program never creates; ShowErrors(false) is called before Open.
        var missing = new AdoDatabaseImpl();
        missing.ShowErrors(false);
        if (!missing.Open("Data Source=" + path + ".missing", null, null))
        {
            // Newlines in the error text become spaces, so the message prints on one console line.
            Console.WriteLine("open failed: " + missing.GetLastErrorString().Replace('\n', ' '));
        }
        // The failed open above is only printed and leaves the exit code at 0.
        return 0;
    }
}
