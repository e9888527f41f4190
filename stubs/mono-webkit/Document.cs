// The page model of the browser-engine stand-in (see WebBrowser.cs): the elements of a fetched page
// with their attributes and the form that each belongs to. Members that nothing calls throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    internal class Document : Node, IDocument
    {
        /// <summary>
        /// Tags are matched one at a time in source order into a flat list, with no tree and no
        /// special handling of comments or script text, whereas a browser's parser builds a nested
        /// DOM.
        /// </summary>
        private static readonly Regex TagPattern = new Regex(@"<(/?)(\w+)([^>]*)>");
        private static readonly Regex AttributePattern = new Regex(@"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");

        private readonly WebBrowser browser;
        private readonly List<Element> elements = new List<Element>();
        private readonly Elements forms = new Elements();
        /// <summary>The element whose Owner was read last: HtmlElement.InvokeMember runs its script through it.</summary>
        internal Element target;

        public string Url { get; }
        /// <summary>The page's text, one line for each run of text between tags.</summary>
        internal string Text { get; }

        public Document(WebBrowser browser, string url, string html)
        {
            page = this;
            this.browser = browser;
            Url = url;
            Text = Regex.Replace(Strip(html, "\n"), @"\s*\n\s*", "\n").Trim();
            Element form = null;
            foreach (Match tag in TagPattern.Matches(html))
            {
                string name = tag.Groups[2].Value.ToLowerInvariant();
                if (tag.Groups[1].Value == "/")
                {
                    form = name == "form" ? null : form;
                    continue;
                }
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                foreach (Match attribute in AttributePattern.Matches(tag.Groups[3].Value))
                {
                    // A repeated attribute name keeps its last value here, whereas an HTML parser
                    // keeps the first and drops the rest.
                    attributes[attribute.Groups[1].Value.ToLowerInvariant()] = WebUtility.HtmlDecode(
                        attribute.Groups[2].Value + attribute.Groups[3].Value + attribute.Groups[4].Value);
                }
                int start = tag.Index + tag.Length;
                int end = html.IndexOf("</" + name, start, StringComparison.OrdinalIgnoreCase);
                string text = name == "input" ? (attributes.ContainsKey("value") ? attributes["value"] : "")
                    : end < 0 ? "" : Strip(html.Substring(start, end - start), "");
                Element element = new Element(this, name, attributes, form, text);
                elements.Add(element);
                if (name == "form")
                {
                    forms.Add(element);
                    form = element;
                }
            }
        }

        /// <summary>The text of the HTML, each tag replaced by the separator.</summary>
        private static string Strip(string html, string separator)
        {
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", separator));
        }

        /// <summary>
        /// Posts the named fields of a form, urlencoded UTF-8, to its action resolved against this
        /// page's URL.
        /// </summary>
        private void Submit(Element form)
        {
            string action = new Uri(new Uri(Url), form.GetAttribute("action") ?? "").ToString();
            string body = string.Join("&", elements
                .Where(e => e.Form == form && e.GetAttribute("name") != null
                    && (e.TagName == "TEXTAREA" || e.TagName == "INPUT" && e.GetAttribute("type") != "submit"))
                .Select(e => Uri.EscapeDataString(e.GetAttribute("name")) + "=" + Uri.EscapeDataString(e.InnerText)));
            // The form's method attribute is never read, so every form is posted, whereas a
            // browser sends a method="get" form as a query string; the clicked submit button's own
            // name and value are not sent either, unlike in a browser.
            browser.Post(action, body);
        }

        public IElement GetElementById(string id)
        {
            return elements.FirstOrDefault(e => e.GetAttribute("id") == id);
        }

        public IElementCollection Forms => forms;

        /// <summary>
        /// HtmlElement.InvokeMember(name) runs "eval ('name()');" on its element's document. Submit
        /// posts a form; click on a submit input posts its form.
        /// </summary>
        public string InvokeScript(string script)
        {
            // Only these two scripts are understood and any other throws, whereas a real engine
            // evaluates whatever script it is given.
            if (script == "eval ('submit()');" && target.TagName == "FORM")
            {
                Submit(target);
            }
            else if (script == "eval ('click()');" && target.TagName == "INPUT" && target.GetAttribute("type") == "submit")
            {
                Submit(target.Form);
            }
            else
            {
                throw new NotImplementedException(script);
            }
            return null;
        }

        public IElement Active => throw new NotImplementedException();
        public string ActiveLinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Anchors => throw new NotImplementedException();
        public IElementCollection Applets => throw new NotImplementedException();
        public string Background { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string BackColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElement Body => throw new NotImplementedException();
        public string Charset { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Cookie { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElement DocumentElement => throw new NotImplementedException();
        public IDocumentType DocType => throw new NotImplementedException();
        public string Domain => throw new NotImplementedException();
        public string ForeColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Images => throw new NotImplementedException();
        public IDOMImplementation Implementation => throw new NotImplementedException();
        public string LinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Links => throw new NotImplementedException();
        public IStylesheetList Stylesheets => throw new NotImplementedException();
        public string Title { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string VisitedLinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IWindow Window => throw new NotImplementedException();
        public IAttribute CreateAttribute(string name) => throw new NotImplementedException();
        public IElement CreateElement(string tagName) => throw new NotImplementedException();
        public IElement GetElement(int x, int y) => throw new NotImplementedException();
        public IElementCollection GetElementsByTagName(string id) => throw new NotImplementedException();
        public void Write(string text) => throw new NotImplementedException();
        public event EventHandler LoadStopped;
    }

    internal class Element : Node, IElement
    {
        private readonly Dictionary<string, string> attributes;

        /// <summary>The form that the element stands in, or null.</summary>
        internal Element Form { get; }
        /// <summary>An input's value, or the text up to the element's end tag; what a form sends.</summary>
        public string InnerText { get; set; }
        public string TagName { get; }

        public Element(Document document, string name, Dictionary<string, string> attributes, Element form, string text)
        {
            page = document;
            TagName = name.ToUpperInvariant();
            this.attributes = attributes;
            Form = form;
            InnerText = text;
        }

        public string GetAttribute(string name)
        {
            // The name is looked up as given against lowercased keys, so GetAttribute("ID") gives
            // null, whereas getAttribute in an HTML document lowercases its argument first.
            return attributes.TryGetValue(name, out string value) ? value : null;
        }

        public IElementCollection All => throw new NotImplementedException();
        public IElementCollection Children => throw new NotImplementedException();
        public int ClientWidth => throw new NotImplementedException();
        public int ClientHeight => throw new NotImplementedException();
        public int ScrollHeight => throw new NotImplementedException();
        public int ScrollWidth => throw new NotImplementedException();
        public int ScrollLeft { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int ScrollTop { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int OffsetHeight => throw new NotImplementedException();
        public int OffsetWidth => throw new NotImplementedException();
        public int OffsetLeft => throw new NotImplementedException();
        public int OffsetTop => throw new NotImplementedException();
        public IElement OffsetParent => throw new NotImplementedException();
        public string InnerHTML { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OuterText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OuterHTML { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Style { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int TabIndex { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool Disabled { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Stream ContentStream => throw new NotImplementedException();
        public IElement AppendChild(IElement child) => throw new NotImplementedException();
        public void Blur() => throw new NotImplementedException();
        public void Focus() => throw new NotImplementedException();
        public bool HasAttribute(string name) => throw new NotImplementedException();
        public IElementCollection GetElementsByTagName(string id) => throw new NotImplementedException();
        public void ScrollIntoView(bool alignWithTop) => throw new NotImplementedException();
        public void SetAttribute(string name, string value) => throw new NotImplementedException();
    }

    internal class Elements : ArrayList, IElementCollection
    {
        IElement IElementCollection.this[int index] { get => (IElement)this[index]; set => throw new NotImplementedException(); }
        INode INodeList.this[int index] { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }

    internal abstract class Node : INode
    {
        protected Document page;

        /// <summary>Reading it marks this node as the one that the document's next script runs on.</summary>
        public IDocument Owner
        {
            get
            {
                // Reading Owner has a side effect here that a real node's owner document lacks: it
                // picks the element that the next InvokeScript acts on, and it sets that target to
                // null when read from the Document itself.
                page.target = this as Element;
                return page;
            }
        }

        public IAttributeCollection Attributes => throw new NotImplementedException();
        public INodeList ChildNodes => throw new NotImplementedException();
        public INode FirstChild => throw new NotImplementedException();
        public INode LastChild => throw new NotImplementedException();
        public string LocalName => throw new NotImplementedException();
        public INode Next => throw new NotImplementedException();
        public INode Parent => throw new NotImplementedException();
        public INode Previous => throw new NotImplementedException();
        public NodeType Type => throw new NotImplementedException();
        public string Value { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IntPtr AccessibleObject => throw new NotImplementedException();
        public INode InsertBefore(INode newChild, INode refChild) => throw new NotImplementedException();
        public INode ReplaceChild(INode newChild, INode oldChild) => throw new NotImplementedException();
        public INode RemoveChild(INode child) => throw new NotImplementedException();
        public INode AppendChild(INode child) => throw new NotImplementedException();
        public void FireEvent(string eventName) => throw new NotImplementedException();
        public void AttachEventHandler(string eventName, EventHandler handler) => throw new NotImplementedException();
        public void DetachEventHandler(string eventName, EventHandler handler) => throw new NotImplementedException();
        public void AttachEventHandler(string eventName, Delegate handler) => throw new NotImplementedException();
        public void DetachEventHandler(string eventName, Delegate handler) => throw new NotImplementedException();
        public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
    }
}
