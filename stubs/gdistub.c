/*
 * Stand-in for Windows' GDI: the entry points of gdi32.dll and user32.dll that
 * src/GDIFunctions.cs calls, written over Xlib so that the program draws for real
 * under Mono on X11. PDim2Rigid.exe.config maps both DLL names to this library.
 * Handles are ints from the table below; colours are COLORREF 0x00BBGGRR.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdlib.h>

#define DC_BRUSH 18
#define DC_PEN 19
#define SRCCOPY 0x00CC0020
#define MAXOBJ 4096

enum { FREE, DC, BITMAP, BRUSH, PEN };

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

typedef struct {
	int type;
	/* DC */
	Drawable drawable;
	GC gc;
	int depth, bitmap, brush, pen, brushColor, penColor, x, y;
	/* bitmap */
	Pixmap pixmap;
	/* brush and pen; a stock DC object has color -1 */
	int color, width;
} Obj;

static Display *dpy;
static Obj objs[MAXOBJ];
static int stockBrush, stockPen;

static int newObj( int type ){
	for( int h = 1; h < MAXOBJ; h++ ){
		if( objs[h].type == FREE ){
			Obj zero = { 0 };
			objs[h] = zero;
			objs[h].type = type;
			return h;
		}
	}
	return 0;
}

static Obj *get( int h, int type ){
	if( h <= 0 || h >= MAXOBJ || objs[h].type != type ) return NULL;
	return &objs[h];
}

static int init( void ){
	if( dpy ) return 1;
	dpy = XOpenDisplay( NULL );
	if( !dpy ) return 0;
	stockBrush = newObj( BRUSH );
	objs[stockBrush].color = -1;
	stockPen = newObj( PEN );
	objs[stockPen].color = -1;
	objs[stockPen].width = 1;
	return 1;
}

static unsigned long channel( int value, unsigned long mask ){
	int shift = 0, bits = 0;
	while( mask && !( mask & 1 ) ){ mask >>= 1; shift++; }
	while( mask & 1 ){ mask >>= 1; bits++; }
	return ( (unsigned long) value >> ( 8 - bits ) ) << shift;
}

static unsigned long pixel( int colorref ){
	Visual *v = DefaultVisual( dpy, DefaultScreen( dpy ) );
	return channel( colorref & 0xff, v->red_mask )
		| channel( ( colorref >> 8 ) & 0xff, v->green_mask )
		| channel( ( colorref >> 16 ) & 0xff, v->blue_mask );
}

static int newDC( Drawable d, int depth ){
	int h = newObj( DC );
	if( !h ) return 0;
	Obj *dc = &objs[h];
	dc->drawable = d;
	dc->depth = depth;
	if( d ) dc->gc = XCreateGC( dpy, d, 0, NULL );
	dc->brush = stockBrush;
	dc->pen = stockPen;
	dc->brushColor = 0xffffff;
	dc->penColor = 0;
	return h;
}

static void freeDC( int h ){
	if( objs[h].gc ) XFreeGC( dpy, objs[h].gc );
	objs[h].type = FREE;
}

/* Sets the DC's GC to the colour of a brush or pen; returns 0 when the DC cannot draw. */
static Obj *prepare( int hdc, int tool, int isPen ){
	Obj *dc = get( hdc, DC );
	Obj *t = get( tool, isPen ? PEN : BRUSH );
	if( !dc || !dc->gc || !t ) return NULL;
	int color = t->color;
	if( color == -1 ) color = isPen ? dc->penColor : dc->brushColor;
	XSetForeground( dpy, dc->gc, pixel( color ) );
	if( isPen ) XSetLineAttributes( dpy, dc->gc, t->width > 1 ? t->width : 0, LineSolid, CapRound, JoinRound );
	return dc;
}

int GetDC( int hWnd ){
	if( !init() ) return 0;
	Window w = hWnd ? (Window) hWnd : DefaultRootWindow( dpy );
	XWindowAttributes a;
	if( !XGetWindowAttributes( dpy, w, &a ) ) return 0;
	return newDC( w, a.depth );
}

int ReleaseDC( int hWnd, int hdc ){
	if( !get( hdc, DC ) ) return 0;
	freeDC( hdc );
	return 1;
}

int CreateCompatibleDC( int hdc ){
	if( !init() ) return 0;
	Obj *src = get( hdc, DC );
	return newDC( 0, src ? src->depth : DefaultDepth( dpy, DefaultScreen( dpy ) ) );
}

int DeleteDC( int hdc ){
	return ReleaseDC( 0, hdc );
}

int CreateCompatibleBitmap( int hdc, int width, int height ){
	Obj *dc = get( hdc, DC );
	if( !dc || width <= 0 || height <= 0 ) return 0;
	int h = newObj( BITMAP );
	if( !h ) return 0;
	objs[h].pixmap = XCreatePixmap( dpy, DefaultRootWindow( dpy ), width, height, dc->depth );
	return h;
}

