// Stand-in of the Silverlight runtime (System.Windows.Browser): the page around the plug-in. What the plug-in does to
// the page is printed by the host; page functions are answered by the host (Silverlight.HostHooks).
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class ScriptableTypeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, Inherited = false)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
        public string ScriptAlias { get; set; }
    }

    public class ScriptObject
    {
        public virtual object Invoke(string name, params object[] args)
        {
            return Silverlight.HostHooks.InvokePageFunction(name, args);
        }
    }

    public class HtmlEventArgs : EventArgs
    {
        public bool DefaultPrevented { get; private set; }
        public void PreventDefault() { DefaultPrevented = true; }
    }

    // the page's DOM events the plug-in listens to; the host raises none of them
    public class HtmlObject : ScriptObject
    {
        public bool AttachEvent(string eventName, EventHandler<HtmlEventArgs> handler) { return true; }
    }

    public class HtmlElement : HtmlObject
    {
        readonly Dictionary<string, string> _style = new Dictionary<string, string>();
        readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        internal HtmlElement(string id) { Id = id; }
        public string Id { get; private set; }

        public void SetStyleAttribute(string name, string value)
        {
            _style[name] = value;
            Silverlight.HostHooks.Print("Style: " + Id + "." + name + " = " + value);
        }

        public string GetStyleAttribute(string name) { string v; return _style.TryGetValue(name, out v) ? v : null; }

        public void SetAttribute(string name, string value)
        {
            _attributes[name] = value;
            Silverlight.HostHooks.Print("Attribute: " + Id + "." + name + " = " + value);
        }

        public string GetAttribute(string name) { string v; return _attributes.TryGetValue(name, out v) ? v : null; }
    }

    public class HtmlDocument : HtmlObject
    {
        public Uri DocumentUri { get { return Silverlight.HostHooks.DocumentUri; } }

        // the page holds whatever element its script names
        public HtmlElement GetElementById(string id)
        {
            HtmlElement e;
            // An id the page lacks gets a new element here, where Silverlight would return null.
            if (!Silverlight.HostHooks.PageElements.TryGetValue(id, out e))
                Silverlight.HostHooks.PageElements[id] = e = new HtmlElement(id);
            return e;
        }
    }

    public class HtmlWindow : HtmlObject
    {
        public void Alert(string alertText) { Silverlight.HostHooks.Print("Alert: " + alertText); }

        /// <summary>
        /// Only prints the code and returns null; Silverlight runs the script in the page and
        /// returns its result.
        /// </summary>
        public object Eval(string code)
        {
            Silverlight.HostHooks.Print("Eval: " + code);
            return null;
        }

        public void Navigate(Uri navigateToUri) { Silverlight.HostHooks.Print("Navigate: " + navigateToUri); }
    }

    public static class HtmlPage
    {
        static readonly HtmlDocument _document = new HtmlDocument();
        static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlDocument Document { get { return _document; } }
        public static HtmlWindow Window { get { return _window; } }
        /// <summary>
        /// Fixed to true in this stub; in Silverlight it is false when the page does not allow the
        /// plug-in HTML access.
        /// </summary>
        public static bool IsEnabled { get { return true; } }

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            Silverlight.HostHooks.ScriptableObjects[scriptKey] = instance;
        }
    }
}
