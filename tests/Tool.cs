/*
 * Test helper that finds the solution folder by walking up from the test binaries to the first
 * folder holding tools.sln. Each Tool instance gets its own copy of one tool's net48 Debug build.
 * Run can be called any number of times on that copy, with the Env entries set before each call,
 * and returns the exit code together with everything the tool printed.
 */
using System.Diagnostics;

// One tool as a user runs it: its build output copied into a temp folder of its own, which is
// also the working folder, and started there with mono.
sealed class Tool
{
    public static readonly string Root = FindRoot();
    public readonly string WorkDir = Directory.CreateTempSubdirectory().FullName;
    public readonly Dictionary<string, string> Env = new();
    private readonly string name;

    public Tool(string folder, string name)
    {
        this.name = name;
        // The tool must already be built, because this folder is read as it is and a missing
        // folder throws here; only its top-level files are copied, not subfolders.
        foreach (string file in Directory.GetFiles(Path.Combine(Root, folder, "bin", "Debug", "net48")))
            File.Copy(file, Path.Combine(WorkDir, Path.GetFileName(file)));
    }

    public (int Code, string Output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("mono") { WorkingDirectory = WorkDir, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(name + ".exe");
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        foreach (var (key, value) in Env)
            start.Environment[key] = value;
        using Process process = Process.Start(start)!;
        // Stderr is read in the background while stdout is drained, so neither pipe can fill up
        // and stall the child; the result holds all of stdout followed by all of stderr, not
        // interleaved.
        Task<string> errors = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60000), name + " did not end");
        return (process.ExitCode, output + errors.Result);
    }

    private static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "tools.sln")))
            dir = Path.GetDirectoryName(dir)!;
        return dir;
    }
}
