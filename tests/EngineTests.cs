/*
 * Tests engine parts on their own: convexity and winding, inverse inertia, grouping, and bodies
 * that leave the simulated area.
 */
using Xunit;

namespace PDim2Rigid.Tests {
	public class EngineTests {
		private static Dim2Vector[] poly( params float[] xy ){
			// Pairs consecutive values into vectors; a trailing odd value is dropped by the
			// integer division.
			Dim2Vector[] v = new Dim2Vector[xy.Length/2];
			for( int i = 0; i < v.Length; i++ ) v[i] = new Dim2Vector( xy[2*i], xy[2*i+1] );
			return v;
		}

		[Fact]
		public void IsConvexTestsTurnAtEachVertex(){
			Assert.True( Dim2Vector.isConvex( poly( 100, 100, 110, 100, 110, 110, 100, 110 ) ) );
			Assert.False( Dim2Vector.isConvex( poly( -10, -10, 0, -2, 10, -10, 10, 10, -10, 10 ) ) );
			// The same square as the first, listed in the opposite winding, is rejected.
			Assert.False( Dim2Vector.isConvex( poly( 100, 110, 110, 110, 110, 100, 100, 100 ) ) );
		}

		[Fact]
		public void InverseInertiaOfSquareAndTriangle(){
			// rI is the inverse of the area moment about the centroid: the 2 by 2 square gives
			// 16/6 = 8/3, so 0.375, and the right triangle with legs 3 gives 3·3·18/36 = 4.5.
			Assert.Equal( 0.375f, new RigidBody( poly( 0, 0, 2, 0, 2, 2, 0, 2 ), 1 ).rI, 4 );
			Assert.Equal( 1/4.5f, new RigidBody( poly( 0, 0, 3, 0, 0, 3 ), 1 ).rI, 4 );
		}

		[Fact]
		public void GroupOfOneSpinningBodySpinsWithIt(){
			RigidBodies rbs = new RigidBodies();
			RigidBody rb = new RigidBody( poly( 0, 0, 10, 0, 10, 10, 0, 10 ), 1 );
			rb.omega = 0.5f;
			rbs.Add( rb );
			rbs.devideToGroups();
			Assert.Equal( 0.5f, rbs.groups[0].omega, 4 );
		}

		[Fact]
		public void BodyLeavingAreaNoLongerPullsOrTurnsItsPartner(){
			RigidBodies rbs = new RigidBodies();
			RigidBody gone = new RigidBody( poly( 0, 0, 10, 0, 10, 10, 0, 10 ), 1 );
			RigidBody partner = new RigidBody( poly( 0, 0, 10, 0, 10, 10, 0, 10 ), 1 );
			gone.pos = new Dim2Vector( 2100, 100 );
			partner.pos = new Dim2Vector( 100, 100 );
			rbs.Add( gone );
			rbs.Add( partner );
			rbs.AddJoint( gone, partner, new Dim2Vector(), new Dim2Vector() );
			MoterData md = new MoterData();
			md.rb1 = gone;
			md.rb2 = partner;
			md.moment = 100;
			rbs.moters.Add( md );
			rbs.move1();
			rbs.move2();
			// Only x and omega are checked, so the partner falling does not matter; a joint or
			// motor still acting through the far body would move or turn it.
			Assert.Equal( 0, partner.vel.x );
			Assert.Equal( 0, partner.omega );
		}
	}
}
