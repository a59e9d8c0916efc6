using System.Diagnostics;

public class WmicTests : IDisposable
{
    private readonly Tool tool = new("003_wmic", "wmic");
    /// <summary>
    /// A known process to query for 60 seconds; the tests must end before it does.
    /// </summary>
    private readonly Process sleeper = Process.Start("sleep", "60");

    public void Dispose() => sleeper.Kill();

    private string Log => File.ReadAllText(Path.Combine(tool.WorkDir, "wmic.log"));

    [Fact]
    public void PrintsTheTableForALiveProcess()
    {
        string query = $"select Name, ProcessId from Win32_Process where ProcessId = {sleeper.Id}";
        // A CLASS line, the property names joined by '|', then one row per process.
        var table = (0, $"CLASS: Win32_Process\nName|ProcessId\nsleep|{sleeper.Id}\n");
        Assert.Equal(table, tool.Run("//localhost", query));
        // Without a host argument the local machine is queried, giving the same table.
        Assert.Equal(table, tool.Run(query));
    }

    [Fact]
    public void TakesUserNamespaceAndBackslashHostAndLogsNoPassword()
    {
        // The stub takes only root\cimv2, so the tool must turn the slash form into that before it
        // connects.
        var (code, output) = tool.Run("-u", @"dom\bob%secret", "--namespace", "root/cimv2", @"\\" + Environment.MachineName,
            $"select ProcessId from Win32_Process where ProcessId = {sleeper.Id}");
        Assert.Equal(0, code);
        Assert.EndsWith($"\n{sleeper.Id}\n", output);
        Assert.Contains("user=bob, domain=dom, password=****", Log);
        Assert.DoesNotContain("secret", Log);
    }

    [Fact]
    public void ReportsQueryAndHostErrors()
    {
        var (code, output) = tool.Run("//localhost", "select * from Win32_Nothing where Name = '{x}'");
        Assert.Equal(1, code);
        Assert.Equal("Exception launch :\nInvalid class\n", output);
        // The braces reach the log unchanged.
        Assert.Contains("where Name = '{x}'", Log);

        (code, output) = tool.Run("//elsewhere", "select * from Win32_Process");
        Assert.Equal((1, "Exception launch :\nThe RPC server is unavailable.\n"), (code, output));
    }
}
