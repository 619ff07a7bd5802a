/*
 * Hosts a control, whose type comes from an OverlayControlViewModel, as the content of
 * ContentHost. DataContext, PropertyChanged and visibility are handled as in OverlayControl, but
 * there is no centring or AssistControl sizing. A DataContext change swaps the subscription, sets
 * visibility and loads the content, and ControlType, ViewModel and Visible notifications then
 * reload, rebind or show and hide it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SydaRio.DtmManager.Gui.ViewModel;

namespace SydaRio.DtmManager.Gui.Controls
    {
    /// <summary>
    /// Interaction logic for ScrollViewerOverlayControl.xaml
    /// </summary>
    public partial class ScrollViewerOverlayControl : UserControl
        {
        public OverlayControlViewModel ViewModel { get; private set; }

        public ScrollViewerOverlayControl()
            {
            this.InitializeComponent();
            this.DataContextChanged += HandleDataContextChanged;
            }

        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
            {
            if (ViewModel != null)
                {
                ViewModel.PropertyChanged -= HandleViewModelPropertyChanged;
                ViewModel = null;
                }

            var viewModel = DataContext as OverlayControlViewModel;
            if (viewModel != null)
                {
                viewModel.PropertyChanged += HandleViewModelPropertyChanged;
                ViewModel = viewModel;
                }

            // Visibility is set before loading here, so a hidden overlay is already hidden while
            // its content is created.
            SetVisibility();

            LoadControl();
            }

        void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
            if (args.PropertyName == "ControlType")
                {
                LoadControl();
                }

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
            var visibility = ViewModel != null
                ? ViewModel.Visible ? Visibility.Visible : Visibility.Hidden
                : Visibility.Hidden;
            Visibility = visibility;
            }

        void SetControlDataContext()
            {
            var vm = ViewModel != null ? ViewModel.ViewModel : null;
            FrameworkElement frameworkElement = ContentHost.Content as FrameworkElement;

            if (frameworkElement != null && frameworkElement.DataContext != vm)
                {
                frameworkElement.DataContext = vm;
                }
            }

        void LoadControl()
            {
            // The existing content is not cleared first. A null ControlType, a null ViewModel or a
            // failed creation leaves the previous element in place, still bound to its old
            // DataContext.
            var controlType = ViewModel != null ? ViewModel.ControlType : null;

            if (controlType != null)
                {
                try
                    {
                    FrameworkElement frameworkElement = Activator.CreateInstance(controlType) as FrameworkElement;

                    if (frameworkElement != null)
                        {
                        // Content is replaced before SetControlDataContext so that it finds the
                        // new element through ContentHost.Content.
                        ContentHost.Content = frameworkElement;
                        SetControlDataContext();
                        }
                    }
                catch
                    {
                    }
                }
            }
        }
    }
