/// <summary>
/// Runs 001_CreateEventSource against a folder store set through MONO_EVENTLOG_TYPE: two runs must
/// both exit 0 silently, creating Application/ShinkenService.EventLog; a store path inside a plain
/// file must exit 1 with an "already exists" message.
/// </summary>
public class CreateEventSourceTests
{
    [Fact]
    public void RegistersTheSourceQuietlyAndFailsOnErrors()
    {
        var tool = new Tool("001_CreateEventSource", "CreateEventSource");
        string store = Directory.CreateDirectory(Path.Combine(tool.WorkDir, "store")).FullName;
        tool.Env["MONO_EVENTLOG_TYPE"] = "local:" + store;

        Assert.Equal((0, ""), tool.Run());
        Assert.True(Directory.Exists(Path.Combine(store, "Application", "ShinkenService.EventLog")));
        Assert.Equal((0, ""), tool.Run());

        string file = Path.Combine(tool.WorkDir, "file");
        File.WriteAllText(file, "");
        tool.Env["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(file, "store");
        var (code, output) = tool.Run();
        Assert.Equal(1, code);
        Assert.Contains(file + "' already exists", output);
    }
}
