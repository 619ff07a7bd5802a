using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using SydaRio.DtmManager.Gui.Tools;

namespace SydaRio.DtmManager.Gui.Controls
{
    /// <summary>
    /// Standard parameter checkbox control. 
    /// </summary>
    public class ParameterCheckBoxControl : Control
    {
        /// <summary>
        /// Initializes the static members of the <see cref="ParameterCheckBoxControl"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Because of initialization style ...")]
        static ParameterCheckBoxControl()
        {
            // Every default must be a boxed double to match typeof(double). Writing 160 instead of
            // 160.0 boxes an int, Register throws, and the type fails to initialise with a
            // TypeInitializationException. By default the check box part gets at least 160 units
            // of width.
            CheckBoxMinWidthProperty = DependencyProperty.Register("CheckBoxMinWidth", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(160.0));

            // double.MaxValue leaves the width effectively unbounded, so by default only
            // CheckBoxMinWidth constrains the check box.
            CheckBoxMaxWidthProperty = DependencyProperty.Register("CheckBoxMaxWidth", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(double.MaxValue));

            // NaN is the WPF layout value for automatic size. When the template binds this to a
            // Height, the check box sizes to its content until a number is set.
            CheckBoxHeightProperty = DependencyProperty.Register("CheckBoxHeight", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(Double.NaN));

            // A property name only has to be unique per owner type. That is why the combo box and
            // IP edit controls can register the same Label and UnitLabel names.
            LabelMaxWidthProperty = DependencyProperty.Register("LabelMaxWidth", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(double.MaxValue));

            LabelMinWidthProperty = DependencyProperty.Register("LabelMinWidth", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(0.0));

            UnitLabelMaxWidthProperty = DependencyProperty.Register("UnitLabelMaxWidth", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(double.MaxValue));

            UnitLabelMinWidthProperty = DependencyProperty.Register("UnitLabelMinWidth", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(0.0));

            // new Thickness(10) puts 10 on all four sides. Margins of neighbouring parts add up
            // rather than overlap, so two adjacent parts at the defaults sit 20 apart.
            LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(ParameterCheckBoxControl), 
                new FrameworkPropertyMetadata(new Thickness(10)));

            CheckBoxMarginProperty = DependencyProperty.Register("CheckBoxMargin", typeof(Thickness), typeof(ParameterCheckBoxControl), 
                new FrameworkPropertyMetadata(new Thickness(10)));

            StatusImageMarginProperty = DependencyProperty.Register("StatusImageMargin", typeof(Thickness), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(new Thickness(10)));

            UnitLabelMarginProperty = DependencyProperty.Register("UnitLabelMargin", typeof(Thickness), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(new Thickness(10)));

            // The status icon gets a fixed width of 18 by default, while its height below is left
            // to layout.
            StatusImageWidthProperty = DependencyProperty.Register("StatusImageWidth", typeof(double), typeof(ParameterCheckBoxControl), 
                new FrameworkPropertyMetadata(18.0));

            StatusImageHeightProperty = DependencyProperty.Register("StatusImageHeight", typeof(double), typeof(ParameterCheckBoxControl),
                new FrameworkPropertyMetadata(Double.NaN));

