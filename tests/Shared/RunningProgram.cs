using System.Collections.Concurrent;
using System.Diagnostics;

namespace SolbeLor.Agent.Testing;

/// <summary>
/// Starts one of the solution's programs from its build output, the way `dotnet run` does
/// (content root: the project's folder), and keeps what it prints.
/// </summary>
public sealed class RunningProgram : IAsyncDisposable
{
    public static readonly string RepoRoot = FindRepoRoot();
    private static readonly string Configuration =
        new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;

    private readonly Process _process;
    private readonly ConcurrentQueue<string> _lines = new();

    private RunningProgram(Process process)
    {
        _process = process;
        process.OutputDataReceived += (_, e) => { if (e.Data is not null) _lines.Enqueue(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data is not null) _lines.Enqueue(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output => string.Join('\n', _lines);

    public static RunningProgram Start(string projectFolder, string assemblyName, IDictionary<string, string> environment, params string[] args)
    {
        var folder = Path.Combine(RepoRoot, projectFolder);
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(Path.Combine(folder, "bin", Configuration, "net10.0", assemblyName + ".dll"));
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }

        foreach (var (name, value) in environment)
        {
            start.Environment[name] = value;
        }

        return new RunningProgram(Process.Start(start)!);
    }

    /// <summary>
    /// Starts the connector listening on the pipe given, on a copy of the directory seed in the
    /// folder. Its Program.cs reads the JSON settings after the environment, so the tests'
    /// settings come in an environment with no JSON file.
    /// </summary>
    public static RunningProgram StartConnector(string pipeName, string folder)
    {
        var directoryFile = Path.Combine(folder, "directory.json");
        File.Copy(Path.Combine(RepoRoot, "stubs", "DirectoryServices", "directory-seed.json"), directoryFile);
        return Start(
            Path.Combine("src", "SolbeLor.Agent.Connector"),
            "SolbeLor.Agent.Connector",
            new Dictionary<string, string>
            {
                ["ASPNETCORE_ENVIRONMENT"] = "Test",
                ["Kestrel__Endpoints__ConnectorPipe__Url"] = $"http://unix:{Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName)}",
                ["Kestrel__Endpoints__ConnectorPipe__Protocols"] = "Http2",
                ["DirectoryService__Domain"] = "intranet.example.test",
                ["DirectoryService__Container"] = "DC=intranet,DC=example,DC=test",
                ["DirectoryStub__File"] = directoryFile,
                ["ConnectorLogsPath"] = folder,
            });
    }

    /// <summary>
    /// Waits until the program prints a line containing the text, and fails with its output when it
    /// does not.
    /// </summary>
    public async Task WaitForOutputAsync(string text, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!_lines.Any(line => line.Contains(text, StringComparison.Ordinal)))
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException($"No \"{text}\" within {seconds}s. Output:\n{Output}");
            }

            await Task.Delay(100);
        }
    }

    public async Task<int> WaitForExitAsync(int seconds = 60)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        await _process.WaitForExitAsync(timeout.Token);
        _process.WaitForExit();
        return _process.ExitCode;
    }

    public async ValueTask DisposeAsync()
    {
        if (!_process.HasExited)
        {
            _process.Kill(entireProcessTree: true);
            await _process.WaitForExitAsync();
        }

        _process.Dispose();
    }

    private static string FindRepoRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "SolbeLorAgent.slnx")))
        {
            directory = directory.Parent ?? throw new InvalidOperationException("The repository root was not found.");
        }

        return directory.FullName;
    }
}
