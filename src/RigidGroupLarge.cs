/*
 * Merges rigid bodies into groups that move as one body, then resolves contacts between groups.
 * RigidGroup.calculate sums its bodies' mass, inertia and momentum into group values and lists the
 * fresh contacts inside the group. RigidGroupList.solveLarge turns every contact between different
 * groups into a normal row and a friction row, builds a sparse response matrix, solves it with
 * MatrixMath and applies the impulses to group velocities. calculate must run before solveLarge in
 * each step, because it clears each group's hits list, which makeHitData appends to.
 */
using System;
using System.Collections.Generic;

namespace PDim2Rigid
{
    public class RigidGroup
    {
        public List<RigidBody> bodies = new List<RigidBody>();
        /// <summary>
        /// Global contact indices (HitDataShort.index) of the contacts inside this group;
        /// solveSmall hands them to the solver.
        /// </summary>
        public List<int> forceMatIndicies = new List<int>();
        /// <summary>
        /// Contacts between this group and other groups, filled by RigidGroupList.makeHitData; one
        /// such contact is added to both groups' lists.
        /// </summary>
        public List<HitData2> hits = new List<HitData2>();

        public System.Drawing.Color color = System.Drawing.Color.Black;

        public float rm = 0;                  //重力のない方向, 質量の逆数
        public float rI = 0;                  //慣性モーメントの逆数

        public Dim2Vector center = new Dim2Vector();        //質量中心点, 絶対座標系
        public Dim2Vector vel = new Dim2Vector();                  //慣性の法則に基づく, 並進速度

        public float omega;                  //角速度

        /// <summary>
        /// Derives group mass, centre, velocity, inertia and angular velocity from the bodies. A
        /// single body with rm 0 (infinite mass) makes the whole group immovable: every group value
        /// becomes 0, so velByImpulse returns zero and impulses leave the group unmoved. Example:
        /// two bodies of mass 1 at (0,0) and (2,0) give rmSum 2, rm 0.5 and centre (1,0).
        /// </summary>
        public void calculate()
        {
            float tmp_rm = 0;
            float rmSum = 0;
            float rISum = 0;

            center = new Dim2Vector(0, 0);
            vel = new Dim2Vector(0, 0);

            omega = 0;

            for (int i=bodies.Count-1;i>=0;i--)
            {
                if (bodies[i].rm == 0)
                {
                    rm = 0;
                    center = new Dim2Vector(0, 0);
                    vel = new Dim2Vector(0, 0);
                    rI = 0;
                    omega = 0;
                    makeIndicies();
                    return;
                }
                tmp_rm = 1 / bodies[i].rm;
                rmSum += tmp_rm;

                //座標
                center += bodies[i].pos * tmp_rm;

                //速度
                vel += bodies[i].vel * tmp_rm;

            }

            rm = 1 / rmSum;
            center *= rm;
            vel *= rm;
            
            //角速度
            for (int i=bodies.Count-1;i>=0;i--)
            {
                tmp_rm = 1 / bodies[i].rm;
                // Inertia about the group centre: each body's own inertia 1/rI plus a
                // mass-weighted term from its offset to the centre.
                rISum += 1 / bodies[i].rI + tmp_rm * (bodies[i].pos - center).sqr();
                // Angular momentum about the centre from each body's own spin and its relative
                // velocity; multiplied by rI below to give omega.
                omega += bodies[i].omega / bodies[i].rI + tmp_rm * (bodies[i].pos - center) % (bodies[i].vel - vel);
            }

            rI = 1 / rISum;
            omega *= rI;

            // The immovable branch also calls this before returning, so both paths refresh the
            // contact lists.
            makeIndicies();
        }

