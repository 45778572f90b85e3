/*
 * Exercises the scripts piece by piece on small hand-built scenes: number keys and Time.timeScale,
 * a Character's mode list and All_Modes.csv, active modes turned into joint targets, Matrix
 * arithmetic and scene-built body matrices, a joint's CSV history and log forwarding. Each test
 * inherits Scene, so it gets a fresh Assets/CSV folder and its logs collected in console. Statics
 * outlive a test, so a test that presses keys releases them.
 */
using System;
using System.Collections.Generic;
using MLAgentsExamples;
using MyCharacter;
using MyJoint;
using MyMatrix;
using UnityEngine;
using Xunit;

public class ScriptTests : Scene
{
    [Fact]
    public void keysSetTheTimeScaleAndZeroDoublesIt()
    {
        GameObject obj = new GameObject("timescale");
        obj.AddComponent<AdjustTrainingTimescale>();
        // Traced: 3 sets 3, 0 doubles it to 6, no key keeps 6, 9 sets 9 and 1 sets 1.
        float[] expected = { 3, 6, 6, 9, 1 };
        KeyCode[] keys = { KeyCode.Alpha3, KeyCode.Alpha0, KeyCode.None, KeyCode.Alpha9, KeyCode.Alpha1 };
        for (int frame = 0; frame < keys.Length; frame++)
        {
            Input.SetKeyDown(keys[frame]);
            obj.SendMessage("Update");
            Assert.Equal(expected[frame], Time.timeScale);
        }
        // The stub keeps a key down until told otherwise, so without this reset later tests would
        // still see Alpha1 pressed.
        Input.SetKeyDown(KeyCode.None);
    }

    [Fact]
    public void modesAreNormalizedSignedAndSwitched()
    {
        // The mode has length about 5, so it comes out divided by 5 and, as asserted, with its
        // sign turned. The other five columns are unit vectors already.
        Character chara = smallCharacter(new double[] { 0.001, -3, 0, 4, 0, 0 });
        Assert.Equal(6, chara.mNaturalModes.Count);
        Assert.Equal(new double[] { -0.0002, 0.6, 0, -0.8, 0, 0 }, chara.mNaturalModes[0].mode, new Tolerance());
        Assert.Equal(new double[] { 0, 1, 0, 0, 0, 0 }, chara.mNaturalModes[1].mode);
        // Mode 2 is column 8, whose frequency was set to 8 - 5.5.
        Assert.Equal(2.5, chara.mNaturalModes[2].fr);
        // Each row of the file holds one component of every mode. Row 0 starts with mode 0's first
        // entry, written rounded, then has 0 from each unit mode.
        Assert.Equal("-0.0002;0;0;0;0;0;", csvLines("All_Modes")[0]);

        Assert.False(chara.hasActive());
        chara.setActive(1);
        Assert.True(chara.hasActive());
        Assert.True(chara.hasActive(1));
        Assert.False(chara.hasActive(0));
        Assert.Equal("Active Modes\n\t => Mode 1 >>> (A:1, F: 0.5, P: 0)\n", chara.activeModesText());
        chara.setDeactive(1);
        Assert.False(chara.hasActive());
        chara.setActive(0);
        chara.setActive(1);
        chara.setDeactiveAll();
        Assert.False(chara.hasActive());
        Assert.Equal("Active Modes\n", chara.activeModesText());

        // A square mode matrix: its two modes keep all eight rows.
        Matrix square = new Matrix(8, 8);
        square.setIdentity();
        chara.setModesAndRealFrequencies(square, new double[8]);
        Assert.Equal(2, chara.mNaturalModes.Count);
        // All eight rows are asserted, so the file was written anew, not appended. Rows 6 and 7
        // carry the identity's last two columns, which are the two modes kept.
        Assert.Equal(new[] { "0;0;", "1;0;", "0;1;" }, csvLines("All_Modes")[5..]);
    }

    class Tolerance : IEqualityComparer<double>
    {
        public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-4;
        /// <summary>
        /// A constant hash leaves every comparison to the tolerant Equals.
        /// </summary>
        public int GetHashCode(double a) => 0;
    }

