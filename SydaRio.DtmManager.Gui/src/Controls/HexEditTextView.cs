/*
 * Draws the body of a hex editor for a parent HexEditControl: an optional address column, two hex
 * digits per byte, and an optional character column. It also turns mouse, key and text input into
 * caret moves, selections and byte edits. ArrangeOverride builds lines lazily as LineVisual
 * children, only for the scrolled-in range, and OnRender redraws those flagged as stale. The caret
 * and the selection anchor are two CaretPos objects (line, nibble) that move together unless a
 * selection is in progress, so a selection exists whenever they differ. Edits go through the
 * parent's InsertByte, UpdateByte and RemoveByte(s), and the resulting CollectionChanged events
 * come back through HandleBytesCollectionChanged, except during bulk edits that switch that
 * handler off.
 */
namespace SydaRio.DtmManager.Gui.Controls
{
    using System;
    using System.Windows.Media.TextFormatting;
    using SydaRio.DtmManager.Gui.Utils;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    public class HexEditTextView : Control
    {
        #region Fields

        private readonly HexEditControl _parent;

        /// <summary>
        /// Layout width in bytes, taken from the parent in the constructor and in
        /// HandleBytesPerLineChanged. _nibblesPerLine must stay at twice this value, because all
        /// line and nibble arithmetic divides by it.
        /// </summary>
        private int _bytesPerLine = 16;
        private int _nibblesPerLine = 16 * 2;
        /// <summary>
        /// Format string for a single uppercase hex digit, used for each nibble value from 0 to 15.
        /// </summary>
        private string _nibbleFormat = "X1";

        private readonly CaretAdorner _caretAdorner;

        private Typeface _typeface;
        private Typeface _addressTypeFace;
        private Typeface _asciiTypeFace;

        /// <summary>
        /// Largest glyph size among the hex digits in the main font. Every nibble cell and every
        /// gap between bytes is a multiple of its width, and line height starts from its height.
        /// </summary>
        private Size _referenceChar;
        private Size _addressReferenceChar;
        private Size _asciiReferenceChar;

        /// <summary>
        /// Caret and anchor are readonly references that are changed in place, so positions are
        /// copied with Clone or UpdateFrom rather than shared.
        /// </summary>
        private readonly CaretPos _caretPos;
        private readonly CaretPos _selectionStart;
        /// <summary>
        /// While true, SetCaretPos moves only the caret and leaves _selectionStart in place as the
        /// anchor.
        /// </summary>
        private bool _isSelecting;
        private bool _isOverwrite;

        private ObservableCollection<byte> _bytes;
        /// <summary>
        /// Child visuals, one LineVisual per built line. They are cleared whenever layout or data
        /// changes and refilled in ArrangeOverride.
        /// </summary>
        private VisualCollection _lineVisuals;
        private bool _showAddress;
        private bool _showAscii;
        /// <summary>
        /// Number of hex digits in the byte count formatted with at least two digits, used as the
        /// width of the address column; for example 300 bytes gives "12c", so 3 digits.
        /// </summary>
        private int _addressWidthInBytes;
        private Encoding _asciiEncoding;

        private FontFamily _addressFontFamily;
        private Brush _addressForeground;
        private double _addressFontSize;

        private FontFamily _asciiFontFamily;
        private Brush _asciiForeGround;
        private double _asciiFontSize;

        /// <summary>
        /// Set around bulk edits so HandleBytesCollectionChanged returns at once. Those callers
        /// clear the line visuals and place the caret themselves afterwards.
        /// </summary>
        private bool _ignoreByteCollectionChangedEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// Needs the parent for its settings and its scroll viewer. The byte collection stays empty
        /// until HandleBytesChanged is called.
        /// </summary>
        public HexEditTextView(HexEditControl parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _parent = parent;

            // The nibble count per line is derived here and must stay at 2 × bytes per line.
            _bytesPerLine = _parent.BytesPerLine;
            _nibblesPerLine = 2*_bytesPerLine;

            _showAddress = true;
            _showAscii = true;

            _caretPos = new CaretPos();
            _selectionStart = new CaretPos();
            _isSelecting = false;

            // Runs before any selection can start, so it also puts the selection anchor at (0, 0).
            SetCaretPos(0, 0);

            _caretAdorner = new CaretAdorner(this);
            _caretAdorner.SnapsToDevicePixels = true; // looks better

            _bytes = new ObservableCollection<byte>();
            _lineVisuals = new VisualCollection(this);

            _typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            _referenceChar = Size.Empty;

            // Copies the parent's display settings and, through RecreateTypeFace, builds all three
            // typefaces and reference sizes. The following CalculateReferenceChar then measures
            // them again.
            UpdateInfoProperties();

            CalculateReferenceChar();

            _isOverwrite = false;
            _ignoreByteCollectionChangedEvent = false;

            // cannot focus, the parent has to do it
            this.Focusable = false;
        }

        #endregion

        /// <summary>
        /// Measures every candidate glyph in each of the three fonts and keeps the largest width
        /// and height. This gives every cell in a column one fixed size whatever it shows. The
        /// typefaces must exist before this runs.
        /// </summary>
        private void CalculateReferenceChar()
        {
            // Starting at double.MinValue lets the first measured glyph always win the Math.Max.
            double maxWidth = double.MinValue;
            double maxHeight = double.MinValue;

            // Both letter cases are measured, because nibbles use uppercase digits while addresses
            // are formatted with lowercase ones.
            const string chars = "0123456789AaBbCcDdEeFf";
            for (int i = 0; i < chars.Length; i++)
            {
                var c = chars[i];

                var fmtText = new FormattedText(c.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentUICulture, this.FlowDirection, _typeface, this.FontSize, this.Foreground);
                maxWidth = Math.Max(maxWidth, fmtText.Width);
                maxHeight = Math.Max(maxHeight, fmtText.Height);
            }

            _referenceChar = new Size(maxWidth, maxHeight);

            // addresses
            maxWidth = double.MinValue;
            maxHeight = double.MinValue;

            foreach (char c in chars)
            {
                var fmtText = new FormattedText(c.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentUICulture, this.FlowDirection, _addressTypeFace, _addressFontSize, _addressForeground);
                maxWidth = Math.Max(maxWidth, fmtText.Width);
                maxHeight = Math.Max(maxHeight, fmtText.Height);
            }

            _addressReferenceChar = new Size(maxWidth, maxHeight);

            // ascii
            maxWidth = double.MinValue;
            maxHeight = double.MinValue;

            // The character column can show any byte value, so all 256 are measured. Each is first
            // mapped through GetAsciiChar, the same mapping RenderLine uses.
            for (int i = 0; i <= 0xFF; i++)
            {
                var fmtText = new FormattedText(GetAsciiChar((byte)i), CultureInfo.CurrentUICulture, this.FlowDirection, _asciiTypeFace, _asciiFontSize, _asciiForeGround);
                maxWidth = Math.Max(maxWidth, fmtText.Width);
                maxHeight = Math.Max(maxHeight, fmtText.Height);
            }

            _asciiReferenceChar = new Size(maxWidth, maxHeight);
        }

        /// <summary>
        /// Switches to the parent's current byte collection. The change handler moves from the old
        /// collection to the new one, the caret and selection go back to the start, and all cached
        /// lines are dropped.
        /// </summary>
        public void HandleBytesChanged()
        {
            if (_bytes != null)
            {
                // Detaching keeps edits on a collection that is no longer shown from invalidating
                // this view.
                _bytes.CollectionChanged -= HandleBytesCollectionChanged;
            }

            // A null collection from the parent is treated as empty, so _bytes is never null after
            // this.
            _bytes = _parent.InternalBytes ?? new ObservableCollection<byte>();
            _bytes.CollectionChanged += HandleBytesCollectionChanged;

            EndSelecting();
            SetCaretPos(0, 0);

            // Address digit width follows the byte count; for example 16 bytes gives "10", so 2
            // digits.
            string addressString = _bytes.Count.ToString("x2");
            _addressWidthInBytes = addressString.Length;

            _lineVisuals.Clear();
            this.InvalidateMeasure();
            this.InvalidateVisual();
            UpdateCaret();
        }

        /// <summary>
        /// Keeps the child visuals in step with the scrolled viewport. Lines outside the visible
        /// range are removed and missing ones are created, so only on-screen lines get built.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // build needed lines
            var visibleRange = new Rect(_parent.ScrollViewer.HorizontalOffset, _parent.ScrollViewer.VerticalOffset, _parent.ScrollViewer.ViewportWidth, _parent.ScrollViewer.ViewportHeight);

            var lineHeight = GetLineHeight();
            var firstVisibleLine = (int)(visibleRange.Top / lineHeight);
            var visibleLines = (int)(visibleRange.Height / lineHeight) + 1;
            // Capped by the total number of lines in the data.
            visibleLines = Math.Min(GetLineCount(), visibleLines);

            // remove not visible lines
            var removeVisuals = _lineVisuals.OfType<LineVisual>().Where(it => it.Line < firstVisibleLine || it.Line >= firstVisibleLine + visibleLines).ToList();

            var missingLines = new List<LineVisual>();
            for (int i = firstVisibleLine; i < firstVisibleLine + visibleLines; i++)
            {
                // A new LineVisual starts with NeedsRender set, so OnRender draws it on the next
                // pass.
                if (_lineVisuals.OfType<LineVisual>().All(it => it.Line != i))
                {
                    missingLines.Add(new LineVisual(this, i));
                }
            }

            // first remove the not needed lines to speed up performance for VisualCollection
            foreach (var visual in removeVisuals)
            {
                _lineVisuals.Remove(visual);
            }

            // then add missing lines
            foreach (var visual in missingLines)
            {
                _lineVisuals.Add(visual);
            }

            // The whole offered size is used; the desired size was already reported by
            // MeasureOverride.
            return arrangeBounds;
        }

