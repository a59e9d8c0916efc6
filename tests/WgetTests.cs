/*
 * Tests 002_wget against an HttpListener on a free loopback port, started for each test instance.
 * A zip must unpack into a folder named after it, a FALSE third argument or a non-zip file leaves
 * the download as it is, and a 404 or missing arguments give exit codes 1 and 255. xUnit creates a
 * new instance for each test, so each test gets its own tool folder and server, which Dispose
 * closes.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class WgetTests : IDisposable
{
    private readonly Tool tool = new("002_wget", "wget");
    private readonly HttpListener server = new();
    private readonly string url;

    // Serves the zip at /arch.zip and a text at /note.txt on 127.0.0.1; any other path answers 404.
    public WgetTests()
    {
        tool.Env["systemroot"] = Path.Combine(Tool.Root, "stubs");
        // MONO_IOMAP=all has Mono map backslashes and letter case in file paths.
        tool.Env["MONO_IOMAP"] = "all";

        var archive = new MemoryStream();
        // leaveOpen is true so that the MemoryStream stays usable after the archive is disposed;
        // disposing writes the zip's central directory, so ToArray has to come after this block.
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
        {
            foreach (var (name, text) in new[] { ("a.txt", "alpha"), ("sub/b.txt", "beta") })
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write(text);
        }
        var files = new Dictionary<string, byte[]> { ["/arch.zip"] = archive.ToArray(), ["/note.txt"] = Encoding.UTF8.GetBytes("note") };

        // Binding port 0 lets the system choose a free port, which is released just before the
        // HttpListener claims it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        server.Prefixes.Add(url);
        server.Start();
        Task.Run(async () =>
        {
            while (server.IsListening)
            {
                // Once Dispose closes the server, this await throws, which ends the serving task.
                HttpListenerContext context = await server.GetContextAsync();
                if (files.TryGetValue(context.Request.Url!.AbsolutePath, out byte[]? body))
                    await context.Response.OutputStream.WriteAsync(body);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });
    }

    public void Dispose() => server.Close();

    [Fact]
    public void UnpacksADownloadedZipIntoTheFolderNamedAfterIt()
    {
        Assert.Equal(0, tool.Run(url + "arch.zip", "arch.zip").Code);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(tool.WorkDir, "arch", "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(tool.WorkDir, "arch", "sub", "b.txt")));
    }

    [Fact]
    public void SavesWithoutUnpackingWhenAskedNotToOrNotAZip()
    {
        Assert.Equal((0, ""), tool.Run(url + "arch.zip", "arch.zip", "FALSE"));
        Assert.True(File.Exists(Path.Combine(tool.WorkDir, "arch.zip")));
        Assert.False(Directory.Exists(Path.Combine(tool.WorkDir, "arch")));

        var (code, output) = tool.Run(url + "note.txt", "note.txt");
        Assert.Equal(0, code);
        Assert.Equal("note", File.ReadAllText(Path.Combine(tool.WorkDir, "note.txt")));
        Assert.Contains("Unzip file is requested, but this file is nor a zip file", output);
    }

    [Fact]
    public void FailuresHaveTheirOwnExitCodes()
    {
        var (code, output) = tool.Run(url + "missing.zip", "missing.zip");
        Assert.Equal(1, code);
        Assert.Contains("Exception launched in wget download...", output);

        (code, output) = tool.Run();
        Assert.Equal(255, code);
        Assert.Contains("WGET arg1 arg2 [true|false]", output);
    }
}
