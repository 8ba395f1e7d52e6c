// STAND-IN: the browser engine that Mono's System.Windows.Forms.WebBrowser hosts.
// Debian's Mono has no engine; with MONO_BROWSER_ENGINE=webkit Mono loads the assembly
// "mono-webkit" and creates Mono.WebKit.WebBrowser from it. This stand-in draws nothing: it reads
// each page over HTTP as UTF-8, parses it with HtmlAgilityPack, and raises the load events on the
// form's thread, so that the program's browsers load, complete and give their documents.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;
using Html = HtmlAgilityPack;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Document document;
        private SynchronizationContext context;

        internal static System.Exception Unused()
        {
            return new NotSupportedException("Not provided by the browser-engine stand-in.");
        }

        public bool Load(IntPtr handle, int width, int height)
        {
            // The control that hosts the engine has installed the form thread's context by now.
            context = SynchronizationContext.Current;
            document = new Document(this, "", "about:blank");
            return true;
        }

        /// <summary>
        /// The text becomes the document at once; the load events follow on the form's thread
        /// after the call that started the load has returned, as a real browser's do.
        /// </summary>
        internal void LoadDocument(string html, string url)
        {
            document = new Document(this, html, url);
            context.Post(delegate { RaiseLoad(url); }, null);
        }

        private void RaiseLoad(string url)
        {
            if (LoadStarted != null) LoadStarted(this, new LoadStartedEventArgs(url, ""));
            if (LoadCommited != null) LoadCommited(this, new LoadCommitedEventArgs(url));
            if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(url));
        }

        /// <summary>
        /// Mono's wrapper reloads whenever a browser is shown, hidden, enabled or disabled, and
        /// until the load finishes it gives no Document. The document stays as it was loaded and
        /// completes again at once, so a Document read right after a dialog is still there.
        /// </summary>
        public void Reload(ReloadOption option)
        {
            RaiseLoad(document.Url);
        }

        public void Go(string url)
        {
            string html = "";
            try
            {
                WebClient client = new WebClient();
                client.Encoding = Encoding.UTF8;
                html = client.DownloadString(url);
            }
            catch (System.Exception)
            {
                // A page that cannot be read completes as an empty document.
            }
            LoadDocument(html, url);
        }

        public void Go(string url, LoadFlags flags) { Go(url); }
        // Every page is read at once, so there is never a load to stop.
        public void Stop() { }
        public void Reload() { Reload(ReloadOption.None); }

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public bool Initialized { get { return document != null; } }
        public IDocument Document { get { return document; } }
        public INavigation Navigation { get { return this; } }
        /// <summary>
        /// Offline always reads false and a value set is dropped, where an engine keeps the value
        /// it is given.
        /// </summary>
        public bool Offline { get { return false; } set { } }
        /// <summary>
        /// No history is kept. CanGoBack and CanGoForward stay false and HistoryCount stays 0 after
        /// any number of Go calls, unlike a browser engine, whose history grows with each page it
        /// goes to.
        /// </summary>
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        /// <summary>
        /// Handlers for keys, mouse, focus, alerts, progress, status and navigation requests are
        /// dropped and never raised. A browser engine raises these for user input and page
        /// activity.
        /// </summary>
        public event NodeEventHandler KeyDown { add { } remove { } }
        public event NodeEventHandler KeyPress { add { } remove { } }
        public event NodeEventHandler KeyUp { add { } remove { } }
        public event NodeEventHandler MouseClick { add { } remove { } }
        public event NodeEventHandler MouseDoubleClick { add { } remove { } }
        public event NodeEventHandler MouseDown { add { } remove { } }
        public event NodeEventHandler MouseEnter { add { } remove { } }
        public event NodeEventHandler MouseLeave { add { } remove { } }
        public event NodeEventHandler MouseMove { add { } remove { } }
        public event NodeEventHandler MouseUp { add { } remove { } }
        public event EventHandler Focus { add { } remove { } }
        public event CreateNewWindowEventHandler CreateNewWindow { add { } remove { } }
        public event AlertEventHandler Alert { add { } remove { } }
        public event ProgressChangedEventHandler ProgressChanged { add { } remove { } }
        public event StatusChangedEventHandler StatusChanged { add { } remove { } }
        public event SecurityChangedEventHandler SecurityChanged { add { } remove { } }
        public event ContextMenuEventHandler ContextMenuShown { add { } remove { } }
        public event NavigationRequestedEventHandler NavigationRequested { add { } remove { } }

        /// <summary>
        /// Rendering given HTML and running script throw NotSupportedException here, where an
        /// engine would show the HTML or run the script. A page comes in only through Go or by
        /// setting the document element's OuterHTML.
        /// </summary>
        public void Render(byte[] data) { throw Unused(); }
        public void Render(string html) { throw Unused(); }
        public void Render(string html, string uri, string contentType) { throw Unused(); }
        public void ExecuteScript(string script) { throw Unused(); }
        public IWindow Window { get { throw Unused(); } }
        public bool Back() { throw Unused(); }
        public bool Forward() { throw Unused(); }
        public void Home() { throw Unused(); }
        public void Go(int index) { throw Unused(); }
        public void Go(int index, bool relative) { throw Unused(); }
    }

    /// <summary>
    /// Elements, and the text nodes that a walk over siblings may meet, as HtmlAgilityPack holds
    /// them.
    /// </summary>
    public class Element : IElement
    {
        internal readonly WebBrowser browser;
        internal readonly Html.HtmlNode node;

        internal Element(WebBrowser browser, Html.HtmlNode node)
        {
            this.browser = browser;
            this.node = node;
        }

        private Element Wrap(Html.HtmlNode other)
        {
            // Whitespace between tags is no node, as the original host's browser had it.
            while (other != null && other.NodeType == Html.HtmlNodeType.Text && string.IsNullOrWhiteSpace(other.InnerText))
            {
                other = other.NextSibling;
            }
            return other == null ? null : new Element(browser, other);
        }

        private Nodes List(System.Collections.Generic.IEnumerable<Html.HtmlNode> nodes)
        {
            Nodes list = new Nodes();
            foreach (Html.HtmlNode each in nodes)
            {
                list.Add(new Element(browser, each));
            }
            return list;
        }

        public string GetAttribute(string name)
        {
            // A missing attribute gives an empty string here, and entities in the value are
            // decoded.
            return Html.HtmlEntity.DeEntitize(node.GetAttributeValue(name.ToLowerInvariant(), ""));
        }

        public void SetAttribute(string name, string value) { node.SetAttributeValue(name.ToLowerInvariant(), value); }
        public bool HasAttribute(string name) { return node.Attributes.Contains(name.ToLowerInvariant()); }

        public IElementCollection GetElementsByTagName(string name)
        {
            return List(node.Descendants(name.ToLowerInvariant()));
        }

        public IElementCollection Children
        {
            get { return List(node.ChildNodes.Where(each => each.NodeType == Html.HtmlNodeType.Element)); }
        }

        public INode FirstChild { get { return Wrap(node.FirstChild); } }
        public INode Next { get { return Wrap(node.NextSibling); } }
        public INode Parent { get { return node.ParentNode == null ? null : new Element(browser, node.ParentNode); } }
        public string TagName { get { return node.Name.ToUpperInvariant(); } }
        /// <summary>
        /// Setting InnerText throws here, where the DOM replaces the element's content with that
        /// text.
        /// </summary>
        public string InnerText { get { return Html.HtmlEntity.DeEntitize(node.InnerText); } set { throw WebBrowser.Unused(); } }
        public string InnerHTML { get { return node.InnerHtml; } set { node.InnerHtml = value; } }
        public string OuterHTML { get { return node.OuterHtml; } set { SetOuterHTML(value); } }

        /// <summary>
        /// The element is replaced in its document by what the text holds.
        /// </summary>
        protected virtual void SetOuterHTML(string value)
        {
            Html.HtmlDocument parsed = new Html.HtmlDocument();
            parsed.LoadHtml(value);
            foreach (Html.HtmlNode each in parsed.DocumentNode.ChildNodes.ToList())
            {
                node.ParentNode.InsertBefore(each, node);
            }
            node.Remove();
        }

        public override bool Equals(object obj)
        {
            Element other = obj as Element;
            return other != null && other.node == node;
        }

        public override int GetHashCode() { return node.GetHashCode(); }

        public IElement AppendChild(IElement child) { throw WebBrowser.Unused(); }
        public void Blur() { throw WebBrowser.Unused(); }
        public void Focus() { throw WebBrowser.Unused(); }
        public void ScrollIntoView(bool alignWithTop) { throw WebBrowser.Unused(); }
        public NodeType Type { get { throw WebBrowser.Unused(); } }
        public string LocalName { get { throw WebBrowser.Unused(); } }
        public IElementCollection All { get { throw WebBrowser.Unused(); } }
        public int ClientWidth { get { throw WebBrowser.Unused(); } }
        public int ClientHeight { get { throw WebBrowser.Unused(); } }
        public int ScrollHeight { get { throw WebBrowser.Unused(); } }
        public int ScrollWidth { get { throw WebBrowser.Unused(); } }
        public int ScrollLeft { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public int ScrollTop { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public int OffsetHeight { get { throw WebBrowser.Unused(); } }
        public int OffsetWidth { get { throw WebBrowser.Unused(); } }
        public int OffsetLeft { get { throw WebBrowser.Unused(); } }
        public int OffsetTop { get { throw WebBrowser.Unused(); } }
        public IElement OffsetParent { get { throw WebBrowser.Unused(); } }
        public string OuterText { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public string Style { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public int TabIndex { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public bool Disabled { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public Stream ContentStream { get { throw WebBrowser.Unused(); } }
        public INode InsertBefore(INode newChild, INode refChild) { throw WebBrowser.Unused(); }
        public INode ReplaceChild(INode newChild, INode oldChild) { throw WebBrowser.Unused(); }
        public INode RemoveChild(INode child) { throw WebBrowser.Unused(); }
        public INode AppendChild(INode child) { throw WebBrowser.Unused(); }
        public void FireEvent(string eventName) { throw WebBrowser.Unused(); }
        public void AttachEventHandler(string eventName, EventHandler handler) { throw WebBrowser.Unused(); }
        public void DetachEventHandler(string eventName, EventHandler handler) { throw WebBrowser.Unused(); }
        public void AttachEventHandler(string eventName, Delegate handler) { throw WebBrowser.Unused(); }
        public void DetachEventHandler(string eventName, Delegate handler) { throw WebBrowser.Unused(); }
        public IAttributeCollection Attributes { get { throw WebBrowser.Unused(); } }
        public INodeList ChildNodes { get { throw WebBrowser.Unused(); } }
        public INode LastChild { get { throw WebBrowser.Unused(); } }
        public IDocument Owner { get { throw WebBrowser.Unused(); } }
        public INode Previous { get { throw WebBrowser.Unused(); } }
        public string Value { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public IntPtr AccessibleObject { get { throw WebBrowser.Unused(); } }
        public event NodeEventHandler Click { add { } remove { } }
        public event NodeEventHandler DoubleClick { add { } remove { } }
        public event NodeEventHandler KeyDown { add { } remove { } }
        public event NodeEventHandler KeyPress { add { } remove { } }
        public event NodeEventHandler KeyUp { add { } remove { } }
        public event NodeEventHandler MouseDown { add { } remove { } }
        public event NodeEventHandler MouseEnter { add { } remove { } }
        public event NodeEventHandler MouseLeave { add { } remove { } }
        public event NodeEventHandler MouseMove { add { } remove { } }
        public event NodeEventHandler MouseOver { add { } remove { } }
        public event NodeEventHandler MouseUp { add { } remove { } }
        public event NodeEventHandler OnFocus { add { } remove { } }
        public event NodeEventHandler OnBlur { add { } remove { } }
    }

    /// <summary>
    /// A loaded page. It is its own document element: that element's OuterHTML is the whole
    /// loaded text, text after the closing html tag included, and setting it loads a new page.
    /// </summary>
    public class Document : Element, IDocument
    {
        private readonly string url;

        internal Document(WebBrowser browser, string html, string url)
            : base(browser, Parse(html))
        {
            this.url = url;
        }

        private static Html.HtmlNode Parse(string html)
        {
            Html.HtmlDocument parsed = new Html.HtmlDocument();
            parsed.LoadHtml(html);
            return parsed.DocumentNode;
        }

        protected override void SetOuterHTML(string value) { browser.LoadDocument(value, "about:blank"); }

        public IElement DocumentElement { get { return this; } }
        public string Url { get { return url; } }
        public IElement Body { get { throw WebBrowser.Unused(); } }

        public IAttribute CreateAttribute(string name) { throw WebBrowser.Unused(); }
        public IElement CreateElement(string tagName) { throw WebBrowser.Unused(); }
        /// <summary>
        /// GetElementById throws here, unlike the DOM method, which gives the element with that id,
        /// or null.
        /// </summary>
        public IElement GetElementById(string id) { throw WebBrowser.Unused(); }
        public IElement GetElement(int x, int y) { throw WebBrowser.Unused(); }
        public void Write(string text) { throw WebBrowser.Unused(); }
        public string InvokeScript(string script) { throw WebBrowser.Unused(); }
        public IElement Active { get { throw WebBrowser.Unused(); } }
        public string ActiveLinkColor { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public IElementCollection Anchors { get { throw WebBrowser.Unused(); } }
        public IElementCollection Applets { get { throw WebBrowser.Unused(); } }
        public string Background { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public string BackColor { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public string Charset { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public string Cookie { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public IDocumentType DocType { get { throw WebBrowser.Unused(); } }
        public string Domain { get { throw WebBrowser.Unused(); } }
        public string ForeColor { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public IElementCollection Forms { get { throw WebBrowser.Unused(); } }
        public IElementCollection Images { get { throw WebBrowser.Unused(); } }
        public IDOMImplementation Implementation { get { throw WebBrowser.Unused(); } }
        public string LinkColor { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public IElementCollection Links { get { throw WebBrowser.Unused(); } }
        public IStylesheetList Stylesheets { get { throw WebBrowser.Unused(); } }
        public string Title { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public string VisitedLinkColor { get { throw WebBrowser.Unused(); } set { throw WebBrowser.Unused(); } }
        public IWindow Window { get { throw WebBrowser.Unused(); } }
        public event EventHandler LoadStopped { add { } remove { } }
    }

    public class Nodes : ArrayList, IElementCollection
    {
        INode INodeList.this[int index] { get { return (INode)this[index]; } set { this[index] = value; } }
        IElement IElementCollection.this[int index] { get { return (IElement)this[index]; } set { this[index] = value; } }
    }
}