int CreateSolidBrush( int color ){
	if( !init() ) return 0;
	int h = newObj( BRUSH );
	if( h ) objs[h].color = color & 0xffffff;
	return h;
}

int CreatePen( int style, int width, int color ){
	if( !init() ) return 0;
	int h = newObj( PEN );
	if( h ){
		objs[h].color = color & 0xffffff;
		objs[h].width = width;
	}
	return h;
}

int GetStockObject( int type ){
	if( !init() ) return 0;
	if( type == DC_BRUSH ) return stockBrush;
	if( type == DC_PEN ) return stockPen;
	return 0;
}

int DeleteObject( int obj ){
	if( obj <= 0 || obj >= MAXOBJ || obj == stockBrush || obj == stockPen ) return 0;
	switch( objs[obj].type ){
	case BITMAP:
		XFreePixmap( dpy, objs[obj].pixmap );
		/* fall through */
	case BRUSH:
	case PEN:
		objs[obj].type = FREE;
		return 1;
	}
	return 0;
}

int SelectObject( int hdc, int obj ){
	Obj *dc = get( hdc, DC );
	if( !dc || obj <= 0 || obj >= MAXOBJ ) return 0;
	int old;
	switch( objs[obj].type ){
	case BITMAP:
		old = dc->bitmap;
		dc->bitmap = obj;
		dc->drawable = objs[obj].pixmap;
		if( dc->gc ) XFreeGC( dpy, dc->gc );
		dc->gc = XCreateGC( dpy, dc->drawable, 0, NULL );
		return old;
	case BRUSH:
		old = dc->brush;
		dc->brush = obj;
		return old;
	case PEN:
		old = dc->pen;
		dc->pen = obj;
		return old;
	}
	return 0;
}

int SetDCBrushColor( int hdc, int color ){
	Obj *dc = get( hdc, DC );
	if( !dc ) return -1;
	int old = dc->brushColor;
	dc->brushColor = color & 0xffffff;
	return old;
}

int SetDCPenColor( int hdc, int color ){
	Obj *dc = get( hdc, DC );
	if( !dc ) return -1;
	int old = dc->penColor;
	dc->penColor = color & 0xffffff;
	return old;
}

int FillRect( int hdc, const RECT *rc, int hbr ){
	Obj *dc = prepare( hdc, hbr, 0 );
	if( !dc || rc->right <= rc->left || rc->bottom <= rc->top ) return 0;
	XFillRectangle( dpy, dc->drawable, dc->gc, rc->left, rc->top, rc->right - rc->left, rc->bottom - rc->top );
	return 1;
}

int Polygon( int hdc, const POINT *pt, int count ){
	Obj *dc = get( hdc, DC );
	if( !dc || count < 2 ) return 0;
	XPoint *xp = malloc( sizeof( XPoint ) * ( count + 1 ) );
	if( !xp ) return 0;
	for( int i = 0; i < count; i++ ){
		xp[i].x = pt[i].x;
		xp[i].y = pt[i].y;
	}
	xp[count] = xp[0];
	if( prepare( hdc, dc->brush, 0 ) ) XFillPolygon( dpy, dc->drawable, dc->gc, xp, count, Complex, CoordModeOrigin );
	if( prepare( hdc, dc->pen, 1 ) ) XDrawLines( dpy, dc->drawable, dc->gc, xp, count + 1, CoordModeOrigin );
	free( xp );
	return 1;
}

int MoveToEx( int hdc, int x, int y, POINT *old ){
	Obj *dc = get( hdc, DC );
	if( !dc ) return 0;
	if( old ){
		old->x = dc->x;
		old->y = dc->y;
	}
	dc->x = x;
	dc->y = y;
	return 1;
}

int LineTo( int hdc, int x, int y ){
	Obj *dc = get( hdc, DC );
	if( !dc ) return 0;
	if( prepare( hdc, dc->pen, 1 ) ) XDrawLine( dpy, dc->drawable, dc->gc, dc->x, dc->y, x, y );
	dc->x = x;
	dc->y = y;
	return 1;
}

int BitBlt( int hdcDest, int xDest, int yDest, int width, int height, int hdcSrc, int xSrc, int ySrc, int op ){
	Obj *dst = get( hdcDest, DC ), *src = get( hdcSrc, DC );
	if( !dst || !src || !dst->gc || !src->drawable || op != SRCCOPY ) return 0;
	XCopyArea( dpy, src->drawable, dst->drawable, dst->gc, xSrc, ySrc, width, height, xDest, yDest );
	XFlush( dpy );
	return 1;
}
