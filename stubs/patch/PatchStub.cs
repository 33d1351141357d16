// Stand-in for a patch file, on Windows a self-extracting installer, which can't be had here.
// Run as `<file> /VERYSILENT /DIR="<folder>"`, it puts its install program, install.exe (a copy
// of itself), into the folder. Run as `install.exe <code> [args]`, it appends its arguments and
// folder to the trace file named by the setting SUP_PATCH_TRACE and exits with <code>.
using System;
using System.IO;
using System.Reflection;

static class PatchStub
{
    static int Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "/VERYSILENT" && args[1].StartsWith("/DIR="))
        {
            string folder = args[1].Substring("/DIR=".Length).Trim('"');
            Directory.CreateDirectory(folder);
            File.Copy(Assembly.GetExecutingAssembly().Location, Path.Combine(folder, "install.exe"), true);
            return 0;
        }

        string trace = Environment.GetEnvironmentVariable("SUP_PATCH_TRACE");
        if (!string.IsNullOrEmpty(trace))
        {
            File.AppendAllText(trace, "install " + string.Join(" ", args) + " in " + Environment.CurrentDirectory + Environment.NewLine);
        }
        int code;
        return args.Length > 0 && int.TryParse(args[0], out code) ? code : 0;
    }
}
