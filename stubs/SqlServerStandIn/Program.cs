// Stands in for sqlcmd: mono SqlServerStandIn.exe <database> file.sql [file.sql...] runs each file's batches (split on GO lines).
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono SqlServerStandIn.exe <database> file.sql [file.sql...]");
                return 2;
            }
            using (var conn = new StandInConnection("Initial Catalog=" + args[0]) { CreateIfMissing = true })
            {
                conn.Open();
                using (var c = conn.Inner.CreateCommand()) { c.CommandText = "PRAGMA journal_mode=WAL"; c.ExecuteNonQuery(); }
                for (int f = 1; f < args.Length; f++)
                {
                    string[] batches = Regex.Split(File.ReadAllText(args[f]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    for (int b = 0; b < batches.Length; b++)
                    {
                        if (batches[b].Trim().Length == 0) continue;
                        try
                        {
                            using (var cmd = conn.CreateCommand()) { cmd.CommandText = batches[b]; cmd.ExecuteNonQuery(); }
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("{0}, batch {1}: {2}", args[f], b + 1, e.Message);
                            // Stops at the first failing batch with exit code 1, which sqlcmd does
                            // only with -b; otherwise sqlcmd goes on to the next batch.
                            return 1;
                        }
                    }
                }
            }
            return 0;
        }
    }
}
