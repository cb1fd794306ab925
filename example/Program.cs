// Plays the COM client's part: creates KAcRdicaBD.KAcRdica with its default constructor, as COM
// activation does, and calls it as the client would.
// Arguments: <base address> <station> <user> <password> <provider> <row>
using System;
using KAcRdicaBD;
namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            using (KAcRdica server = new KAcRdica())
            {
                server.Set_Appserver(args[0], args[1]);

                object dataOut;
                string error;
                int code = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + code + " " + Show(dataOut) + " " + error);
                if (code == 1)
                    return;

                int errorCount;
                object ownerData = null;
                server.AS_ApplyUpdates(args[4], args[5], 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors");

                int recsOut;
                object parameters = DBNull.Value;
                object records = server.AS_GetRecords(args[4], -1, out recsOut, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " rows\n" + records);

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
        }

        static string Show(object value)
        {
            return value is object[] ? "{ " + string.Join(", ", (object[])value) + " }" : Convert.ToString(value);
        }
    }
}
