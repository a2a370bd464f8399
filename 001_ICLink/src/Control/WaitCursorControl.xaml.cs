/*
 * Animates a wait indicator by cycling the images Image1 to Image8, taken from gridResource_'s
 * resources, into imageShow_ every 120 ms. start restarts from frame 1, and stop halts the timer
 * so the last frame stays visible.
 */
using System;
using System.Windows;

using System.Windows.Media.Imaging;

using System.Windows.Interop;


using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace IC_Link.Control
{
	public partial class WaitCursorControl : System.Windows.Controls.UserControl
	{
		private static int bitmapSize_ = 66;
		private DispatcherTimer timer_;

		private int index = 1;

		public WaitCursorControl()
			: base()
		{
			InitializeComponent();
	
			// The timer is bound to the control's own dispatcher, so Tick runs on the UI thread,
			// where imageShow_ may be changed.
			timer_ = new DispatcherTimer( DispatcherPriority.Render , this.Dispatcher );
			timer_.Tick += new EventHandler( timer__Tick );
			timer_.Interval = new TimeSpan( 0 , 0 , 0 , 0 , 120 );
			timer_.IsEnabled = false;

			Resources[ "ImageBuffer" ] = get_image( index );
		}

		public void start()
		{
			index = 1;
			timer_.IsEnabled = true;
			timer_.Start();
		}

		public void stop()
		{
			timer_.IsEnabled = false;
			timer_.Stop();
		}

		private void timer__Tick( object sender , EventArgs e )
		{
			lock( this ) {
				imageShow_.Source = (BitmapSource)( get_image( index ) );

				index++;

				// After Image8 is shown, index reaches 9 and wraps to 1, giving an 8-frame loop of
				// about 0.96 s.
				if( index == 9 )
					index = 1;
			}
		}

		private object get_image( int index )
		{
			return gridResource_.Resources[ string.Format( "Image{0}" , index ) ];
		}
	}
}
