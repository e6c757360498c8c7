/*
 * Holds per-step contact records. A HitDataShort carries one contact's direction vectors, offsets
 * and coefficients, and reads its bodies through the linked HitDataLong. A HitData2 re-expresses
 * such a contact between two rigid groups.
 */
namespace PDim2Rigid
{
    public class HitDataShort
    {
        public int index = -1;
        public HitDataLong hdl=null;
        public RigidBody rb1 { get { return hdl.rb1; } }
        public RigidBody rb2 { get { return hdl.rb2; } }
        public float h = 0;
        public Dim2Vector n = new Dim2Vector();
        public Dim2Vector fn = new Dim2Vector();
        public Dim2Vector r1 = new Dim2Vector();
        public Dim2Vector r2 = new Dim2Vector();
        public float impulseConst = 0.4f;   // 反発率
        public float fricConst = 0.9f;      // 摩擦係数
    }

    public class HitData2
    {
        public RigidGroup rg1,rg2;
        public Dim2Vector newR1, newR2;
        public HitDataShort hds = null;
        public int newIndex = -1;
    }
}