    static void assertRotation(Quaternion expected, Quaternion actual)
    {
        Assert.Equal(expected.x, actual.x, 4);
        Assert.Equal(expected.y, actual.y, 4);
        Assert.Equal(expected.z, actual.z, 4);
        Assert.Equal(expected.w, actual.w, 4);
    }

    [Fact]
    public void activeModesDriveTheJointTargets()
    {
        Character chara = smallCharacter(new double[] { 0.6, 0, 0, 0.8, 0, 0 });
        // No active mode: the rest pose.
        chara.setDesiredAnglesByModes(0.75);
        // With no active mode, joint 0 rests at its mRotationDesired, Euler(0, 30, 0), and joint 1
        // rests at its target, Euler(0, 0, 20).
        assertRotation(Quaternion.Euler(0, 30, 0), chara.mJoints[0].targetRotation);
        assertRotation(Quaternion.Euler(0, 0, 20), chara.mJoints[1].targetRotation);

        chara.setActive(0);
        // t = 0.75 is sin(2*PI*0.5*0.5) = 1: the whole mode, in radians.
        chara.setDesiredAnglesByModes(0.75);
        // Mode entry 0.6 becomes about 34.38 degrees about X, applied on the left of joint 0's
        // rest rotation. Entry 3, 0.8, turns joint 1 about Z on the right of its rest rotation.
        assertRotation(Quaternion.AngleAxis((float)(0.6 * 180 / Math.PI), new Vector3(1, 0, 0)) * Quaternion.Euler(0, 30, 0),
            chara.mJoints[0].targetRotation);
        assertRotation(Quaternion.Euler(0, 0, 20) * Quaternion.Euler(0, 0, (float)(0.8 * 180 / Math.PI)),
            chara.mJoints[1].targetRotation);
        // t = 0.5 is sin(0) = 0: the rest pose.
        chara.setDesiredAnglesByModes(0.5);
        assertRotation(Quaternion.Euler(0, 30, 0), chara.mJoints[0].targetRotation);
        assertRotation(Quaternion.Euler(0, 0, 20), chara.mJoints[1].targetRotation);
    }

    [Fact]
    public void matrixArithmeticAndShapes()
    {
        Matrix a = new Matrix(2, 3);
        a.setOnes();
        a.setValue(1, 2, 5);
        Matrix b = new Matrix(3, 2);
        // The part that falls outside b is left out.
        b.setSubmatrix(1, 0, a.transpose() * 2);
        Assert.Equal(new double[,] { { 0, 0 }, { 2, 2 }, { 2, 2 } }, b.data);
        Assert.Equal(new double[] { 2, 2 }, b.getRow(2));

        Matrix ab = a * b;
        // a's rows (1, 1, 1) and (1, 1, 5) against b's column (0, 2, 2) give 4 and 0 + 2 + 5 * 2 =
        // 12.
        Assert.Equal(new double[,] { { 4, 4 }, { 12, 12 } }, ab.data);
        Assert.Equal(new double[,] { { 8, 8 }, { 24, 24 } }, (ab + ab).data);
        Matrix part = new Matrix(1, 2);
        part.getSubmatrix(1, 0, b);
        Assert.Equal(new double[,] { { 2, 2 } }, part.data);
        b.setColumn(1, new double[] { 7, 8, 9 });
        Assert.Equal(new double[] { 7, 8, 9 }, b.getColumn(1));

        // Mismatched shapes and a non-square inverse give an empty matrix instead of throwing.
        Assert.Equal(0, (a * a).rows);
        Assert.Equal(0, (a + b).cols);
        Assert.Equal(0, a.inverse().rows);
        Assert.Equal(5f, a.getValue(1, 2));
        // Reads outside the matrix, in either index, return -3.
        Assert.Equal(-3f, a.getValue(2, 0));
        Assert.Equal(-3f, a.getValue(0, 3));
    }

