/*
 * A dense double matrix with arithmetic, block copying, rigid-body helpers and CSV export. The
 * inverse and QR operations flatten the data row-major into an array, call a native library, copy
 * the returned buffer back and then release the native pointer. Size mismatches in inverse, + and
 * * return a 0x0 matrix instead of throwing.
 */
using System;
using System.Text;
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;


namespace MyMatrix
{
    public class Matrix : Component
    {
		//Structure of a matrix
		public double[,] data;
		/// <summary>
		/// rows and cols must match the dimensions of data, since every loop bounds itself by these
		/// fields.
		/// </summary>
		public int rows;
		public int cols;
		
        [DllImport("/home/galdetia/Unity3D/ml-agents-release_3/Project/ProjectSettings/UnityPlusEigen", EntryPoint = "getInverse")]
        public static extern IntPtr getInverse(int rows, int cols, double[] vec);
        
        [DllImport("/home/galdetia/Unity3D/ml-agents-release_3/Project/ProjectSettings/UnityPlusEigen", EntryPoint = "getQFromQR")]
        public static extern IntPtr getQFromQR(int rows, int cols, double[] vec);

        [DllImport("/home/galdetia/Unity3D/ml-agents-release_3/Project/ProjectSettings/UnityPlusEigen", EntryPoint = "release")]
        public static extern void release(IntPtr ptr);
		
		// Constructor
		public Matrix(int r,int c)
		{
			data = new double[r, c];
			rows = r;
			cols = c;
			
			setZeros();
		}
		
		
		// Get a copy of i'th row
		public double[] getRow(int i)
		{
			double[] row = new double[cols];
			for (int j = 0; j < cols; j++){
				row[j] = data[i,j];
			}
			return row;
		}

		public double[] getColumn(int i)
		{
			double[] column = new double[rows];
			for (int j = 0; j < rows; j++){
				column[j] = data[j,i];
			}
			return column;
		}

		public void setColumn(int i,double[] values)
		{
			for (int j = 0; j < values.Length; j++){
				data[j,i] = values[j];
			}
		}
		
		// Give random value to matric
		public void randomValues()
		{
			for(int i = 0; i < rows; i++)
			{
				for(int j = 0; j < cols; j++)
				{
					data[i, j] = UnityEngine.Random.Range(-10, 10);
				}
			}
		}
		
		
		/// <summary>
		/// Copies M into this matrix at the given offset. setValue silently drops cells past the
		/// right or bottom edge.
		/// </summary>
		public void setSubmatrix(int start_row, int start_col, Matrix M)
		{
			int M_rows = M.rows;
			int M_cols = M.cols;
			for(int i = 0; i < M_rows; i++)
			{
				for(int j = 0; j < M_cols; j++)
				{
					setValue((i+ start_row),(j+ start_col),M.data[i,j]);
				}
			}
		}
		
		// Take a sub part of a matrix
		public void getSubmatrix(int i, int j, Matrix M)
		{
			for(int x = 0; x < rows; x++)
			{
				for(int y = 0; y < cols; y++)
				{
					data[x, y] = M.data[i + x, j + y];
				}
			}
		}
		
		/// <summary>
		/// Non-square input returns a 0x0 matrix. The native result must be a rows*cols row-major
		/// buffer and is released after copying.
		/// </summary>
		public Matrix inverse()
		{
			
			if (cols == rows)
			{
				Matrix w = new Matrix(cols, rows);
				
				double[] vec =new double[(cols* rows)];
				for (int i = 0; i < rows; i++){
					for (int j = 0; j < cols; j++){
						vec[(i * cols) + j] = data[i,j];
					}
				}
				IntPtr t = getInverse(rows,cols,vec);
				Marshal.Copy(t, vec, 0, rows*cols);
				release(t);
				for (int i = 0; i < rows; i++){
					for (int j = 0; j < cols; j++){
						w.data[i,j] = vec[i*cols + j];
					}
				}
				return w;
			}
			return new Matrix(0, 0);
		}
		
		static public Matrix operator+(Matrix a, Matrix b)
		{
			if (a.rows == b.rows && b.cols == a.cols)
			{
				Matrix result = new Matrix(a.rows, a.cols);
				for (int i = 0; i < a.rows; i++)
				{
					for (int j = 0; j < b.cols; j++)
					{
						result.data[i,j] = a.data[i,j]+b.data[i,j];
					}
				}
				return result;
			}
			return new Matrix(0, 0);
		}
		
