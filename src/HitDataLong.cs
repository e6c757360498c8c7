/*
 * Keeps a contact between two bodies across steps: setMaxAge resets its age to 256 and attaches
 * the current short record, each decAge lowers the age by one and detaches it, and vel and fric
 * seed the next solve.
 */
namespace PDim2Rigid
{
    public class HitDataLong
    {
        public RigidBody rb1;
        public RigidBody rb2;
        public int edge1;
        public int edge2;
        private int Fage = maxAge;
        private static int maxAge = 256;
        public int age { get { return Fage; } }

        public HitDataShort hds = null;

        public float force = 0;
        public float vel = 0;
        public float fric = 0;

        public bool isEqual(HitDataLong hdl)
        {
            // Matches the same bodies and edges in either order, so a contact reported with its
            // bodies swapped counts as one record.
            if ((rb1 == hdl.rb1) && (rb2 == hdl.rb2) && (edge1 == hdl.edge1) && (edge2 == hdl.edge2) || (rb1==hdl.rb2) && (rb2==hdl.rb1) && (edge1==hdl.edge2) && (edge2==hdl.edge1) )
            {
                return true;
            }

            return false;
        }

        public void setMaxAge(HitDataShort ahds)
        {
            Fage = maxAge;
            hds = ahds;
        }
        public bool decAge()
        {
            Fage--;
            hds = null;
            return Fage <= 0;
        }
        public bool isMaxAge()
        {
            return Fage == maxAge;
        }
    }
}
