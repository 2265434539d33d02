/*
 * Shows HTML message pages in a borderless, layered tool window that contains a docked WebBrowser.
 * A page comes either from a Uri, where DocumentCompleted sets IsDocumentLoaded, or from a string,
 * which marks the document loaded at once and posts a loaded notification. Helpers find elements
 * by id to read input values, set text, change classes and attach click or key-press handlers. The
 * form starts at opacity 0, treats its background colour as transparent, and raises
 * DocumentSizeChanged when a resize finds a different document size. Any navigation to a URL with
 * a fragment is cancelled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace Dalrotia.OE.Systray.MessagePopup
{
    internal class MessagePresenter : Form
    {
        /// <summary>
        /// Raised only by InvokeOnDocumentLoadedEventHandler after a string load.
        /// </summary>
        private event WebBrowserDocumentCompletedEventHandler DocumentLoaded;

        /// <summary>
        /// Subscribing attaches the handler both to the browser's DocumentCompleted and to the
        /// private event, so it runs after a Uri load and after the posted notification of a string
        /// load.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public event WebBrowserDocumentCompletedEventHandler DocumentLoadedCompletely
        {
            add
            {
                ContentPresenter.DocumentCompleted += value;
                DocumentLoaded += value;
            }

            remove
            {
                ContentPresenter.DocumentCompleted -= value;
                DocumentLoaded -= value;
            }
        }

        public event EventHandler DocumentSizeChanged;

        /// <summary>
        /// An empty size until a document is loaded; after that, the body's scroll size, which is
        /// the full content size.
        /// </summary>
        public Size DocumentSize
        {
            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
            get
            {
                return contentPresenter.Document != null && IsDocumentLoaded ?
                           contentPresenter.Document.Body.ScrollRectangle.Size :
                           new Size();
            }
        }

        /// <summary>
        /// Write-only. The value is ignored before a document is loaded and is not applied later.
        /// </summary>
        public Color ContentPresenterBackColor
        {
            set
            {
                if (contentPresenter.Document != null && IsDocumentLoaded)
                {
                    contentPresenter.Document.BackColor = value;
                }
            }
        }

        public WebBrowser ContentPresenter
        {
            get
            {
                return contentPresenter;
            }
        }

        #region fields

        /// <summary>
        /// Keeps Dispose from running twice, and stops posted load notifications from firing after
        /// disposal.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// The last document size compared in the resize handler.
        /// </summary>
        private Size previousDocumentSize;
        private IContainer components;
        private WebBrowser contentPresenter;

        #endregion

        #region Constructor, Deconstructor

        public MessagePresenter()
            : this(Color.White)
        {
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public MessagePresenter(Color backgroundColor)
        {
            this.InitializeComponent();
            Text = "MessagePresenter";
            this.SizeChanged += MessagePresenter_SizeChanged;
           
            // Avoid visible flackering when displaying the message popup
            Opacity = 0;

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // The background colour and TransparencyKey are the same, so that colour is
            // see-through. Both replace the colours set in InitializeComponent.
            BackColor = backgroundColor;
            TransparencyKey = backgroundColor;
            ContentPresenter.DocumentCompleted += ContentPresenter_DocumentCompleted;
            ContentPresenter.Navigating += this.HandleNavigating;
            // No document is loaded yet, so this stores an empty size.
            previousDocumentSize = DocumentSize;
            ContentPresenter.PreviewKeyDown += this.FilterDisabledShortcuts;
        }

        #endregion

        #region CreateParams

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams CP = base.CreateParams;

                // See MSDN reference for CreateParams.ExStyle
                // from: http://msdn.microsoft.com/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/setwindowlong.asp
                // WS_EX_LAYERED (0x80000) is required when we change the opacity of the window
                // WS_EX_TOOLWINDOW (0x80) keeps the window out of the taskbar and the task switcher
                CP.ExStyle |= 0x80000 | 0x80;
                return CP;
            }
        }

        /// <summary>
        /// Becomes true on DocumentCompleted or inside LoadDocumentFromString.
        /// </summary>
        public bool IsDocumentLoaded { get; private set; }
        
        #endregion

        #region Methods

        #region EventHandler Methods

        /// <summary>
        /// The browser is disposed explicitly along with the designer components, once only.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                contentPresenter.Dispose();
                disposed = true;
            }
            base.Dispose(disposing);
        }
        private void ContentPresenter_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            IsDocumentLoaded = true;
        }

        /// <summary>
        /// Runs when the form is resized, not when the document changes. The event fires only if
        /// the document size differs from the last one stored; a resize that leaves the body at the
        /// same size raises nothing.
        /// </summary>
        private void MessagePresenter_SizeChanged(object sender, EventArgs e)
        {
            if (previousDocumentSize != DocumentSize)
            {
                previousDocumentSize = DocumentSize;

                if (DocumentSizeChanged != null)
                {
                    DocumentSizeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The window handle exists by Load, so the window can be made topmost here.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            AnimationInfo.SetWindowAlwaysOnTop(this.Handle);
        }

        #endregion EventHandler Methods

        #region Document Content Manipulation

        /// <summary>
        /// Needs a loaded document. An unknown id is ignored, and each call adds another handler,
        /// so registering the same handler twice makes it run twice per click.
        /// </summary>
        public void RegisterClickEventForElement(string elementId, HtmlElementEventHandler eventHandler)
        {
            var element = contentPresenter.Document.GetElementById(elementId);

            if (null != element)
            {
                element.Click += eventHandler;
            }
        }


        public void RegisterKeyPressEventForElement(string elementId, HtmlElementEventHandler eventHandler)
        {
            var element = contentPresenter.Document.GetElementById(elementId);

            if (null != element)
            {
                element.KeyPress += eventHandler;
            }
        }

        /// <summary>
        /// Raises the private event with about:blank as the URL, unless the form is disposed or the
        /// event has no subscribers.
        /// </summary>
        private void InvokeOnDocumentLoadedEventHandler(object o)
        {
            if (!disposed && DocumentLoaded != null)
            {
                DocumentLoaded(contentPresenter, new WebBrowserDocumentCompletedEventArgs(new Uri("about:blank")));
            }
        }

        /// <summary>
        /// IsDocumentLoaded becomes true only once the browser raises DocumentCompleted.
        /// </summary>
        public void LoadDocumentFromUri(Uri documentUri)
        {
            contentPresenter.Url = documentUri;
        }

        /// <summary>
        /// The markup is assigned to DocumentText and also written into a newly opened document,
        /// and the form counts as loaded at once. The Post needs a current SynchronizationContext,
        /// such as the WinForms UI thread has.
        /// </summary>
        public void LoadDocumentFromString(string htmlMessage)
        {
            contentPresenter.DocumentText = htmlMessage;
            contentPresenter.Document.OpenNew(true);
            contentPresenter.Document.Write(htmlMessage);
            IsDocumentLoaded = true;

            // After processing all notifications (i.e. ActiveX control) we're loaded. Let us post a
            // notification for this once all possible notifications have arrived
            System.Threading.SynchronizationContext.Current.Post(this.InvokeOnDocumentLoadedEventHandler, null);
        }

        /// <summary>
        /// Returns null for a missing id or for an element that is not an input element; otherwise
        /// returns the input's current value.
        /// </summary>
        internal string GetHtmlElementValue(string elementId)
        {
            var element = contentPresenter.Document.GetElementById(elementId);
            if (null != element)
            {
                var htmlInputElement = element.DomElement as mshtml.IHTMLInputElement;
                if (htmlInputElement != null)
                {
                    return htmlInputElement.value;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the element's inner text; a missing id is ignored.
        /// </summary>
        internal void SetElementValue(string elementId, string value)
        {
            var element = contentPresenter.Document.GetElementById(elementId);

            if (null != element)
            {
                element.InnerText = value;
            }
        }

        /// <summary>
        /// Replaces the whole class attribute with newClass; a missing id is ignored.
        /// </summary>
        public void ChangeElementClass(string elementId, string newClass)
        {
            var element = contentPresenter.Document.GetElementById(elementId);
            if (null != element)
            {
                var htmlElement = element.DomElement as mshtml.IHTMLElement;
                if (htmlElement != null)
                {
                    htmlElement.className = newClass;
                }
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only values count as not filled; for example "  " gives
        /// false.
        /// </summary>
        internal bool CheckInputFieldFilled(string elementId)
        {
            var htmlElementValue = this.GetHtmlElementValue(elementId);
            return !string.IsNullOrWhiteSpace(htmlElementValue);
        }

        #endregion Document Content Manipulation

        #endregion Methods
        
        /// <summary>
        /// Cancels any navigation whose URL has a fragment, such as login.html#top; navigations
        /// without a fragment go ahead.
        /// </summary>
        private void HandleNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            e.Cancel = !string.IsNullOrWhiteSpace(e.Url.Fragment);
        }

        /// <summary>
        /// Marks F5 as an input key for the browser control; every other key keeps its default
        /// handling.
        /// </summary>
        private void FilterDisabledShortcuts(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                e.IsInputKey = true;
            }
        }

        #region Designer

        /// <summary>
        /// Sets up the browser without navigation, drag-drop, context menu, script error dialogs or
        /// scrollbars, filling a borderless form that is hidden from the taskbar and positioned
        /// manually. Form_Load is hooked up here.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void InitializeComponent()
        {
            this.contentPresenter = new WebBrowser();
            this.SuspendLayout();
            // 
            // contentPresenter
            // 
            this.contentPresenter.AllowNavigation = false;
            this.contentPresenter.AllowWebBrowserDrop = false;
            this.contentPresenter.Dock = DockStyle.Fill;
            this.contentPresenter.IsWebBrowserContextMenuEnabled = false;
            this.contentPresenter.Location = new Point(0, 0);
            this.contentPresenter.MinimumSize = new Size(20, 20);
            this.contentPresenter.Name = "contentPresenter";
            this.contentPresenter.ScriptErrorsSuppressed = true;
            this.contentPresenter.ScrollBarsEnabled = false;
            this.contentPresenter.Size = new Size(20, 20);
            this.contentPresenter.TabIndex = 2;
            // 
            // MessagePresenter
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Yellow;
            this.ClientSize = new Size(20, 20);
            this.ControlBox = false;
            this.Controls.Add(this.contentPresenter);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "MessagePresenter";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.TransparencyKey = Color.Red;
            this.Load += new EventHandler(this.Form_Load);
            this.ResumeLayout(false);
        }

        #endregion Designer
    }
}