            // This makes WPF look up the theme style keyed by this type. Unless a style is set
            // explicitly, that style supplies the template, and without this call no parts exist
            // and every GetTemplateChild call returns null. It has to run in the static
            // constructor, before the first instance is created.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ParameterCheckBoxControl), new FrameworkPropertyMetadata(
                typeof(ParameterCheckBoxControl)));
        }

        /// <summary>
        /// <see cref="DependencyProperty"/> for the minimal width of the check box.
        /// </summary>
        public static readonly DependencyProperty CheckBoxMinWidthProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the maximal width of the check box.
        /// </summary>
        public static readonly DependencyProperty CheckBoxMaxWidthProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the height of the check box.
        /// </summary>
        public static readonly DependencyProperty CheckBoxHeightProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the maximum width of the label.
        /// </summary>
        public static readonly DependencyProperty LabelMaxWidthProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the minimum width of the label.
        /// </summary>
        public static readonly DependencyProperty LabelMinWidthProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the maximum width of the unit label.
        /// </summary>
        public static readonly DependencyProperty UnitLabelMaxWidthProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the minimum width of the unit label.
        /// </summary>
        public static readonly DependencyProperty UnitLabelMinWidthProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the label margin.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the check box margin.
        /// </summary>
        public static readonly DependencyProperty CheckBoxMarginProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the status image margin.
        /// </summary>
        public static readonly DependencyProperty StatusImageMarginProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the unit label margin.
        /// </summary>
        public static readonly DependencyProperty UnitLabelMarginProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the width of the status image.
        /// </summary>
        public static readonly DependencyProperty StatusImageWidthProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> for the height of the status image.
        /// </summary>
        public static readonly DependencyProperty StatusImageHeightProperty;

        #region REMOVE ONLY WITH LIBRARY INCOMPATIBILITY

        /// <summary>
        /// Finalizes an instance of the <see cref="ParameterCheckBoxControl"/> class.
        /// </summary>
        ~ParameterCheckBoxControl()
        {
            // This runs only when the garbage collector finalizes the control, on the finalizer
            // thread. The handler added in OnApplyTemplate therefore stays registered for the
            // whole lifetime of the control.
            AutomationIdHelper.RemoveEventHandler(this, AutomationIdChanged);
        }

        /// <summary>
        /// Adjusts the automation ids of the control's children.
        /// </summary>
        /// <param name="sender">Required for automation id helper compatibility. Omitted to save resources.</param>
        /// <param name="eventArgs">Required for automation id helper compatibility. Omitted to save resources.</param>
        private void AutomationIdChanged(object sender, EventArgs eventArgs)
        {
            // Sender and arguments are not needed, because the ids are recomputed from the
            // control's current state on every call.
            SynchronizeAutomationIds();
        }

        /// <summary>
        /// Adjusts the automation ids of the control's children as appropriate.
        /// </summary>
        private void SynchronizeAutomationIds()
        {
            // The part names must match the x:Name values in the control template. A part that is
            // missing or renamed, or not yet created because no template has been applied, is
            // passed as null. All four parts are typed DependencyObject, so swapping their order
            // still compiles; keep the order label, status image, check box, unit label.
            AutomationIdHelper.SynchronizeAutomationIds<ParameterCheckBoxControl, DependencyObject, DependencyObject, DependencyObject, DependencyObject>(
                this, this.GetTemplateChild("Label"), this.GetTemplateChild("StatusImage"), this.GetTemplateChild("CheckBox"), this.GetTemplateChild("UnitLabel"));
        }

        #endregion

        /// <summary>
        /// When overridden in a derived class, is invoked
        /// whenever application code or internal processes (such as a rebuilding layout pass)
        /// call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms,
        /// this means the method is called just before a <see cref="System.Windows.UIElement"/> is
        /// rendered.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            #region REMOVE ONLY WITH LIBRARY INCOMPATIBILITY

            // Registration happens here rather than in the constructor, so id changes are tracked
            // only once a template exists. This method runs again each time the template is
            // reapplied.
            AutomationIdHelper.AddEventHandler(this, AutomationIdChanged);
            // An automation id set before the handler was registered raised no change event.
            // Without this first pass the children would not follow it until the id changed again.
            SynchronizeAutomationIds();

            #endregion
        }

        /// <summary>
        /// Gets or sets the minimal width of the check box.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double CheckBoxMinWidth
        {
            get
            {
                // The cast cannot fail, because the property is registered as double and SetValue
                // rejects values of any other type.
                return (Double)GetValue(CheckBoxMinWidthProperty);
            }

            set
            {
                // XAML and bindings call SetValue directly and skip this setter, so logic added
                // here would not run for them. No validation callback is registered, so negative
                // or NaN values are stored as given.
                SetValue(CheckBoxMinWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum width of the check box.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double CheckBoxMaxWidth
        {
            get
            {
                return (Double)GetValue(CheckBoxMaxWidthProperty);
            }

            set
            {
                // If this falls below CheckBoxMinWidth and both are bound to an element's MinWidth
                // and MaxWidth, WPF layout lets the minimum win.
                SetValue(CheckBoxMaxWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum width of the label.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double LabelMinWidth
        {
            get
            {
                return (Double)GetValue(LabelMinWidthProperty);
            }

            set
            {
                SetValue(LabelMinWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum width of the label.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double LabelMaxWidth
        {
            get
            {
                return (Double)GetValue(LabelMaxWidthProperty);
            }

            set
            {
                SetValue(LabelMaxWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum width of the unit label.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double UnitLabelMinWidth
        {
            get
            {
                return (Double)GetValue(UnitLabelMinWidthProperty);
            }

            set
            {
                SetValue(UnitLabelMinWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum width of the unit label.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double UnitLabelMaxWidth
        {
            get
            {
                return (Double)GetValue(UnitLabelMaxWidthProperty);
            }

            set
            {
                SetValue(UnitLabelMaxWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the height of the check box.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double CheckBoxHeight
        {
            get
            {
                return (Double)GetValue(CheckBoxHeightProperty);
            }

            set
            {
                SetValue(CheckBoxHeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the check box margin.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Thickness CheckBoxMargin
        {
            get
            {
                return (Thickness)GetValue(CheckBoxMarginProperty);
            }

            set
            {
                // Thickness is a value type. Changing one side of the value returned by the getter
                // leaves the property unchanged, so assign a whole new Thickness instead.
                SetValue(CheckBoxMarginProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the label margin.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Thickness LabelMargin
        {
            get
            {
                return (Thickness)GetValue(LabelMarginProperty);
            }

            set
            {
                SetValue(LabelMarginProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the status image margin.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Thickness StatusImageMargin
        {
            get
            {
                return (Thickness)GetValue(StatusImageMarginProperty);
            }

            set
            {
                SetValue(StatusImageMarginProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the unit label margin.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Thickness UnitLabelMargin
        {
            get
            {
                return (Thickness)GetValue(UnitLabelMarginProperty);
            }

            set
            {
                SetValue(UnitLabelMarginProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the status image.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double StatusImageWidth
        {
            get
            {
                return (Double)GetValue(StatusImageWidthProperty);
            }

            set
            {
                SetValue(StatusImageWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the height of the status image.
        /// </summary>
        /// <remarks>
        /// This is a dependency property.
        /// </remarks>
        public Double StatusImageHeight
        {
            get
            {
                return (Double)GetValue(StatusImageHeightProperty);
            }

            set
            {
                SetValue(StatusImageHeightProperty, value);
            }
        }
    }
}
