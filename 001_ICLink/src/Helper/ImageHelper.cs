using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IC_Link.Helper
{
	public static class ImageHelper
	{
		/// <summary>
		/// Renders the visual at the given size (96 dpi). With undoTransformation it is drawn
		/// through a VisualBrush, so its own offset does not shift it. A NaN size falls back to
		/// the visual's actual size.
		/// </summary>
		public static BitmapSource CreateBitmapSourceFromVisual( double width , double height , Visual visual , bool undoTransformation )
		{
			FrameworkElement element = visual as FrameworkElement;
			if( double.IsNaN( width ) && element != null )
				width = element.ActualWidth;
			if( double.IsNaN( height ) && element != null )
				height = element.ActualHeight;

			RenderTargetBitmap bitmap = new RenderTargetBitmap( (int)Math.Ceiling( width ) , (int)Math.Ceiling( height ) , 96 , 96 , PixelFormats.Pbgra32 );
			if( undoTransformation ) {
				DrawingVisual drawing = new DrawingVisual();
				using( DrawingContext context = drawing.RenderOpen() ) {
					context.DrawRectangle( new VisualBrush( visual ) , null , new Rect( new Point() , new Size( width , height ) ) );
				}
				bitmap.Render( drawing );
			}
			else {
				bitmap.Render( visual );
			}
			return bitmap;
		}
	}
}