        /// <summary>
        /// Clears the inter-group hits list and collects the indices of contacts whose two bodies
        /// both belong to this group. A record counts only while isMaxAge holds, which is from
        /// creation or setMaxAge until the next decAge. Requiring rb1 to be the scanned body means
        /// a record reached through both of its bodies is added only once.
        /// </summary>
        public void makeIndicies()
        {
            int i, j;

            //内部の衝突は無視する
            forceMatIndicies.Clear();
            hits.Clear();
            for (i = bodies.Count-1;i >=0; i--)
            {
                for (j = bodies[i].hits.Count-1; j>=0; j--)
                {
                    HitDataLong hdl = bodies[i].hits[j];
                    if( hdl.isMaxAge() && hdl.rb1 == bodies[i]){
                        for( int k = bodies.Count-1; k >=0; k--)
                        {
                            if (hdl.rb2 == bodies[k])
                            {
                                forceMatIndicies.Add(hdl.hds.index);

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws each body in the group colour, then restores the body's own colour, so the
        /// override lasts only for this call.
        /// </summary>
        public void draw(int dc)
        {
            System.Drawing.Color tmpColor;
            for (int i = bodies.Count - 1; i >= 0; i--)
            {
                tmpColor = bodies[i].color;
                bodies[i].color = color;
                bodies[i].draw(dc);
                bodies[i].color = tmpColor;
            }
        }

        /// <summary>
        /// Velocity of the point at offset point from the group centre: the translation plus the
        /// rotational part omega % point.
        /// </summary>
        public Dim2Vector velR(Dim2Vector point)
        {
            return vel + omega % point;
        }

        /// <summary>
        /// Velocity of this group's point r1 relative to rb's point r2. The solver treats a
        /// negative component along the contact normal as closing, because a positive impulse
        /// pushes rg1 along n.
        /// </summary>
        public Dim2Vector velRel(RigidGroup rb, Dim2Vector r1, Dim2Vector r2)
        {
            return velR(r1) - rb.velR(r2);
        }

        /// <summary>
        /// Velocity change at offset argR when argImpulse acts at argR. The linear part is
        /// impulse·rm, and the angular change is rI·(argR × argImpulse), which adds (-argR.y,
        /// argR.x) times that change. Example: rm 1, rI 1 and impulse (0,1) at (1,0) give tmp_f 1
        /// and a result of (0,2). Immovable groups (rm = rI = 0) return (0,0).
        /// </summary>
        public Dim2Vector velByImpulse(Dim2Vector argImpulse, Dim2Vector argR)
        {
            float tmp_f;
            Dim2Vector vec;
            tmp_f = rI * (argR.x* argImpulse.y - argR.y*argImpulse.x );

            vec = new Dim2Vector(
             argImpulse.x * rm - argR.y * tmp_f ,
             argImpulse.y * rm + argR.x * tmp_f
             );
            return vec;
        }

        /// <summary>
        /// Same response, but the impulse acts at argImpulsePoint while the change is read at argR,
        /// which couples one contact's impulse into another contact's point on the same group.
        /// </summary>
        public Dim2Vector velByImpulse(Dim2Vector argImpulse, Dim2Vector argImpulsePoint, Dim2Vector argR)
        {
            float tmp_f;
            Dim2Vector vec;
            tmp_f = rI * (argImpulsePoint.x * argImpulse.y - argImpulsePoint.y * argImpulse.x);

            vec = new Dim2Vector(
             argImpulse.x * rm - argR.y * tmp_f,
             argImpulse.y * rm + argR.x * tmp_f
             );
            return vec;
        }
    }


    public class RigidGroupList: List<RigidGroup>
    {
        public void draw(int hdc)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                this[i].draw(hdc);
            }
        }

        public void calculate()
        {
            for (int i= Count - 1; i >= 0; i--)
            {
                this[i].calculate();
            }
        }

        /// <summary>
        /// Solves each group's internal contacts on the shared forceMat, which must be assigned
        /// before the call. a, x and c use two entries per global contact index. Groups with no
        /// internal contact are skipped.
        /// </summary>
        public void solveSmall(float[] a, float[] x, float[] c)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].forceMatIndicies.Count > 0)
                {
                    MatrixMath.solveSouhosei(forceMat, this[i].forceMatIndicies.ToArray(), a, x, c);
                }
            }
        }

        //---------------------------------------------------------------------
        public ForceMatrix forceMat = null;

        //==============================
        //以下衝突処理テスト用
        private ForceMatrix forceMatLarge = new ForceMatrix();
        /// <summary>
        /// Inter-group contacts of the current solve; each entry's newIndex is its position here,
        /// and its forceMatLarge rows are 2·newIndex (normal) and 2·newIndex+1 (friction).
        /// </summary>
        private List<HitData2> hits = new List<HitData2>();

        /// <summary>
        /// Rebuilds the inter-group contact list, dropping contacts whose bodies share a group,
        /// which solveSmall handles. r1 and r2 are relative to each body's pos, so adding pos and
        /// subtracting the group centre re-bases them on the centre, as velR and velByImpulse
        /// expect. Example: r1 (0,1), body at (2,0) and centre (1,0) give newR1 (1,1).
        /// </summary>
        public void makeHitData(List<HitDataShort> srcHits)
        {
            int i;
            hits.Clear();

            for (i = srcHits.Count - 1; i >= 0; i--)
            {
                if (srcHits[i].rb1.group == srcHits[i].rb2.group)
                {
                    continue;
                }
                HitData2 tmpHd;
                tmpHd = new HitData2();
                tmpHd.rg1 = srcHits[i].rb1.group;
                tmpHd.rg2 = srcHits[i].rb2.group;
                tmpHd.hds = srcHits[i];
                tmpHd.newR1 = srcHits[i].r1 + srcHits[i].rb1.pos - tmpHd.rg1.center;
                tmpHd.newR2 = srcHits[i].r2 + srcHits[i].rb2.pos - tmpHd.rg2.center;

                tmpHd.rg1.hits.Add(tmpHd);
                tmpHd.rg2.hits.Add(tmpHd);

                // srcHits is walked from the end, so newIndex 0 is the last source contact.
                tmpHd.newIndex = hits.Count;
                hits.Add(tmpHd);
            }
        }

