/*
 * Shows an animated wait indicator by swapping the Image control's source through bitmaps keyed
 * Image1 to Image8 in the grid's resources, one frame every 120 ms on the UI dispatcher, between
 * start and stop calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace IC_Link_Status.Control
{
	/// <summary>
	/// WaitCursorControl.xaml ‚Ì‘ŠŒÝì—p˜_—
	/// </summary>
	public partial class WaitCursorControl : System.Windows.Controls.UserControl
	{
		private DispatcherTimer timer_;
		private static int bitmapSize_ = 66;
		private int index = 1;
		public WaitCursorControl()
		{
			InitializeComponent();

			// DispatcherTimer Setup
			timer_ = new DispatcherTimer(DispatcherPriority.Render, this.Dispatcher);

			timer_.Tick += new EventHandler(timer__Tick);
			timer_.Interval = new TimeSpan(0, 0, 0, 0, 120);
			timer_.IsEnabled = false;

			// The first frame is stored as the ImageBuffer resource before the timer ever runs.
			this.Resources["ImageBuffer"] = get_image(index);
		}
		public void start()
		{
			// Each start restarts the animation from the first frame.
			index = 1;
			this.timer_.IsEnabled = true;
			this.timer_.Start();
		}
		public void stop()
		{
			this.timer_.IsEnabled = false;
			this.timer_.Stop();
		}
		private void timer__Tick(Object sender,EventArgs e)
		{
			lock(this)
			{
				this.imageShow_.Source = (BitmapSource)get_image(index);
				index++;
				// index runs from 1 to 8; after Image8 is shown it becomes 9 and wraps back to 1.
				if (index == 9)
				{
					index = 1;
				}
			}
		}
		private object get_image(int index)
		{
			return this.gridResource_.Resources[string.Format("Image{0}",index)];
		}
	}
}
