/*
 * Drives Form1 through step and its handlers without showing it or running the timer, then checks
 * where bodies end up. Parallel runs are disabled because calcMode and GravityEnabled are static
 * and shared by every Form1. Bodies are found with Pick at known starting or resting points, and
 * the private body list is read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace PDim2Rigid.Tests {
	/// <summary>
	/// The jobs of the window, through Form1's own handlers and step(), as its timer and mouse drive them.
	/// </summary>
	public class FormTests {
		private static List<RigidBody> bodiesOf( Form1 form ){
			// If the field is renamed, GetField returns null and this throws instead of failing an
			// assertion.
			return (List<RigidBody>) typeof( RigidBodies ).GetField( "bodies", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form.rigidBodies );
		}

		private static void steps( Form1 form, int n ){
			// Calls step alone, so no drawing takes place.
			for( int i = 0; i < n; i++ ) form.step();
		}

		private static MouseEventArgs mouse( MouseButtons button, float x, float y ){
			// One click and no wheel delta; coordinates are cut to whole pixels.
			return new MouseEventArgs( button, 1, (int) x, (int) y, 0 );
		}

		// The hexagon starts in mid-air, above nothing.
		private static RigidBody hexagon( Form1 form ){
			// (380,62) lies inside the hexagon centred at (380,60) only before it falls, so this
			// is called before any steps.
			return form.rigidBodies.Pick( new Dim2Vector( 380, 62 ) );
		}

		private static void assertInsideWalls( Form1 form ){
			foreach( RigidBody rb in bodiesOf( form ) ){
				// Bodies with rm 0, such as the walls whose centres lie outside these ranges, are
				// skipped; the ranges are the inner wall faces and the floor top.
				if( rb.rm == 0 ) continue;
				Assert.InRange( rb.pos.x, 20, 620 );
				Assert.InRange( rb.pos.y, 0, 400 );
			}
		}

		[Fact]
		public void SceneSettlesBoxesChainAndWheel(){
			using( Form1 form = new Form1() ){
				RigidBody wheel = form.rigidBodies.moters[0].rb1;
				steps( form, 300 );
				assertInsideWalls( form );
				// Points 6 below the bottom box centre (379) and the top box centre (256); two
				// different bodies with x within 2 of 100 mean the stack stayed upright.
				RigidBody bottom = form.rigidBodies.Pick( new Dim2Vector( 100, 385 ) );
				RigidBody top = form.rigidBodies.Pick( new Dim2Vector( 100, 262 ) );
				Assert.NotSame( bottom, top );
				foreach( RigidBody box in new RigidBody[]{ bottom, top } ){
					Assert.True( box.vel.norm() < 0.1f, "box at rest" );
					Assert.InRange( box.pos.x, 98, 102 );
				}
				Assert.True( wheel.theta > 0.5f, "wheel turned by its motor " + wheel.theta );
				Assert.Equal( 270, wheel.pos.x, 1 );
				foreach( JointData jd in form.rigidBodies.joints ){
					// The wheel's joint has the hub as rb2 and is skipped; every chain link
					// started at y 40 and must sag below it.
					if( jd.rb2 != wheel ) Assert.True( jd.rb2.pos.y > 40, "chain link hangs below its anchor" );
				}
			}
		}

		[Fact]
		public void GravityCheckBoxStopsFalling(){
			using( Form1 form = new Form1() ){
				RigidBody rb = hexagon( form );
				// Setting Checked raises CheckedChanged, the same path a user click takes.
				form.checkBoxGravity.Checked = false;
				steps( form, 20 );
				Assert.Equal( 0, rb.vel.y );
				// Exact values hold because the hexagon starts at rest and touches nothing.
				Assert.Equal( 60, rb.pos.y );
				form.checkBoxGravity.Checked = true;
				steps( form, 5 );
				Assert.True( rb.vel.y > 0, "falls again" );
			}
		}

		[Fact]
		public void EverySolverModeRuns(){
			for( int mode = 0; mode < 3; mode++ ){
				using( Form1 form = new Form1() ){
					form.comboBoxSolver.SelectedIndex = mode;
					// Each new Form1 first resets calcMode to 0, so this shows the handler ran.
					Assert.Equal( mode, Form1.calcMode );
					steps( form, 150 );
					assertInsideWalls( form );
				}
			}
		}

		[Fact]
		public void ResetRestoresStartingScene(){
			using( Form1 form = new Form1() ){
				int count = bodiesOf( form ).Count;
				steps( form, 100 );
				form.buttonReset_Click( null, EventArgs.Empty );
				Assert.Equal( count, bodiesOf( form ).Count );
				Assert.Single( form.rigidBodies.moters );
				RigidBody rb = hexagon( form );
				Assert.Equal( 0, rb.vel.norm() );
				Assert.Equal( 0, form.rigidBodies.moters[0].rb1.theta );
			}
		}

		[Fact]
		public void LeftDragMovesBodyOnlyOverMovable(){
			using( Form1 form = new Form1() ){
				steps( form, 100 );
				RigidBody floor = form.rigidBodies.Pick( new Dim2Vector( 320, 420 ) );
				form.panelView_MouseDown( null, mouse( MouseButtons.Left, 320, 420 ) );
				// The floor is fixed, so Pick returns null there and MouseDown grabs nothing.
				Assert.Null( floor );
				Assert.Null( form.picked );

				RigidBody top = form.rigidBodies.Pick( new Dim2Vector( 100, 262 ) );
				RigidBody below = form.rigidBodies.Pick( new Dim2Vector( 100, 303 ) );
				Dim2Vector belowPos = below.pos;
				form.panelView_MouseDown( null, mouse( MouseButtons.Left, 100, 262 ) );
				Assert.Same( top, form.picked );
				// The target moves 100 right and 100 up; after 40 steps the box must be within 10
				// of it while the box beneath barely moves.
				form.panelView_MouseMove( null, mouse( MouseButtons.Left, 200, 162 ) );
				steps( form, 40 );
				Assert.True( ( top.pos - new Dim2Vector( 200, 162 ) ).norm() < 10, "follows the pointer" );
				Assert.True( ( below.pos - belowPos ).norm() < 1, "the box below stays" );
				form.panelView_MouseUp( null, mouse( MouseButtons.Left, 200, 162 ) );
				Assert.Null( form.picked );
				steps( form, 20 );
				// Released near y 162, the box must have fallen past 170 within 20 steps.
				Assert.True( top.pos.y > 170, "falls when let go" );
			}
		}

		[Fact]
		public void RightClicksThenMiddleClickAddConvexBodyOnly(){
			using( Form1 form = new Form1() ){
				int count = bodiesOf( form ).Count;
				// The corner (0,-2) lies inside the top edge and makes a notch; the middle click's
				// own position is ignored.
				float[] notched = { -10, -10, 0, -2, 10, -10, 10, 10, -10, 10 };
				for( int i = 0; i < notched.Length; i += 2 ){
					form.panelView_MouseDown( null, mouse( MouseButtons.Right, 500 + notched[i], 300 + notched[i+1] ) );
				}
				form.panelView_MouseDown( null, mouse( MouseButtons.Middle, 0, 0 ) );
				Assert.Equal( count, bodiesOf( form ).Count );
				Assert.Empty( form.corners );
				Assert.Contains( "not convex", form.toolStripStatusLabelMessage.Text );

				form.panelView_MouseDown( null, mouse( MouseButtons.Right, 480, 280 ) );
				form.panelView_MouseDown( null, mouse( MouseButtons.Right, 520, 280 ) );
				form.panelView_MouseDown( null, mouse( MouseButtons.Right, 500, 320 ) );
				form.panelView_MouseDown( null, mouse( MouseButtons.Middle, 0, 0 ) );
				Assert.Equal( count + 1, bodiesOf( form ).Count );
				RigidBody added = form.rigidBodies.Pick( new Dim2Vector( 500, 293 ) );
				Assert.NotNull( added );
				Assert.Equal( 500, added.pos.x, 3 );
				// The centroid is ((480+520+500)/3, (280+280+320)/3) = (500, 293.33).
				Assert.Equal( 293.333f, added.pos.y, 2 );
			}
		}
	}
}
