/*
 * Shows the page control for the IPageSelectorNode held in the Page dependency property inside
 * _border. Each change of Page first tears down the current control, notifying and disposing it.
 * It then creates a new control from the node's PageControlType by reflection and binds it to the
 * node's view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SydaRio.DtmManager.Gui.ViewModel;

namespace SydaRio.DtmManager.Gui.Controls
    {
    public partial class PageViewerControl : UserControl
        {
        public IPageSelectorNode Page
            {
            get
                {
                return (IPageSelectorNode)GetValue(PageProperty);
                }
            set
                {
                SetValue(PageProperty, value);
                }
            }

        /// <summary>
        /// The change callback runs for each new value, including null, and drives the reload.
        /// BindsTwoWayByDefault is false, so bindings flow from the source to the control unless
        /// they ask otherwise.
        /// </summary>
        private static readonly DependencyProperty PageProperty =
            DependencyProperty.Register("Page", typeof(IPageSelectorNode), typeof(PageViewerControl),
            new FrameworkPropertyMetadata(PagePropertyChangedCallback)
            {
                BindsTwoWayByDefault = false,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                DefaultValue = null
            });

        static void PagePropertyChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs args)
            {
            PageViewerControl pageViewControl = source as PageViewerControl;

            if (pageViewControl == null)
                {
                return;
                }

            pageViewControl.HandlePagePropertyChanged();
            }

        public PageViewerControl()
            {
            InitializeComponent();
            }

        void HandlePagePropertyChanged()
            {
            // The old control is released before any new one is created, so a page whose control
            // cannot be built leaves _border empty.
            ClearPage();
            
            if (Page != null)
                {
                LoadPage(Page);
                }
            }

        void LoadPage(IPageSelectorNode page)
            {
            if (page == null)
                {
                return;
                }

            var controlType = page.PageControlType;
            if (controlType == null)
                {
                return;
                }

            FrameworkElement frameworkElement = null;

            // A creation failure is logged through the page's view model when it has one and is
            // otherwise dropped; either way no control is shown.
            try
                {
                frameworkElement = Activator.CreateInstance(controlType) as FrameworkElement;
                }
            catch (Exception e)
                {
                if (page.PageViewModel != null)
                    {
                    page.PageViewModel.LogException("PageViewerControl.LoadPage", e);
                    }
                }

            if (frameworkElement == null)
                {
                return;
                }

            // Initial-upload pages bind to their progress view model instead and skip
            // PageControlLoaded.
            var initialUpload = page as IInitialUploadPageSelectorNode;
            if (initialUpload != null)
                {
                frameworkElement.DataContext = initialUpload.InitialUploadProgressViewModel;
                _border.Child = frameworkElement;
                return;  
                }

            // PageControlLoaded is raised before the control gets its DataContext and is attached
            // to _border.
            if (page.PageViewModel != null)
                {
                page.PageViewModel.PageControlLoaded();
                }

            frameworkElement.DataContext = page.PageViewModel;

            _border.Child = frameworkElement;
            }

        void ClearPage()
            {
            var frameworkElement = _border.Child;
            if (frameworkElement == null)
                {
                return;
                }
            _border.Child = null;

            var fe = frameworkElement as FrameworkElement;
            if (fe != null)
                {
                // PageControlUnloaded is raised only when the DataContext is a PageViewModel. The
                // DataContext is then cleared and the control is disposed if it implements
                // IDisposable, so it must not be reused afterwards.
                var pageViewModel = fe.DataContext as PageViewModel;
                if (pageViewModel != null)
                    {
                    pageViewModel.PageControlUnloaded();
                    }
                fe.DataContext = null;
                var disp = fe as IDisposable;

                if (disp != null)
                    {
                    disp.Dispose();
                    }
                }
            }
        }
    }