        /// <summary>
        /// Row i holds the change in contact i/2's relative velocity along n (even i) or fn (odd i)
        /// per unit impulse in each direction of each contact that shares a group with it. Each
        /// row's diagonal item is added first, because the solver reads it as fmiCol[0].
        /// </summary>
        public void makeForceMatLarge()
        {
            int i, j,k, maxJ;
            ForceMatrixItem fmi;
            HitData2 hd2, hd2_2;
            Dim2Vector norm;
            RigidGroup rg1;
            RigidGroup rg2;

            forceMatLarge.clear();

            if (hits.Count == 0)
            {
                return;
            }

            forceMatLarge.clear();
            
            // setSize with 0 items empties every reused row, so the diagonal added below is item
            // 0.
            k = 2 * hits.Count;
            forceMatLarge.setSize(k, 0);

            for (i = 0; i < k; i++)
            {
                hd2 = hits[i / 2];
                if (i % 2 == 0)
                {
                    norm = hd2.hds.n;
                }
                else
                {
                    norm = hd2.hds.fn;
                }

                rg1 = hd2.rg1; rg2 = hd2.rg2;


                fmi = new ForceMatrixItem();
                fmi.r = i;
                // Diagonal: rg1 gets +norm at newR1 and rg2 gets -norm at newR2. Relative velocity
                // subtracts rg2's change, so the two responses add. Between two immovable groups
                // this is 0.
                fmi.value =
                    (rg1.velByImpulse(norm, hd2.newR1) +

                    rg2.velByImpulse(norm, hd2.newR2)) * norm;

                // The solver divides by this value, so a non-positive diagonal is reported on
                // screen and on the console; the row is still added.
                if (fmi.value <= 0)
                {

                    System.Windows.Forms.MessageBox.Show("ゼロで割った");
                    System.Console.Write("fmi.value <= 0\n");
                }
                forceMatLarge.addRow(i, fmi);

                // Every contact touching rg1, this one included, adds two entries. Only the entry
                // equal to i is skipped, so this contact's other direction is coupled here.
                maxJ = 2 * rg1.hits.Count;
                for (j = 0; j < maxJ; j++)
                {
                    hd2_2 = rg1.hits[j / 2];
                    if (hd2_2.hds == null)
                        continue;
                    fmi = new ForceMatrixItem();
                    if (j % 2 == 0)
                    {
                        fmi.r = 2 * hd2_2.newIndex;
                    }
                    else
                    {
                        fmi.r = 2 * hd2_2.newIndex + 1;
                    }

                    if (fmi.r == i)
                        continue;
                    // If rg1 is that contact's first group, it receives +direction at newR1;
                    // otherwise it is the second group and receives -direction at newR2, hence the
                    // negation.
                    if (rg1 == hd2_2.rg1)
                    {
                        if (j % 2 == 0)
                        {
                            fmi.value = rg1.velByImpulse(hd2_2.hds.n, hd2_2.newR1, hd2.newR1) * norm;
                        }
                        else
                        {
                            fmi.value = rg1.velByImpulse(hd2_2.hds.fn, hd2_2.newR1, hd2.newR1) * norm;
                        }
                    }
                    else
                    {
                        if (j % 2 == 0)
                        {
                            fmi.value = -rg1.velByImpulse(hd2_2.hds.n, hd2_2.newR2, hd2.newR1) * norm;
                        }
                        else
                        {
                            fmi.value = -rg1.velByImpulse(hd2_2.hds.fn, hd2_2.newR2, hd2.newR1) * norm;
                        }
                    }
                    forceMatLarge.addRow(i, fmi);
                }

                // rg2's changes enter the relative velocity with a minus sign. A contact where rg2
                // is also second pushes it with -direction, giving a plus; one where rg2 is first
                // gives a minus.
                maxJ = 2 * rg2.hits.Count;
                for (j = 0; j < maxJ; j++)
                {
                    hd2_2 = rg2.hits[j / 2];
                    if (hd2_2.hds == null)
                        continue;
                    fmi = new ForceMatrixItem();
                    if (j % 2 == 0)
                    {
                        fmi.r = 2 * hd2_2.newIndex;
                    }
                    else
                    {
                        fmi.r = 2 * hd2_2.newIndex + 1;
                    }

                    if (fmi.r == i)
                        continue;
                    if (rg2 == hd2_2.rg2)
                    {
                        if (j % 2 == 0)
                        {
                            fmi.value = rg2.velByImpulse(hd2_2.hds.n, hd2_2.newR2, hd2.newR2) * norm;
                        }
                        else
                        {
                            fmi.value = rg2.velByImpulse(hd2_2.hds.fn, hd2_2.newR2, hd2.newR2) * norm;
                        }
                    }
                    else
                    {
                        if (j % 2 == 0)
                        {
                            fmi.value = -rg2.velByImpulse(hd2_2.hds.n, hd2_2.newR1, hd2.newR2) * norm;
                        }
                        else
                        {
                            fmi.value = -rg2.velByImpulse(hd2_2.hds.fn, hd2_2.newR1, hd2.newR2) * norm;
                        }
                    }

                    forceMatLarge.addRow(i, fmi);
                }

            }
        }

