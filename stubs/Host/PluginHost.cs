// Stand-in of the browser page that holds a plug-in: starts one plug-in by name with its InitParams and page address,
// then runs the page's commands the way the page's script and its user drive the plug-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Silverlight;

namespace Host
{
    public class PluginHost
    {
        static readonly Dictionary<string, string> MouseCommands = new Dictionary<string, string>
        {
            { "press", "MouseLeftButtonDown" }, { "release", "MouseLeftButtonUp" }, { "move", "MouseMove" },
            { "enter", "MouseEnter" }, { "leave", "MouseLeave" }, { "rightpress", "MouseRightButtonDown" },
            { "rightrelease", "MouseRightButtonUp" }, { "wheel", "MouseWheel" },
        };

        Application _app;

        public PluginHost(Action<string> output) { HostHooks.Output = output; }

        public void Start(string plugin, IDictionary<string, string> initParams, Uri page)
        {
            _app = HostHooks.Start(Assembly.Load(plugin), initParams, page);
        }

        public void Stop() { HostHooks.Stop(); }

        // Runs one command line; false when it was "quit".
        public bool Execute(string line)
        {
            List<string> words = Split(line);
            if (words.Count == 0) return true;
            string verb = words[0];
            if (verb == "quit") return false;
            if (verb == "sleep")
            {
                Thread.Sleep(int.Parse(words[1]));
                return true;
            }
            if (verb == "function")
            {
                string body = string.Join(" ", words.Skip(2).Select(Quote));
                // A page function defined here ignores the arguments the plug-in passes to it and
                // only re-runs the stored command line. A script function on a real page receives
                // those arguments.
                HostHooks.PageFunctions[words[1]] = args => Run(Split(body));
                return true;
            }
            try
            {
                HostHooks.RunOnUI(() => Run(words));
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                HostHooks.Print("Error: " + ex.GetType().Name + ": " + ex.Message);
            }
            return true;
        }

        object Run(List<string> words)
        {
            string verb = words[0];
            object result = null;
            if (verb == "call" || verb == "get" || verb == "set")
            {
                string[] target = words[1].Split('.');
                object obj = HostHooks.ScriptableObjects[target[0]];
                List<string> args = words.Skip(2).ToList();
                if (verb == "call")
                {
                    MethodInfo m = obj.GetType().GetMethods().FirstOrDefault(x => x.Name == target[1] && x.GetParameters().Length == args.Count);
                    if (m == null) throw new ArgumentException(target[0] + " has no " + target[1] + " taking " + args.Count + " arguments");
                    ParameterInfo[] ps = m.GetParameters();
                    result = m.Invoke(obj, args.Select((a, i) => Convert(a, ps[i].ParameterType)).ToArray());
                    if (m.ReturnType != typeof(void)) HostHooks.Print("= " + result);
                }
                else
                {
                    PropertyInfo p = obj.GetType().GetProperty(target[1]);
                    if (verb == "set") p.SetValue(obj, Convert(args[0], p.PropertyType));
                    else HostHooks.Print("= " + (result = p.GetValue(obj)));
                }
            }
            else if (verb == "click")
            {
                UIElement e = (UIElement)Find(words[1]);
                if (e is Button) HostHooks.Click((Button)e);
                else
                {
                    // A click on anything but a Button sends only a left press and release, both
                    // at (0,0). A real pointer reaching the element would first raise MouseEnter
                    // and MouseMove at its actual position.
                    HostHooks.Mouse(e, "MouseLeftButtonDown", new Point());
                    HostHooks.Mouse(e, "MouseLeftButtonUp", new Point());
                }
            }
            else if (MouseCommands.ContainsKey(verb))
            {
                UIElement e = (UIElement)Find(words[1]);
                double[] n = words.Skip(2).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                Point p = n.Length >= 2 ? new Point(n[0], n[1]) : new Point();
                HostHooks.Mouse(e, MouseCommands[verb], p, verb == "wheel" ? (int)n[n.Length - 1] : 0);
            }
            else if (verb == "show")
            {
                object e = Find(words[1]);
                if (words.Count > 3) e = HostHooks.HitTest((UIElement)e, new Point(double.Parse(words[2], CultureInfo.InvariantCulture), double.Parse(words[3], CultureInfo.InvariantCulture)));
                HostHooks.Print(Show(e, string.Join(" ", words.Skip(1))));
            }
            else if (verb == "type") ((TextBox)Find(words[1])).Text = words[2];
            else if (verb == "message")
            {
                if (!HostHooks.SendMessage(words[1], words[2])) HostHooks.Print("Error: no receiver " + words[1]);
            }
            else if (verb == "capture") HostHooks.Print("Captured: " + HostHooks.Capture(System.IO.File.ReadAllBytes(words[1])));
            else if (verb == "escape") _app.Host.Content.IsFullScreen = false;
            else HostHooks.Print("Error: unknown command " + verb);
            return result;
        }