    [Fact]
    public void bodyMatricesFromTheScene()
    {
        GameObject obj = new GameObject("body");
        Rigidbody body = obj.AddComponent<Rigidbody>();
        body.mass = 3;
        body.inertiaTensor = new Vector3(1, 2, 4);
        body.transform.position = new Vector3(1, 0, 0);
        body.transform.rotation = Quaternion.Euler(0, 0, 90);
        ConfigurableJoint joint = obj.AddComponent<ConfigurableJoint>();
        joint.anchor = new Vector3(1, 0, 0);
        joint.slerpDrive = new JointDrive { positionSpring = 50 };

        Matrix M = Matrix.getM(obj);
        Assert.Equal(new double[] { 1, 2, 4, 3, 3, 3 }, new double[] { M.data[0, 0], M.data[1, 1], M.data[2, 2], M.data[3, 3], M.data[4, 4], M.data[5, 5] });
        Assert.Equal(new double[,] { { 50, 0, 0 }, { 0, 50, 0 }, { 0, 0, 50 } }, Matrix.getK(joint).data);
        Assert.Equal(new double[,] { { 1, 0, 0 }, { 0, 2, 0 }, { 0, 0, 3 } }, Matrix.getKbyVector(new Vector3(1, 2, 3)).data);
        // This is the skew matrix of (1, 2, 3): multiplying it by w gives (1, 2, 3) × w.
        Assert.Equal(new double[,] { { 0, -3, 2 }, { 3, 0, -1 }, { -2, 1, 0 } }, Matrix.getCrossProduct(new Vector3(1, 2, 3)).data);

        // A quarter turn about Z: x goes to y.
        Matrix rot = Matrix.getRotationFromTransform(obj);
        Assert.Equal(-1, rot.data[0, 1], 5);
        Assert.Equal(1, rot.data[1, 0], 5);
        // The anchor (1, 0, 0) lies at (1, 1, 0), one unit up from the body: the lower-left block is [(0, 1, 0)]x * rot.
        Matrix adj = Matrix.getAdj(joint, obj);
        Matrix expected = Matrix.getCrossProduct(new Vector3(0, 1, 0)) * rot;
        for (int r = 0; r < 3; r++)
        {
            for (int c = 0; c < 3; c++)
            {
                Assert.Equal(rot.data[r, c], adj.data[r, c], 5);
                Assert.Equal(rot.data[r, c], adj.data[r + 3, c + 3], 5);
                Assert.Equal(expected.data[r, c], adj.data[r + 3, c], 5);
                Assert.Equal(0, adj.data[r, c + 3]);
            }
        }
    }

    [Fact]
    public void jointHistoryIsWrittenToCsv()
    {
        GameObject obj = new GameObject("thighR");
        JointChara joint = new JointChara { mJoint = obj.AddComponent<ConfigurableJoint>() };
        joint.time_t.Add(7);
        joint.pos_relative.Add(new Vector3(0.5f, -1.25f, 0));
        joint.euler_angles.Add(new Vector3(10, 20.5f, 1 / 3f));
        joint.time_t.Add(8);
        joint.pos_relative.Add(new Vector3(1, 2, 3));
        joint.euler_angles.Add(new Vector3(4, 5, 6));
        joint.save_csv(2);
        // The file name joins the object's name and the argument. Each row is time, relative
        // position, then Euler angles, with 1/3 written to four decimals.
        Assert.Equal(new[] { "7;0.5;-1.25;0;10;20.5;0.3333;", "8;1;2;3;4;5;6;" }, csvLines("thighR_2"));

        joint.reset();
        joint.save_csv(3);
        // After reset the file is empty, which Trim and Split read as one empty line.
        Assert.Equal(new[] { "" }, csvLines("thighR_3"));
    }

    [Fact]
    public void logCallsReachUnitysLogger()
    {
        // MyLogHandler passes both calls on to Debug.unityLogger's handler, which Scene has
        // pointed at console.
        MyLogHandler handler = new MyLogHandler();
        new Logger(handler).Log("tag", "message");
        Exception error = new InvalidOperationException("fault");
        handler.LogException(error, null);
        Assert.Equal(new[] { "Log tag: message" }, console.lines);
        Assert.Same(error, Assert.Single(console.exceptions));
    }
}