        /// <summary>
        /// Resolves all inter-group contacts in one solve. Entries 2k and 2k+1 of the local arrays
        /// belong to hits[k]. c holds the restitution or friction coefficient, x starts from the
        /// impulses stored in the HitDataLong by the previous solve, and aa is the current relative
        /// velocity along the row's direction. With no inter-group contact it returns before
        /// touching destX.
        /// </summary>
        public void solveLarge(List<HitDataShort> srcHits, float[] destX)
        {
            makeHitData(srcHits);
            makeForceMatLarge();

            if (forceMatLarge.col() == 0)
            {
                return;
            }
            float[] aa = new float[forceMatLarge.col()];
            float[] x = new float[forceMatLarge.col()];
            float[] c = new float[forceMatLarge.col()];

            float tmp_f;
            HitData2 hd;
            Dim2Vector norm;

            int max_i = 2 * hits.Count;
            for (int i = 0; i < max_i; i++)
            {
                hd = hits[i / 2];
                RigidGroup rg1 = hd.rg1, rg2 = hd.rg2;
                if (i % 2 == 0)
                {
                    c[i] = hd.hds.impulseConst;
                }
                else
                {
                    c[i] = hd.hds.fricConst;
                }

                if (i % 2 == 0)
                {
                    x[i] = hd.hds.hdl.vel;
                }
                else
                {
                    x[i] = hd.hds.hdl.fric;
                }

                if (i % 2 == 0)
                {
                    // Bias: 2.1·|h| is subtracted from the normal velocity, so the solver still
                    // pushes when the points separate more slowly than that. Example: normal
                    // velocity 0 and h 0.1 give aa -0.21.
                    tmp_f = System.Math.Abs(hd.hds.h);
                    aa[i] = rg1.velRel(rg2, hd.newR1, hd.newR2) * hd.hds.n
                        - tmp_f * 2.1f;
                }
                else
                {
                    aa[i] = rg1.velRel(rg2, hd.newR1, hd.newR2) * hd.hds.fn;
                }
            }



            // The solver's indices name contacts, not rows: contact k covers rows 2k and 2k+1, so
            // they run from 0 to hits.Count-1.
            int [] intArray = new int[hits.Count];
            for (int i=intArray.Length-1; i>=0; i--)
            {
                intArray[i] = i;
            }
            MatrixMath.solveSouhosei(forceMatLarge, intArray, aa, x, c);

            // destX is laid out by global contact index with two entries per contact, so it must
            // hold 2·(largest index + 1) items.
            for (int i = hits.Count-1; i >=0; i--)
            {
                destX[2 * hits[i].hds.index] = x[2 * i];
                destX[2 * hits[i].hds.index + 1] = x[2 * i + 1];

            }

            // Stores each impulse as the next solve's starting value, then applies it: rg1 takes
            // +x along the direction at newR1 and rg2 the opposite, matching the signs used to
            // build the matrix. Immovable groups, with rm and rI at 0, stay unchanged.
            for (int i = 0; i < max_i; i++)
            {
                hd = hits[i / 2];
                if (i % 2 == 0)
                {
                    hd.hds.hdl.vel = x[i];
                    norm = hd.hds.n;
                }
                else
                {
                    hd.hds.hdl.fric = x[i];
                    norm = hd.hds.fn;
                }


                RigidGroup rg1 = hd.rg1, rg2 = hd.rg2;
                rg1.vel += norm * (x[i] * rg1.rm );
                rg2.vel -= norm * (x[i] * rg2.rm );

                rg1.omega += hd.newR1 % norm * x[i] * rg1.rI;
                rg2.omega -= hd.newR2 % norm * x[i] * rg2.rI;
            }

        }
    }
}
