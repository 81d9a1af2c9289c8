// Stands in for the updater RaldalinUpgrade.exe: it only logs that it was started, and with which arguments,
// to <its folder>/../Log/RaldalinUpgrade.log.
using System;
using System.IO;

namespace RaldalinUpgrade
{
    static class Program
    {
        static void Main(string[] args)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Log");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "RaldalinUpgrade.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " started, arguments: " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
