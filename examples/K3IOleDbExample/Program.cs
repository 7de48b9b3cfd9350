// The caller's part for K3IOleDb: makes a base from the template, fills a table and reads it back.
using System;
using System.IO;
using K3IOleDb;

class Program
{
    static int Main()
    {
        string path = Path.Combine(Path.GetTempPath(), "K3IOleDbExample.mdb");

        var db = new IOleDb();
        db.Init(false);
        // A false result ends the program with exit code 1; the base is created first and then
        // opened at the same path.
        if (!db.LocCreateBase(path)) return 1;
        db.LocOpenBase(path);
        Console.WriteLine("create: " + db.ExecuteNonQuery("CREATE TABLE [Beam] (Id INT, Length DOUBLE, Name VARCHAR(50))"));
        Console.WriteLine("insert: " + db.ExecuteNonQuery("INSERT INTO [Beam] VALUES (1, 2.5, 'first')"));
        Console.WriteLine("insert: " + db.ExecuteNonQuery("INSERT INTO [Beam] VALUES (2, 4.75, 'second')"));
        Console.WriteLine("count: " + db.ExecuteScalar("SELECT count(*) FROM [Beam]"));
        // NoSuchTable is never created in this program, so this line prints the result for a
        // statement that names an absent table.
        Console.WriteLine("bad statement: " + db.ExecuteNonQuery("INSERT INTO [NoSuchTable] VALUES (1)"));

        var rs = new IOleDbRecordSet();
        rs.Init(false);
        // The recordset opens the file by path and table name on its own, apart from db.
        if (!rs.Open(path, "Beam")) return 1;
        Console.WriteLine("records: " + rs.GetRecordCount());
        rs.MoveFirst();
        // The do-while body runs once right after MoveFirst, before MoveNext is first tried, so
        // the first record is read without a move result being checked.
        do
        {
            // The variables start at 0 and null because C# needs a ref argument to be definitely
            // assigned before the call.
            int id = 0;
            double length = 0;
            string name = null;
            rs.GetFieldValue(0, ref id);
            rs.GetFieldValue(1, ref length);
            rs.GetFieldValue(2, ref name);
            Console.WriteLine(id + " " + length + " " + name);
        } while (rs.MoveNext());
        rs.Close();
        return 0;
    }
}
