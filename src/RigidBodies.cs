/*
 * Runs a 2D rigid-body simulation over a list of polygon bodies, with each step split into two
 * calls. move1 advances positions and drops bodies that leave the -1000..2000 box, along with
 * their joints and motors, then resets forces to gravity. move2 rebuilds contacts from the
 * transformed vertices and turns each joint into one more contact. It then groups bodies touching
 * at low relative speed and solves a sparse impulse system for velocities. After that it applies
 * motor moments and integrates forces, then runs a second correction solve. Each contact takes two
 * matrix rows: the even row for its normal and the odd row for its tangent.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace PDim2Rigid {
	public class RigidBodies{
		/// <summary>
		/// Accumulated milliseconds: tm1 and tm2 time the setup and solve in calcVelocities, and
		/// tm3 and tm4 time the build and solve in calcImpulses.
		/// </summary>
		public double tm1=0,tm2=0,tm3=0,tm4=0;
		
		private Random random = new Random();
		/// <summary>
		/// Default restitution and friction constants, copied into every contact that hitTest
		/// creates. dt is the Euler time step used by both move phases.
		/// </summary>
		public float ImpulseConst=0.2f;
		public float FricConst=1.0f;
		public float dt=0.2f;
		/// <summary>
		/// devidingSpeed is the isGroup limit on predicted relative speed, and maxGroupCount caps
		/// the number of bodies per group.
		/// </summary>
		public float devidingSpeed=0.2f;
		public int maxGroupCount=20;
		
		
		/// <summary>
		/// Group colours in order of group creation; the eleventh and later groups are drawn black.
		/// </summary>
		private static Color[] colorTable = new Color[]{
			Color.Lime,
			Color.Blue,
			Color.Red,
			Color.Yellow,
			Color.Green,
			Color.Cyan,
			Color.Magenta,
			Color.Brown,
			Color.Gray,
			Color.Purple
		};
		
		
		//RigidBody...剛体
		private List<RigidBody> bodies  = new List<RigidBody>();
		
		//HitDataShort...接触点
		//１点につき、どちらの剛体から見ても２点づつ存在する
		//例：剛体１と剛体２がA,B,C,Dの４点で接触しているとき
		//この接触点情報はA-1,B-1,C-1,D-1,A-2,B-2,C-2,D-2の８つを持つ
		//１点目がA-1,２点目がA-2,３点目がB-1と言うように配置される
		//結果、接触点は無条件に２で割れる数番目はRigidBody.rb1から見た接触情報
		//２で割れない数番目はRigidBody.rb2から見た接触情報となる。
		private List<HitDataShort> hits = new List<HitDataShort>();
		/// <summary>
		/// calcImpulses rebuilds this sparse system each step, and calcVelocities reuses it in the
		/// same move2, so hits must not change between the two.
		/// </summary>
		private ForceMatrix forceMat = new ForceMatrix();
		
		public List<JointData> joints = new List<JointData>();
		public List<MoterData> moters = new List<MoterData>();
		public RigidGroupList groups = new RigidGroupList();
		
		
		/// <summary>
		/// Returns the movable body with the highest index whose polygon contains point. Bodies
		/// with rm of zero are fixed and never picked; null means nothing was hit.
		/// </summary>
		public RigidBody Pick(Dim2Vector point){
			for(int i=bodies.Count-1;i>=0;i--){
				if(bodies[i].rm!=0 && bodies[i].IsInPoint(point)){
					return bodies[i];
				}
			}
			return null;
		}
		
		public void Clear(){
			joints.Clear();
			bodies.Clear();
			hits.Clear();
			forceMat.clear();
		}
		
		/// <summary>
		/// index is the body's position at insertion. owner must be set before nextVel or hitTest
		/// read dt and the contact constants.
		/// </summary>
		public void Add(RigidBody body){
			body.owner=this;
			body.index=bodies.Count;
			bodies.Add(body);
		}
		
		public void AddJoint(JointData j){
			joints.Add(j);
		}
		
		public void AddJoint(RigidBody rb1,RigidBody rb2,Dim2Vector r1,Dim2Vector r2){
			JointData jd = new JointData();
			jd.r1=r1;
			jd.r2=r2;
			jd.rb1 = rb1;
			jd.rb2 = rb2;
			joints.Add(jd);
		}
		
		/// <summary>
		/// Links the short record to its long record, then looks in rb1's list for an equal long
		/// record. If one is found, the old record is kept, so its stored vel and fric carry over
		/// as calcVelocities' starting guess. Otherwise the new long record is registered on both
		/// bodies. index is the record's slot in hits, which gives it matrix rows 2*index and
		/// 2*index+1.
		/// </summary>
		public void addHitData(HitDataShort hds){
			hds.hdl.hds=hds;
			int flg=0;
			for(int i=hds.rb1.hits.Count-1;i>=0;i--){
				if(hds.hdl.isEqual(hds.rb1.hits[i])){
					hds.hdl=hds.rb1.hits[i];
					hds.hdl.setMaxAge(hds);
					flg = 1;
					break;
				}
			}
			if(flg==0){
				hds.rb1.hits.Add(hds.hdl);
				hds.rb2.hits.Add(hds.hdl);
			}
			hds.index=hits.Count;
			hits.Add(hds);
			
		}
		
		
		//１ステップ分進めて衝突判定を行う
		public void move1(){
			//固定されていない剛体の位置を変化
			//剛体が画面外に出たら削除
			for(int i=bodies.Count-1;i>=0;i--){
				// Walking backwards keeps RemoveAt from shifting bodies not yet visited.
				// RigidBody.move1 also refreshes tverticies, which setHitData later depends on.
				bodies[i].move1();
				if( 
					bodies[i].pos.x<-1000 || bodies[i].pos.x>2000 ||
					bodies[i].pos.y<-1000 ||bodies[i].pos.y>2000
				){
					//つながっていた関節とモーターも削除
					joints.RemoveAll(jd=>jd.rb1==bodies[i] || jd.rb2==bodies[i]);
					moters.RemoveAll(md=>md.rb1==bodies[i] || md.rb2==bodies[i]);
					bodies.RemoveAt(i);
				}
			}
			
			initForces();
			
		}
		
		private bool isGroup(RigidBody rb1,RigidBody rb2){
			if(rb1.rm==0 || rb2.rm==0){
				return false;
			}
			// Both bodies must be movable, their predicted velocities must differ by less than
			// devidingSpeed, and their inverse masses must be within a factor of 4.1. For example,
			// rm values 1 and 0.25 give a ratio of 4 and pass, while 1 and 0.2 give 5 and fail.
			return (rb1.nextVel-rb2.nextVel).norm()<devidingSpeed && Math.Max(rb1.rm/rb2.rm,rb2.rm/rb1.rm)<4.1;
		}

		/// <summary>
		/// Depth-first flood fill that adds body to the newest group and removes it from ls so it
		/// is never visited twice. It then recurses into partners across contacts whose long record
		/// is at maximum age and that pass isGroup, stopping once the group holds maxGroupCount
		/// bodies.
		/// </summary>
		private void devideToGroupsNest( List<RigidBody> ls,RigidBody body ){
			body.group = groups[groups.Count-1];
			groups[groups.Count-1].bodies.Add(body);
			ls.Remove(body);
			if(groups[groups.Count-1].bodies.Count>=maxGroupCount){
				return;
			}
			HitDataLong hd;
			for(int j=body.hits.Count-1;j>=0 && groups[groups.Count-1].bodies.Count<maxGroupCount;j--){
				hd = body.hits[j];
				if(hd.isMaxAge()){
					if(isGroup(hd.rb1,hd.rb2)){
						if(hd.rb1==body){
							for(int k=ls.Count-1;k>=0;k--){
								if(hd.rb2==ls[k]){
									devideToGroupsNest(ls,ls[k]);
									break;
								}
							}
						}else{
							for(int k=ls.Count-1;k>=0;k--){
								if(hd.rb1==ls[k]){
									devideToGroupsNest(ls,ls[k]);
									break;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Every body lands in exactly one group: each body still in bodyTemp when reached seeds a
		/// new group, and the nest call pulls in its qualifying neighbours. Fixed bodies always
		/// form one-body groups, because isGroup rejects them.
		/// </summary>
		public void devideToGroups(){
			List<RigidBody> bodyTemp = new List<RigidBody>();
			RigidGroup gt;
			for(int i=bodies.Count-1;i>=0;i--){
				bodyTemp.Add(bodies[i]);
			}
			
			groups.Clear();
			for(int i=bodies.Count-1;i>=0;i--){
				gt = null;
				
				for(int j=bodyTemp.Count-1;j>=0;j--){
					if(bodies[i]==bodyTemp[j]){
						gt= new RigidGroup();
						break;
					}
				}
				if(gt!=null){
					if(groups.Count<colorTable.Length)gt.color = colorTable[groups.Count%colorTable.Length];
					else gt.color = Color.Black;
					groups.Add(gt);
					devideToGroupsNest(bodyTemp, bodies[i]);
				}
				
			}
			
			groups.calculate();
		 
		}

		/// <summary>
		/// Second solve, run after forces are integrated. It starts from the impulses stored on
		/// each long record, reuses forceMat from calcImpulses, and writes the results back so the
		/// next step starts from them.
		/// </summary>
		private void calcVelocities(){
			DateTime t0=DateTime.Now,t1;
			if(forceMat.col()==0)return;
			float[] world = new float[forceMat.col()];
			float[] velocity = new float[forceMat.col()];
			float[] jj = new float[forceMat.col()];
			HitDataShort hd;
			RigidBody rb1,rb2;
			Dim2Vector vsn;
			int r,c;
			int wlen = 2*hits.Count;
			for (r = 0; r < wlen;r++){
				hd =hits[r/2];
				rb1=hd.rb1;
				rb2=hd.rb2;
				
				if(r%2==0){
					jj[r]=hd.impulseConst;
				}else{
					jj[r]=hd.fricConst;
				}
				if(r%2==0){
					// The initial guess is the accumulated normal or friction impulse stored for
					// this contact.
					velocity[r]=hd.hdl.vel;
				}else{
					velocity[r]=hd.hdl.fric;
				}
				
				if(r%2==0){
					// Penetration beyond 1.1 lowers the normal-row target by 0.1 per unit, so h of
					// 2.1 subtracts 0.1.
					float h=Math.Max(hd.h-1.1f,0);
					world[r]=rb1.velRel(rb2,hd.r1,hd.r2)*hd.n-h*0.1f;
				}else{
					world[r]=rb1.velRel(rb2,hd.r1,hd.r2)*hd.fn;
				}
			}
			t1 = DateTime.Now;
			tm1 += t1.Subtract(t0).TotalMilliseconds;
			t0=t1;
			// Form1.calcMode 0 skips the group solvers, 1 runs solveLarge then solveSmall, and any
			// other value runs only solveSmall. solveSouhosei below runs in every mode.
			switch(Form1.calcMode){
				case 0:{
					break;
				}
				case 1:{
					groups.forceMat = forceMat;
					groups.solveLarge(hits,velocity);
					groups.solveSmall(world,velocity,jj);
					break;
				}
				default:{
					groups.forceMat = forceMat;
					groups.solveSmall(world,velocity,jj);
					break;
				}

			}
			// choice lists every contact index from 0 to n-1, where n is half the column count.
			int[] choice = new int[forceMat.col()/2];
			for (c = choice.Length-1;c>=0;c--){
				choice[c] = c;
			}
			MatrixMath.solveSouhosei(forceMat,choice,world,velocity,jj);
			t1 = DateTime.Now;
			tm2 += t1.Subtract(t0).TotalMilliseconds;
			t0=t1;
			for (r = 0; r < wlen;r++){
				hd =hits[r/2];
				if(r%2==0){
					hd.hdl.vel=velocity[r];
					vsn=hd.n;
				}else{
					hd.hdl.fric=velocity[r];
					vsn=hd.fn;
				}
				rb1=hd.rb1;
				rb2=hd.rb2;
				
				// Equal and opposite impulse: rb1 gains and rb2 loses vsn times the impulse scaled
				// by inverse mass. Each spin changes by the moment arm crossed with the direction,
				// times inverse inertia.
				rb1.vel +=vsn*(velocity[r]*rb1.rm);
				rb2.vel -=vsn*(velocity[r]*rb2.rm);
				rb1.omega +=hd.r1%vsn*velocity[r]*rb1.rI;
				rb2.omega -=hd.r2%vsn*velocity[r]*rb2.rI;
			}
			t1 = DateTime.Now;
			tm1 += t1.Subtract(t0).TotalMilliseconds;
			t0=t1;
			return;
		}
		
		/// <summary>
		/// Builds the contact matrix from the current contacts, solves for impulses starting from
		/// zero, and applies them to velocities before move2 integrates forces.
		/// </summary>
		private void calcImpulses(){
			///////////////////////////////////////////
			//行列計算処理
			DateTime ta=DateTime.Now;
			forceMat.clear();
			forceMat.setSize(2*hits.Count,0);
			{
				///速度と行要素数計算ループ///
				int r,c;//r:行を示すインデックス c:zを示す。
				int wlen = 2*hits.Count;
				for (r = 0; r < wlen;r++){
					int rlen;
					ForceMatrixItem fmi;
					HitDataLong hdl;
					HitDataShort hd = hits[r/2];
					Dim2Vector vsn;
					RigidBody rb1,rb2;
					if(r%2==0){
						vsn=hd.n;
					}else{
						vsn=hd.fn;
					}
					rb1=hd.rb1;
					rb2=hd.rb2;
					
					fmi = new ForceMatrixItem();
					fmi.r=r;
					// Diagonal entry: the change in relative velocity along vsn at this contact
					// from a unit impulse there, summed over both bodies since they receive it
					// with opposite signs.
					fmi.value=((rb1.velByImpulse(vsn,hd.r1)+rb2.velByImpulse(vsn,hd.r2))*vsn);
					// A non-positive diagonal, for example when both bodies have rm and rI of
					// zero, is reported by a message box and a console line, but the row is still
					// added.
					if(fmi.value<=0){
						MessageBox.Show("ゼロで割った");
						Console.Write("fmi.value <= 0\n");
					}
					forceMat.addRow(r,fmi);
					
					//（剛体１と剛体２の衝突点）のための処理
					rlen = 2*rb1.hits.Count;
					// Off-diagonal entries: each other contact on rb1 adds the velocity its unit
					// impulse causes at this contact's point. Records with no short record are
					// skipped, and so is this row's own entry.
					for (c = 0; c < rlen;c++){
						hdl = rb1.hits[c/2];
						if(hdl.hds==null)continue;
						fmi = new ForceMatrixItem();
						if(c%2==0){
							fmi.r=2*hdl.hds.index;
						}else{
							fmi.r=2*hdl.hds.index+1;
						}
						if(fmi.r==r)continue;
						// That contact pushes rb1 positively when rb1 is its rb1 and negatively
						// when rb1 is its rb2, hence the sign flip and the choice between its r1
						// and r2.
						if(rb1==hdl.rb1){
							if(c%2==0){
								fmi.value=rb1.velByImpulse(hdl.hds.n,hdl.hds.r1,hd.r1)*vsn;
							}else{
								fmi.value=rb1.velByImpulse(hdl.hds.fn,hdl.hds.r1,hd.r1)*vsn;
							}
						}else{
							if(c%2==0){
								fmi.value=-rb1.velByImpulse(hdl.hds.n,hdl.hds.r2,hd.r1)*vsn;
							}else{
								fmi.value=-rb1.velByImpulse(hdl.hds.fn,hdl.hds.r2,hd.r1)*vsn;
							}
						}
						forceMat.addRow(r,fmi);
					}
					//（剛体１と剛体３の衝突点）のための処理
					rlen = 2*rb2.hits.Count;
					// Mirrors the rb1 loop. A contact in which rb2 is also that contact's rb2
					// enters positive, because rb2 receives minus its impulse and is subtracted in
					// the relative velocity.
					for (c = 0; c < rlen;c++){
						hdl = rb2.hits[c/2];
						if(hdl.hds==null)continue;
						fmi = new ForceMatrixItem();
						if(c%2==0){
							fmi.r=2*hdl.hds.index;
						}else{
							fmi.r=2*hdl.hds.index+1;
						}
						if(fmi.r==r)continue;
						if(rb2==hdl.rb2){
							if(c%2==0){
								fmi.value=rb2.velByImpulse(hdl.hds.n,hdl.hds.r2,hd.r2)*vsn;
							}else{
								fmi.value=rb2.velByImpulse(hdl.hds.fn,hdl.hds.r2,hd.r2)*vsn;
							}
						}else{
							if(c%2==0){
								fmi.value=-rb2.velByImpulse(hdl.hds.n,hdl.hds.r1,hd.r2)*vsn;
							}else{
								fmi.value=-rb2.velByImpulse(hdl.hds.fn,hdl.hds.r1,hd.r2)*vsn;
							}
						}
						forceMat.addRow(r,fmi);
					}
				}
				///速度と行要素数計算ループ///
			}
			if(forceMat.col()==0){
				tm3 += DateTime.Now.Subtract(ta).TotalMilliseconds;
				return;
			}
			float[] world = new float[forceMat.col()];
			float[] velocity = new float[forceMat.col()];
			float[] jj = new float[forceMat.col()];
			
			{
				///行列変数計算ループ///
				HitDataShort hd;
				RigidBody rb1,rb2;
				Dim2Vector vsn;
				int r;
				int wlen = 2*hits.Count;
				for (r = 0; r < wlen;r++){
					hd =hits[r/2];
					if(r%2==0){
						vsn=hd.n;
						jj[r]=hd.impulseConst;
					}else{
						vsn=hd.fn;
						jj[r]=hd.fricConst;
					}
					rb1=hd.rb1;
					rb2=hd.rb2;

					velocity[r]=0;
					// The target is the current relative velocity along the row's direction, with
					// no penetration bias in this pass.
					world[r]=rb1.velRel(rb2,hd.r1,hd.r2)*vsn;
				}
				///行列変数計算ループ///
			}
			DateTime tb = DateTime.Now;
			tm3 += tb.Subtract(ta).TotalMilliseconds;ta=tb;
			MatrixMath.solveImpulse(forceMat,world,velocity,jj);
			tb = DateTime.Now;
			tm4 += tb.Subtract(ta).TotalMilliseconds;ta=tb;
			{
				int r;
				int wlen = 2*hits.Count;
				for (r = 0; r < wlen;r++){
					HitDataShort hd =hits[r/2];
					Dim2Vector vsn;
					if(r%2==0){
						vsn=hd.n;
					}else{
						vsn=hd.fn;
					}
					RigidBody rb1=hd.rb1;
					RigidBody rb2=hd.rb2;
					rb1.vel +=vsn*(velocity[r]*rb1.rm);
					rb2.vel -=vsn*(velocity[r]*rb2.rm);
					rb1.omega +=hd.r1%vsn*velocity[r]*rb1.rI;
					rb2.omega -=hd.r2%vsn*velocity[r]*rb2.rI;
				}
			}
			tb = DateTime.Now;
			tm3 += tb.Subtract(ta).TotalMilliseconds;ta=tb;
			return;
		}
		
		/// <summary>
		/// Recomputes all contacts from scratch, so it needs tverticies already matching pos and
		/// theta from move1.
		/// </summary>
		public void setHitData(){
			hits.Clear();
			
			{
				//総当たり衝突判定
				List<JointData> arlist = new List<JointData>();
				// Only joints with doHitTest false turn off collision between their two bodies.
				// Each pair is tested once, with i greater than j.
				for(int i=joints.Count-1;i>=0;i--){
					if(joints[i].doHitTest==false){
						arlist.Add(joints[i]);
					}
				}
				for(int i=bodies.Count-1;i>=0;i--){
					RigidBody rb1=bodies[i];
					for(int j=i-1;j>=0;j--){
						RigidBody rb2=bodies[j];
						for(int k=arlist.Count-1;k>=0;k--){
							JointData jd =arlist[k];
							if(
								(rb1==jd.rb1 && rb2==jd.rb2) ||
								(rb1==jd.rb2 && rb2==jd.rb1)
							){
								// Setting rb2 to null marks this pair as skipped.
								rb2=null;
								break;
							}
						}
						if (rb2!=null){
							rb1.hitTest(rb2);
						}
					}
				}
			}
			
			{
				//JointData
				for(int i=joints.Count-1;i>=0;i--){
					// Each joint becomes one contact whose normal points from rb1's world anchor
					// to rb2's, with h a tenth of the gap between them. Coincident anchors fall
					// back to normal (0,1), and edge ids 1000+i tag the joint's long record.
					HitDataShort hd = new HitDataShort();
					hd.hdl = new HitDataLong();
					hd.hdl.rb1=joints[i].rb1;
					hd.hdl.rb2=joints[i].rb2;
					hd.hdl.edge1=1000+i;
					hd.hdl.edge2=1000+i;
					hd.r1 =joints[i].rb1.rotateVec(joints[i].r1);
					hd.r2 =joints[i].rb2.rotateVec(joints[i].r2);
					// Joint contacts use a fixed impulseConst of -0.8 instead of the owner's
					// value.
					hd.impulseConst=-0.8f;
					
		
					Dim2Vector r = -1*(joints[i].rb1.transformVec(joints[i].r1)-joints[i].rb2.transformVec(joints[i].r2));
					float h = r.norm();
					if(h!=0)r=r.nmlz();
					else {
						r.x=0;
						r.y=1;
					}
					hd.n =r;
					hd.fn =r.cross();
					hd.h=h*0.1f;
					addHitData(hd);
				}
			}
			
			devideToGroups();
			
		}

		/// <summary>
		/// Second half of the step: contacts, collision impulses, motor moments, force integration,
		/// then the correction solve.
		/// </summary>
		public void move2(){
			setHitData();
			calcImpulses();

			//先に衝撃計算を終えておく
			for(int i=moters.Count-1;i>=0;i--){
				RigidBody rb1 = moters[i].rb1;
				RigidBody rb2 = moters[i].rb2;
				
				rb1.moment += moters[i].moment;
				rb2.moment -= moters[i].moment;
			}
			for(int i=bodies.Count-1;i>=0;i--){
				bodies[i].move2();
			}
			calcVelocities();
		}
		
		private void initForces(){
			for(int i=bodies.Count-1;i>=0;i--){
				RigidBody rb=bodies[i];
				if(rb.rm!=0 && Form1.GravityEnabled == true){
					// Force is 8.4/rm, so force times rm gives a +y acceleration of 8.4 for any
					// mass. For example, rm 0.5 gives a force of 16.8, and with dt 0.2 a velocity
					// gain of 1.68 per step.
					rb.force = new Dim2Vector(0,8.4f/rb.rm);
					rb.moment = 0;
				}else{
					rb.force=new Dim2Vector(0,0);
					rb.moment = 0;
				}
			}
		}
		public void drawAsGroup(int dc){groups.draw(dc);}
		public void draw(int dc){
			for(int i=bodies.Count-1;i>=0;i--)bodies[i].draw(dc);
		}
	}
}
