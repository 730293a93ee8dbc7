// The start: plays the desktop client, which on Windows creates KNmMemgr through COM.
// Usage: Example.exe HOST PORT USER PASSWORD
using System;
using KNmMemgrBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmMemgr memgr = new KNmMemgr();
            // Arguments are indexed unchecked: fewer than two fail here, fewer than four at the
            // login below.
            memgr.Set_Appserver(args[0], args[1]);
            object data_out;
            string error;
            // Only a result of 1 counts as refused; error then holds the server's reason, and the
            // program exits with 1.
            if (memgr.ProgramLogin(new object[] { args[2], args[3] }, out data_out, out error) == 1)
            {
                Console.WriteLine("ProgramLogin refused: " + error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + string.Join(" ", (object[])data_out));
            // The result codes of both calls go unread; the four values after the SQL text fill
            // @p1 to @p4 in order.
            memgr.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CIUDADES (CODIGO TEXT, NOMBRE TEXT)" }, out data_out, out error);
            memgr.EjecutarSQL(new object[] { "INSERT INTO CIUDADES VALUES (@p1, @p2), (@p3, @p4)", "BOG", "Bogota", "MED", "Medellin" }, out data_out, out error);
            int recs;
            object prms = DBNull.Value, owner = null;
            // Count -1 asks for every row; a null CommandText with DBNull params reads the whole
            // CIUDADES table.
            object rows = memgr.AS_GetRecords("CIUDADES", -1, out recs, 0, null, ref prms, ref owner);
            Console.WriteLine("AS_GetRecords CIUDADES (" + recs + " rows):\n" + rows);
            Console.WriteLine("BuscarFechaServidor: " + memgr.BuscarFechaServidor());
            memgr.Dispose();
            return 0;
        }
    }
}
