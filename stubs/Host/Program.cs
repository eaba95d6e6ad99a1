// Stand-in of the browser page: `Host <Plugin> [key=value ...] [--page URL] [--save DIR]`, then commands on standard
// input (see README).
using System;
using System.Collections.Generic;
using Silverlight;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Host <TimeScheduleTable|GetSlimPlayer|SDBackup|WebViewer> [key=value ...] [--page URL] [--save DIR]");
                return 2;
            }
            Dictionary<string, string> initParams = new Dictionary<string, string>();
            Uri page = new Uri("http://127.0.0.1/");
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--page") page = new Uri(args[++i]);
                else if (args[i] == "--save") HostHooks.SaveFolder = args[++i];
                else
                {
                    int eq = args[i].IndexOf('=');
                    initParams[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
                }
            }
            PluginHost host = new PluginHost(Console.WriteLine);
            host.Start(args[0], initParams, page);
            Console.WriteLine("Started " + args[0]);
            string line;
            while ((line = Console.ReadLine()) != null && host.Execute(line))
            {
            }
            host.Stop();
            // the page is closed: the plug-in's own threads end with it, as in the browser
            Environment.Exit(0);
            return 0;
        }
    }
}