        /// <summary>
        /// Exposes the line visuals as this control's visual children, so WPF draws and hit-tests
        /// them.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _lineVisuals[index];
        }

        protected override int VisualChildrenCount
        {
            get { return _lineVisuals.Count; }
        }

        /// <summary>
        /// A replace marks as stale only the cached lines that hold changed bytes; adds and removes
        /// drop every cached line, and a Reset drops them all.
        /// Adds and removes also move the caret back inside the data and end any selection.
        /// </summary>
        private void HandleBytesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // check if we should ignore the event from the collection
            if (_ignoreByteCollectionChangedEvent)
            {
                return;
            }

            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // reset everything
                _lineVisuals.Clear();
            }
            else
            {
                // A replace carries both old and new items at the same index, so either loop flags
                // the changed line.
                if (args.OldItems != null)
                {
                    for (int i = 0; i < args.OldItems.Count; i++)
                    {
                        // Lines are found from the byte index; an index shift after an insert or a
                        // remove is not caught here, so Add and Remove drop all cached lines below.
                        int line = GetLineIndex(args.OldStartingIndex + i);
                        var lineVisual = _lineVisuals.OfType<LineVisual>().FirstOrDefault(it => it.Line == line);
                        if (lineVisual != null)
                        {
                            lineVisual.NeedsRender = true;
                        }
                    }
                }

                if (args.NewItems != null)
                {
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        int line = GetLineIndex(args.NewStartingIndex + i);
                        var lineVisual = _lineVisuals.OfType<LineVisual>().FirstOrDefault(it => it.Line == line);
                        if (lineVisual != null)
                        {
                            lineVisual.NeedsRender = true;
                        }
                    }
                }
            }

            // Changes that alter the count can leave the caret past the data. A Replace keeps the
            // count and skips this block.
            if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Reset)
            {
                // maintain caret position
                int nibbleIndex = GetNibbleIndex(_caretPos);
                // Example: 3 bytes remain (6 nibbles) and the caret was at nibble 8. Insert mode
                // moves it to nibble 6, the past-the-end slot. Overwrite mode moves it to nibble
                // 5, the last real nibble.
                if (nibbleIndex >= GetNibbleCount())
                {
                    // update caret position
                    if (GetNibbleCount() == 0)
                    {
                        _caretPos.Line = 0;
                        _caretPos.Nibble = 0;
                    }
                    else if (IsOverwriteMode())
                    {
                        _caretPos.UpdateFrom(GetNibbleIndex(GetNibbleCount() - 1));
                    }
                    else
                    {
                        _caretPos.UpdateFrom(GetNibbleIndex(GetNibbleCount()));
                    }
                }

                EndSelecting();

                UpdateCaret();
                // Lines are dropped and re-measured because shifted indices move bytes between
                // lines and can change the line count.
                _lineVisuals.Clear();
                this.InvalidateMeasure();
            }

            this.InvalidateVisual();
        }

        private int GetLineIndex(int byteIndex)
        {
            return byteIndex/_bytesPerLine;
        }

        /// <summary>
        /// Any property that changes glyph shapes or the main text brush rebuilds the typefaces and
        /// reference sizes, which resizes every cell.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.Property == FontFamilyProperty
                || args.Property == FontStyleProperty
                || args.Property == FontWeightProperty
                || args.Property == FontStretchProperty
                || args.Property == FontSizeProperty
                || args.Property == FlowDirectionProperty
                || args.Property == ForegroundProperty)
            {
                RecreateTypeFace();
            }
        }

        /// <summary>
        /// Address and character typefaces always use normal style, weight and stretch; only their
        /// families vary. Cached lines are cleared because their drawings used the old sizes.
        /// </summary>
        private void RecreateTypeFace()
        {
            _typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            _addressTypeFace = new Typeface(_addressFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            _asciiTypeFace = new Typeface(_asciiFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

            CalculateReferenceChar();

            _lineVisuals.Clear();
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Paints the control background, then redraws only the line visuals flagged as stale.
        /// Lines that are not flagged keep their earlier drawing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // background
            var rectangle = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            drawingContext.DrawRectangle(Background, null, rectangle);

            foreach (var visual in _lineVisuals.OfType<LineVisual>())
            {
                if (visual.NeedsRender)
                {
                    visual.Render();
                }
            }
        }

        /// <summary>
        /// Draws one whole line into a line visual's drawing context: a background strip, the
        /// address, the hex digits and the character column. Each part is placed by the same
        /// Get...Rect helpers that the caret and hit testing use.
        /// </summary>
        private void RenderLine(DrawingContext drawingContext, int line)
        {
            // Two nibbles per byte. Cells at or beyond this index stay blank on a short last line.
            int maxNibbleIndex = _bytes.Count * 2;

            var lineRectangle = new Rect(0, line * GetLineHeight(), this.ActualWidth, GetLineHeight());
            // Painting the line background first hides whatever this line showed before.
            drawingContext.DrawRectangle(Background, null, lineRectangle);

            // render address
            if (_showAddress)
            {
                var addressRect = GetAddressRect(line);

                var format = $"x{_addressWidthInBytes}";
                int addressValue = line*_bytesPerLine;
                string address = addressValue.ToString(format);
                // Each digit is drawn in its own fixed-width cell, so addresses line up in columns
                // even with a proportional font.
                for (int i = 0; i < address.Length; i++)
                {
                    // Centres the address glyph vertically when the line is taller than the
                    // address font.
                    double verticalPos = (GetLineHeight() - _addressReferenceChar.Height)/2;

                    var addressString = new FormattedText(address.Substring(i, 1), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _addressTypeFace, _addressFontSize, _addressForeground);
                    drawingContext.DrawText(addressString, new Point(addressRect.Left + i * _addressReferenceChar.Width, verticalPos + addressRect.Top));
                }
            }

            // line itself
            for (int i = 0; i < _nibblesPerLine; i++)
            {
                // Flat nibble index across all lines. It is compared with the nibble count before
                // calling GetNibbleValue, which throws past the data.
                int nibbleIndex = GetNibbleIndex(line, i);
                if (nibbleIndex >= maxNibbleIndex)
                {
                    continue;
                }

                var value = GetNibbleValue(line, i);
                string nibbleValue = value.ToString(_nibbleFormat);

                var fmtText = new FormattedText(nibbleValue, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _typeface, FontSize, Foreground);

                var nibbleRect = GetNibbleRect(line, i);
                drawingContext.DrawText(fmtText, nibbleRect.TopLeft);
            }

            // render ascii
            if (_showAscii)
            {
                var asciiRect = GetAsciiRect(line);

                int firstIndex = line*_bytesPerLine;
                int lastIndex = Math.Min(firstIndex + _bytesPerLine, _bytes.Count);
                for (int i = firstIndex; i < lastIndex; i++)
                {
                    var val = _bytes[i];
                    string text = GetAsciiChar(val);

                    var fmtText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _asciiTypeFace, _asciiFontSize, _asciiForeGround);

                    // Each character is centred horizontally in a cell as wide as the widest
                    // character.
                    double xPos = (_asciiReferenceChar.Width - fmtText.Width)/2;
                    double yPos = (GetLineHeight() - _asciiReferenceChar.Height)/2;
                    drawingContext.DrawText(fmtText, new Point(xPos + asciiRect.X + (i-firstIndex)*_asciiReferenceChar.Width, yPos + asciiRect.Top));
                }
            }
        }

        /// <summary>
        /// Maps one byte to the text shown in the character column.
        /// </summary>
        private string GetAsciiChar(byte b)
        {
            if (_asciiEncoding == null)
            {
                // Encoding.ASCII is read-only, so it has to be cloned before its decoder fallback
                // can be changed.
                _asciiEncoding = (Encoding)Encoding.ASCII.Clone();
                _asciiEncoding.DecoderFallback = new DecoderReplacementFallback(".");
            }

            // Values below 32 are shown as "." directly. Others are decoded, and bytes above 127,
            // which ASCII cannot decode, fall back to "."; for example 0x41 gives "A" and 0xC8
            // gives ".".
            string text = b > 31 ? _asciiEncoding.GetString(new[] { b }) : ".";

            return text;
        }

        /// <summary>
        /// The character column starts one character width after the right edge of the cell at
        /// index _nibblesPerLine, the slot just past the line's last nibble. Example: with width 8,
        /// an address area ending at 48 and 16 bytes per line, that slot starts at 48 + 16 × 24 =
        /// 432 and ends at 440, so the column starts at 448.
        /// </summary>
        private Rect GetAsciiRect(int line)
        {
            var bytesRect = GetNibbleRect(line, _nibblesPerLine);

            if (_showAscii)
            {
                return new Rect(bytesRect.Right + _referenceChar.Width, line*GetLineHeight(), _bytesPerLine*_asciiReferenceChar.Width, GetLineHeight());
            }
            
            // When the column is hidden, a zero-width rectangle still gives MeasureOverride the
            // right edge of the hex area.
            return new Rect(bytesRect.Right, line * GetLineHeight(), 0, GetLineHeight());
        }

        /// <summary>
        /// Line height is the tallest of the visible columns' reference heights, so mixed font
        /// sizes never make lines overlap.
        /// </summary>
        private double GetLineHeight()
        {
            double height = _referenceChar.Height;
            if (_showAddress)
            {
                height = Math.Max(height, _addressReferenceChar.Height);
            }
            if (_showAscii)
            {
                height = Math.Max(height, _asciiReferenceChar.Height);
            }

            return height;
        }

        /// <summary>
        /// The address column is its digits plus a gap of two main-font character widths. When
        /// hidden it has zero width, so the hex area starts at x = 0.
        /// </summary>
        private Rect GetAddressRect(int line)
        {
            if (_showAddress)
            {
                double width = _addressWidthInBytes*_addressReferenceChar.Width + 2*_referenceChar.Width;
                return new Rect(0, line * GetLineHeight(), width, GetLineHeight());
            }
            
            return new Rect(0, line * GetLineHeight(), 0, GetLineHeight());
        }

        /// <summary>
        /// Even nibble indexes are the high half of a byte and odd ones the low half; for example
        /// 0xAB gives 0xA for nibble 0 and 0xB for nibble 1.
        /// </summary>
        private byte GetNibbleValue(int line, int nibble)
        {
            int index = line*_bytesPerLine;
            index += nibble/2;

            // Throws for positions past the data, so callers check against the nibble count first.
            if (index >= _bytes.Count)
            {
                throw new IndexOutOfRangeException();
            }

            byte val = _bytes[index];
            bool higher = nibble%2 == 0;

            if (higher)
            {
                return (byte) ((val & 0xF0) >> 4);
            }

            return (byte) (val & 0x0F);
        }

        /// <summary>
        /// Each byte takes three character widths: two digits and a one-width gap. Example: with
        /// width 8 and an address area ending at 48, nibble 5 is the low digit of byte 2, at x = 48
        /// + 2 × 24 + 8 = 104.
        /// </summary>
        private Rect GetNibbleRect(int line, int nibble)
        {
            var addressRect = GetAddressRect(line);

            double x = addressRect.Right;
            int byteIndex = nibble/2;
            x += byteIndex*_referenceChar.Width*3;
            x += nibble%2*_referenceChar.Width;

            double y = line*GetLineHeight();

            // Centres the digit cell vertically within the line.
            double verticalPos = (GetLineHeight() - _referenceChar.Height)/2;
            return new Rect(x, y + verticalPos, _referenceChar.Width, _referenceChar.Height);
        }

        private Rect GetNibbleRect(int nibble)
        {
            var line = nibble/_nibblesPerLine;
            var nib = nibble%_nibblesPerLine;

            return GetNibbleRect(line, nib);
        }

        private int GetNibbleCount(int line)
        {
            int lines = GetLineCount();
            if (line < 0 || line >= lines)
            {
                throw new IndexOutOfRangeException();
            }

            if (line == lines - 1)
            {
                int remaining = GetNibbleCount() % _nibblesPerLine;
                if (remaining != 0)
                {
                    return remaining;
                }

                return _nibblesPerLine;
            }

            return _nibblesPerLine;
        }

        private int GetNibbleIndex(int line, int nibble)
        {
            return line * _nibblesPerLine + nibble;
        }

        /// <summary>
        /// Converts a flat nibble index to a CaretPos. The index equal to the nibble count stays on
        /// the last line, one past its last nibble, instead of wrapping to a new line.
        /// </summary>
        private CaretPos GetNibbleIndex(int nibble)
        {
            if (nibble == GetNibbleCount())
            {
                // past the end: stay on the last line behind its last nibble
                nibble--;
                int lastLine = nibble/_nibblesPerLine;
                int lastNibble = nibble%_nibblesPerLine;
                return new CaretPos {Line = lastLine, Nibble = lastNibble + 1};
            }

            int line = nibble/_nibblesPerLine;
            int nib = nibble%_nibblesPerLine;
            return new CaretPos {Line = line, Nibble = nib};
        }

        private int GetLineCount()
        {
            if (_bytes.Count == 0)
            {
                return 1;
            }

            int lines = _bytes.Count/_bytesPerLine;
            if (_bytes.Count%_bytesPerLine > 0)
            {
                lines++;
            }

            return lines;
        }

        /// <summary>
        /// Desired size is the right edge of the character column (or of the hex area when it is
        /// hidden) by all lines. It is at least three characters wide and one line high, then
        /// clipped to the offered size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double width = GetAsciiRect(0).Right;
            double height = GetLineCount()*GetLineHeight();

            width = Math.Max(width, 3*_referenceChar.Width);
            height = Math.Max(height, GetLineHeight());

            return new Size(Math.Min(width, constraint.Width), Math.Min(height, constraint.Height));
        }

        /// <summary>
        /// Caret location as a line and a nibble within that line. Ordering compares lines first
        /// and then nibbles, which matches the order in the data.
        /// </summary>
        private class CaretPos
        {
            public int Line { get; set; }

            public int Nibble { get; set; }

            #region Operators

            public static bool operator ==(CaretPos a, CaretPos b)
            {
                return a.Nibble == b.Nibble && a.Line == b.Line;
            }

            public static bool operator !=(CaretPos a, CaretPos b)
            {
                return !(a == b);
            }

            /// <summary>
            /// Lexicographic order, so (1, 0) is greater than (0, 31).
            /// </summary>
            public static bool operator <(CaretPos a, CaretPos b)
            {
                if (a.Line == b.Line)
                {
                    return a.Nibble < b.Nibble;
                }

                return a.Line < b.Line;
            }

            public static bool operator >(CaretPos a, CaretPos b)
            {
                if (a.Line == b.Line)
                {
                    return a.Nibble > b.Nibble;
                }

                return a.Line > b.Line;
            }

            public static bool operator >=(CaretPos a, CaretPos b)
            {
                return a > b || a == b;
            }

            public static bool operator <=(CaretPos a, CaretPos b)
            {
                return a < b || a == b;
            }

            #endregion

            public override string ToString()
            {
                return String.Format(CultureInfo.InvariantCulture, "Line {0} / Nibble {1}", Line, Nibble);
            }

            public override bool Equals(object obj)
            {
                var pos = obj as CaretPos;
                if (pos == null)
                {
                    return false;
                }

                return pos.Line == Line && pos.Nibble == Nibble;
            }

            /// <summary>
            /// XOR of both parts; equal positions hash alike, which keeps this consistent with
            /// Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return Line ^ Nibble;
            }

            /// <summary>
            /// A copy is used wherever a position must not follow later changes to the caret or the
            /// anchor.
            /// </summary>
            public CaretPos Clone()
            {
                return new CaretPos {Line = Line, Nibble = Nibble};
            }

            public void UpdateFrom(CaretPos caretPos)
            {
                Line = caretPos.Line;
                Nibble = caretPos.Nibble;
            }
        }

        /// <summary>
        /// One drawn line. Line fixes which data line it shows, and NeedsRender marks its drawing
        /// as out of date.
        /// </summary>
        private class LineVisual : DrawingVisual
        {
            private readonly HexEditTextView _parentView;

            public LineVisual(HexEditTextView parentView, int line)
            {
                _parentView = parentView;
                this.Line = line;
                this.NeedsRender = true;
            }

            public int Line { get; private set; }

            public bool NeedsRender { get; set; }

            /// <summary>
            /// RenderOpen replaces the visual's previous content, and closing the context commits
            /// the new drawing before the flag is cleared.
            /// </summary>
            public void Render()
            {
                var drawingContext = this.RenderOpen();
                _parentView.RenderLine(drawingContext, Line);
                drawingContext.Close();

                this.NeedsRender = false;
            }
        }

        /// <summary>
        /// Recomputes the caret rectangle and the selection outline and passes both to the adorner,
        /// together with colours from the parent. Every caret or selection change goes through here
        /// to become visible.
        /// </summary>
        internal void UpdateCaret()
        {
            double height = _referenceChar.Height;

            var caretPos = CalculateCaretPos();

            Geometry selectionGeometry = null;

            // check if we have a selection geometry
            if (_caretPos != _selectionStart)
            {
                // start is the lesser value
                var start = _caretPos > _selectionStart ? _selectionStart.Clone() : _caretPos.Clone();
                var stop = _caretPos > _selectionStart ? _caretPos.Clone() : _selectionStart.Clone();

                // stop has to be one nibble less because we have reached it's byte when we have 
                // selected the first nibble
                int stopNibble = GetNibbleIndex(stop.Line, stop.Nibble);
                stopNibble--;
                // Example: anchor (0, 0) and caret (0, 4) give a stop nibble of 3, so the outline
                // covers bytes 0 and 1.
                stop = GetNibbleIndex(stopNibble);

                var pathGeometry = new PathGeometry();
                // One rectangle per selected line, from the first selected cell's top-left to the
                // last cell's bottom-right. Lines before the last run to the cell at the line's
                // nibble count, just past its last nibble.
                for (int i = start.Line; i <= stop.Line; i++)
                {
                    int startNibble = i == start.Line ? start.Nibble : 0;
                    int stopNib = i == stop.Line ? stop.Nibble : GetNibbleCount(i);

                    var r1 = GetNibbleRect(i, startNibble);
                    var r2 = GetNibbleRect(i, stopNib);
                    var selectionRect = new Rect(r1.TopLeft, r2.BottomRight);

                    pathGeometry.AddGeometry(new RectangleGeometry(selectionRect));
                }

                selectionGeometry = pathGeometry;
            }

            // Overwrite mode shows a block one digit wide over the nibble to be replaced; insert
            // mode uses the system caret width.
            double width = IsOverwriteMode() ? _referenceChar.Width : SystemParameters.CaretWidth;

            // The caret is shown only while the parent has keyboard focus, editing is allowed and
            // no selection is showing.
            bool hasFocus = _parent.IsKeyboardFocusWithin && !_parent.IsReadOnly && _caretPos == _selectionStart;
            var caretRect = new Rect(caretPos, new Size(width, height));

            _caretAdorner.Update(hasFocus, caretRect, selectionGeometry, _parent.Background, _parent.CaretBrush, _parent.SelectionBrush, _parent.SelectionOpacity);
        }

        /// <summary>
        /// Caret top-left in view coordinates. With no bytes it is the first cell; past the end it
        /// is the right edge of the last nibble, so with 6 nibbles a caret at 6 sits at the right
        /// edge of nibble 5.
        /// </summary>
        private Point CalculateCaretPos()
        {
            if (_bytes.Count == 0)
            {
                var rect = GetNibbleRect(0);
                return rect.TopLeft;
            }

            int nibble = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);

            if (nibble >= GetNibbleCount())
            {
                // if caret is at the end, display it at the right side of the previous element
                var rect = GetNibbleRect(nibble - 1);
                return rect.TopRight;
            }

            return GetNibbleRect(nibble).TopLeft;
        }

        /// <summary>
        /// A click places the caret at the nibble hit, takes focus and mouse capture, and starts a
        /// new selection anchored there so a drag can extend it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            base.OnMouseLeftButtonDown(args);

            // if there are no bytes don't do anything
            if (GetNibbleCount() == 0)
            {
                // With no data, position (0, 0) is the only one possible.
                SetCaretPos(0, 0);
                return;
            }

            var clickPos = args.MouseDevice.GetPosition(this);

            int line;
            int nibble;
            GetCaretPosFromMousePos(clickPos, out line, out nibble);

            SetCaretPos(line, nibble);

            UpdateCaret();
            ScrollCaretIntoView();

            // get focus when clicked inside
            if (!_parent.IsKeyboardFocusWithin)
            {
                _parent.Focus();
            }

            this.GetMouseCapture();

            // When a selection is already in progress, ending it first moves the anchor to the new
            // caret, so the drag starts fresh from the click.
            if (!IsSelecting())
            {
                StartSelecting();
            }
            else
            {
                EndSelecting();
                UpdateCaret();

                StartSelecting();
            }

            args.Handled = true;
        }

        /// <summary>
        /// Takes mouse capture so a drag keeps receiving moves outside the control. The
        /// outside-release handler frees the capture if the button is let go elsewhere.
        /// </summary>
        private void GetMouseCapture()
        {
            Trace.WriteLine("GetMouseCapture");

            // get the mouse capture if not already happened
            if (Mouse.Captured != null && Mouse.Captured.Equals(this))
            {
                return;
            }

            Mouse.AddPreviewMouseUpOutsideCapturedElementHandler(this, OnPreviewMouseUpOutsideCapturedElement);
            Mouse.Capture(this);
        }

        private void ReleaseMouseCapture()
        {
            Trace.WriteLine("ReleaseMouseCapture");

            // check if we have the capture and then release it
            if (Mouse.Captured != null && Mouse.Captured.Equals(this))
            {
                // The outside-release handler is removed together with the capture.
                Mouse.RemovePreviewMouseUpOutsideCapturedElementHandler(this, OnPreviewMouseUpOutsideCapturedElement);
                Mouse.Capture(null);
            }
        }

        private void OnPreviewMouseUpOutsideCapturedElement(object sender, MouseButtonEventArgs args)
        {
            ReleaseMouseCapture();
        }

        /// <summary>
        /// During a drag with the left button down, moves the caret under the pointer while the
        /// anchor stays put. It scrolls when the pointer leaves the viewport.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs args)
        {
            base.OnMouseMove(args);

            if (IsSelecting() && args.LeftButton.HasFlag(MouseButtonState.Pressed))
            {
                var mousePos = args.MouseDevice.GetPosition(this);

                // The viewport expressed in content coordinates, taken from the scroll offsets and
                // sizes.
                var visibleRange = new Rect(_parent.ScrollViewer.HorizontalOffset, _parent.ScrollViewer.VerticalOffset, _parent.ScrollViewer.ViewportWidth, _parent.ScrollViewer.ViewportHeight);

                if (!visibleRange.Contains(mousePos))
                {
                    if (mousePos.Y > visibleRange.Bottom)
                    {
                        // Scrolls down one line per mouse move, capped at the last offset. The
                        // pointer is pinned to the new bottom edge so the caret lands on the newly
                        // shown line.
                        double verticalOffset = _parent.ScrollViewer.VerticalOffset;
                        verticalOffset += GetLineHeight();
                        verticalOffset = Math.Min(verticalOffset, _parent.ScrollViewer.ExtentHeight - _parent.ScrollViewer.ViewportHeight);
                        _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);

                        mousePos.Y = verticalOffset + _parent.ScrollViewer.ViewportHeight;
                    }

                    if (mousePos.Y < visibleRange.Top)
                    {
                        double verticalOffset = _parent.ScrollViewer.VerticalOffset;
                        verticalOffset -= GetLineHeight();
                        verticalOffset = Math.Max(verticalOffset, 0.0);
                        _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);

                        mousePos.Y = verticalOffset;
                    }

                    // Horizontal autoscroll steps by two character widths, the width of one byte's
                    // two digits.
                    if (mousePos.X > visibleRange.Right)
                    {
                        double horizontalOffset = _parent.ScrollViewer.HorizontalOffset;
                        horizontalOffset += _referenceChar.Width*2;
                        horizontalOffset = Math.Min(horizontalOffset, _parent.ScrollViewer.ExtentWidth - _parent.ScrollViewer.ViewportWidth);
                        _parent.ScrollViewer.ScrollToHorizontalOffset(horizontalOffset);

                        mousePos.X = horizontalOffset + _parent.ScrollViewer.ViewportWidth;
                    }

                    if (mousePos.X < visibleRange.Left)
                    {
                        double horizontalOffset = _parent.ScrollViewer.HorizontalOffset;
                        horizontalOffset -= _referenceChar.Width*2;
                        horizontalOffset = Math.Max(horizontalOffset, 0.0);
                        _parent.ScrollViewer.ScrollToHorizontalOffset(horizontalOffset);

                        mousePos.X = horizontalOffset;
                    }
                }

                int line;
                int nibble;
                GetCaretPosFromMousePos(mousePos, out line, out nibble);

                SetCaretPos(line, nibble);

                var startPos = _caretPos >= _selectionStart ? _selectionStart : _caretPos;
                var stopPos = _caretPos >= _selectionStart ? _caretPos : _selectionStart;
                if (startPos.Nibble%2 > 0)
                {
                    startPos.Nibble -= 1;
                }
                if (stopPos.Nibble%2 > 0)
                {
                    stopPos.Nibble += 1;
                }

                // update caret
                UpdateCaret();
            }
        }

        /// <summary>
        /// Releases capture. A click without a drag leaves caret and anchor equal, so selection
        /// mode ends and later caret moves do not extend a selection.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            ReleaseMouseCapture();

            // discard selection when only one nibble is selected
            if (_caretPos == _selectionStart)
            {
                EndSelecting();
            }
        }

        /// <summary>
        /// Hit-tests a point to a line and a nibble. The line comes from y, clamped to the last
        /// line; the nibble is the first cell whose right edge is at or past x.
        /// </summary>
        private void GetCaretPosFromMousePos(Point mousePos, out int line, out int nibble)
        {
            double x = mousePos.X;
            double y = mousePos.Y;

            line = (int) (y/GetLineHeight());
            int lineCount = GetLineCount();
            if (line >= lineCount)
            {
                line = lineCount - 1;
            }

            int actLine = line;

            int i = 0;
            int count = GetNibbleCount(actLine);

            //default to last nibble of the line
            nibble = count - 1;
            if (!IsOverwriteMode() && line == lineCount - 1)
            {
                //be able to select position one after last nibble in insert mode
                nibble = count;
            }

            // Scans right to left, so the last assignment is the leftmost match; for example, an x
            // between the right edges of cells 3 and 4 gives nibble 4. A point to the right of
            // every cell keeps the default.
            for (int j = count - 1; j >= i; j--)
            {
                var nibbleRect = GetNibbleRect(actLine, j);
                if (x <= nibbleRect.Right)
                {
                    nibble = j;
                }
            }
        }

        /// <summary>
        /// Handles navigation and editing keys passed on by the parent. When read-only, Insert,
        /// Back and Delete do nothing and are not marked handled, while navigation still works.
        /// </summary>
        public void ProcessPreviewKeyDown(KeyEventArgs args, bool isReadOnly)
        {
            bool shift = args.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift);
            bool ctrl = args.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control);
            bool modifierUsed = args.KeyboardDevice.Modifiers != ModifierKeys.None;

            if (args.Key == Key.Insert)
            {
                if (isReadOnly)
                {
                    return;
                }

                if (!modifierUsed)
                {
                    EndSelecting();

                    // Toggling ends any selection first, so both modes start with a plain caret.
                    _isOverwrite = !_isOverwrite;

                    if (IsOverwriteMode())
                    {
                        int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);

                        // Overwrite mode has no past-the-end slot, so a caret there moves onto the
                        // last nibble; for example, with 4 bytes a caret at 8 goes to 7.
                        if (index > 0 && index >= GetNibbleCount() && GetNibbleCount() > 0)
                        {
                            index = GetNibbleCount() - 1;
                            SetCaretPos(GetNibbleIndex(index));
                        }
                    }

                    UpdateCaret();
                }
                return;
            }

            else if (args.Key == Key.Left)
            {
                ProcessLeftKey(shift);
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Right)
            {
                ProcessRightKey(shift);
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Up)
            {
                ProcessUpKey(shift);
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Down)
            {
                ProcessDownKey(shift);
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Back)
            {
                if (isReadOnly)
                {
                    return;
                }

                ProcessBackKey();
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Delete)
            {
                if (isReadOnly)
                {
                    return;
                }

                ProcessDeleteKey();
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Home)
            {
                ProcessHomeKey(ctrl, shift);
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.End)
            {
                ProcessEndKey(ctrl, shift);
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Next)
            {
                ProcessPageDownKey(shift);
                args.Handled = true;
                return;
            }
            else if (args.Key == Key.Prior)
            {
                ProcessPageUpKey(shift);
                args.Handled = true;
            }
        }

        /// <summary>
        /// Moves up by as many whole lines as fit in the viewport and scrolls by the same number of
        /// pixels. Without Shift, an active selection first collapses to its earlier end.
        /// </summary>
        private void ProcessPageUpKey(bool shift)
        {
            double verticalOffset = _parent.ScrollViewer.VerticalOffset;
            if (!shift && IsSelecting())
            {
                //move to the start, but scroll to the end so that the selection is visible

                _caretPos.UpdateFrom(_caretPos < _selectionStart ? _caretPos : _selectionStart);
                EndSelecting();
                var caretPos = CalculateCaretPos();
                if (caretPos.Y + GetLineHeight() > _parent.ScrollViewer.ViewportHeight + _parent.ScrollViewer.VerticalOffset)
                {
                    verticalOffset = caretPos.Y + GetLineHeight() - _parent.ScrollViewer.ViewportHeight;
                    _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);
                }
                else if (caretPos.Y < _parent.ScrollViewer.VerticalOffset)
                {
                    verticalOffset = caretPos.Y;
                    _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);
                }
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                // Example: a caret on nibble 5 (the low digit of byte 2) moves to 4, so the
                // selection starts at a byte boundary.
                if (index%2 == 1)
                {
                    Move(-1, false);
                }

                StartSelecting();
            }

            // Example: a 300-pixel viewport with 16-pixel lines moves 18 lines, which is 288
            // pixels.
            int lines = (int) (_parent.ScrollViewer.ViewportHeight/GetLineHeight());
            double pixels = lines*GetLineHeight();
            verticalOffset -= pixels;
            _parent.ScrollViewer.ScrollToVerticalOffset(Math.Max(verticalOffset, 0.0));

            // Scrolling is already done here, so MoveUp is told not to scroll the caret into view.
            MoveUp(lines, false);
        }

        /// <summary>
        /// Mirrors page up. An active selection collapses to its later end, and the move goes down
        /// by a viewport's worth of lines.
        /// </summary>
        private void ProcessPageDownKey(bool shift)
        {
            double verticalOffset = _parent.ScrollViewer.VerticalOffset;
            if (!shift && IsSelecting())
            {
                //move to the end, but scroll to the end so that the selection is visible
                _caretPos.UpdateFrom(_caretPos > _selectionStart ? _caretPos : _selectionStart);
                EndSelecting();
                var caretPos = CalculateCaretPos();
                if (caretPos.Y + GetLineHeight() > _parent.ScrollViewer.ViewportHeight + _parent.ScrollViewer.VerticalOffset)
                {
                    verticalOffset = caretPos.Y + GetLineHeight() - _parent.ScrollViewer.ViewportHeight;
                    _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);
                }
                else if (caretPos.Y < _parent.ScrollViewer.VerticalOffset)
                {
                    verticalOffset = caretPos.Y;
                    _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);
                }
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                if (index%2 == 1)
                {
                    Move(-1, false);
                }

                StartSelecting();
            }

            int lines = (int) (_parent.ScrollViewer.ViewportHeight/GetLineHeight());
            double pixels = lines*GetLineHeight();
            verticalOffset += pixels;
            // The scroll offset is capped at extent minus viewport, the largest offset that still
            // fills the view.
            double realMax = _parent.ScrollViewer.ExtentHeight - _parent.ScrollViewer.ViewportHeight;
            _parent.ScrollViewer.ScrollToVerticalOffset(Math.Min(verticalOffset, realMax));

            MoveDown(lines, false);
        }

        /// <summary>
        /// End moves to the end of the line, or with Ctrl to the end of the data. Shift starts or
        /// keeps a selection.
        /// </summary>
        private void ProcessEndKey(bool control, bool shift)
        {
            if (GetNibbleCount() == 0)
            {
                return;
            }

            if (!shift && IsSelecting())
            {
                EndSelecting();
                UpdateCaret();
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                if (index%2 == 1)
                {
                    Move(-1, false);
                }

                StartSelecting();
            }

            if (control)
            {
                // Insert mode can go one past the last nibble; overwrite mode stops on it.
                int index = IsOverwriteMode() ? GetNibbleCount() - 1 : GetNibbleCount();
                SetCaretPos(GetNibbleIndex(index));
                ScrollCaretIntoView();
                UpdateCaret();
                return;
            }

            if (IsSelecting() || (!IsOverwriteMode() && _caretPos.Line == GetLineCount() - 1))
            {
                //select past-the-end nibble of current line if the line is complete or insert mode is used
                SetCaretPos(_caretPos.Line, GetNibbleCount(_caretPos.Line));
            }
            else if (GetNibbleCount(_caretPos.Line) > 0)
            {
                // Otherwise the caret sits on the line's last nibble, for example 31 on a full
                // 32-nibble line.
                SetCaretPos(_caretPos.Line, GetNibbleCount(_caretPos.Line) - 1);
            }
            UpdateCaret();
        }

        /// <summary>
        /// Home moves to the start of the line, or with Ctrl to the start of the data.
        /// </summary>
        private void ProcessHomeKey(bool control, bool shift)
        {
            if (!shift && IsSelecting())
            {
                EndSelecting();
                UpdateCaret();
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                // Here an odd caret moves forward one nibble before the anchor is set, while the
                // other keys move it back.
                if (index%2 == 1)
                {
                    Move(1, false);
                }

                StartSelecting();
            }

            if (control)
            {
                int index = 0;
                SetCaretPos(GetNibbleIndex(index));
                ScrollCaretIntoView();
                UpdateCaret();
                return;
            }

            SetCaretPos(_caretPos.Line, 0);
            UpdateCaret();
        }

        /// <summary>
        /// Delete removes the selection if there is one. Otherwise, in insert mode only, it removes
        /// the byte under the caret and keeps the caret at that byte index.
        /// </summary>
        private void ProcessDeleteKey()
        {
            if (_selectionStart != _caretPos)
            {
                RemoveSelectedBytes();
            }
            else if (!IsOverwriteMode())
            {
                // remove byte without changing the caret position
                var nibbleIndex = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                int byteIndex = GetByteIndexOfNibble(nibbleIndex);
                bool higher = nibbleIndex%2 == 0;

                if (byteIndex < _bytes.Count)
                {
                    _parent.RemoveByte(byteIndex);
                    // After the removal the following byte takes the same index. A caret on the
                    // low nibble steps back to its high nibble, the start of that byte.
                    if (!higher)
                    {
                        Move(-1, true);
                    }
                    else
                    {
                        UpdateCaret();
                    }
                }
            }
        }

        /// <summary>
        /// Backspace removes the selection if there is one. Otherwise, in insert mode only, it acts
        /// on the nibble before the caret.
        /// </summary>
        private void ProcessBackKey()
        {
            if (_selectionStart != _caretPos)
            {
                RemoveSelectedBytes();
            }
            else if (!IsOverwriteMode())
            {
                var nibbleIndex = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                int byteIndex = GetByteIndexOfNibble(nibbleIndex);
                bool higher = nibbleIndex%2 == 0;

                // On a high nibble the previous byte is removed. The caret first moves two nibbles
                // back onto that byte's high nibble, which the next byte then takes over.
                if (higher && byteIndex > 0)
                {
                    Move(-2, true);
                    _parent.RemoveByte(byteIndex - 1);
                }
                else if (!higher)
                {
                    // On a low nibble the high digit is cleared instead, so 0xAB becomes 0x0B, and
                    // the caret moves onto the high nibble.
                    byte b = GetByteValue(byteIndex);
                    string str = b.ToString("X2");
                    str = "0" + str.Substring(1, 1);

                    bool success = byte.TryParse(str, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out b);
                    if (success)
                    {
                        _parent.UpdateByte(byteIndex, b);
                        Move(-1, true);
                    }
                }
            }
        }

        /// <summary>
        /// Moves down by whole lines, capped so the caret never passes the last line. On a short
        /// last line, Move clamps the column to the end of the data.
        /// </summary>
        private void MoveDown(int count = 1, bool scrollCaretIntoView = true)
        {
            count = Math.Min(count, GetLineCount() - (_caretPos.Line + 1));
            Move(_nibblesPerLine*count, scrollCaretIntoView);
        }

        private void MoveUp(int count = 1, bool scrollCaretIntoView = true)
        {
            count = Math.Min(count, _caretPos.Line);
            Move(_nibblesPerLine*-1*count, scrollCaretIntoView);
        }

        /// <summary>
        /// Without Shift, an active selection collapses to its earlier end before the caret moves
        /// up one line.
        /// </summary>
        private void ProcessUpKey(bool shift)
        {
            if (!shift && IsSelecting())
            {
                _caretPos.UpdateFrom(_caretPos < _selectionStart ? _caretPos : _selectionStart);
                EndSelecting();
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                if (index%2 == 1)
                {
                    Move(-1, false);
                }

                StartSelecting();
            }

            MoveUp(1, true);
        }

        /// <summary>
        /// Without Shift, an active selection collapses to its later end before the caret moves
        /// down one line.
        /// </summary>
        private void ProcessDownKey(bool shift)
        {
            if (!shift && IsSelecting())
            {
                _caretPos.UpdateFrom(_caretPos > _selectionStart ? _caretPos : _selectionStart);
                EndSelecting();
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                if (index%2 == 1)
                {
                    Move(-1, false);
                }

                StartSelecting();
            }
            MoveDown(1, true);
        }

        /// <summary>
        /// Moves the caret by a signed nibble count through the flat index, so moves wrap across
        /// lines. The result is clamped to the range 0 to the nibble count; in overwrite mode
        /// without a selection it is clamped to the last real nibble.
        /// </summary>
        private void Move(int count, bool scrollCaretIntoView)
        {
            // get index
            int nibbleIndex = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);

            // see which is the last nibble
            int nibbleCount = GetNibbleCount();

            nibbleIndex += count;

            // limit to range
            if (nibbleIndex < 0)
            {
                nibbleIndex = 0;
            }

            if (nibbleIndex > nibbleCount)
            {
                nibbleIndex = nibbleCount;
            }
            // Example: with 10 nibbles, a caret at 8 and a count of +5 give 13, clamped to 10. In
            // overwrite mode without a selection it becomes 9.
            if (IsOverwriteMode() && !IsSelecting() && nibbleIndex >= nibbleCount && nibbleCount > 0)
            {
                nibbleIndex = nibbleCount - 1;
            }

            SetCaretPos(GetNibbleIndex(nibbleIndex));
            if (scrollCaretIntoView)
            {
                ScrollCaretIntoView();
            }

            UpdateCaret();
        }

        /// <summary>
        /// Right moves one nibble, or with Shift a whole byte (two nibbles), extending the
        /// selection. Without Shift, an active selection collapses to its later end.
        /// </summary>
        private void ProcessRightKey(bool shift)
        {
            if (!shift && !IsSelecting())
            {

                Move(1, true);
            }
            else if (!shift && IsSelecting())
            {
                // go to stop value
                var stop = _selectionStart > _caretPos ? _selectionStart : _caretPos;
                // Overwrite mode has no slot past a line's last nibble, so the end is pulled back
                // one.
                if (IsOverwriteMode() && stop.Nibble >= GetNibbleCount(stop.Line) && GetNibbleCount(stop.Line) > 0)
                    stop.Nibble -= 1;

                SetCaretPos(stop);

                EndSelecting();
                ScrollCaretIntoView();

                UpdateCaret();
            }
            else if (shift && IsSelecting())
            {
                // increase selection
                Move(2, true);
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                if (index%2 == 1)
                {
                    Move(-1, false);
                }

                StartSelecting();
                // Example: a caret on nibble 5 moves back to 4 and becomes the anchor, and this
                // step extends to 6, selecting byte 2.
                Move(2, true);
            }
        }

        private int GetNibbleCount()
        {
            return _bytes.Count * 2;
        }

        /// <summary>
        /// Left mirrors Right: one nibble, or a whole byte with Shift. Without Shift, an active
        /// selection collapses to its earlier end.
        /// </summary>
        private void ProcessLeftKey(bool shift)
        {
            if (!shift && !IsSelecting())
            {
                Move(-1, true);
            }
            else if (!shift && IsSelecting())
            {
                // go to start
                var start = _selectionStart < _caretPos ? _selectionStart : _caretPos;
                SetCaretPos(start);

                EndSelecting();
                ScrollCaretIntoView();

                UpdateCaret();
            }
            else if (shift && IsSelecting())
            {
                // decrease selection
                Move(-2, true);
            }
            else if (shift && !IsSelecting())
            {
                //be sure to start from the higher nibble, not in the middle
                int index = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
                // An odd caret moves forward to the next byte boundary before the anchor is set,
                // so the first Shift+Left selects the byte the caret was in. For example 5 becomes
                // 6, and the move to 4 selects byte 2.
                if (index%2 == 1)
                {
                    Move(1, false);
                }

                StartSelecting();
                Move(-2, true);
            }
        }

        /// <summary>
        /// Scrolls only as far as needed to make the caret's line, and a margin around its digit,
        /// visible.
        /// </summary>
        private void ScrollCaretIntoView()
        {
            var pos = CalculateCaretPos();

            if (pos.Y + GetLineHeight() > _parent.ScrollViewer.ViewportHeight + _parent.ScrollViewer.VerticalOffset)
            {
                double verticalOffset = pos.Y + GetLineHeight() - _parent.ScrollViewer.ViewportHeight;
                _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);
            }
            else if (pos.Y < _parent.ScrollViewer.VerticalOffset)
            {
                double verticalOffset = pos.Y;
                _parent.ScrollViewer.ScrollToVerticalOffset(verticalOffset);
            }

            int nibble = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);

            // Right margin: three widths from a high nibble cover both digits and the gap, two
            // from a low nibble. Left margin: one width from a high nibble, two from a low one,
            // which keeps its high digit in view. Example: width 8 and a high-nibble caret at x
            // 500 beyond the view give a new offset of 524 minus the viewport width.
            double realColumnIndex = nibble % 2 == 0 ? _referenceChar.Width * 3 : _referenceChar.Width * 2;
            double normalColumnIndex = nibble % 2 == 0 ? _referenceChar.Width : _referenceChar.Width * 2;

            // scroll horizontally
            if (pos.X + realColumnIndex > _parent.ScrollViewer.ViewportWidth + _parent.ScrollViewer.HorizontalOffset)
            {
                double horizontalOffset = pos.X + realColumnIndex - _parent.ScrollViewer.ViewportWidth;
                _parent.ScrollViewer.ScrollToHorizontalOffset(Math.Min(horizontalOffset, _parent.ScrollViewer.ExtentWidth - _parent.ScrollViewer.ViewportWidth));
            }

            else if (pos.X - normalColumnIndex < _parent.ScrollViewer.HorizontalOffset)
            {
                double horizontalOffset = pos.X - normalColumnIndex;
                _parent.ScrollViewer.ScrollToHorizontalOffset(Math.Max(horizontalOffset, 0.0));
            }
        }
        #region Text Input

        /// <summary>
        /// Routes typed text: a selection is replaced, overwrite mode changes digits in place, and
        /// otherwise digits are inserted. Handled is set even when the text is rejected.
        /// </summary>
        public void ProcessTextInput(TextCompositionEventArgs args)
        {
            args.Handled = true;

            // special case - we are selecting a range of nibbles.
            // The bytes will be absent at the selected nibbles which is indicated in this case. Instead 
            // of overwriting these nibbles can be seen as deleting the selected ones and only writing 
            // the one at the caret position
            if (_selectionStart != _caretPos)
            {
                ProcessTextInputSelectionMode(args);
                return;
            }

            // Overwrite mode with no data goes to insert mode, since there is no digit to replace.
            if (IsOverwriteMode() && _bytes.Count > 0)
            {
                ProcessTextInputOverwriteMode(args);
            }
            else
            {
                ProcessTextInputInsertMode(args);
            }
        }

        /// <summary>
        /// Checks that the character is a hex digit, by parsing it followed by "0", before anything
        /// is removed, so a rejected key leaves the selection intact; for example "G0" fails to
        /// parse.
        /// </summary>
        private void ProcessTextInputSelectionMode(TextCompositionEventArgs args)
        {
            string value = $"{args.Text}0";
            byte val;
            bool success = byte.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out val);

            if (!success)
            {
                return;
            }

            RemoveSelectedBytes();

            // that kind of insert mode
            ProcessTextInputInsertMode(args);
        }

        /// <summary>
        /// Removes every byte the selection touches, including partly selected ones, and leaves the
        /// caret at the selection's first nibble. Example: nibbles 3 to 8 give a stop of 7, so
        /// bytes 1 to 3 are removed, three bytes.
        /// </summary>
        private void RemoveSelectedBytes()
        {
            int start = _caretPos > _selectionStart ? GetNibbleIndex(_selectionStart) : GetNibbleIndex(_caretPos);
            int stop = _caretPos > _selectionStart ? GetNibbleIndex(_caretPos) : GetNibbleIndex(_selectionStart);
            stop--;

            int index = GetByteIndexOfNibble(start);
            int lastIndex = GetByteIndexOfNibble(stop);
            // The collection event is suppressed during the removal and caret placement, so the
            // handler does not clamp or redraw midway; the lines are rebuilt below instead.
            _ignoreByteCollectionChangedEvent = true;
            _parent.RemoveBytes(index, lastIndex - index + 1);

            EndSelecting();
            SetCaretPos(GetNibbleIndex(start));
            _ignoreByteCollectionChangedEvent = false;

            _lineVisuals.Clear();
            this.InvalidateMeasure();
            this.InvalidateVisual();
            UpdateCaret();
        }

        private int GetNibbleIndex(CaretPos caretPos)
        {
            return GetNibbleIndex(caretPos.Line, caretPos.Nibble);
        }

        private bool IsOverwriteMode()
        {
            return _isOverwrite;
        }

        /// <summary>
        /// Insert mode. On a high nibble, a new byte is inserted with the typed digit as its high
        /// half, so "A" inserts 0xA0. On a low nibble, the existing byte's low digit is set, so
        /// 0xA0 with "5" becomes 0xA5. Either way the caret advances one nibble.
        /// </summary>
        private void ProcessTextInputInsertMode(TextCompositionEventArgs args)
        {
            // ignore clipboard text - see Ctrl + V support later in file
            if ((String.IsNullOrEmpty(args.Text) || args.Text.Length != 1))
            {
                return;
            }

            int nibble = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
            // The nibble count is always even, so a past-the-end caret is on a high nibble and
            // typing there appends a new byte.
            int byteIndex = GetByteIndexOfNibble(nibble);

            bool higher = nibble % 2 == 0;

            if (higher)
            {
                var value = $"{args.Text}0";
                byte val;
                // A non-hex character fails to parse and is ignored.
                bool success = byte.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out val);
                if (success)
                {
                    _parent.InsertByte(byteIndex, val);
                    Move(1, true);
                }
            }
            else
            {
                byte b = GetByteValue(byteIndex);
                string str = b.ToString("X2");
                str = str.Substring(0, 1) + args.Text;

                bool success = byte.TryParse(str, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out b);
                if (success)
                {
                    _parent.UpdateByte(byteIndex, b);
                    Move(1, true);
                }
            }
        }

        private byte GetByteValue(int byteIndex)
        {
            return _bytes[byteIndex];
        }

        /// <summary>
        /// Two nibbles per byte, so nibble 7 belongs to byte 3.
        /// </summary>
        private int GetByteIndexOfNibble(int nibble)
        {
            return nibble/2;
        }

        /// <summary>
        /// Overwrite mode: replaces the high or low digit of the byte under the caret and moves on
        /// one nibble; for example 0xAB with "3" on the high nibble becomes 0x3B.
        /// </summary>
        private void ProcessTextInputOverwriteMode(TextCompositionEventArgs args)
        {
            // ignore clipboard text - see Ctrl + V support later in file
            if ((String.IsNullOrEmpty(args.Text) || args.Text.Length != 1))
            {
                return;
            }

            //if this occurs the empty file was opened in Overwrite mode
            if (GetNibbleCount() == 0)
            {
                ProcessTextInputInsertMode(args);
            }

            int nibble = GetNibbleIndex(_caretPos.Line, _caretPos.Nibble);
            int byteIndex = GetByteIndexOfNibble(nibble);

            bool higher = nibble%2 == 0;

            byte b = GetByteValue(byteIndex);
            string str = b.ToString("X2");

            if (higher)
            {
                str = args.Text + str.Substring(1, 1);
            }
            else
            {
                str = str.Substring(0, 1) + args.Text;
            }

            bool success = byte.TryParse(str, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out b);

            if (success)
            {
                //this will fire CollectionChanged
                _parent.UpdateByte(byteIndex, b);
                // On the last nibble, Move clamps in overwrite mode, so the caret stays there.
                Move(1, true);
            }
        }

        #endregion

        /// <summary>
        /// Redraws the caret so it hides once focus leaves the parent.
        /// </summary>
        public void ProcessLostKeyboardFocus()
        {
            UpdateCaret();
        }

        /// <summary>
        /// Changes the line width. The caret goes back to the start because the same line and
        /// nibble positions refer to different bytes under the new width.
        /// </summary>
        public void HandleBytesPerLineChanged()
        {
            _bytesPerLine = _parent.BytesPerLine;
            _nibblesPerLine = 2 * _bytesPerLine;

            // remove all old visuals
            SetCaretPos(0, 0);
            _lineVisuals.Clear();
            this.InvalidateMeasure();
            this.InvalidateVisual();
            UpdateCaret();
        }

        /// <summary>
        /// Copies display settings from the parent. A null font family or brush, or a size of zero
        /// or less, falls back to this control's own value.
        /// </summary>
        public void UpdateInfoProperties()
        {
            _showAddress = _parent.ShowAddress;
            _showAscii = _parent.ShowAscii;

            _addressFontFamily = _parent.AddressFontFamily ?? this.FontFamily;
            _addressFontSize = _parent.AddressFontSize > 0 ? _parent.AddressFontSize : FontSize;
            _addressForeground = _parent.AddressForeground ?? this.Foreground;

            _asciiFontFamily = _parent.AsciiFontFamily ?? this.FontFamily;
            _asciiFontSize = _parent.AsciiFontSize > 0 ? _parent.AsciiFontSize : FontSize;
            _asciiForeGround = _parent.AsciiForeground ?? this.Foreground;

            // remove all old visuals
            _lineVisuals.Clear();
            // Rebuilds the typefaces and reference sizes from the values just copied.
            RecreateTypeFace();
            this.InvalidateMeasure();
            this.InvalidateVisual();
            UpdateCaret();
        }

        /// <summary>
        /// Moves the caret. Unless a selection is in progress the anchor follows, which collapses
        /// any selection.
        /// </summary>
        private void SetCaretPos(int line, int nibble)
        {
            _caretPos.Line = line;
            _caretPos.Nibble = nibble;
            if (!_isSelecting)
            {
                _selectionStart.Line = _caretPos.Line;
                _selectionStart.Nibble = _caretPos.Nibble;
            }
        }

        private void SetCaretPos(CaretPos caretPos)
        {
            SetCaretPos(caretPos.Line, caretPos.Nibble);
        }

        /// <summary>
        /// Anchors the selection at the caret, but only when not already selecting, so repeated
        /// calls keep the original anchor.
        /// </summary>
        private void StartSelecting()
        {
            if (!_isSelecting)
            {
                _selectionStart.Line = _caretPos.Line;
                _selectionStart.Nibble = _caretPos.Nibble;
            }
            _isSelecting = true;
        }

        /// <summary>
        /// Collapses the selection onto the caret and leaves selection mode.
        /// </summary>
        private void EndSelecting()
        {
            _selectionStart.Line = _caretPos.Line;
            _selectionStart.Nibble = _caretPos.Nibble;
            _isSelecting = false;
        }

        private bool IsSelecting()
        {
            return _isSelecting;
        }

        /// <summary>
        /// Puts the selected bytes on the clipboard as uppercase two-digit hex separated by spaces,
        /// for example "0A FF 10". Bytes that are only partly selected are copied whole.
        /// </summary>
        public void Copy()
        {
            int start = _caretPos > _selectionStart ? GetNibbleIndex(_selectionStart) : GetNibbleIndex(_caretPos);
            int stop = _caretPos > _selectionStart ? GetNibbleIndex(_caretPos) : GetNibbleIndex(_selectionStart);
            stop--;

            int index = GetByteIndexOfNibble(start);
            int lastIndex = GetByteIndexOfNibble(stop);

            var strBuilder = new StringBuilder();
            for (int i = index; i <= lastIndex; i++)
            {
                strBuilder.Append(_bytes[i].ToString("X2"));
                strBuilder.Append(" ");
            }

            Clipboard.SetText(strBuilder.ToString().Trim());
        }

        /// <summary>
        /// The copy happens even when read-only; only the removal is skipped.
        /// </summary>
        public void Cut(bool isReadOnly)
        {
            Copy();

            if (!isReadOnly)
            {
                RemoveSelectedBytes();
            }
        }

        /// <summary>
        /// Pastes hex text. Whitespace and control characters are dropped and the rest must pair
        /// into hex digits, so "0a ff 10" gives 0x0A, 0xFF and 0x10. An odd digit count or any
        /// non-hex pair stops the paste with no change. A selection is replaced, the bytes go in at
        /// the index of the byte holding the caret, and the caret moves past them.
        /// </summary>
        public void Paste()
        {
            if (!Clipboard.ContainsText())
            {
                return;
            }

            try
            {
                //exit immediately if non-hex chars and whitespace are found
                StringBuilder sb = new StringBuilder();
                string str = Clipboard.GetText();

                foreach (char c in str)
                {
                    if (Char.IsControl(c) || Char.IsWhiteSpace(c))
                    {
                        continue;
                    }
                    sb.Append(c);
                }

                //exit immediately if odd nr of chars
                if (sb.Length%2 > 0)
                {
                    return;
                }

                byte[] bytes = new byte[sb.Length/2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    string s = String.Format(CultureInfo.InvariantCulture, "{0}{1}", sb[(2*i)], sb[(2*i) + 1]);
                    byte val;
                    bool success = Byte.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out val);
                    if (!success)
                    {
                        return;
                    }

                    bytes[i] = val;
                }

                if (_selectionStart != _caretPos)
                {
                    RemoveSelectedBytes();
                    EndSelecting();
                }

                // Events are suppressed for the insert and the caret move, so the visuals are
                // rebuilt once below.
                _ignoreByteCollectionChangedEvent = true;
                int index = GetByteIndexOfNibble(GetNibbleIndex(_caretPos));
                _parent.InsertBytes(index, bytes);
                Move(bytes.Length * 2, true);
                _ignoreByteCollectionChangedEvent = false;

                _lineVisuals.Clear();
                this.InvalidateMeasure();
                this.InvalidateVisual();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Checks only character classes, so an odd digit count passes here and is then rejected by
        /// Paste.
        /// </summary>
        public bool CanPaste()
        {
            if (!Clipboard.ContainsText())
            {
                return false;
            }

            //non hex digit or whitespace found then exit
            string s = Clipboard.GetText();

            bool canPaste = s.All(c => Char.IsWhiteSpace(c) || Char.IsControl(c) || Uri.IsHexDigit(c));

            return canPaste;
        }

        /// <summary>
        /// A selection exists whenever caret and anchor differ.
        /// </summary>
        public bool CanCopy()
        {
            return _selectionStart != _caretPos;
        }

        public bool CanCut()
        {
            return CanCopy();
        }
    }
}
