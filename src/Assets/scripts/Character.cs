/*
 * Builds the mass, stiffness, constraint and null-space matrices for an articulated body and
 * drives its joints from vibration modes. Rigid bodies are stored in mObjects, and their list
 * index picks their 6-wide block in every matrix. Joints appear twice, in mJoints and
 * mJointsChara, at the same index, so the two lists must stay aligned. setModesAndRealFrequencies
 * fills mNaturalModes, the setActive family toggles them, and setDesiredAnglesByModes sums the
 * active ones each call and writes joint target rotations. getN and getN2D depend on getG or
 * getG2D and on the native QR routine in Matrix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MyModes;
using MyMatrix;
using MyJoint;

namespace MyCharacter{
	[Serializable]
	public class Character
	{
		/// <summary>
		/// Body order defines block indices: body k occupies rows and columns 6k to 6k+5 in getM,
		/// getG and getRt, and mIdParent and mIdChild refer to these positions.
		/// </summary>
		public List<GameObject> mObjects = new List<GameObject>();
		public List<ConfigurableJoint> mJoints = new List<ConfigurableJoint>();
		/// <summary>
		/// One base rotation per joint, used only for joints whose X and Y angular motion are both
		/// locked, where the mode angle is applied about Z on top of it.
		/// </summary>
		public List<Quaternion> mTarget = new List<Quaternion>();
		/// <summary>
		/// Filled by setModesAndRealFrequencies; its index is the column index in the modes matrix
		/// minus six.
		/// </summary>
		public List<Modes> mNaturalModes = new List<Modes>();
		public List<Vector3> mKs = new List<Vector3>();
        
        public List<JointChara> mJointsChara = new List<JointChara>();
        /// <summary>
        /// When true, each mode vector is scaled to unit Euclidean length before it is stored.
        /// </summary>
        public bool normalized_modes = true;
        
        /// <summary>
        /// When true, each mode's sign is made deterministic by requiring its first component
        /// larger than 0.01 in magnitude to be positive.
        /// </summary>
        public bool change_signal = true;
        private int time_apply_torque;
        private int signal = 1;
        public Character()
		{
			
		}
		
		public Character(List<GameObject> objs, List<ConfigurableJoint> joints, List<Quaternion> targets, List<Vector3> ks)
		{
			mObjects = objs;
			mJoints = joints;
			mTarget = targets;
			mKs = ks;
		}
		
		/// <summary>
		/// Returns the joint's own body index in mObjects, or -1 when that object is not in the
		/// list.
		/// </summary>
		public int getNextIndex(ConfigurableJoint cj)
		{
			return mObjects.FindIndex(d => d == cj.gameObject);
		}
		
		/// <summary>
		/// Reads cj.connectedBody, so a joint anchored to the world (no connected body) throws
		/// here.
		/// </summary>
		public int getPrevIndex(ConfigurableJoint cj)
		{
			return mObjects.FindIndex(d => d == cj.connectedBody.gameObject);
		}

        /// <summary>
        /// Block-diagonal mass matrix, one 6x6 block per body from Matrix.getM; for 2 bodies the
        /// result is 12x12.
        /// </summary>
        public MyMatrix.Matrix getM()
        {
            int numbObj = mObjects.Count;
            MyMatrix.Matrix M = new MyMatrix.Matrix(numbObj * 6, numbObj * 6);
            for (int i = 0; i < numbObj; i++)
            {
                MyMatrix.Matrix Mi = MyMatrix.Matrix.getM(mObjects[i]);
                M.setSubmatrix(6 * i, 6 * i, Mi);
            }
            return M;
        }

        /// <summary>
        /// Block-diagonal stiffness matrix, one 3x3 diagonal block per joint taken from
        /// JointChara.mKs; it is sized from mJoints but filled from mJointsChara.
        /// </summary>
        public Matrix getK()
        {
            int numJ = mJoints.Count;
            Matrix K = new Matrix(numJ * 3, numJ * 3);
            for (int i = 0; i < mJointsChara.Count; i++)
            {
                Matrix Ki = Matrix.getKbyVector(mJointsChara[i].mKs);
                K.setSubmatrix(3 * i, 3 * i, Ki);
            }
            return K;
        }

        /// <summary>
        /// Constraint matrix with 3 rows per joint and 6 columns per body. Each joint takes the
        /// linear rows (columns 3 to 5) of its adjoint for the child (negated) and the parent
        /// (positive), so G·v = 0 asks both bodies to move the anchor point the same way.
        /// </summary>
        public Matrix getG()
        {
            
            

            int numJ = mJoints.Count;
            int numR = 0;
            int numObj = mObjects.Count;
            Matrix G = new Matrix(numJ * 3 + numR * 3, numObj * 6);


            for (int i = 0; i < mJointsChara.Count; i++)
            {
                Matrix G1 = new Matrix(3, 6);
                Matrix I = new Matrix(3, 3);
                I.setIdentity();
                I = I * -1;
                G1.setSubmatrix(0, 3, I);
                Matrix R1 = MyMatrix.Matrix.getAdj(mJointsChara[i].mJoint, mJointsChara[i].mChild);
                G1 = G1 * R1;
                Matrix G2 = new Matrix(3, 6);
                I.setIdentity();
                G2.setSubmatrix(0, 3, I);
                Matrix R2 = MyMatrix.Matrix.getAdj(mJointsChara[i].mJoint, mJointsChara[i].mParent);
                G2 = G2 * R2;
                G.setSubmatrix(3 * i, 6 * mJointsChara[i].mIdChild, G1);
                G.setSubmatrix(3 * i, 6 * mJointsChara[i].mIdParent, G2);
            }

            return G;
        }


        /// <summary>
        /// Same layout as getG, but with 5 rows per joint: the selector keeps components 1 to 5 of
        /// the 6-vector and drops component 0, so one angular direction is left unconstrained.
        /// </summary>
        public Matrix getG2D()
        {
            
            int numJ = mJoints.Count;
            int numR = 0;
            int numObj = mObjects.Count;
            Matrix G = new Matrix(numJ * 5 + numR * 3, numObj * 6);


            for (int i = 0; i < numJ; i++)
            {
                Matrix G1 = new Matrix(5, 6);
                G1.data[0, 1] = 1;
                G1.data[1, 2] = 1;
                G1.data[2, 3] = 1;
                G1.data[3, 4] = 1;
                G1.data[4, 5] = 1;


                Matrix R1 = Matrix.getAdj(mJointsChara[i].mJoint, mJointsChara[i].mChild);
                // Child block is negated so the parent and child rows cancel when both bodies move
                // together.
                G1 = G1 * R1 * -1;

                Matrix G2 = new Matrix(5, 6);
                G2.data[0, 1] = 1;
                G2.data[1, 2] = 1;
                G2.data[2, 3] = 1;
                G2.data[3, 4] = 1;
                G2.data[4, 5] = 1;

                Matrix R2 = Matrix.getAdj(mJointsChara[i].mJoint, mJointsChara[i].mParent);
                G2 = G2 * R2;

                G.setSubmatrix(5 * i, 6 * mJointsChara[i].mIdChild, G1);
                G.setSubmatrix(5 * i, 6 * mJointsChara[i].mIdParent, G2);
            }

            return G;
        }
        

        /// <summary>
        /// Body-by-joint map with 6 rows per body and 3 columns per joint. Each joint's columns
        /// hold the first three columns of the transposed adjoint, negated at the child and
        /// positive at the parent.
        /// </summary>
        public Matrix getRt()
        {
            int numObj = mObjects.Count;
            int numJoints = mJoints.Count;
            Matrix Rt = new Matrix(numObj * 6, numJoints * 3);

            for (int i = 0; i < numJoints; i++)
            {
                Matrix R1 = MyMatrix.Matrix.getAdj(mJointsChara[i].mJoint, mJointsChara[i].mChild).transpose();
                R1 = R1 * -1;
                Matrix R2 = new Matrix(6, 3);
                // Copies the top-left 6x3 block of the 6x6 transpose into R2.
                R2.getSubmatrix(0, 0, R1);
                Rt.setSubmatrix(6 * mJointsChara[i].mIdChild, 3 * i, R2);
                Matrix R3 = Matrix.getAdj(mJointsChara[i].mJoint, mJointsChara[i].mParent).transpose();
                Matrix R4 = new Matrix(6, 3);
                R4.getSubmatrix(0, 0, R3);
                Rt.setSubmatrix(6 * mJointsChara[i].mIdParent, 3 * i, R4);
            }

            return Rt;
        }

        /// <summary>
        /// Null-space basis of G. For a full QR of Gᵀ (6n rows, 3j columns), the columns of Q from
        /// index 3j onward are orthogonal to every row of G when G has full row rank. With 3 bodies
        /// and 2 joints, N is 18x12.
        /// </summary>
        public Matrix getN()
        {
            int numObj = mObjects.Count;
            int numJoints = mJoints.Count;
            int numRest = 0;
            Matrix N = new Matrix(numObj * 6, numObj * 6 - 3 * numJoints - 3 * numRest);

            Matrix G_p = getG().transpose();

            Matrix QG = Matrix.getQFromQRFactoration(G_p);

            N.getSubmatrix(0, 3 * numJoints + 3 * numRest, QG);

            return N;
        }

        /// <summary>
        /// Same as getN, but when any joint has X and Y angular motion both locked, every joint
        /// uses the 5-row getG2D block. For example, 3 bodies and 2 such joints give N as 18x8.
        /// </summary>
        public Matrix getN2D()
        {
            int numObj = mObjects.Count;
            int numJoints = mJoints.Count;
            int numRest = 0;
            bool joints2D = false;

            for(int i = 0; i < mJoints.Count; i++)
            {
                // A single matching joint switches the whole character to 5 constraints per joint.
                if (mJoints[i].angularXMotion == ConfigurableJointMotion.Locked &
                    mJoints[i].angularYMotion == ConfigurableJointMotion.Locked)
                 {
                    joints2D = true;
                    break;
                 }
            }

            int constraintsPerJoint = 3;
            if (joints2D)
            {
                constraintsPerJoint = 5;
            }
            Matrix N = new Matrix(numObj * 6, numObj * 6 - constraintsPerJoint * numJoints - 3 * numRest);

            Matrix G_p;

            if (joints2D)
            {
                G_p = getG2D().transpose();
            }
            else
            {
                G_p = getG().transpose();
            }
            Matrix QG = Matrix.getQFromQRFactoration(G_p);

            N.getSubmatrix(0, constraintsPerJoint * numJoints + 3 * numRest, QG);

            return N;
        }

        /// <summary>
        /// Drops the first six columns of modes and stores the rest as Modes, each paired with the
        /// frequency at the same original column index. freqs therefore needs at least modes.cols
        /// entries.
        /// </summary>
        public void setModesAndRealFrequencies(Matrix modes, double[] freqs)
		{
			
			mNaturalModes.Clear();
			
			Matrix new_modes = new Matrix(modes.rows, modes.cols - 6);
			
			for(int i = 6; i < modes.cols; i++)
			{
				double[] nMode = modes.getColumn(i);
				
				if (normalized_modes)
					{
					double total = 0;
					for(int l = 0; l < nMode.Length; l++)
					{
						// A zero column gives total 0, and the division below then yields NaN
						// entries.
						total += nMode[l]*nMode[l];
					}                    
					for(int l = 0; l < nMode.Length; l++)
					{
						nMode[l] = nMode[l] / Math.Sqrt(total);
					}
				}
				
				if (change_signal)
				{
					// Example: [0.005, -0.6, 0.8] skips 0.005, finds -0.6 and flips to [-0.005,
					// 0.6, -0.8]; [0.3, -0.9] stays as it is because the first significant entry
					// is already positive.
					for(int l = 0; l < nMode.Length; l++)
					{
						if (Math.Abs(nMode[l])>0.01)
						{
							if (nMode[l]<0)
							{
								for(int k = 0; k < nMode.Length; k++)
								{
									nMode[k] *= -1;
                                }
								break;
							}
                            // Stops at the first significant entry, whether or not it flipped.
                            break;
						}
					}                    					
				}

                Modes m = new Modes(1.0f, nMode, 0.5f, freqs[i], 0);
				
				new_modes.setColumn(i-6,nMode);
				mNaturalModes.Add(m);
			}
			
			// debug is false, so nothing is logged, but All_Modes.csv is still written through
			// Matrix.print.
			new_modes.print("All_Modes",false);
		}

		public string activeModesText()
		{
			string text = "Active Modes\n";
			for(int i = 0; i < mNaturalModes.Count;i++)
			{
                if (mNaturalModes[i].active)
                {
					// Index i is the mode's position in mNaturalModes, the same index that
					// setActive and setDeactive take.
					text += "\t => Mode "+i+" >>> (A:"+(mNaturalModes[i].alfa)+", F: "+(mNaturalModes[i].f)+", P: "+(mNaturalModes[i].y)+")\n";
                }
			}
			return text;
		}
		
		public bool hasActive()
		{
			for(int i = 0; i < mNaturalModes.Count;i++)
			{
                if (mNaturalModes[i].active)
                {
					return true;
                }
			}
			return false;
		}


        /// <summary>
        /// An index outside mNaturalModes throws ArgumentOutOfRangeException from the List indexer;
        /// setActive and setDeactive behave the same way.
        /// </summary>
        public bool hasActive(int mode)
        {
            
            return mNaturalModes[mode].active;
        }

        public void setActive(int mode_active)
        {
            mNaturalModes[mode_active].active = true;
        }

        public void setDeactive(int mode_active)
        {
            mNaturalModes[mode_active].active = false;
        }

        public void setDeactiveAll()
        {
            
            for(int i = 0; i < mNaturalModes.Count;i++)
            {
                mNaturalModes[i].active = false;
            }
        }
			
		/// <summary>
		/// Sums the offsets of all active modes into a 3-per-joint angle vector and turns it into
		/// joint target rotations. With no modes stored it returns without touching the joints, and
		/// with none active every joint gets the zero rotation on top of its base.
		/// </summary>
		public void setDesiredAnglesByModes(double t)
		{
            

            if (mNaturalModes.Count == 0)
			{
                return;
            }
            // Maps t from [0, 1] to [-1, 1]; for example t = 0.75 becomes 0.5 before it is passed
            // to getOffset.
            t = (-0.5 + t) * 2;
			double[] angles = new double[mJoints.Count * 3];
            float f = 1;

			for(int j = 0; j < mJoints.Count * 3; j++)
			{
				angles[j] = 0.0f;
			}

            bool applytorque = false;
            for (int i = 0; i < mNaturalModes.Count; i++)
			{
				Modes m = mNaturalModes[i];
                
				if (m.active)
				{
					double[] offset = m.getOffset(t);
                    if (applytorque)
                    {
                        f = (float)m.fr;
                        if (time_apply_torque > (int)f)
                        {
                            signal *= -1;
                            m.alfa *=signal;
                            time_apply_torque = -1;
                        }
                        offset = m.getModesCombImp();
                    }
					for(int j = 0; j < mJoints.Count * 3; j++)
					{
						// Each active mode's offset must hold at least 3 entries per joint.
						angles[j] += offset[j];
					}

				}
			}

            if (applytorque)
            {
                time_apply_torque ++;
            }
            
			// Iterates mJointsChara but reads mJoints[i], so both lists must list the same joints
			// in the same order.
			for(int i = 0; i < mJointsChara.Count; i++)
			{
                ConfigurableJoint config = mJoints[i];
                if ((config.angularXMotion == ConfigurableJointMotion.Locked) &&
                    (config.angularYMotion == ConfigurableJointMotion.Locked))
                {
                    // Planar joint: only the first of its three values is used, as radians about
                    // Z. For example, 0.5 rad becomes about 28.6 degrees.
                    mJoints[i].targetRotation = mTarget[i] * Quaternion.Euler(0, 0, (float)((angles[i*3])*180 / Math.PI));
                }
                else if(applytorque)
                {
                 
                    if (time_apply_torque >= 0 & time_apply_torque <= f)
                    {
                        JointChara jc = this.mJointsChara[i];
                        jc.mParent.GetComponent<Rigidbody>().AddRelativeTorque(
					   		new Vector3(
						    	(float)angles[i*3],
						   		(float)angles[i*3+1],
						   		(float)angles[i*3+2])
					   		);
                           jc.mChild.GetComponent<Rigidbody>().AddRelativeTorque(
					   		new Vector3(
						    	(float)angles[i*3],
						   		(float)angles[i*3+1],
						   		(float)angles[i*3+2])*-1
					   		);
                    }
                }
                else
                {
                    JointChara jc = this.mJointsChara[i];
                    // The three values are read as an axis-angle vector: its length is the angle
                    // in radians and its direction is the axis. For example, (0, 0, 0.5) gives
                    // 28.6 degrees about Z.
                    Vector3 pos_new_relative = new Vector3(
						(float)angles[i*3],
						(float)angles[i*3+1],
						(float)angles[i*3+2]);
                    float angle= pos_new_relative.magnitude;
                    
                    pos_new_relative = pos_new_relative.normalized;
                    Quaternion new_rot = Quaternion.AngleAxis( (float)(angle * 180 / Math.PI) , pos_new_relative);

                    // The mode rotation is applied before the joint's stored desired rotation.
                    jc.mJoint.targetRotation = new_rot * jc.mRotationDesired;
                }
                
            }
			
		}
		
		
		
	}
}
