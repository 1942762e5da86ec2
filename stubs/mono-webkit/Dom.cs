// Document and body element of the stand-in mono-webkit engine (see WebBrowser.cs): the body keeps its
// HTML and style and writes each new HTML to standard output. Members WinForms never calls throw.
using System;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events of the interfaces that this engine never raises

namespace Mono.WebKit
{
    public abstract class Node : INode
    {
        public IntPtr AccessibleObject { get { return IntPtr.Zero; } }
        public IAttributeCollection Attributes { get { throw new NotSupportedException(); } }
        public INodeList ChildNodes { get { throw new NotSupportedException(); } }
        /// <summary>
        /// FirstChild through Parent are always null here, so the body never shows up as a child of
        /// the document, unlike in a real DOM tree.
        /// </summary>
        public INode FirstChild { get { return null; } }
        public INode LastChild { get { return null; } }
        public INode Next { get { return null; } }
        public INode Previous { get { return null; } }
        public INode Parent { get { return null; } }
        public abstract IDocument Owner { get; }
        public abstract string LocalName { get; }
        public abstract NodeType Type { get; }
        public string Value { get; set; }

        public INode AppendChild(INode child) { throw new NotSupportedException(); }
        public INode InsertBefore(INode newChild, INode refChild) { throw new NotSupportedException(); }
        public INode RemoveChild(INode child) { throw new NotSupportedException(); }
        public INode ReplaceChild(INode newChild, INode oldChild) { throw new NotSupportedException(); }
        public void AttachEventHandler(string eventName, Delegate handler) { }
        public void AttachEventHandler(string eventName, EventHandler handler) { }
        public void DetachEventHandler(string eventName, Delegate handler) { }
        public void DetachEventHandler(string eventName, EventHandler handler) { }
        public void FireEvent(string eventName) { }

        public event NodeEventHandler Click;
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnBlur;
        public event NodeEventHandler OnFocus;
    }

    public class Document : Node, IDocument
    {
        private Element _body;

        public Document()
        {
            _body = new Element(this, "BODY");
        }

        internal void Open(string url)
        {
            Url = url;
            _body = new Element(this, "BODY");
        }

        public string Url { get; private set; }
        public string Title { get; set; }
        public IElement Body { get { return _body; } }
        public IElement DocumentElement { get { return _body; } }
        public override IDocument Owner { get { return this; } }
        public override string LocalName { get { return "#document"; } }
        public override NodeType Type { get { return NodeType.Document; } }

        public string ActiveLinkColor { get; set; }
        public string BackColor { get; set; }
        public string Background { get; set; }
        public string Charset { get; set; }
        public string Cookie { get; set; }
        public string ForeColor { get; set; }
        public string LinkColor { get; set; }
        public string VisitedLinkColor { get; set; }
        public string Domain { get { return ""; } }
        public IElement Active { get { return _body; } }
        public IElementCollection Anchors { get { throw new NotSupportedException(); } }
        public IElementCollection Applets { get { throw new NotSupportedException(); } }
        public IElementCollection Forms { get { throw new NotSupportedException(); } }
        public IElementCollection Images { get { throw new NotSupportedException(); } }
        public IElementCollection Links { get { throw new NotSupportedException(); } }
        public IDocumentType DocType { get { throw new NotSupportedException(); } }
        public IDOMImplementation Implementation { get { throw new NotSupportedException(); } }
        public IStylesheetList Stylesheets { get { throw new NotSupportedException(); } }
        public IWindow Window { get { throw new NotSupportedException(); } }

        public IAttribute CreateAttribute(string name) { throw new NotSupportedException(); }
        public IElement CreateElement(string tagName) { throw new NotSupportedException(); }
        public IElement GetElement(int x, int y) { return _body; }
        /// <summary>
        /// GetElementById always gives null, and GetElement gives the body whatever the point,
        /// where a real engine looks elements up.
        /// </summary>
        public IElement GetElementById(string id) { return null; }
        public IElementCollection GetElementsByTagName(string id) { throw new NotSupportedException(); }
        public string InvokeScript(string script) { throw new NotSupportedException(); }
        public void Write(string text) { _body.InnerHTML += text; }

        public event EventHandler LoadStopped;
    }

    public class Element : Node, IElement
    {
        private readonly Document _owner;
        private readonly string _tagName;
        private string _innerHtml = "";

        public Element(Document owner, string tagName)
        {
            _owner = owner;
            _tagName = tagName;
        }

        public string InnerHTML
        {
            get { return _innerHtml; }
            // The setter stores the text as is, without parsing it into child nodes. It prints the
            // text to standard output only when it differs from the stored HTML, and null counts
            // as empty.
            set
            {
                string html = value ?? "";
                if (html != _innerHtml)
                {
                    Console.Out.WriteLine(html);
                    Console.Out.Flush();
                }
                _innerHtml = html;
            }
        }

        /// <summary>
        /// InnerText returns the raw HTML with its tags, where a real engine gives the text with
        /// markup stripped.
        /// </summary>
        public string InnerText { get { return _innerHtml; } set { InnerHTML = value; } }
        public string OuterHTML { get { return "<" + _tagName + ">" + _innerHtml + "</" + _tagName + ">"; } set { throw new NotSupportedException(); } }
        public string OuterText { get { return InnerText; } set { throw new NotSupportedException(); } }
        public string Style { get; set; }
        public string TagName { get { return _tagName; } }
        public override IDocument Owner { get { return _owner; } }
        public override string LocalName { get { return _tagName.ToLowerInvariant(); } }
        public override NodeType Type { get { return NodeType.Element; } }
        public bool Disabled { get; set; }
        public int TabIndex { get; set; }
        public int ScrollLeft { get; set; }
        public int ScrollTop { get; set; }
        /// <summary>
        /// All sizes and offsets are fixed at zero because nothing is laid out.
        /// </summary>
        public int ClientHeight { get { return 0; } }
        public int ClientWidth { get { return 0; } }
        public int OffsetHeight { get { return 0; } }
        public int OffsetLeft { get { return 0; } }
        public int OffsetTop { get { return 0; } }
        public int OffsetWidth { get { return 0; } }
        public int ScrollHeight { get { return 0; } }
        public int ScrollWidth { get { return 0; } }
        public IElement OffsetParent { get { return null; } }
        public IElementCollection All { get { throw new NotSupportedException(); } }
        public IElementCollection Children { get { throw new NotSupportedException(); } }
        public System.IO.Stream ContentStream { get { throw new NotSupportedException(); } }

        public IElement AppendChild(IElement child) { throw new NotSupportedException(); }
        public void Blur() { }
        public void Focus() { }
        public string GetAttribute(string name) { return null; }
        public bool HasAttribute(string name) { return false; }
        public void SetAttribute(string name, string value) { throw new NotSupportedException(); }
        public IElementCollection GetElementsByTagName(string id) { throw new NotSupportedException(); }
        public void ScrollIntoView(bool alignWithTop) { }
    }
}
