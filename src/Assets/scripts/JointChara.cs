/*
 * Holds one joint's link data, namely its parent and child bodies with their indices into the
 * character's body list, its desired rotation and its stiffness vector. It also records a per-step
 * trace in three parallel lists that are cleared together and exported as a semicolon-separated
 * CSV file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.IO;
using MyMatrix; 

namespace MyJoint
{
	[Serializable]
    public class JointChara
    {
        
        public ConfigurableJoint mJoint;
        public GameObject mParent;
        public GameObject mChild;
        public int mIdParent;
        public int mIdChild;
        public Quaternion mRotationDesired;
        public Vector3 mRotationDesiredEuler;
        public Vector3 mKs;
        
        /// <summary>
        /// time_t, pos_relative and euler_angles are parallel: entry i of each belongs to the same
        /// sample, so save_csv needs the other two to be at least as long as time_t.
        /// </summary>
        public List<int> time_t = new List<int>();
        public List<Vector3> pos_relative = new List<Vector3>();
        public List<Vector3> euler_angles = new List<Vector3>();

        public JointChara()
        {
            
        }

        public void reset()
        {
            time_t.Clear();
            pos_relative.Clear();
            euler_angles.Clear();
        }

        /// <summary>
        /// Writes one row per sample, as time;px;py;pz;ex;ey;ez; with a trailing semicolon. The
        /// file goes to Application.dataPath/CSV/&lt;joint name&gt;_&lt;mode&gt;.csv.
        /// </summary>
        public void save_csv(int mode)
        {       
            string text_csv = "";
            string[] lines = new string[time_t.Count];

            for(int i = 0; i < time_t.Count; i++)
            {
                text_csv+= string.Format("{0:0.#}",time_t[i])+";";
                text_csv+= string.Format("{0:0.####}",pos_relative[i].x)+";";
                text_csv+= string.Format("{0:0.####}",pos_relative[i].y)+";";
                text_csv+= string.Format("{0:0.####}",pos_relative[i].z)+";";
                text_csv+= string.Format("{0:0.####}",euler_angles[i].x)+";";
                text_csv+= string.Format("{0:0.####}",euler_angles[i].y)+";";
                text_csv+= string.Format("{0:0.####}",euler_angles[i].z)+";";
                
                // Turns comma decimal separators into periods so the semicolon-separated output is
                // the same under every culture.
                text_csv = text_csv.Replace(",",".");
				lines[i] = text_csv;	
				text_csv = "";
            }
            
            int length = lines.GetLength(0);
            string delimiter = ";";

            StringBuilder sb = new StringBuilder();

            for (int index = 0; index < length; index++)
                sb.AppendLine(string.Join(delimiter, lines[index]));

            // File.CreateText throws if the CSV folder does not exist, and it overwrites an
            // existing file of the same name.
            StreamWriter outStream = System.IO.File.CreateText(Application.dataPath+"/CSV/"+ this.mJoint.name +"_"+mode+".csv");
            outStream.WriteLine(sb);
            outStream.Close();
        }
        
    }
}