		// Transpose the matrix
		public Matrix transpose()
		{
			Matrix m = new Matrix(cols, rows);
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					m.data[j,i] = this.data[i,j] ;
				}
			}
			return m;
		}
		
		// Return a Value of a cell of the matrix
		public float getValue(int row, int col)
		{
			// Indices at or beyond the size return -3 instead of a cell value.
			if (row < rows && col < cols)
			{
				return (float)data[row,col];
			}
			return -3;
		}
		
		
		// Set a Value of a cell of the matrix
		public void setValue(int row, int col, double val)
		{
			if (row < rows && col < cols)
			{
				data[row,col] = val;
			}
		}
		
		// Set a Identity Matrix
		public void setIdentity()
		{
			if (rows == cols)
			{
				for (int r = 0; r < rows; r++)
				{
					for (int c = 0; c < cols; c++)
					{
						if (r == c)
						{
							data[r,c] = 1;
						}
						else
						{
							data[r,c] = 0;
						}
					}
				}
			}
		}
		
		
		// Set a matrix of 1
		public void setOnes()
		{
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < cols; c++)
				{
					data[r,c] = 1;
				}
			}
		}
		
		// Set a matrix of 0
		public void setZeros()
		{
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < cols; c++)
				{
					data[r,c] = 0;
				}
			}
		}
		
		public double[,] getData()
		{
			return data;
		}


        /// <summary>
        /// Returns a 6x6 identity whatever object is passed.
        /// </summary>
        public Matrix getAdj(GameObject gameobj)
        {
            Matrix adj = new Matrix(6, 6);
            adj.setIdentity();
            return adj;
        }

        /// <summary>
        /// Diagonal 6x6: inertia tensor components at 0 to 2 and mass at 3 to 5, matching the
        /// angular-then-linear ordering used by getAdj.
        /// </summary>
        static public Matrix getM(GameObject gameobj)
        {
            Vector3 inertiaTensor = gameobj.GetComponent<Rigidbody>().inertiaTensor;
            double mass = gameobj.GetComponent<Rigidbody>().mass;
            Matrix M = new Matrix(6, 6);
            M.setIdentity();
            M.setValue(0, 0, inertiaTensor.x);
            M.setValue(1, 1, inertiaTensor.y);
            M.setValue(2, 2, inertiaTensor.z);
            M.setValue(3, 3, mass);
            M.setValue(4, 4, mass);
            M.setValue(5, 5, mass);
            return M;
        }

        /// <summary>
        /// Uses the slerp drive's position spring for all three diagonal entries.
        /// </summary>
        static public Matrix getK(ConfigurableJoint confjoint)
        {
            double R = confjoint.slerpDrive.positionSpring;
            Matrix K = new Matrix(3, 3);
            K.setIdentity();
            K.setValue(0, 0, R);
            K.setValue(1, 1, R);
            K.setValue(2, 2, R);
            return K;
        }

        static public Matrix getKbyVector(Vector3 v)
        {
            Matrix K = new Matrix(3, 3);
            K.setIdentity();
            K.setValue(0, 0, v[0]);
            K.setValue(1, 1, v[1]);
            K.setValue(2, 2, v[2]);
            return K;
        }

        /// <summary>
        /// Skew matrix, so r·v equals u × v; for example, u = (1,0,0) and v = (0,1,0) give (0,0,1).
        /// </summary>
        static public Matrix getCrossProduct(Vector3 u)
        {
            Matrix r = new Matrix(3, 3);
            r.setValue(0, 0, 0);
            r.setValue(0, 1, -u.z);
            r.setValue(0, 2, u.y);
            r.setValue(1, 0, u.z);
            r.setValue(1, 1, 0);
            r.setValue(1, 2, -u.x);
            r.setValue(2, 0, -u.y);
            r.setValue(2, 1, u.x);
            r.setValue(2, 2, 0);
            return r;
        }

        /// <summary>
        /// Plain triple loop with O(rows·cols·inner) cost; mismatched inner sizes return 0x0.
        /// </summary>
        static public Matrix operator*(Matrix a,Matrix b)
        {
            if (a.cols == b.rows)
            {
                Matrix result = new Matrix(a.rows, b.cols);
                int rowA = a.rows;
                int colB = b.cols;
                int rowB = b.rows; 

                for (int i = 0; i < rowA; i++)
                {
                    for (int j = 0; j < colB; j++)
                    {
                        result.setValue(i, j, 0);
                        for (int k = 0; k < rowB; ++k)
                        {
                            result.setValue(i, j, result.data[i,j] + a.data[i,k] * b.data[k,j]);
                        }
                    }
                }
                
                return result;
            }
            return new Matrix(0, 0);
        }
        
        static public Matrix operator*(Matrix a, double k)
        {
            int rows = a.rows;
            int cols = a.cols;
            Matrix result = new Matrix(rows, cols);
            
            for(int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    result.data[r,c] = a.data[r,c] * k;
                }
            }
            return result;
        }


        /// <summary>
        /// Takes the upper-left 3x3 of the 4x4 rotation matrix of the object's world rotation.
        /// </summary>
        static public Matrix getRotationFromTransform(GameObject gameObj)
        {
            Matrix result = new Matrix(3, 3);
            Matrix4x4 mat = Matrix4x4.Rotate(gameObj.transform.rotation);
            for (int r = 0; r < result.rows; r++)
            {
                for (int c = 0; c < result.cols; c++)
                {
                    result.data[r,c] = mat[r, c];
                 }
            }
            return result;
        }


        /// <summary>
        /// Builds the 6x6 block [R 0; [p]×R R], where p is the joint anchor transformed by this
        /// object's transform minus the object's position. It maps angular (0 to 2) and linear (3
        /// to 5) parts into the anchor frame.
        /// </summary>
        static public Matrix getAdj(ConfigurableJoint confJoint, GameObject gameObj)
        {
            Matrix adj = new Matrix(6, 6);
            Matrix rot = getRotationFromTransform(gameObj);
            Vector3 anchor = confJoint.anchor;
            anchor = gameObj.transform.TransformPoint(anchor);
            Vector3 pos = gameObj.transform.position;
            Matrix m = getCrossProduct(anchor - pos) * rot;
            adj.setSubmatrix(0, 0, rot);
            adj.setSubmatrix(3, 0, m);
            adj.setSubmatrix(3, 3, rot);
            return adj;
        }

        /// <summary>
        /// Expects the native routine to return a full, square G.rows x G.rows Q in row-major
        /// order, not the thin form.
        /// </summary>
        static public Matrix getQFromQRFactoration(Matrix G)
        {            
            Matrix Q = new Matrix(G.rows,G.rows);

            
            double[] vec =new double[(G.cols* G.rows)];
            for (int i = 0; i < G.rows; i++){
                for (int j = 0; j < G.cols; j++){
                    vec[(i * G.cols) + j] = G.data[i,j];
                }
            }
            IntPtr t = getQFromQR(G.rows,G.cols,vec);
            vec = new double[(G.rows* G.rows)];            
            Marshal.Copy(t, vec, 0, Q.rows*Q.rows);
            release(t);
            for (int i = 0; i < Q.rows; i++){
                for (int j = 0; j < Q.rows; j++){
                    Q.data[i,j] = vec[i*Q.rows + j];
                }
            }
            

            return Q;
        }

        /// <summary>
        /// Logs each row when debug is true and always writes desc.csv under
        /// Application.dataPath/CSV, with up to eight decimals and periods as decimal separators.
        /// </summary>
        public void print(string desc = "Matrix", bool debug = true)
		{
			Logger log = new Logger(new MyLogHandler());
            string text = "\n";
			string text_csv = "";
            string[] lines =new string[this.rows];
			for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
					text = text + "\t" + string.Format("{0:0.########}",data[r,c]);
					
					text_csv = text_csv + string.Format("{0:0.########}",data[r,c])+";";
					
                }
				text_csv = text_csv.Replace(",",".");
				lines[r] = text_csv;
				text += "\n";
				text_csv = "";
				if (debug)
				{
					log.Log (desc,text);
				}
				text = "\n";
            }
			int length = lines.GetLength(0);
			string delimiter = ";";

			StringBuilder sb = new StringBuilder();

			for (int index = 0; index < length; index++)
				sb.AppendLine(string.Join(delimiter, lines[index]));

			StreamWriter outStream = System.IO.File.CreateText(Application.dataPath+"/CSV/"+desc+".csv");
			outStream.WriteLine(sb);
			outStream.Close();
		}
		
    }
}
