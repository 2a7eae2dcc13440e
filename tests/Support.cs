using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs in a fresh project folder holding the repository's Assets/CraftAR, with the
/// console captured. The code works on paths relative to the current folder.
/// </summary>
public abstract class InProject : IDisposable
{
    static readonly string repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    readonly string previous = Directory.GetCurrentDirectory();
    readonly TextWriter stdout = Console.Out;
    protected readonly StringWriter output = new StringWriter();
    protected readonly string dir = Directory.CreateTempSubdirectory("craftar").FullName;
    protected Host host;

    protected InProject()
    {
        foreach (var file in Directory.GetFiles(Path.Combine(repo, "Assets/CraftAR"), "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".prefab") && !f.EndsWith(".mat")))
        {
            var target = Path.Combine(dir, Path.GetRelativePath(repo, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        Directory.SetCurrentDirectory(dir);
        Console.SetOut(output);
        Application.platform = RuntimePlatform.LinuxEditor;
    }

    public virtual void Dispose()
    {
        Console.SetOut(stdout);
        Directory.SetCurrentDirectory(previous);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Starts the editor host on the project and runs the commands; those before "open" run before
    /// the project opens. Returns what this run printed.
    /// </summary>
    protected string Run(params string[] commands)
    {
        int start = output.ToString().Length;
        host = new Host();
        int open = Array.IndexOf(commands, "open");
        foreach (var c in commands.Take(Math.Max(open, 0)))
        {
            host.Execute(c);
        }
        host.Open();
        return output.ToString().Substring(start) + Then(commands.Skip(open + 1).ToArray());
    }

    /// <summary>Runs more commands in the running host; returns what they printed.</summary>
    protected string Then(params string[] commands)
    {
        int start = output.ToString().Length;
        foreach (var c in commands)
        {
            host.Execute(c);
        }
        return output.ToString().Substring(start);
    }

    protected static void Android() => Write("ProjectSettings/ProjectSettings.json", "{\"activeBuildTarget\": \"Android\"}");

    protected static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, text);
    }

    protected static void Image(string path, int width, int height) => File.WriteAllBytes(path, new Texture2D(width, height).EncodeToJPG());

    protected static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
