/*
 * Declares a templated password-entry control whose look comes entirely from a default style keyed
 * to its type. The class itself only carries layout settings for a label, a password box, a status
 * image and a unit label, as dependency properties with defaults. When a template is applied, it
 * subscribes to AutomationIdHelper notifications and passes this control and the four template
 * parts, looked up by name, to AutomationIdHelper.SynchronizeAutomationIds; the finalizer removes
 * that subscription. None of the properties has a change callback, so they take effect only
 * through what the template binds to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SydaRio.DtmManager.Gui.Tools;
using SydaRio.DtmManager.Gui.ViewModel;

namespace SydaRio.DtmManager.Gui.Controls
    {
    public class ParameterPasswordBoxControl : Control
        {
        /// <summary>
        /// The password box defaults to a minimum width of 160 device-independent units, while
        /// PasswordBoxMaxWidth defaults to Double.MaxValue, which is effectively no upper limit.
        /// </summary>
        public static readonly DependencyProperty PasswordBoxMinWidthProperty =
          DependencyProperty.Register("PasswordBoxMinWidth", typeof(double), typeof(ParameterPasswordBoxControl),
              new FrameworkPropertyMetadata(160.0));

        public static readonly DependencyProperty PasswordBoxMaxWidthProperty =
            DependencyProperty.Register("PasswordBoxMaxWidth", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(Double.MaxValue));

        /// <summary>
        /// The NaN default is what WPF treats as automatic sizing when it reaches a Height
        /// property.
        /// </summary>
        public static readonly DependencyProperty PasswordBoxHeightProperty =
            DependencyProperty.Register("PasswordBoxHeight", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(Double.NaN));
        
        /// <summary>
        /// Label and unit label widths default to a 0 minimum and a Double.MaxValue maximum, so by
        /// default they are not constrained.
        /// </summary>
        public static readonly DependencyProperty LabelMaxWidthProperty =
            DependencyProperty.Register("LabelMaxWidth", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(Double.MaxValue));

        public static readonly DependencyProperty LabelMinWidthProperty =
            DependencyProperty.Register("LabelMinWidth", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty UnitLabelMaxWidthProperty =
            DependencyProperty.Register("UnitLabelMaxWidth", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(Double.MaxValue));

        public static readonly DependencyProperty UnitLabelMinWidthProperty =
            DependencyProperty.Register("UnitLabelMinWidth", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(0.0));


        /// <summary>
        /// All four margins default to a uniform 10 on every side.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
            DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(new Thickness(10)));

        public static readonly DependencyProperty PasswordBoxMarginProperty =
            DependencyProperty.Register("PasswordBoxMargin", typeof(Thickness), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(new Thickness(10)));

        public static readonly DependencyProperty StatusImageMarginProperty =
           DependencyProperty.Register("StatusImageMargin", typeof(Thickness), typeof(ParameterPasswordBoxControl),
               new FrameworkPropertyMetadata(new Thickness(10)));

        public static readonly DependencyProperty UnitLabelMarginProperty =
            DependencyProperty.Register("UnitLabelMargin", typeof(Thickness), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(new Thickness(10)));
        

        /// <summary>
        /// The status image defaults to 18 wide with a NaN height, so its height stays automatic
        /// unless it is set.
        /// </summary>
        public static readonly DependencyProperty StatusImageWidthProperty =
            DependencyProperty.Register("StatusImageWidth", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(18.0));

        public static readonly DependencyProperty StatusImageHeightProperty =
            DependencyProperty.Register("StatusImageHeight", typeof(double), typeof(ParameterPasswordBoxControl),
                new FrameworkPropertyMetadata(Double.NaN));
        
        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style whose key is this type;
        /// without such a style the control has no template and renders nothing.
        /// </summary>
        static ParameterPasswordBoxControl()
            {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ParameterPasswordBoxControl), new FrameworkPropertyMetadata(typeof(ParameterPasswordBoxControl)));
            }

        /// <summary>
        /// The finalizer removes the handler added in OnApplyTemplate and runs on the finalizer
        /// thread when the object is collected.
        /// </summary>
        ~ParameterPasswordBoxControl()
            {
            AutomationIdHelper.RemoveEventHandler(this, AutomationIdChanged);
            }

        void AutomationIdChanged(object sender, EventArgs eventArgs)
            {
            SynchronizeAutomationIds();
            }

        void SynchronizeAutomationIds()
            {
            // GetTemplateChild returns null for a name that is not in the applied template, so
            // these part names must match the names used in the style.
            AutomationIdHelper.SynchronizeAutomationIds(this, GetTemplateChild("Label"), GetTemplateChild("StatusImage"), GetTemplateChild("PasswordBox"), 
                GetTemplateChild("UnitLabel"));
            }

        public override void OnApplyTemplate()
            {
            // Template parts are only reachable once the template has been applied, so the
            // subscription and synchronization follow the base call.
            base.OnApplyTemplate();
            // Routes the helper's notifications to AutomationIdChanged, which re-runs
            // SynchronizeAutomationIds for the same four parts.
            AutomationIdHelper.AddEventHandler(this, AutomationIdChanged);
            SynchronizeAutomationIds();
            }


        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue. XAML and bindings set the
        /// dependency properties directly and skip the accessors, so logic added here would not
        /// always run.
        /// </summary>
        public double PasswordBoxMinWidth
            {
            get
                {
                return (double)GetValue(PasswordBoxMinWidthProperty);
                }
            set
                {
                SetValue(PasswordBoxMinWidthProperty, value);
                }
            }

        public double PasswordBoxMaxWidth
            {
            get
                {
                return (double)GetValue(PasswordBoxMaxWidthProperty);
                }
            set
                {
                SetValue(PasswordBoxMaxWidthProperty, value);
                }
            }

        public double LabelMinWidth
            {
            get
                {
                return (double)GetValue(LabelMinWidthProperty);
                }
            set
                {
                SetValue(LabelMinWidthProperty, value);
                }
            }

        public double LabelMaxWidth
            {
            get
                {
                return (double)GetValue(LabelMaxWidthProperty);
                }
            set
                {
                SetValue(LabelMaxWidthProperty, value);
                }
            }

        public double UnitLabelMinWidth
            {
            get
                {
                return (double)GetValue(UnitLabelMinWidthProperty);
                }
            set
                {
                SetValue(UnitLabelMinWidthProperty, value);
                }
            }

        public double UnitLabelMaxWidth
            {
            get
                {
                return (double)GetValue(UnitLabelMaxWidthProperty);
                }
            set
                {
                SetValue(UnitLabelMaxWidthProperty, value);
                }
            }

        public double PasswordBoxHeight
            {
            get
                {
                return (double)GetValue(PasswordBoxHeightProperty);
                }
            set
                {
                SetValue(PasswordBoxHeightProperty, value);
                }
            }

        public Thickness PasswordBoxMargin
            {
            get
                {
                return (Thickness)GetValue(PasswordBoxMarginProperty);
                }
            set
                {
                SetValue(PasswordBoxMarginProperty, value);
                }
            }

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

        public double StatusImageWidth
            {
            get
                {
                return (double)GetValue(StatusImageWidthProperty);
                }
            set
                {
                SetValue(StatusImageWidthProperty, value);
                }
            }

        public double StatusImageHeight
            {
            get
                {
                return (double)GetValue(StatusImageHeightProperty);
                }
            set
                {
                SetValue(StatusImageHeightProperty, value);
                }
            }

        }
    }
