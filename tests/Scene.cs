using System.IO;
using UnityEngine;
using Xunit;

// Unity's statics (Time.timeScale, Application.dataPath, the logger) are global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets its own Assets folder, as Unity's Application.dataPath, with the CSV folder the scripts write to.
public abstract class Scene
{
    protected Scene()
    {
        Application.dataPath = Directory.CreateTempSubdirectory("Assets").FullName;
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "CSV"));
    }

    protected static string[] csvLines(string name) =>
        File.ReadAllText(Path.Combine(Application.dataPath, "CSV", name + ".csv")).Trim().Split('\n');
}

// Stands where Unity's console is, to read what the scripts log.
public class LogCapture : ILogHandler
{
    public readonly System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
    public readonly System.Collections.Generic.List<System.Exception> exceptions = new System.Collections.Generic.List<System.Exception>();

    public void LogFormat(LogType logType, Object context, string format, params object[] args) =>
        lines.Add(logType + " " + string.Format(format, args));

    public void LogException(System.Exception exception, Object context) => exceptions.Add(exception);
}
