// The host example (stand-in for AutoCAD, not Autodesk code): starts a plug-in the way AutoCAD does and
// runs what the user types on its command line. Usage: mono AcadHost.exe <plug-in dll> [drawing file]
using System;
using System.IO;
using System.Text;
using Autodesk.AutoCAD.StandIn;

namespace AcadHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Synchronous X calls before the first window: without them, dialogs answered back to
            // back can leave Mono's X11 driver waiting while one closes.
            Environment.SetEnvironmentVariable("MONO_XSYNC", "1");
            var output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            Console.SetOut(output);
            HostServices.Output = output;
            if (args.Length < 1 || args.Length > 2)
            {
                output.WriteLine("usage: mono AcadHost.exe <plug-in dll> [drawing file]");
                return 2;
            }
            return new Host(Path.GetFullPath(args[0]), args.Length > 1 ? Path.GetFullPath(args[1]) : null).Run();
        }
    }
}
