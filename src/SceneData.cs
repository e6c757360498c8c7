/*
 * Plain records that pair two RigidBody objects, as a joint with two points or a motor with a
 * moment.
 */
namespace PDim2Rigid {
	public class JointData {
		public RigidBody rb1;
		public RigidBody rb2;
		public Dim2Vector r1;
		public Dim2Vector r2;
		public bool doHitTest = true;
	}

	public class MoterData {
		public RigidBody rb1;
		public RigidBody rb2;
		public float moment;
	}
}
