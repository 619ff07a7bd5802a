/*
 * Shows a control, whose type comes from an OverlayControlViewModel, inside ContentHost and
 * centres it there. Changing the DataContext moves the PropertyChanged subscription to the new
 * view model and rebuilds the content. Later ControlType, ViewModel and Visible notifications then
 * rebuild the content, rebind it or show and hide the overlay. LoadControl creates the element by
 * reflection and gives it a provisional position, ContentLoaded recentres it once layout has
 * measured it, and ContentControlSizeChanged keeps it inside the host as sizes change.
 * AssistControl is reset to zero on each load and grown to the content's size when the content is
 * larger than the overlay.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SydaRio.DtmManager.Gui.ViewModel;

namespace SydaRio.DtmManager.Gui.Controls
    {
    ///<summary>
    ///Interaction logic for OverlayControl.xaml
    ///</summary>
    public partial class OverlayControl : UserControl
        {
        /// <summary>
        /// Holds the view model whose PropertyChanged is currently subscribed, so the handler can
        /// be detached when the DataContext changes. It is null when the DataContext is not an
        /// OverlayControlViewModel.
        /// </summary>
        public OverlayControlViewModel ViewModel { get; private set; }

        public OverlayControl()
            {
            InitializeComponent();
            // Nothing is loaded until a DataContext arrives; every later rebuild starts from this
            // handler or from the view model's notifications.
            DataContextChanged += HandleDataContextChanged;
            }

        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
            {
            // Detaching from the previous view model first keeps its later notifications from
            // rebuilding this control after it has been replaced.
            if (ViewModel != null)
                {
                ViewModel.PropertyChanged -= HandleViewModelPropertyChanged;
                ViewModel = null;
                }
            // A DataContext of any other type, or null, leaves ViewModel null, so the LoadControl
            // call below empties ContentHost and SetVisibility hides the control.
            var viewModel = DataContext as OverlayControlViewModel;
            
            if (viewModel != null)
                {
                viewModel.PropertyChanged += HandleViewModelPropertyChanged;
                ViewModel = viewModel;
                }

            LoadControl();
            SetVisibility();
            }

        void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
            // The three names are checked independently and compared as literal strings, so
            // renaming the view model's properties stops these updates without any error.
            if (args.PropertyName == "ControlType")
                {
                LoadControl();
                }

            // Only rebinds the existing child; the element itself is kept rather than recreated.
            if (args.PropertyName == "ViewModel")
                {
                SetControlDataContext();
                }

            if (args.PropertyName == "Visible")
                {
                SetVisibility();
                }
            }

        void SetVisibility()
            {
            // Hidden rather than Collapsed, so the overlay keeps its layout space while invisible.
            var visibility = ViewModel != null
                ? ViewModel.Visible ? Visibility.Visible : Visibility.Hidden
                : Visibility.Hidden;
            Visibility = visibility;
            }

        void SetControlDataContext()
            {
            // Only the first child of ContentHost is rebound, which is the one LoadControl adds.
            var vm = ViewModel != null ? ViewModel.ViewModel : null;
            FrameworkElement frameworkElement = null;

            if (ContentHost.Children.Count > 0)
                {
                frameworkElement = ContentHost.Children[0] as FrameworkElement;
                }

            // A null vm is assigned as well, clearing the child's DataContext rather than leaving
            // the old view model attached.
            if (frameworkElement != null && frameworkElement.DataContext != vm)
                {
                frameworkElement.DataContext = vm;
                }
            }

        void LoadControl()
            {
            // The old content is removed even when no new type is available, so a null ControlType
            // leaves the host empty.
            ContentHost.Children.Clear();
            var controlType = ViewModel != null ? ViewModel.ControlType : null;

            if (controlType != null)
                {
                try
                    {
                    // Needs a public parameterless constructor; a type that is not a
                    // FrameworkElement yields null and is skipped. A type that makes
                    // CreateInstance throw lands in the empty catch below, leaving the host as
                    // cleared above.
                    FrameworkElement frameworkElement = Activator.CreateInstance(controlType) as FrameworkElement;

                    if (frameworkElement != null)
                        {
                        // Stretch pins both the size and the minimum size to the host's current
                        // ActualWidth and ActualHeight. These are zero if the host has not been
                        // laid out yet.
                        if (ViewModel != null && ViewModel.Stretch)
                            {
                            frameworkElement.Width = ContentHost.ActualWidth;
                            frameworkElement.MinWidth = ContentHost.ActualWidth;
                            frameworkElement.Height = ContentHost.ActualHeight;
                            frameworkElement.MinHeight = ContentHost.ActualHeight;
                            }
                        // The new element has not been measured, so its ActualWidth and
                        // ActualHeight are 0 here and the position below is provisional;
                        // ContentLoaded recomputes it after layout.
                        frameworkElement.Loaded += ContentLoaded;
                        // Example: with a host 400 wide and an unmeasured element (0), left is
                        // 200; once the element loads at 300 wide, ContentLoaded moves it to 50.
                        // Negative results are clamped to 0, so oversized content starts at the
                        // left or top edge.
                        double left = (ContentHost.ActualWidth - frameworkElement.ActualWidth)/2;
                        if (left < 0)
                            {
                            left = 0.0;
                            }
                        double top = (ContentHost.ActualHeight - frameworkElement.ActualHeight)/2;
                        if (top < 0)
                            {
                            top = 0.0;
                            }
                        Canvas.SetLeft(frameworkElement, left);
                        Canvas.SetTop(frameworkElement, top);
                        ContentHost.Children.Add(frameworkElement);
                        // Called after Add so that its lookup of ContentHost.Children[0] finds the
                        // new element.
                        SetControlDataContext();
                        // Zeroing AssistControl keeps a size left over from earlier content from
                        // carrying over; ContentLoaded and ContentControlSizeChanged grow it again
                        // when needed.
                        AssistControl.MinWidth = 0;
                        AssistControl.Width = 0;
                        AssistControl.MinHeight = 0;
                        AssistControl.Height = 0;
                        }
                    }
                catch
                    {
                    }
                }
            }

        /// <summary>
        /// Runs once the element has its real size and redoes the centring from LoadControl with
        /// measured values.
        /// </summary>
        void ContentLoaded(object sender, RoutedEventArgs e)
            {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement != null)
                {
                double left = (ContentHost.ActualWidth - frameworkElement.ActualWidth)/2;
                if (left < 0)
                    {
                    left = 0.0;
                    }
                double top = (ContentHost.ActualHeight - frameworkElement.ActualHeight)/2;
                if (top < 0)
                    {
                    top = 0.0;
                    }
                // The comparison here is against the overlay's own ActualWidth and ActualHeight,
                // not against ContentHost's as in ContentControlSizeChanged.
                if (frameworkElement.ActualWidth > ActualWidth)
                    {
                    //Setting AssistControl bigger than OverlayControl:
                    AssistControl.Width = frameworkElement.ActualWidth;
                    AssistControl.MinWidth = frameworkElement.ActualWidth;
                    }
                if (frameworkElement.ActualHeight > ActualHeight)
                    {
                    //Setting AssistControl bigger than OverlayControl:
                    AssistControl.Height = frameworkElement.ActualHeight;
                    AssistControl.MinHeight = frameworkElement.ActualHeight;
                    }

                Canvas.SetLeft(frameworkElement, left);
                Canvas.SetTop(frameworkElement, top);
                }
            }


        /// <summary>
        /// Keeps the single child within ContentHost as sizes change. Content at least as wide or
        /// tall as the host is pinned to that edge and AssistControl is grown to match; smaller
        /// content is recentred, but only when that moves it left or up.
        /// </summary>
        void ContentControlSizeChanged(object sender, SizeChangedEventArgs e)
            {
            FrameworkElement frameworkElement = null;

            if (ContentHost.Children.Count > 0)
                {
                frameworkElement = ContentHost.Children[0] as FrameworkElement;
                }

            if (frameworkElement != null)
                {
                //They say the System is never handling NaN values, but their UIElement-internals are:
                if (Double.IsNaN(frameworkElement.ActualWidth))
                    {
                    return;
                    }
                if (Double.IsNaN(frameworkElement.ActualHeight))
                    {
                    return;
                    }

                if (ContentHost.ActualWidth <= frameworkElement.ActualWidth)
                    {
                    // AssistControl only grows here: it is updated when its MinWidth does not
                    // exceed the content's width, so a larger earlier value stays.
                    if (AssistControl.MinWidth <= frameworkElement.ActualWidth)
                        {
                        //Setting AssistControl bigger than OverlayControl:
                        AssistControl.Width = frameworkElement.ActualWidth;
                        AssistControl.MinWidth = frameworkElement.ActualWidth;
                        }
                    Canvas.SetLeft(frameworkElement, 0.0);
                    }
                else
                    {
                    double newLeft = (ContentHost.ActualWidth - frameworkElement.ActualWidth)/2;
                    // Example: with a host 500 wide, an element 300 wide and a current left of
                    // 150, newLeft is 100, so the element moves. If the host then grows to 700,
                    // newLeft is 200, which is larger than 100, so the element stays put.
                    double currentLeft = Canvas.GetLeft(frameworkElement);

                    if (newLeft < currentLeft)
                        {
                        Canvas.SetLeft(frameworkElement, newLeft);
                        }
                    }

                if (ContentHost.ActualHeight <= frameworkElement.ActualHeight)
                    {
                    if (AssistControl.MinHeight <= frameworkElement.ActualHeight)
                        {
                        //Setting AssistControl bigger than OverlayControl:
                        AssistControl.Height = frameworkElement.ActualHeight;
                        AssistControl.MinHeight = frameworkElement.ActualHeight;
                        }
                    Canvas.SetTop(frameworkElement, 0.0);
                    }
                else
                    {
                    double newTop = (ContentHost.ActualHeight - frameworkElement.ActualHeight) / 2;
                    double currentTop = Canvas.GetTop(frameworkElement);

                    if (newTop < currentTop)
                        {
                        Canvas.SetTop(frameworkElement, newTop);
                        }
                    }
                }
            }
        }
    }
