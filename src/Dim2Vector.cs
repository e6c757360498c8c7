/*
 * A two-dimensional float vector value type with componentwise add and subtract, scaling, dot
 * product through *, and, through %, either the scalar z part of a cross product or a scaled
 * quarter turn. It also normalizes, converts to a drawing Point, intersects two segments and tests
 * a vertex loop for convexity, each returning a new value without changing its inputs.
 */
using System;
using System.Drawing;

namespace PDim2Rigid {

	public struct Dim2Vector {
		public float x, y;
		public Dim2Vector( float ax, float ay ){
			x = ax;
			y = ay;
		}
		public static Dim2Vector operator+( Dim2Vector a, Dim2Vector b ){
			Dim2Vector c;
			c.x = a.x + b.x;
			c.y = a.y + b.y;
			return c;
		}
		public static Dim2Vector operator-( Dim2Vector a, Dim2Vector b ){
			Dim2Vector c;
			c.x = a.x - b.x;
			c.y = a.y - b.y;
			return c;
		}
		public static Dim2Vector operator-( Dim2Vector a ){
			Dim2Vector c;
			c.x = -a.x;
			c.y = -a.y;
			return c;
		}
		// inner product
		public static float operator*( Dim2Vector a, Dim2Vector b ){
			return a.x*b.x + a.y*b.y;
		}
		public static Dim2Vector operator*( Dim2Vector a, float f ){
			Dim2Vector c;
			c.x = a.x*f;
			c.y = a.y*f;
			return c;
		}
		public static Dim2Vector operator*( float f, Dim2Vector a ){
			Dim2Vector c;
			c.x = a.x*f;
			c.y = a.y*f;
			return c;
		}
		public static Dim2Vector operator/( Dim2Vector a, float f ){
			Dim2Vector c;
			c.x = a.x/f;
			c.y = a.y/f;
			return c;
		}
		// outer product (anti-commutative)
		public static float operator%( Dim2Vector a, Dim2Vector b ){
			return a.x*b.y - a.y*b.x;
		}
		/// <summary>
		/// Treats f as a vector along the z axis: a % f is the plane part of a × (0,0,f), so
		/// (1,0)%1 gives (0,-1).
		/// </summary>
		public static Dim2Vector operator%( Dim2Vector a, float f ){
			Dim2Vector c;
			c.x =  a.y*f;
			c.y = -a.x*f;
			return c;
		}
		/// <summary>
		/// Is (0,0,f) × a, the opposite quarter turn to a % f: 1%(1,0) gives (0,1).
		/// </summary>
		public static Dim2Vector operator%( float f, Dim2Vector a ){
			Dim2Vector c;
			c.x = -a.y*f;
			c.y =  a.x*f;
			return c;
		}
		public Point ToPoint(){
			// The casts truncate toward zero, so -0.7 becomes 0.
			return new Point( (int) x, (int) y );
		}
		public float norm(){
			return (float) Math.Sqrt( x*x+y*y );
		}
		public float sqr(){
			return x*x + y*y;
		}
		/// <summary>
		/// Same result as this % 1.
		/// </summary>
		public Dim2Vector cross(){
			Dim2Vector c;
			c.x = y;
			c.y = -x;
			return c;
		}
		public Dim2Vector nmlz(){
			Dim2Vector c;
			float len = (float) Math.Sqrt( x*x+y*y );
			// A zero vector comes back unchanged, so there is no division by zero.
			if ( len == 0 ){
				c.x = x;
				c.y = y;
			}else{
				c.x = x/len;
				c.y = y/len;
			}
			return c;
		}
		public static bool lineHitTest( Dim2Vector l11, Dim2Vector l12, Dim2Vector l21, Dim2Vector l22, out Dim2Vector p ){
			p = new Dim2Vector();
			Dim2Vector dr1 = l12 - l11;
			Dim2Vector dr2 = l22 - l21;
			// w is zero for parallel segments, including collinear overlapping ones, which
			// therefore report no hit.
			float w = dr2 % dr1;
			if ( w == 0 ) return false;
			Dim2Vector lr = l21 - l11;
			// t2 is the fraction along the first segment and t1 along the second, both with ends
			// included. For (0,0)-(2,0) against (1,-1)-(1,1), w is -4, t2 and t1 are 0.5 and p is
			// (1,0).
			float t2 = ( dr2 % lr )/w;
			if ( t2 < 0 || 1 < t2 ) return false;
			double t1 = ( dr1 % lr )/w;
			if ( t1 < 0 || 1 < t1 ) return false;
			p = l11 + dr1*t2;
			return true;
		}
		/// <summary>
		/// Tests that the turn at every vertex, the cross product of the edge into it and the edge
		/// out of it, is non-negative: true for a convex polygon whose vertices run in the order
		/// that gives a positive area (clockwise on the screen), wherever it lies.
		/// </summary>
		public static bool isConvex( Dim2Vector[] verticies ){
			if ( verticies.Length < 3 ) return false;
			int ip, inext;
			int i = verticies.Length - 1;
			while( 0 <= i ){
				ip = i + 1;
				inext = i + 2;
				// The indices wrap around, so with 4 vertices and i = 3, ip is 0 and inext is 1.
				if ( verticies.Length <= ip ) ip -= verticies.Length;
				if ( verticies.Length <= inext ) inext -= verticies.Length;
				if ( ( verticies[ip] - verticies[i] ) % ( verticies[inext] - verticies[ip] ) < 0 ) return false;
				i--;
			}
			return true;
		}
	}
}
