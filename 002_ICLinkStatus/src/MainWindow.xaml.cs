using System;
using System.Windows;
using System.Windows.Input;

namespace IC_Link_Status
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: holds the hotspot steps and tries the saved hotspot
    /// once it is shown.
    /// </summary>
    public partial class MainWindow : Window
    {
        private App app_ = (App)App.Current;

        public MainWindow()
        {
            InitializeComponent();
            this.userEnableHotspotControl_.ParentWindow = this;
            this.userEnableHotspotControl_.FailedCount = 0;
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.app_.OnMouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.app_.OnMouseLeftButtonUp);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The hotspot windows open at this stored position.
            app_.GlobalWindowTop = Top;
            app_.GlobalWindowLeft = Left;
            this.userEnableHotspotControl_.start_checking();
        }

        protected override void OnClosed(EventArgs e)
        {
            this.MouseLeftButtonDown -= new MouseButtonEventHandler(this.app_.OnMouseLeftButtonDown);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(this.app_.OnMouseLeftButtonUp);
            base.OnClosed(e);
        }
    }
}
