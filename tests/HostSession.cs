using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Xunit;

namespace Tests
{
    // The plug-ins share the Silverlight stand-in's page and UI thread: tests that start one run one at a time.
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection { }

    // A plug-in started by the host stand-in as the browser page starts it, driven by the page's commands.
    public sealed class HostSession : IDisposable
    {
        readonly List<string> _lines = new List<string>();
        readonly PluginHost _host;

        public HostSession(string plugin, string page = "http://127.0.0.1/", params string[] initParams)
        {
            // The plug-in's own threads print too, so every access to _lines locks it.
            _host = new PluginHost(line => { lock (_lines) _lines.Add(line); });
            // Each parameter is split at its first '=', so a value may contain '='. A parameter
            // without '=' throws, and so does a duplicate key.
            _host.Start(plugin, initParams.Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]), new Uri(page));
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while more lines
        /// arrive.
        /// </summary>
        public List<string> Lines { get { lock (_lines) return _lines.ToList(); } }

        // Runs the commands and returns what they printed.
        public List<string> Run(params string[] commands)
        {
            // Lines the plug-in's threads print while the commands run are returned as well.
            int start = Lines.Count;
            foreach (string c in commands) _host.Execute(c);
            return Lines.Skip(start).ToList();
        }

        // The value the last of the commands printed ("= value").
        public string Value(params string[] commands)
        {
            // Throws if no printed line starts with "= ".
            return Run(commands).Last(l => l.StartsWith("= ")).Substring(2);
        }

        // Waits (up to 20 s) for a line, printed by a command or by the plug-in's own threads, that starts with the
        // prefix, looking from line number start on; returns it.
        public string WaitFor(string prefix, int start = 0)
        {
            // Polls every 20 ms, about 1000 times.
            for (int waited = 0; waited < 20000; waited += 20)
            {
                string line = Lines.Skip(start).FirstOrDefault(l => l.StartsWith(prefix));
                if (line != null) return line;
                System.Threading.Thread.Sleep(20);
            }
            throw new TimeoutException("no line " + prefix + " in " + string.Join(" | ", Lines.Skip(start)));
        }

        public void Dispose() { _host.Stop(); }
    }
}