        // "name" or "name[row,column]" (the topmost child in that cell of a Grid); the plug-in's own, else those of the
        // child windows shown, the last first
        object Find(string reference)
        {
            int bracket = reference.IndexOf('[');
            string name = bracket < 0 ? reference : reference.Substring(0, bracket);
            FrameworkElement root = (FrameworkElement)_app.RootVisual;
            object e = root.Name == name ? root : root.FindName(name);
            for (int i = HostHooks.Windows.Count - 1; e == null && i >= 0; i--) e = HostHooks.Windows[i].FindName(name);
            if (e == null) throw new ArgumentException("no element " + name);
            if (bracket < 0) return e;
            int[] cell = reference.Substring(bracket + 1).TrimEnd(']').Split(',').Select(int.Parse).ToArray();
            return ((Grid)e).Children.Last(c => Grid.GetRow(c) == cell[0] && Grid.GetColumn(c) == cell[1]);
        }

        static string Show(object e, string reference)
        {
            StringBuilder sb = new StringBuilder(e.GetType().Name + " " + reference + ":");
            sb.Append(Properties(e));
            DependencyObject d = e as DependencyObject;
            if (d != null && d.ReadLocalValue(Canvas.LeftProperty) != DependencyProperty.UnsetValue)
                sb.Append(" Left=" + Canvas.GetLeft((UIElement)d).ToString(CultureInfo.InvariantCulture) + " Top=" + Canvas.GetTop((UIElement)d).ToString(CultureInfo.InvariantCulture));
            if (e is System.Windows.Media.TransformGroup)
                sb.Append(" Children=" + string.Join("|", ((System.Windows.Media.TransformGroup)e).Children.Select(t => t.GetType().Name + Properties(t))));
            if (e is Panel) sb.Append(" Children=" + ((Panel)e).Children.Count);
            MediaElement m = e as MediaElement;
            if (m != null) sb.Append(" VideoSamples=" + m.SampleCount(System.Windows.Media.MediaStreamType.Video) + " AudioSamples=" + m.SampleCount(System.Windows.Media.MediaStreamType.Audio));
            if (e is ItemsControl) sb.Append(" Items=" + string.Join("|", ((ItemsControl)e).Items.Select(i => i is ContentControl ? ((ContentControl)i).Content : i)));
            return sb.ToString();
        }

        static string Properties(object e)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string name in new[] { "Visibility", "Opacity", "Width", "Height", "IsEnabled", "IsChecked", "Text", "Content", "Fill", "Stroke", "Tag", "Cursor", "Source", "Volume",
                "X", "Y", "ScaleX", "ScaleY", "CenterX", "CenterY" })
            {
                PropertyInfo p = e.GetType().GetProperty(name);
                object v = p == null ? null : p.GetValue(e);
                if (v != null && !(v is double && double.IsNaN((double)v))) sb.Append(" " + name + "=" + System.Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        static object Convert(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static string Quote(string word)
        {
            return "\"" + word.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        }

        // words separated by blanks; "..." holds blanks, with \n, \" and \\ inside
        public static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder w = null;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '\\' && i + 1 < line.Length)
                {
                    char n = line[++i];
                    w.Append(n == 'n' ? '\n' : n);
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    if (w == null) w = new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (w != null) words.Add(w.ToString());
                    w = null;
                }
                else (w = w ?? new StringBuilder()).Append(c);
            }
            if (w != null) words.Add(w.ToString());
            return words;
        }
    }
}
