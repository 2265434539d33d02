/*
 * Shows an HTML message inside a borderless, layered, always-on-top tool window, framed by header,
 * side and footer images and faded in and out. The constructor reads background colour and
 * transparency from app settings, loads the frame bitmaps, creates the MessagePresenter that hosts
 * the document, subscribes to its load and size events, and shows the form. Handlers registered
 * through the interface wait in queues until the presenter reports a loaded document, and are then
 * attached. Once the document has loaded and OpenWithAnimation has been called, OnPaint builds the
 * frame bitmap and pushes it with UpdateLayeredWindow. On the first such paint it also shows the
 * presenter and starts the fade-in through SetOpacity. Open and close requests are posted to the
 * UI thread with BeginInvoke.
 */
namespace Dalrotia.OE.Systray.MessagePopup
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using NativeMethods;
    using System.Configuration;

    using Dalrotia.OE.Systray.Interfaces;

    internal class MessageMainForm : Form, IMessagePopup
    {
        /// <summary>
        /// Holds the DocumentLoaded and ControlLoaded flags; OnPaint draws nothing until
        /// ControlLoaded is true.
        /// </summary>
        private readonly AnimationInfo animationInfo = new AnimationInfo();
        /// <summary>
        /// Pending element-id and handler pairs; they stay here until
        /// RegisterHandlersToHtmlDocument finds a loaded document, attaches them and empties the
        /// list, so a registration made before loading is kept and each one is attached once.
        /// </summary>
        private readonly List<Tuple<string, HtmlElementEventHandler>> registeredClickHandlers = new List<Tuple<string, HtmlElementEventHandler>>();
        private readonly List<Tuple<string, HtmlElementEventHandler>> registeredKeyPressHandlers = new List<Tuple<string, HtmlElementEventHandler>>();

        /// <summary>
        /// Frame images from embedded resources; the header width sets the width of the whole
        /// window, and all four sizes fix the content area.
        /// </summary>
        private Bitmap header;
        private Bitmap borderLeft;
        private Bitmap borderRight;
        private Bitmap footer;

        private MessagePresenter messagePresenter;
        private int contentWidth;
        /// <summary>
        /// Set only by OpenWithAnimation; until then OnPaint draws no frame.
        /// </summary>
        private bool showPopup;
        /// <summary>
        /// Current fade level from 0 to 1, turned into the layered window's constant alpha and also
        /// passed on to the presenter.
        /// </summary>
        private double opacity;
        private Color htmlBackgroundColor;
        /// <summary>
        /// Alpha of the colour overlay painted behind the content, from 0 (clear) to 255 (opaque).
        /// </summary>
        private byte htmlBackgroundTransparency;
        /// <summary>
        /// Header plus footer height; the client height is this plus the document height.
        /// </summary>
        int totalFrameHeight;
        /// <summary>
        /// Stops a second Dispose call from disposing the bitmaps and the presenter again.
        /// </summary>
        private bool disposed;

        public MessageMainForm()
        {
            this.InitializeComponent();

            // IsVisible follows the popup's open state, set by OpenWithAnimation and the close
            // methods, not Form.Visible, so it stays false after the Show call below.
            IsVisible = false;

            //Load settings for html popup background color and transparency
            htmlBackgroundColor = ParseAppSettingColor("MessagePopupBackgroundColor", Color.FromArgb(0xff, 0xff, 0xff));
            // The setting is parsed as a decimal integer, and the byte cast keeps only the low 8
            // bits in an unchecked context, so 300 becomes 44 and -1 becomes 255; a missing or
            // non-numeric value gives 0xEB (235).
            string transparencyValue = ConfigurationManager.AppSettings["MessagePopupTransparency"];
            int value;
            if (!string.IsNullOrEmpty(transparencyValue) && int.TryParse(transparencyValue, out value))
            {
                htmlBackgroundTransparency = (byte)value;
            }
            else
            {
                htmlBackgroundTransparency = 0xeb;
            }

            // The images must be loaded before the next two lines read their sizes.
            this.LoadResourceImages();
            // Width between the side borders; for example, a 400-pixel header with 10-pixel
            // borders leaves 380.
            this.contentWidth = this.header.Width - this.borderLeft.Width - this.borderRight.Width;
            this.totalFrameHeight = this.header.Height + this.footer.Height;

            this.messagePresenter = new MessagePresenter(htmlBackgroundColor);
            // From here on the presenter's events drive loading, handler attachment and resizing.
            this.messagePresenter.DocumentLoadedCompletely += this.OnMessageDocumentLoaded;
            this.messagePresenter.DocumentSizeChanged += this.OnMessageDocumentSizeChanged;

			this.Text = "MessagePopup";

            // A layered window shows nothing until UpdateLayeredWindow is called, so this creates
            // the window and runs Form_Load without drawing the frame yet.
            this.Show();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                // DrawTransparentFormBorder's per-pixel alpha needs the layered style; the
                // tool-window style keeps the popup off the Alt+Tab list.
                var createParams = base.CreateParams;

                // Extended styles, compatibility with code found here.
                // http://stackoverflow.com/questions/3790056/simulate-windows-aero-blurring-efffect
                createParams.ExStyle |= 0x80000; // WS_EX_LAYERED
                createParams.ExStyle |= 0x80;    // WS_EX_TOOLWINDOW 

                return createParams;
            }
        }

        /// <summary>
        /// Expects exactly six hex digits as RRGGBB with no '#'; "1E90FF" gives R=30, G=144, B=255
        /// with full alpha. Any other length, or a pair that fails to parse as hex, returns
        /// fallbackColor.
        /// </summary>
        internal Color ParseAppSettingColor(string appSettingKey, Color fallbackColor)
        {                         
            string htmlColorValue = ConfigurationManager.AppSettings[appSettingKey];
            if (string.IsNullOrEmpty(htmlColorValue) || htmlColorValue.Length != 6)
            {
                return fallbackColor;
            }
            byte[] rgbValues = new byte[3];
            for (int i = 0; i < 3; i++)
            {
                // Pair i covers characters 2i and 2i+1, so red, green and blue are read in that
                // order.
                string substring = htmlColorValue.Substring(i * 2, 2);
                int channelValue;
                if (int.TryParse(substring, NumberStyles.HexNumber, new NumberFormatInfo(), out channelValue))
                {
                    rgbValues[i] = (byte)channelValue;
                }
                else
                {
                    return fallbackColor;
                }
            }

            return Color.FromArgb(rgbValues[0], rgbValues[1], rgbValues[2]);
        }

        /// <summary>
        /// Resource names are the images namespace plus the file name. GetManifestResourceStream
        /// returns null for a name that is not embedded, and building a Bitmap from that throws, so
        /// the constructor fails.
        /// </summary>
        private void LoadResourceImages()
        {
            Assembly assembly = typeof(MessageMainForm).Assembly;
            const string ImageLocation = "Dalrotia.OE.Systray.Images";
            Stream stream = assembly.GetManifestResourceStream(ImageLocation + ".header.png");
            this.header = new Bitmap(stream);
            stream = assembly.GetManifestResourceStream(ImageLocation + ".border-left.png");
            this.borderLeft = new Bitmap(stream);
            stream = assembly.GetManifestResourceStream(ImageLocation + ".border-right.png");
            this.borderRight = new Bitmap(stream);
            stream = assembly.GetManifestResourceStream(ImageLocation + ".footer.png");
            this.footer = new Bitmap(stream);
        }

        /// <summary>
        /// Step callback for AnimationInfo.FadeIn and FadeOut: it stores the level for the next
        /// layered update, forwards it to the presenter, and invalidates so OnPaint redraws the
        /// frame at the new alpha.
        /// </summary>
        private void SetOpacity(double opacity)
        {
            this.opacity = opacity;
            this.MessagePresenter.Opacity = opacity;
            this.Invalidate();
        }

        /// <summary>
        /// Turns a FormClosing event into CloseWithAnimation, which posts the fade and the close to
        /// the UI thread.
        /// </summary>
        internal void OnClosing(object sender, FormClosingEventArgs e)
        {
            this.CloseWithAnimation();
        }

        /// <summary>
        /// The order matters: handlers can only be attached once the presenter reports a loaded
        /// document, and ControlLoaded is set and the form invalidated last, so the first paint
        /// that draws the frame happens after the handlers are wired.
        /// </summary>
        private void OnMessageDocumentLoaded(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.animationInfo.DocumentLoaded = true;

            this.MessagePresenter.ContentPresenterBackColor = this.MessagePresenter.BackColor;
            this.RegisterHandlersToHtmlDocument();

            this.animationInfo.ControlLoaded = true;
            this.Invalidate();
        }

        /// <summary>
        /// Fits the frame to the document. With a 40-pixel header, a 20-pixel footer and a
        /// 300-pixel document, the client height becomes 360. The window position is then taken
        /// again from AnimationInfo for the new size. After that the presenter is placed at the
        /// screen point of the inner top-left corner (left border width, header height);
        /// PointToScreen needs the new Location to be set first.
        /// </summary>
        private void OnMessageDocumentSizeChanged(object sender, EventArgs e)
        {
            this.MessagePresenter.Size = this.MessagePresenter.DocumentSize;
            this.ClientSize = new Size(this.header.Width,this. totalFrameHeight + this.MessagePresenter.DocumentSize.Height);
            this.Invalidate();
            this.Location = AnimationInfo.GetStartPositionForFadeIn(this.ClientSize);
            this.MessagePresenter.Location = this.PointToScreen(new Point(this.borderLeft.Width, this.header.Height));
        }

        /// <summary>
        /// Does nothing while no document is loaded, so queued handlers wait for
        /// OnMessageDocumentLoaded. Each list is cleared after use, so later calls do not attach
        /// the same handler twice.
        /// </summary>
        private void RegisterHandlersToHtmlDocument()
        {
            if (this.MessagePresenter.IsDocumentLoaded)
            {
                foreach (var clickHandlerTuple in this.registeredClickHandlers)
                {
                    this.MessagePresenter.RegisterClickEventForElement(clickHandlerTuple.Item1, clickHandlerTuple.Item2);
                }
                this.registeredClickHandlers.Clear();

                foreach (var keyPressHandlerTuple in this.registeredKeyPressHandlers)
                {
                    this.MessagePresenter.RegisterKeyPressEventForElement(keyPressHandlerTuple.Item1, keyPressHandlerTuple.Item2);
                }
                this.registeredKeyPressHandlers.Clear();
            }
        }

        #region IMessagePopup from Api

        /// <summary>
        /// Gets a value indicating whether the main form is visible
        /// </summary>
        public bool IsVisible { get; protected set; }

        internal MessagePresenter MessagePresenter
        {
            get { return this.messagePresenter; }
        }

        /// <summary>
        /// Load the content of the html document in the message popup web control.
        /// </summary>
        /// <param name="htmlDocument">The content of the html document</param>
        public void LoadDocument(string htmlDocument)
        {
            this.MessagePresenter.LoadDocumentFromString(htmlDocument);
        }

        /// <summary>
        /// Load the content of the html document in the message popup web control.
        /// </summary>
        /// <param name="htmlDocument">The url to load and display html content from.</param>
        public void LoadDocument(Uri htmlDocument)
        {
            this.MessagePresenter.LoadDocumentFromUri(htmlDocument);
        }

        /// <summary>
        /// Returns the content of an html element
        /// </summary>
        /// <param name="elementId">the id of an existing html element</param>
        /// <returns>the content of the found element</returns>
        public string GetHtmlElementValue(string elementId)
        {
            return this.MessagePresenter.GetHtmlElementValue(elementId);
        }

        /// <summary>
        /// Registers an event handler for click events on an element in the loaded document.
        /// </summary>
        /// <param name="elementId">The id of an html element</param>
        /// <param name="onClickCallback">The event handler that should be registered for an event occurring on the html element</param>
        public void RegisterClickHandler(string elementId, HtmlElementEventHandler onClickCallback)
        {
            // Queues the handler, then tries to attach at once: this succeeds if a document is
            // already loaded and otherwise waits for the load event.
            this.registeredClickHandlers.Add(new Tuple<string, HtmlElementEventHandler>(elementId, onClickCallback));
            this.RegisterHandlersToHtmlDocument();
        }

        /// <summary>
        /// Registers an event handler for key pressed events on an element in the loaded document.
        /// </summary>
        /// <param name="elementId">The id of an html element</param>
        /// <param name="onKeyPressedCallback">The event handler that should be registered for an event occurring on the html element</param>
        public void RegisterKeyPressHandler(string elementId, HtmlElementEventHandler onKeyPressedCallback)
        {
            this.registeredKeyPressHandlers.Add(new Tuple<string, HtmlElementEventHandler>(elementId, onKeyPressedCallback));
            this.RegisterHandlersToHtmlDocument();
        }

        /// <summary>
        /// Hides the error message having the elementId in the loaded document.
        /// </summary>
        /// <param name="errorFieldId">Should be the id of an existing error text field in the document</param>
        public void HideErrorMessage(string errorFieldId)
        {
            // Sets the element's class to "error", while DisplayErrorMessage uses "show"; the
            // document's own styles decide how each class looks.
            this.MessagePresenter.ChangeElementClass(errorFieldId, "error");
        }

        /// <summary>
        /// Displays an error text in the loaded document
        /// </summary>
        /// <param name="errorFieldId">The id of a placeholder in the document that should be shown</param>
        /// <param name="errorTextFieldId">The id of the placeholder for the error text</param>
        /// <param name="errorMessage">The error message</param>
        public void DisplayErrorMessage(string errorFieldId, string errorTextFieldId, string errorMessage)
        {
            this.MessagePresenter.SetElementValue(errorTextFieldId, errorMessage);
            this.MessagePresenter.ChangeElementClass(errorFieldId, "show");

            // The inserted error text can change the document height, so the size handler is run
            // directly to resize and reposition the frame; it does not read its event arguments.
            OnMessageDocumentSizeChanged(this, null);
        }

        /// <summary>
        /// Checks if an input field has text written in it.
        /// </summary>
        /// <param name="elementId">An id of an html input element</param>
        /// <returns>Returns true/false depending on whether the input field is filled.</returns>
        public bool CheckInputFieldFilled(string elementId)
        {
            return this.MessagePresenter.CheckInputFieldFilled(elementId);
        }

        /// <summary>
        /// Closes at once, with no fade, on the UI thread; IsVisible is cleared after the form has
        /// closed.
        /// </summary>
        void IMessagePopup.Close()
        {
            this.BeginInvoke(new Action(() =>
            {
                this.Close();
                this.IsVisible = false;
            }));
        }

        /// <summary>
        /// Does not animate by itself: it sets showPopup and invalidates, and OnPaint starts the
        /// fade-in once the document has also loaded. If called before loading, the fade begins
        /// after OnMessageDocumentLoaded invalidates.
        /// </summary>
        public void OpenWithAnimation()
        {
            this.BeginInvoke(new Action(() =>
            {
                this.showPopup = true;
                this.Invalidate();
                this.IsVisible = true;

            }));
        }

        /// <summary>
        /// Passes SetOpacity to AnimationInfo.FadeOut as its step callback, then closes the form
        /// and clears IsVisible, all on the UI thread.
        /// </summary>
        public void CloseWithAnimation()
        {
            this.BeginInvoke(new Action(() =>
            {
                AnimationInfo.FadeOut(this.SetOpacity);
                this.Close();
                this.IsVisible = false;
            }));
        }

        /// <summary>
        /// Small immutable pair; inside this class it takes the place of System.Tuple as the type
        /// held in the handler queues.
        /// </summary>
        class Tuple<T1, T2>
        {
            public readonly T1 Item1;
            public readonly T2 Item2;

            public Tuple(T1 item1, T2 item2)
            {
                this.Item1 = item1;
                this.Item2 = item2;
            }
        }

        #endregion

        #region Form

        /// <summary>
        /// The window handle exists here, so AnimationInfo can make the window topmost.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            AnimationInfo.SetWindowAlwaysOnTop(this.Handle);
        }

        /// <summary>
        /// Frees the frame bitmaps and the presenter only on the first disposing call; base.Dispose
        /// runs every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing &&!this.disposed)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                this.footer.Dispose();
                this.header.Dispose();
                this.borderLeft.Dispose();
                this.borderRight.Dispose();
                this.MessagePresenter.Dispose();
                this.disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Draws through UpdateLayeredWindow, not e.Graphics, and only when the document has loaded
        /// and opening was requested. The first such paint shows the presenter, owned by this form,
        /// and starts the fade-in. Later paints, from opacity steps or resizes, only redraw the
        /// frame.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.animationInfo.ControlLoaded && this.showPopup)
            {
                this.DrawTransparentFormBorder(this.MessagePresenter.DocumentSize.Height);

                if (!this.MessagePresenter.Visible)
                {
                    this.MessagePresenter.Show(this);
                    AnimationInfo.FadeIn(this.SetOpacity);
                }
            }
        }

        /// <summary>
        /// Builds a 32-bit ARGB image of the frame (header, tiled side borders, footer, and a
        /// translucent overlay over the content area) and hands it to UpdateLayeredWindow at the
        /// window's current position. Per-pixel alpha is combined with a constant alpha taken from
        /// the current opacity.
        /// </summary>
        private void DrawTransparentFormBorder(int contentHeight)
        {
            const byte ByteMaximum = 255;

            IntPtr desktopDC = NativeGdiDrawing.GetDC(IntPtr.Zero);
            IntPtr destinationDC = NativeGdiDrawing.CreateCompatibleDC(desktopDC);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr hOldBitmap = IntPtr.Zero;
            try
            {
                // The width comes from the header alone, so the borders and footer are drawn
                // inside that width. The height is header plus content plus footer.
                Bitmap bmp = new Bitmap(this.header.Width, this.header.Height + contentHeight + this.footer.Height, PixelFormat.Format32bppArgb);
                Graphics graphics = Graphics.FromImage(bmp);

                // Header
                graphics.DrawImage(this.header, 0, 0, new Rectangle(0, 0, this.header.Width, this.header.Height), GraphicsUnit.Pixel);

                // Border left
                this.DrawSideBorder(graphics, this.borderLeft, new Point(0, this.header.Height), contentHeight);

                // Border right
                this.DrawSideBorder(graphics, this.borderRight, new Point(this.header.Width - this.borderRight.Width, this.header.Height), contentHeight);

                //// content area background
                // courtesy of http://stackoverflow.com/questions/9505107/blur-the-content-below-a-wpf-window
                graphics.DrawImage(this.footer, 0, this.header.Height + contentHeight, new Rectangle(0, 0, this.footer.Width, this.footer.Height), GraphicsUnit.Pixel);
                // With the default 235, the overlay is about 92% opaque over the configured
                // colour.
                SolidBrush backgroundOverlayColorBrush = new SolidBrush(Color.FromArgb(this.htmlBackgroundTransparency, this.htmlBackgroundColor));
                graphics.FillRectangle(backgroundOverlayColorBrush, new Rectangle(this.borderLeft.Width, this.header.Height, this.header.Width - this.borderRight.Width - this.borderLeft.Width, contentHeight));
               
                // Checked and finalize drawing
                hBitmap = bmp.GetHbitmap(Color.FromArgb(0));
                // Selects the GDI bitmap into the memory DC that UpdateLayeredWindow reads; the
                // previous object is kept so it can be put back before the bitmap is deleted.
                hOldBitmap = NativeGdiDrawing.SelectObject(destinationDC, hBitmap);

                Size size = bmp.Size;
                Point pointSource = new Point(0, 0);
                // The current Left and Top keep the window in place, and the bitmap size sets its
                // new size.
                Point topPos = new Point(this.Left, this.Top);

                NativeGdiDrawing.BLENDFUNCTION blend = new NativeGdiDrawing.BLENDFUNCTION
                {
                    BlendOp = NativeGdiDrawing.AC_SRC_OVER,
                    BlendFlags = 0,
                    SourceConstantAlpha = (byte)(ByteMaximum * this.opacity),
                    AlphaFormat = NativeGdiDrawing.AC_SRC_ALPHA
                };

                // ULW_ALPHA applies the blend, and the source point 0,0 copies the whole bitmap.
                NativeGdiDrawing.UpdateLayeredWindow(this.Handle, desktopDC, ref topPos, ref size, destinationDC, ref pointSource, 0, ref blend, NativeGdiDrawing.ULW_ALPHA);
                bmp.Dispose();
                NativeGdiDrawing.ReleaseDC(IntPtr.Zero, desktopDC);
                if (hBitmap != IntPtr.Zero)
                {
                    // The old object goes back into the DC before the bitmap is deleted, since a
                    // bitmap still selected into a DC cannot be deleted.
                    NativeGdiDrawing.SelectObject(destinationDC, hOldBitmap);
                    NativeGdiDrawing.DeleteObject(hBitmap);
                }

                NativeGdiDrawing.DeleteDC(destinationDC);
            }
            catch (Exception)
            {
                // silently ignore errors on draw fails due to release of web control for the message window while it's fading out
            }
        }

        /// <summary>
        /// Tiles the border image down from startPoint over contentHeight and finishes with a
        /// cropped top slice. With an image 10 high, a start Y of 40 and a content height of 25,
        /// endHeight is 55: tiles go at 40 and 50, Y stops at 60, and a 5-pixel slice at 60 ends at
        /// 65. When the height is an exact multiple, the slice height works out to 0.
        /// </summary>
        private void DrawSideBorder(Graphics destination, Image border, Point startPoint, int contentHeight)
        {
            int ImageHeight = border.Height;
            int endHeight = startPoint.Y + contentHeight - ImageHeight;
            while (startPoint.Y <= endHeight)
            {
                destination.DrawImageUnscaled(border, startPoint);
                startPoint.Y += ImageHeight;
            }

            if (startPoint.Y - endHeight > 0)
            {
                destination.DrawImage(border, startPoint.X, startPoint.Y, new Rectangle(0, 0, border.Width, ImageHeight - (startPoint.Y - endHeight)), GraphicsUnit.Pixel);
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The form is borderless, has no icon or taskbar entry, and uses a manual start position,
        /// so the Location set from AnimationInfo takes effect. Its client size starts at zero
        /// until the document size is known.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(0, 0);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "MessageMainForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Load += this.Form_Load;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
