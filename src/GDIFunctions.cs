/*
 * Declares Win32 GDI and user32 functions with handles passed as int, and converts a .NET Color to
 * the GDI color layout. Three IDisposable wrappers each create a GDI object in their constructor
 * and delete it in Dispose. Dispose is implemented explicitly, so it is reached only through
 * IDisposable, for example in a using block. GDIBackBuffer selects a bitmap into a memory DC, so
 * anything drawn on DCHandle lands in that bitmap.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace PDim2Rigid {
	public class GDIFunctions {
		/// <summary>
		/// Stock object indices for GetStockObject; the colors of these DC brush and pen objects
		/// are set with SetDCBrushColor and SetDCPenColor.
		/// </summary>
		public const int DC_BRUSH = 18;
		public const int DC_PEN = 19;

		[DllImport("user32.dll")]
		public static extern int FillRect(  int hDC, ref Rectangle lprc,  int hbr);

		[DllImport( "user32.dll" )]
		public static extern int GetDC( int hWnd );

		[DllImport( "gdi32.dll" )]
		public static extern int CreateSolidBrush( int color );

		[DllImport( "gdi32.dll" )]
		public static extern int CreatePen( int style, int width, int color );

		[DllImport( "gdi32.dll" )]
		public static extern int DeleteObject( int obj );

		[DllImport( "gdi32.dll" )]
		public static extern int Polygon( int hdc, Point[] pt, int nCount );

		[DllImport( "gdi32.dll" )]
		public static extern int SelectObject( int hdc, int obj );

		[DllImport( "gdi32.dll" )]
		public static extern int SetDCBrushColor( int hdc, int color );

		[DllImport( "gdi32.dll" )]
		public static extern int SetDCPenColor( int hdc, int color );

		[DllImport( "gdi32.dll" )]
		public static extern int GetStockObject( int type );

		[DllImport( "gdi32.dll" )]
		public static extern int MoveToEx( int hdc, int x, int y, ref Point pt );

		[DllImport( "gdi32.dll" )]
		public static extern int LineTo( int hdc, int x, int y );

		[DllImport( "gdi32.dll" )]
		public static extern int CreateCompatibleDC(  int hdc );

		[DllImport( "gdi32.dll" )]
		public static extern int CreateCompatibleBitmap( int hdc, int width, int height );

		[DllImport( "gdi32.dll" )]
		public static extern int DeleteDC( int hdc );

		[DllImport( "user32.dll" )]
		public static extern int ReleaseDC( int hWnd, int hdc );

		[DllImport( "gdi32.dll" )]
		public static extern int BitBlt( int hdcDest, int xDest, int yDest, int width, int height, int hdcSrc, int xSrc, int ySrc, int op );

		/// <summary>
		/// Drops alpha and packs red in the low byte, then green, then blue: pure red (255,0,0)
		/// becomes 255 and pure blue becomes 255&lt;&lt;16.
		/// </summary>
		public static int ColorToInt( Color color ){
			int a = color.ToArgb();
			int r = (a >> 16) & 0x00ff;
			int g = (a >>  8) & 0x0000ff;
			int b = (a      ) & 0x0000ff;
			return r+(g<<8)+(b<<16);
		}
	}

	public class GDIBackBuffer : IDisposable {
		private int dc;
		private int bmp;
		/// <summary>
		/// The bitmap is made from hdc rather than from the new memory DC, so it takes hdc's color
		/// format.
		/// </summary>
		public GDIBackBuffer( int hdc, int width, int height ){
			dc = GDIFunctions.CreateCompatibleDC( hdc );
			bmp = GDIFunctions.CreateCompatibleBitmap( hdc, width, height );
			GDIFunctions.SelectObject( dc, bmp );
		}
		/// <summary>
		/// The DC is deleted first because GDI cannot delete a bitmap that is still selected into a
		/// DC.
		/// </summary>
		void IDisposable.Dispose() {
			GDIFunctions.DeleteDC( dc );
			GDIFunctions.DeleteObject( bmp );
		}
		public int DCHandle {
			get {
				return dc;
			}
		}
		public int BitmapHandle {
			get {
				return bmp;
			}
		}
	}

	public class GDIBrush : IDisposable {
		private int br;
		public GDIBrush( Color color ){			
			br = GDIFunctions.CreateSolidBrush( GDIFunctions.ColorToInt( color ) );
		}
		void IDisposable.Dispose() {
			GDIFunctions.DeleteObject( br );
		}	
		public int Handle {
			get {				
				return br;
			}
			// Dispose deletes whichever handle is stored when it runs.
			set {
				br = value;
			}
		}
	}

	public class GDIPen : IDisposable {
		private int pn;
		public GDIPen( Color color, int width ){			
			// Pen style 0 is a solid pen.
			pn = GDIFunctions.CreatePen( 0, width, GDIFunctions.ColorToInt( color ) );
		}
		void IDisposable.Dispose() {
			GDIFunctions.DeleteObject( pn );
		}	
		public int Handle {
			get {
				return pn;
			}	
			set {
				pn = value;
			}
		}
	}
}
