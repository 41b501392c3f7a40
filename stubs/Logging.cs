// Stand-in for BepInEx's logging: levels, sources, the listeners every event is handed to, and the
// loader's two listeners, the console's and the disk log's (BepInEx/LogOutput.log).
using System;
using System.Collections.Generic;
using System.IO;

namespace BepInEx.Logging
{
    /// <summary>
    /// Four levels in this stub; BepInEx's LogLevel also has None, Message, Debug and All.
    /// </summary>
    [Flags]
    public enum LogLevel { Fatal = 1, Error = 2, Warning = 4, Info = 16 }

    public interface ILogSource
    {
        string SourceName { get; }
    }

    public interface ILogListener : IDisposable
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        public override string ToString() => $"[{Level}: {Source?.SourceName}] {Data}";
    }

    public class ManualLogSource : ILogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        // A copy of the list, so a listener may add or remove listeners while it is handed an event.
        public void Log(LogLevel level, object data)
        {
            var e = new LogEventArgs(data, level, this);
            foreach (var l in Logger.Listeners.ToArray()) l.LogEvent(this, e);
        }

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static List<ILogListener> Listeners { get; } = new List<ILogListener>();
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    public class ConsoleLogListener : ILogListener
    {
        /// <summary>
        /// Writes the text uncoloured in this stub; BepInEx's console listener sets the console
        /// colour by level first.
        /// </summary>
        public void LogEvent(object sender, LogEventArgs eventArgs) { if (ConsoleManager.ConsoleActive) ConsoleManager.ConsoleStream.WriteLine(eventArgs); }
        public void Dispose() { }
    }

    public class DiskLogListener : ILogListener
    {
        private readonly StreamWriter writer = new StreamWriter(Path.Combine(Paths.BepInExRootPath, "LogOutput.log")) { AutoFlush = true };
        public void LogEvent(object sender, LogEventArgs eventArgs) => writer.WriteLine(eventArgs);
        public void Dispose() => writer.Dispose();
    }
}
