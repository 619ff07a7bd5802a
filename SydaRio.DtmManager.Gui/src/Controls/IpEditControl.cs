/*
 * A WPF control for editing a dotted four-part address, exposed through the two-way IpAddress
 * dependency property. Editing is done by an IpEditTextView that the control builds once and hosts
 * in the template's PART_ContentHost presenter; keyboard, text input, focus, clipboard commands
 * and font changes are forwarded to it. Data flows both ways: a property change splits the string
 * and pushes the fields into the view, and a change to the view's Fields collection joins them
 * back into IpAddress. The _handleFieldsChanged flag stops the first direction from echoing into
 * the second. Until a template with that part is applied there is no view, and most handlers do
 * nothing or fall back to the base class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;

namespace SydaRio.DtmManager.Gui.Controls
{
    public class IpEditControl : TextControlBaseProperties
    {
        /// <summary>
        /// Presenter from the current template; cleared and looked up again each time a template is
        /// applied.
        /// </summary>
        private ContentPresenter _contentHost;
        /// <summary>
        /// Created on the first successful template attach and reused afterwards; null until then,
        /// which is why every handler checks it.
        /// </summary>
        private IpEditTextView _textView;
        /// <summary>
        /// False only while HandleIpAddressChanged writes fields into the view, so the
        /// CollectionChanged events this raises do not rebuild and reassign IpAddress during the
        /// update.
        /// </summary>
        private bool _handleFieldsChanged;

        static IpEditControl()
        {
            IpAddressProperty = DependencyProperty.Register("IpAddress",
                                                              typeof(string),
                                                              typeof(IpEditControl),
                                                              new FrameworkPropertyMetadata(IpAddressPropertyChangedCallback)
                                                              {
                                                                  BindsTwoWayByDefault = true,
                                                                  DefaultUpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                                                                  DefaultValue = "0.0.0.0"
                                                              },
                                                              IpAddressValueChangedCallback);

            // Makes the control look up a default style keyed to its own type rather than to its
            // base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IpEditControl),
                                                     new FrameworkPropertyMetadata(typeof(IpEditControl)));
        }


        public IpEditControl()
        {
            _handleFieldsChanged = true;

            // Clipboard and select-all commands are routed to the text view. With no view, the
            // CanExecute handlers leave CanExecute at its default of false.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut,
                                                          HandleCut,
                                                          HandleCanCut));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy,
                                                   HandleCopy,
                                                   HandleCanCopy));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste,
                                                   HandlePaste,
                                                   HandleCanPaste));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll,
                                                   HandleSelectAll,
                                                   HandleCanSelectAll));

        }

        #region IpAddress

        private static readonly DependencyProperty IpAddressProperty;

        public string IpAddress
        {
            set
            {
                SetValue(IpAddressProperty,
                         value);
            }
            get
            {
                return (string)(GetValue(IpAddressProperty));
            }
        }

        /// <summary>
        /// Non-string values are checked through their ToString text.
        /// </summary>
        private static bool IpAddressValueChangedCallback(object value)
        {
            if (value == null)
                return false;

            string str = value.ToString();
            return IsValidIpAddress(str);
        }

        private static void IpAddressPropertyChangedCallback(DependencyObject source,
                                                                    DependencyPropertyChangedEventArgs args)
        {
            IpEditControl control = source as IpEditControl;
            if (control == null)
                return;

            control.HandleIpAddressChanged();
        }

        private void HandleIpAddressChanged()
        {
            var blankFields = new string[] { "", "", "", "" };
            // A missing value or any count other than four parts becomes four blank fields, so the
            // view always receives four entries.
            var ipFields = IpAddress != null ? IpAddress.Split('.') : new string[] { };

            if (ipFields.Length != 4)
                ipFields = blankFields;

            if (_textView != null)
            {
                try
                {
                    // Restored in the finally block, so an exception from UpdateFields cannot
                    // leave field syncing switched off.
                    _handleFieldsChanged = false;
                    _textView.UpdateFields(ipFields);
                }
                finally
                {
                    _handleFieldsChanged = true;
                }
            }
        }

        #endregion //IpAddress

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        internal static bool IsValidIpAddress(string s)
        {
            bool ret = true;
            var parts = s.Split('.');
            if (parts.Length != 4)
                ret = false;
            else
            {
                byte val;
                foreach (var part in parts)
                {
                    // Empty parts are accepted so that a partly typed address such as "192.168.."
                    // is still valid.
                    if (part != String.Empty)
                    {
                        bool isValid = byte.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out val);
                        if (!isValid)
                            ret = false;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs on every template apply. It moves the single text view into the new presenter and
        /// then refreshes the fields from IpAddress.
        /// </summary>
        private void AttachToVisualTree()
        {
            Trace.WriteLine("AttachToVisualTree" + IsKeyboardFocusWithin);
            if (_contentHost != null)
            {
                // Releases the decorator from the old presenter so it can be placed in the new
                // one.
                _contentHost.Content = null;
                _contentHost = null;
            }
            _contentHost = GetTemplateChild("PART_ContentHost") as ContentPresenter;
            // If the template lacks the host part, no view is created or attached, and the control
            // ignores input.
            if (_contentHost == null)
                return;

            if (_textView == null)
            {
                _textView = new IpEditTextView(this);
                // Subscribed only once, because the view is created only once.
                _textView.Fields.CollectionChanged += new NotifyCollectionChangedEventHandler(HandleFieldsChanged);

                // A transparent rather than null background keeps the view hit-testable while
                // letting the template's background show through.
                _textView.Background = new SolidColorBrush(Colors.Transparent);

                // 
                // Set the TextView's properties to match our properties.
                // 
                _textView.FontFamily = FontFamily;
                // These are copied once here; later changes to the font, flow direction and
                // foreground properties reach the view through OnPropertyChanged.
                _textView.FontStyle = FontStyle;
                _textView.FontWeight = FontWeight;
                _textView.FontStretch = FontStretch;
                _textView.FontSize = FontSize;
                _textView.FlowDirection = FlowDirection;
                _textView.Foreground = Foreground;
                _textView.FocusVisualStyle = FocusVisualStyle;

                // 
                // Set up the AdornerDecorator so the tab adorner will work.
                // 
                _textView.Focusable = true;
                // The decorator becomes the view's Parent, which is what gets placed in the
                // presenter below.
                var adornerDecorator = new AdornerDecorator();
                adornerDecorator.Child = _textView;
            }

            _contentHost.Content = _textView.Parent;

            // Pushes the current IpAddress into the newly attached view.
            HandleIpAddressChanged();
        }

        /// <summary>
        /// Joins the fields with dots and treats null fields as empty, so ["192","168",null,"1"]
        /// becomes "192.168..1". The assignment goes through IpAddressValueChangedCallback, and
        /// then through the changed callback, which writes the split fields back with syncing
        /// switched off.
        /// </summary>
        private void HandleFieldsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (_handleFieldsChanged == false)
                return;


            string addr = string.Empty;

            for (int i = 0; i < _textView.Fields.Count; i++)
            {
                string fld = _textView.Fields[i];

                if (string.IsNullOrEmpty(fld))
                    fld = "";

                addr += fld;

                if (i < _textView.Fields.Count - 1)
                    addr += ".";
            }

            IpAddress = addr;
        }

        /// <summary>
        /// The keyboard-focus trace is diagnostic only. The listed properties are forwarded as
        /// local values on the view, so it follows the control as if it inherited them.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.Property == IsKeyboardFocusWithinProperty)
            {
                Trace.WriteLine("IsKeyboardFocusWithinProperty changed to " + IsKeyboardFocusWithin);
            }

            if (_textView != null)
            {
                // 
                // Pass the changes on to the text view so properties will "inherit" from the content control.
                // 
                if (args.Property == FontFamilyProperty ||
                    args.Property == FontStyleProperty ||
                    args.Property == FontWeightProperty ||
                    args.Property == FontStretchProperty ||
                    args.Property == FontSizeProperty ||
                    args.Property == FlowDirectionProperty ||
                    args.Property == ForegroundProperty)
                {
                    _textView.SetValue(args.Property, args.NewValue);
                }
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Trace.WriteLine("OnGotKeyboardFocus");
            base.OnGotKeyboardFocus(e);
            if (_textView != null)
            {
                _textView.UpdateCaret();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (_textView != null)
            {
                // When a view exists it takes all preview key handling and the base class is not
                // called.
                _textView.ProcessPreviewKeyDown(e);
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Typed text goes to the view only when the control is editable; otherwise the base
            // class handles it.
            if (_textView != null &&
                IsReadOnly == false)
            {
                _textView.ProcessTextInput(e);
            }
            else
            {
                base.OnTextInput(e);
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Trace.WriteLine("OnLostKeyboardFocus");
            // Unlike OnLostFocus, this notifies the view even when the control is read-only, so a
            // single focus loss can reach ProcessLostKeyboardFocus from both handlers.
            if (_textView != null)
            {
                _textView.ProcessLostKeyboardFocus();
            }

            base.OnLostKeyboardFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (_textView != null &&
                IsReadOnly == false)
            {
                _textView.ProcessLostKeyboardFocus();
            }

            base.OnLostFocus(e);
        }

        /// <summary>
        /// This and the following appearance and read-only overrides all just redraw the view's
        /// caret, since each affects how the caret or selection is drawn.
        /// </summary>
        protected override void HandleCaretBrushChanged()
        {
            if (_textView != null)
            {
                _textView.UpdateCaret();
            }
        }

        protected override void HandleIsReadOnlyCaretVisibleChanged()
        {
            if (_textView != null)
            {
                _textView.UpdateCaret();
            }
        }

        protected override void HandleIsReadOnlyChanged()
        {
            if (_textView != null)
            {
                _textView.UpdateCaret();
            }
        }

        protected override void HandleSelectionBrushChanged()
        {
            if (_textView != null)
            {
                _textView.UpdateCaret();
            }
        }

        protected override void HandleSelectionOpacityChanged()
        {
            if (_textView != null)
            {
                _textView.UpdateCaret();
            }
        }

        /// <summary>
        /// These CanExecute handlers defer to the view and leave the command disabled when there is
        /// none.
        /// </summary>
        private void HandleCanPaste(object sender, CanExecuteRoutedEventArgs args)
        {
            if (_textView != null)
            {
                args.CanExecute = _textView.CanPaste();
            }
        }

        private void HandleCanCopy(object sender, CanExecuteRoutedEventArgs args)
        {
            if (_textView != null)
            {
                args.CanExecute = _textView.CanCopy();
            }
        }

        private void HandleCanCut(object sender, CanExecuteRoutedEventArgs args)
        {
            if (_textView != null)
            {
                args.CanExecute = _textView.CanCut();
            }
        }

        private void HandleCanSelectAll(object sender, CanExecuteRoutedEventArgs args)
        {
            if (_textView != null)
            {
                args.CanExecute = _textView.CanSelectAll();
            }
        }

        /// <summary>
        /// These execute handlers forward straight to the view and do nothing before a template has
        /// been attached.
        /// </summary>
        private void HandlePaste(object sender, ExecutedRoutedEventArgs args)
        {
            if (_textView != null)
            {
                _textView.Paste();
            }
        }

        private void HandleCut(object sender, ExecutedRoutedEventArgs args)
        {
            if (_textView != null)
            {
                _textView.Cut();
            }
        }

        private void HandleCopy(object sender, ExecutedRoutedEventArgs args)
        {
            if (_textView != null)
            {
                _textView.Copy();
            }
        }

        private void HandleSelectAll(object sender, ExecutedRoutedEventArgs args)
        {
            if (_textView != null)
            {
                _textView.SelectAll();
            }
        }
    }
}
