/*
 * Holds one polygon body: its local vertices, their world-space copy, position, angle, velocities,
 * and the inverse mass rm and inverse inertia rI derived from its area. The owner calls move1 to
 * age contacts and advance position and angle, uses hitTest to create contacts from edge
 * crossings, and calls move2 to integrate force and moment into velocity. velR, velRel and
 * velByImpulse supply the point velocities and unit-impulse responses that the solver's matrix is
 * built from. A body whose area or inertia sum is zero gets rm and rI of zero and stays fixed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace PDim2Rigid {
	public class RigidBody{
		public RigidBodies owner;
		/// <summary>
		/// 剛体の始点を中心に、剛体の形状を配置した一区画を指す
		/// </summary>
		public Dim2Vector[] verticies;
		
		/// <summary>
		/// 位置姿勢の変化を反映した始点の配列
		/// </summary>
		public Dim2Vector[] tverticies;
		
		/// <summary>
		/// verticies.Length を参照するのはかったるいので
		/// numVerticiesにコピーしてある
		/// </summary>
		public int numVerticies;
		
		public Dim2Vector pos = new Dim2Vector();
		/// <summary>
		/// The velocity move2 would produce from the current force; isGroup compares these between
		/// bodies.
		/// </summary>
		public Dim2Vector nextVel{
			get{return vel +force*(owner.dt*rm);}
		}
		public Dim2Vector vel = new Dim2Vector();
		public Dim2Vector force = new Dim2Vector();
		public float theta=0;
		public float omega=0;
		public float moment=0;
		
		/// <summary>
		/// rm and rI are inverse mass and inverse moment of inertia, and zero makes the body
		/// immovable. maxR is the radius of the bounding circle about the centroid.
		/// </summary>
		public float rm=0;
		public float rI=0;
		public float maxR=0;
		
		public int index=-1;
		public Color color=Color.Blue;
		public RigidGroup group;

		
		/// <summary>
		/// Long contact records, each shared with the other body in that contact and aged in move1.
		/// </summary>
		public List<HitDataLong> hits = new List<HitDataLong>();
		
		/// <summary>
		/// The vertex array is stored by reference, and calcData shifts it in place so the centroid
		/// sits at the origin.
		/// </summary>
		public RigidBody(Dim2Vector[] verticies,float idense){
			this.verticies = verticies;
			//配列のLengthかったるいので
			//配列長保持
			numVerticies = verticies.Length;
			tverticies = new Dim2Vector[numVerticies];
			for(int i=numVerticies-1;i>=0;i--){
				tverticies[i]=new Dim2Vector();
			}
			
			calcData(idense);
		}
		
		//剛体データの計算
		private void calcData(float idense){
			//面積
			float s = 0;
			//剛体の実際の重心。
			//verticies は剛体の始点を中心として考えているので、
			//そのままでは剛体が回転したとき、ずれが発生する
			//このずれを解消するために、verticiesの始点を
			//剛体の始点を重心に設定するように変更し、
			//剛体の始点と重心のずれをcenterに保存する。
			//そうする事で物理計算の結果の始点を重心に変換することができる
			Dim2Vector center = new Dim2Vector();
			//三角形領域の面積
			float st;
			Dim2Vector a,b;
			
			//多角形を三角形に分解して線積分
			for(int i=numVerticies-1;i>=0;i--){
				int prev;
				if(i==0)prev=numVerticies-1;
				else prev = i-1;
				a =verticies[ prev ];
				b=verticies[ i ];
				// Each edge (a,b) forms a triangle with the origin, where a%d/2 is its signed area
				// and (a+b)/3 its centroid. So s sums to the polygon's area and center to area
				// times centroid.
				Dim2Vector c = (a+b)*(1/3f);
				Dim2Vector d = b-a;
				st=(a%d)/2;
				s+=st;
				center += c*st;
			}
			//質量計算
			if(s==0){
				//面積0の時param==0
				rm=0;
				rI=0;
			}else{
				//重心計算
				rm=1/s;
				// This makes center the area-weighted centroid, since rm is still 1/area at this
				// point.
				center *= rm;
				
				for(int i=numVerticies-1;i>=0;i--){
					// Moving the vertices to centroid coordinates makes pos the centre of mass
					// that theta rotates about.
					verticies[i] -=center;
				}
				
				//テンソル(慣性モーメントに相当)計算
				float sI = 0;
				float rr;
				for(int i=numVerticies-1;i>=0;i--){
					rr = verticies[i].norm();
					maxR = Math.Max(maxR,rr);
					
					int prev;
					if(i==0)prev=numVerticies-1;
					else prev = i-1;
					a =verticies[ prev ];
					b=verticies[ i ]-a;
					
					// Second moment about the origin of the triangle (origin, a, a+b): its area
					// times (|a|²/2 + a·b/2 + |b|²/6).
					st=(a%b)/2*(a.sqr()/2+a*b/2+b.sqr()/6);
					sI+=st;
				}
				if(sI==0){
					rm=0;
					rI=0;
				}else{
					rI = 1/sI;
					// idense multiplies both inverse values, so the mass is area divided by
					// idense.
					rm *= idense;
					rI *= idense;
				}
			}
		}
		
		public Dim2Vector rotateVec(Dim2Vector r1){
			float cos = (float)Math.Cos(theta);
			float sin = (float)Math.Sin(theta);
			Dim2Vector ret;
			ret.x=r1.x*cos-r1.y*sin;
			ret.y=r1.x*sin+r1.y*cos;
			return ret;
		}
		
		/// <summary>
		/// Maps a local point to world space by rotating by theta, then translating by pos;
		/// deTransformVec undoes this.
		/// </summary>
		public Dim2Vector transformVec(Dim2Vector r1){
			float cos = (float)Math.Cos(theta);
			float sin = (float)Math.Sin(theta);
			float tx=pos.x;
			float ty=pos.y;
			Dim2Vector ret;
			ret.x=r1.x*cos-r1.y*sin+tx;
			ret.y=r1.x*sin+r1.y*cos+ty;
			return ret;
		}
		
		public Dim2Vector deTransformVec(Dim2Vector r1){
			float cos = (float)Math.Cos(-theta);
			float sin = (float)Math.Sin(-theta);
			Dim2Vector retr = r1 - pos;
			Dim2Vector ret;
			ret.x=retr.x*cos-retr.y*sin;
			ret.y=retr.x*sin+retr.y*cos;
			return ret;
		}
		
		/// <summary>
		/// Rejects points beyond maxR, then casts a ray 5000 units toward +x and counts crossings
		/// with the world edges; an odd count means inside. Dim2Vector is a struct, so p2 is an
		/// independent copy of point.
		/// </summary>
		public bool IsInPoint(Dim2Vector point){
			Dim2Vector temp = pos - point;
			if(temp.sqr()>maxR*maxR)return false;
			Dim2Vector p1 = point;
			Dim2Vector p2 = point;
			
			p2.x=p2.x+5000f;
			int hit=0;
			Dim2Vector crpoint;
			int c;
			for(int i=0;i<tverticies.Length;i++){
				c=i+1;
				if(c==tverticies.Length)c=0;
				if(
					Dim2Vector.lineHitTest(
					tverticies[i],
					tverticies[c],
					p1,p2,
					out crpoint
				)){
					hit++;
				}
			}
			if(hit % 2 ==0){
				return false;
			}else{
				return true;
			}
		}
		
		public Dim2Vector velR(Dim2Vector point){
			return vel + omega%point;
		}
		/// <summary>
		/// Velocity of this body's point r1 minus rb's point r2, each an offset from its own
		/// centroid in world orientation.
		/// </summary>
		public Dim2Vector velRel(RigidBody rb,Dim2Vector r1,Dim2Vector r2){
			return velR(r1)-rb.velR(r2);
		}
		
		/// <summary>
		/// Velocity change at offset argR from a unit impulse applied at argR. It is the linear
		/// part impulse*rm plus the angular part rI*(r cross impulse), turned into tangential
		/// velocity at r.
		/// </summary>
		public Dim2Vector velByImpulse(Dim2Vector  argImpulse,Dim2Vector argR){
			float iyz = rI*(argR.x*argImpulse.y-argR.y*argImpulse.x);
			Dim2Vector v = new Dim2Vector(argImpulse.x*rm-argR.y*iyz,argImpulse.y*rm+argR.x*iyz);
			return v;
		}
		/// <summary>
		/// The impulse acts at argImpulsePoint but the velocity is read at argR, which gives the
		/// cross terms between two contacts on the same body.
		/// </summary>
		public Dim2Vector velByImpulse(Dim2Vector  argImpulse,Dim2Vector argImpulsePoint,Dim2Vector argR){
			float iyz = rI*(argImpulsePoint.x*argImpulse.y-argImpulsePoint.y*argImpulse.x);
			Dim2Vector v = new Dim2Vector(argImpulse.x*rm-argR.y*iyz,argImpulse.y*rm+argR.x*iyz);
			return v;
		}

		//verticies配列を、位置姿勢に合わせて変換し、
		//tverticies配列へ挿入
		public void transForm(){
			float cos = (float)Math.Cos(theta);
			float sin = (float)Math.Sin(theta);
			float tx=pos.x;
			float ty=pos.y;
			for(int i=numVerticies-1;i>=0;i--){
				tverticies[i].x=verticies[i].x*cos-verticies[i].y*sin+tx;
				tverticies[i].y=verticies[i].x*sin+verticies[i].y*cos+ty;
			}
		}
		
		//rb2が接触するとき、rb1へHitDataを登録し、rb2は突き抜けた位置へ変更。
		//突き抜けた位置で後続のrb3と衝突判定を行い、接触するならHitDataを登録
		//接触しないならループを抜け、rb3は突き抜けた位置に変更
		//すべての剛体が最後の剛体へ接触判定を終えた時点でループを抜け、終了
		public bool hitTest(RigidBody rb){
			//衝突時rb1.tverticiesのインデックスとrb2.tverticiesのインデックスを格納する。
			//２で割れる値の場合rb1.tverticies、割れない場合はrb2.tverticiesのインデックスとなる
			
			//剛体同士の距離をチェック
			Dim2Vector temp = pos - rb.pos;
			// Bodies whose bounding circles don't overlap cannot touch.
			if(temp.norm()>maxR+rb.maxR)return false;
			
			
			//どっちも動かないオブジェクトフラグ
			if(rm==0 &&rb.rm==0){
				return false;
			}
			int hitcnt=0;
			// crpoint holds up to 60 crossing points. edges stores, for each one, the start-vertex
			// index of the crossing edge on this body, then on rb.
			Dim2Vector[] crpoint = new Dim2Vector[60];
			int[] edges = new int[120];
			int prev1,prev2;
			Dim2Vector pstart,pend;
			for(int j=numVerticies-1;j>=0;j--){
				prev1 = (j==0? numVerticies-1: j-1);
				pstart = tverticies[prev1];
				pend = tverticies[j];
				
				for(int k=rb.numVerticies-1;k>=0;k--){
					
					prev2 = (k==0?  rb.numVerticies-1 :k-1);
					Dim2Vector qstart = rb.tverticies[prev2];
					Dim2Vector qend = rb.tverticies[k];
					
					if( 
						Dim2Vector.lineHitTest(
							pstart,pend,
							qstart,qend,
							out temp
						)
					){
						crpoint[hitcnt]=temp;
						edges[2*hitcnt]=(j==0? numVerticies-1: j-1);
						edges[2*hitcnt+1]=(k==0?  rb.numVerticies-1 :k-1);
						hitcnt++;
					}
				}
			}
			
			if(hitcnt<=1)return false;//接点が1以下はスルー
			
			float max=-1000000000;
			int maxIndex1=0,maxIndex2=0;
			// Over all ordered pairs of crossings, picks the pair whose chord perpendicular points
			// most along the centroid offset from rb to this body. That perpendicular becomes the
			// normal tn.
			pstart = pos-rb.pos;//重心間ベクトル
			
			//接点のうち２点を接線の直線とし、
			//残りの接点と接線の直線までの距離により接点選出
			for(int j=hitcnt-1;j>=0;j--){
				for(int k=hitcnt-1;k>=0;k--){
					if(j==k)continue;
					pend = crpoint[j]-crpoint[k];
					//直線の法線
					float s = pstart*pend.cross();
					if( max <= s){
						max =s;
						maxIndex1=j;
						maxIndex2=k;
					}
				}
			}
			if( max == -1000000000)return false;
			
			//衝突時の接線の法線ベクトルとめり込み距離の選定
			pend = crpoint[maxIndex1]-crpoint[maxIndex2];
			pend =pend.cross();
			Dim2Vector tn = pend.nmlz();
			
			
			max =0;
			float min = 0;
			
			//衝突時の接線の法線に対して一番近い点の探索（自分）
			max = tverticies[numVerticies-1]*tn;
			// max ends as this body's lowest projection onto tn and min as rb's highest, so min -
			// max is their overlap along tn.
			for(int j=numVerticies-2;j>=0;j--){
				float s = tverticies[j]*tn;
				if( max >s){
					max =s;
				}
			}
			//衝突時の接線の法線に対して一番近い点の探索（相手）
			min = rb.tverticies[rb.numVerticies-1]*tn;
			for(int j=rb.numVerticies-2;j>=0;j--){
				float s = rb.tverticies[j]*tn;
				if( min <s){
					min =s;
				}
			}
			//めり込み計算
			if(min-max<0){
				Console.Write("aaaaaaaaaaaa");
			}
			// Depth keeps 0.3 of slack and never goes negative; for example, projections 10 and
			// 12.5 give h of 2.2.
			max = Math.Max(min-max-0.3f,0);
			
			//衝突方向ベクトルの補正値。法線が0でも物理衝突計算に支障をきたさないようにするため
			if(tn.norm()==0){
				pstart = pos-rb.pos;
				tn =pstart.nmlz();
				if(tn.norm()==0){
					tn.x=1;
					tn.y=0;
				}
			}
			
			//衝突情報保存
			HitDataShort hd1,hd2;
			// Stores two contacts, one per chosen crossing point, sharing the same normal and
			// depth; r1 and r2 are offsets from each centroid.
			hd1 = new HitDataShort();
			hd1.n=tn;
			hd1.fn=tn.cross();
			hd1.h=max;
			hd1.impulseConst=owner.ImpulseConst;
			hd1.fricConst=owner.FricConst;
			hd1.hdl=new HitDataLong();
			hd1.hdl.rb1=this;
			hd1.hdl.rb2=rb;
			hd1.hdl.edge1=edges[2*maxIndex1];
			hd1.hdl.edge2=edges[2*maxIndex1+1];
			hd1.r1=crpoint[maxIndex1]-pos;
			hd1.r2=crpoint[maxIndex1]-rb.pos;
			
			owner.addHitData(hd1);
			
			hd2 = new HitDataShort();
			hd2.n=tn;
			hd2.fn=tn.cross();
			hd2.h=max;
			hd2.impulseConst=owner.ImpulseConst;
			hd2.fricConst=owner.FricConst;
			hd2.hdl=new HitDataLong();
			hd2.hdl.rb1=this;
			hd2.hdl.rb2=rb;
			hd2.hdl.edge1=edges[2*maxIndex2];
			hd2.hdl.edge2=edges[2*maxIndex2+1];
			hd2.r1=crpoint[maxIndex2]-pos;
			hd2.r2=crpoint[maxIndex2]-rb.pos;
			
			owner.addHitData(hd2);
			
			return true ;
		}


		//剛体の位置・姿勢を１ステップ分変更
		public void move1(){
			//計算の高速化のために接触データの最大寿命を
			//更新し、寿命を減算→０なら削除
			for(int i=hits.Count-1;i>=0;i--){
				// A true result from decAge drops the record, and iterating backwards keeps
				// RemoveAt from skipping entries.
				if(hits[i].decAge()){
					hits.RemoveAt(i);
				}
			}
			//位置姿勢更新
			pos += vel*owner.dt;
			// Explicit Euler step using the current velocities; transForm then refreshes
			// tverticies for hit tests and drawing.
			theta += omega*owner.dt;
			transForm();
		}
		//剛体の速度と各速度を１ステップ分更新
		public void move2(){
			// Force and moment are scaled by inverse mass and inertia, so fixed bodies with rm and
			// rI of zero never change velocity.
			vel += force*(owner.dt*rm);
			omega += moment*owner.dt*rI;
		}
		
		//剛体の描画
		public void draw(int dc){
			// Vertices are truncated to whole pixels. The outline uses the DC pen in black, and
			// the fill uses the DC brush in color.
			Point[] points = new Point[numVerticies];
			for(int i=numVerticies-1;i>=0;i--){
				points[i].X = (int)tverticies[i].x;
				points[i].Y = (int)tverticies[i].y;
			}
			GDIFunctions.SelectObject(dc,GDIFunctions.GetStockObject(GDIFunctions.DC_PEN));
			GDIFunctions.SetDCPenColor(dc,GDIFunctions.ColorToInt(Color.Black));
			GDIFunctions.SelectObject(dc,GDIFunctions.GetStockObject(GDIFunctions.DC_BRUSH));
			GDIFunctions.SetDCBrushColor(dc,GDIFunctions.ColorToInt(color));
			GDIFunctions.Polygon(dc,points,points.Length);
		}
	}
}
