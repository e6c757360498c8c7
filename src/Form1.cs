/*
 * Builds a demo scene and runs it on the timer, calling step and then drawScene on each tick. The
 * scene has a fixed floor and walls, falling boxes and polygons, a jointed chain and a
 * motor-driven wheel. step splits the engine update into move1 and move2 so a left-dragged body's
 * velocity can be overwritten between them. The mouse handlers share picked, pickR, pickTarget and
 * corners with step and drawScene. The static calcMode and GravityEnabled are written by the
 * toolbar handlers and shared by every Form1 instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PDim2Rigid {
	public partial class Form1 : Form {
		/// <summary>
		/// RigidBodies.calcVelocities の解法: 0 剛体のみ, 1 groups.solveLarge と solveSmall の後に剛体,
		/// 2 solveSmall の後に剛体
		/// </summary>
		public static int calcMode = 0;
		/// <summary>
		/// RigidBodies.initForces が重力を掛けるかどうか
		/// </summary>
		public static bool GravityEnabled = true;

		/// <summary>
		/// Raster operation passed to BitBlt so the back buffer is copied unchanged onto the panel.
		/// </summary>
		private const int SRCCOPY = 0x00CC0020;

		internal RigidBodies rigidBodies = new RigidBodies();

		//左ボタンでつかんでいる剛体と、つかんだ点(剛体の座標系)、引っ張る先
		internal RigidBody picked = null;
		/// <summary>
		/// Grab point in the body's own frame, so transformVec in step follows it as the body moves
		/// and turns.
		/// </summary>
		private Dim2Vector pickR;
		/// <summary>
		/// Pointer position the grab point is pulled toward; it is only updated while a body is
		/// held.
		/// </summary>
		private Dim2Vector pickTarget;

		//右クリックで置いた新しい剛体の頂点
		internal List<Dim2Vector> corners = new List<Dim2Vector>();

		public Form1() {
			InitializeComponent();
			// The statics are read back from the controls because they outlive any one form;
			// setting SelectedIndex fires comboBoxSolver_SelectedIndexChanged, which puts calcMode
			// back to 0.
			GravityEnabled = checkBoxGravity.Checked;
			comboBoxSolver.SelectedIndex = 0;
			makeScene();
		}

		private static Dim2Vector[] makeBox( float w, float h ){
			// Corners run (0,0),(w,0),(w,h),(0,h), which is clockwise on screen with y pointing
			// down.
			return new Dim2Vector[]{
				new Dim2Vector( 0, 0 ),
				new Dim2Vector( w, 0 ),
				new Dim2Vector( w, h ),
				new Dim2Vector( 0, h )
			};
		}

		/// <summary>
		/// 半径 r の正 n 角形。画面上で時計回り(面積が正)に並ぶ
		/// </summary>
		private static Dim2Vector[] makePolygon( int n, float r ){
			Dim2Vector[] v = new Dim2Vector[n];
			for( int i = 0; i < n; i++ ){
				// For n = 3 and r = 25 the vertices are (25,0), (-12.5,21.65) and (-12.5,-21.65).
				double a = 2*Math.PI*i/n;
				v[i] = new Dim2Vector( (float) ( r*Math.Cos( a ) ), (float) ( r*Math.Sin( a ) ) );
			}
			return v;
		}

		/// <summary>
		/// 重心を (x,y) に置いて追加する。idense が 0 なら動かない剛体
		/// </summary>
		private RigidBody addBody( Dim2Vector[] verticies, float idense, float x, float y, Color color ){
			RigidBody rb = new RigidBody( verticies, idense );
			rb.pos = new Dim2Vector( x, y );
			rb.color = color;
			// Called once pos is set and before the body joins the list, so the first step already
			// sees it in place.
			rb.transForm();
			rigidBodies.Add( rb );
			return rb;
		}

		/// <summary>
		/// つないだ2つの剛体どうしは衝突させない
		/// </summary>
		private void addJoint( RigidBody rb1, RigidBody rb2, Dim2Vector r1, Dim2Vector r2 ){
			rigidBodies.AddJoint( rb1, rb2, r1, r2 );
			// Takes the last entry of joints as the one just added; clearing doHitTest there keeps
			// chain links and the wheel on its hub from colliding with their partners.
			rigidBodies.joints[rigidBodies.joints.Count - 1].doHitTest = false;
		}

		/// <summary>
		/// 床と壁、箱の山といくつかの多角形、固定点から下がる鎖、モーターで回る車輪
		/// </summary>
		private void makeScene(){
			// The floor spans y 400 to 440, and the walls span x 0 to 20 and 620 to 640.
			addBody( makeBox( 640, 40 ), 0, 320, 420, Color.DimGray );
			addBody( makeBox( 20, 400 ), 0, 10, 200, Color.DimGray );
			addBody( makeBox( 20, 400 ), 0, 630, 200, Color.DimGray );

			for( int i = 0; i < 4; i++ ){
				// Centres sit at y 379, 338, 297 and 256, 41 apart, so each box starts 1 unit
				// clear of its neighbour and of the floor.
				addBody( makeBox( 40, 40 ), 1, 100, 379 - 41*i, Color.Orange );
			}
			addBody( makePolygon( 3, 25 ), 1, 165, 300, Color.Red );
			addBody( makePolygon( 5, 22 ), 1, 175, 150, Color.Green );
			addBody( makePolygon( 6, 20 ), 1, 380, 60, Color.Cyan );

			RigidBody anchor = addBody( makeBox( 10, 10 ), 0, 440, 40, Color.Black );
			RigidBody prev = anchor;
			// The anchor's right edge at x 445 meets the first link's left end, 465 - 20; each
			// later link starts where the previous link's (20,0) end lies.
			Dim2Vector prevR = new Dim2Vector( 5, 0 );
			for( int i = 0; i < 4; i++ ){
				RigidBody link = addBody( makeBox( 40, 8 ), 1, 465 + 40*i, 40, Color.Yellow );
				addJoint( prev, link, prevR, new Dim2Vector( -20, 0 ) );
				prev = link;
				prevR = new Dim2Vector( 20, 0 );
			}

			RigidBody hub = addBody( makeBox( 6, 6 ), 0, 270, 290, Color.Black );
			RigidBody wheel = addBody( makePolygon( 10, 50 ), 1, 270, 290, Color.SkyBlue );
			// Zero offsets pin both centroids together, so the motor can only turn the wheel about
			// the fixed hub.
			addJoint( wheel, hub, new Dim2Vector(), new Dim2Vector() );
			MoterData md = new MoterData();
			md.rb1 = wheel;
			md.rb2 = hub;
			md.moment = 10000;
			rigidBodies.moters.Add( md );
		}

		/// <summary>
		/// 1ステップ進める。つかんでいる剛体は、つかんだ点が引っ張る先へ向かう速度にしてから衝突を解く
		/// </summary>
		internal void step(){
			rigidBodies.move1();
			if( picked != null ){
				// Closes a quarter of the gap per step; a 40-unit gap gives a speed of 10/dt. Only
				// vel is set, and omega is left to the engine.
				picked.vel = ( pickTarget - picked.transformVec( pickR ) )*( 1/( 4*rigidBodies.dt ) );
			}
			rigidBodies.move2();
		}

		private void drawScene(){
			int hWnd = (int) panelView.Handle;
			int width = panelView.ClientSize.Width;
			int height = panelView.ClientSize.Height;
			int hdc = GDIFunctions.GetDC( hWnd );
			using( GDIBackBuffer buffer = new GDIBackBuffer( hdc, width, height ) )
			using( GDIBrush background = new GDIBrush( Color.White ) ){
				int dc = buffer.DCHandle;
				Rectangle rc = Rectangle.FromLTRB( 0, 0, width, height );
				// Everything is drawn into the back buffer first and reaches the panel through one
				// BitBlt at the end.
				GDIFunctions.FillRect( dc, ref rc, background.Handle );
				if( checkBoxGroups.Checked ) rigidBodies.drawAsGroup( dc );
				else rigidBodies.draw( dc );
				if( corners.Count > 0 ){
					using( GDIPen pen = new GDIPen( Color.Red, 2 ) ){
						int old = GDIFunctions.SelectObject( dc, pen.Handle );
						Point pt = new Point();
						GDIFunctions.MoveToEx( dc, (int) corners[0].x, (int) corners[0].y, ref pt );
						for( int i = 1; i < corners.Count; i++ ){
							GDIFunctions.LineTo( dc, (int) corners[i].x, (int) corners[i].y );
						}
						// The previous object is restored before the pen is disposed.
						GDIFunctions.SelectObject( dc, old );
					}
				}
				GDIFunctions.BitBlt( hdc, 0, 0, width, height, dc, 0, 0, SRCCOPY );
			}
			GDIFunctions.ReleaseDC( hWnd, hdc );
		}

		private void timer1_Tick( object sender, EventArgs e ) {
			step();
			drawScene();
			toolStripStatusLabelTime.Text = string.Format( "tm1 {0:F0} ms  tm2 {1:F0} ms  tm3 {2:F0} ms  tm4 {3:F0} ms",
				rigidBodies.tm1, rigidBodies.tm2, rigidBodies.tm3, rigidBodies.tm4 );
		}

		internal void checkBoxGravity_CheckedChanged( object sender, EventArgs e ) {
			GravityEnabled = checkBoxGravity.Checked;
		}

		internal void comboBoxSolver_SelectedIndexChanged( object sender, EventArgs e ) {
			calcMode = comboBoxSolver.SelectedIndex;
		}

		internal void buttonReset_Click( object sender, EventArgs e ) {
			// picked is dropped first so step never drives a body from the old scene; motors are
			// cleared here before makeScene adds the wheel motor again.
			picked = null;
			corners.Clear();
			rigidBodies.Clear();
			rigidBodies.moters.Clear();
			makeScene();
		}

		/// <summary>
		/// 右クリックで置いた頂点を、最初の頂点からの相対位置で剛体にする。
		/// 凸で時計回りでなければ追加しない
		/// </summary>
		private void addCorners(){
			Dim2Vector[] v = new Dim2Vector[corners.Count];
			for( int i = 0; i < v.Length; i++ ){
				v[i] = corners[i] - corners[0];
			}
			if( v.Length < 3 ){
				toolStripStatusLabelMessage.Text = "at least 3 corners are needed";
			}else if( !Dim2Vector.isConvex( v ) ){
				toolStripStatusLabelMessage.Text = "not convex, or corners not clockwise";
			}else{
				RigidBody rb = new RigidBody( v, 1 );
				// verticies[0] is the first corner relative to pos, so this puts the body back
				// under the clicks with pos at the shape's centroid.
				rb.pos = corners[0] - rb.verticies[0];
				rb.color = Color.Magenta;
				rb.transForm();
				rigidBodies.Add( rb );
				toolStripStatusLabelMessage.Text = "";
			}
			// Cleared on every outcome, so a rejected shape has to be clicked again from the
			// start.
			corners.Clear();
		}

		internal void panelView_MouseDown( object sender, MouseEventArgs e ) {
			Dim2Vector p = new Dim2Vector( e.X, e.Y );
			if( e.Button == MouseButtons.Left ){
				// Pick gives null over empty space and over the fixed floor, so only movable
				// bodies get grabbed.
				picked = rigidBodies.Pick( p );
				if( picked != null ){
					pickR = picked.deTransformVec( p );
					pickTarget = p;
				}
			}else if( e.Button == MouseButtons.Right ){
				corners.Add( p );
			}else if( e.Button == MouseButtons.Middle ){
				addCorners();
			}
		}

		internal void panelView_MouseMove( object sender, MouseEventArgs e ) {
			if( picked != null ){
				pickTarget = new Dim2Vector( e.X, e.Y );
			}
		}

		internal void panelView_MouseUp( object sender, MouseEventArgs e ) {
			if( e.Button == MouseButtons.Left ){
				// Only a left release drops the body; right and middle releases leave a drag
				// running.
				picked = null;
			}
		}
	}
}
