/*
 * Checks the Matrix and Character math that the scripts rely on. Start inverts the identity, then
 * writes and logs it. Inverse and QR results are judged by products that must come out as identity
 * or zero. The planar constraint of joints locked in X and Y is checked the same way. Each test
 * runs in the Scene base, so files land in a fresh Assets/CSV folder and logs in console.
 */
using MyCharacter;
using MyMatrix;
using UnityEngine;
using Xunit;

public class NativeTests : Scene
{
    [Fact]
    public void startInvertsTheIdentityAndWritesIt()
    {
        new GameObject("walker").AddComponent<MakeModesVibrationCharaWalker>().gameObject.SendMessage("Start");
        Assert.Equal(new[] { "1;0;", "0;1;" }, csvLines("Matrix"));
        // Each entry starts with LogCapture's LogType prefix, and there is one log line per matrix
        // row.
        Assert.Equal(new[] { "Log Matrix: \n\t1\t0\n", "Log Matrix: \n\t0\t1\n" }, console.lines);
    }

    static void assertMatrix(double[,] expected, Matrix actual)
    {
        Assert.Equal(expected.GetLength(0), actual.rows);
        Assert.Equal(expected.GetLength(1), actual.cols);
        for (int r = 0; r < actual.rows; r++)
        {
            for (int c = 0; c < actual.cols; c++)
            {
                Assert.Equal(expected[r, c], actual.data[r, c], 9);
            }
        }
    }

    static double[,] identity(int n)
    {
        Matrix I = new Matrix(n, n);
        I.setIdentity();
        return I.data;
    }

    [Fact]
    public void nativeInverseAndQR()
    {
        Matrix a = new Matrix(3, 3);
        a.data = new double[,] { { 2, -1, 0 }, { 1, 3, 2 }, { 0, 5, -4 } };
        assertMatrix(identity(3), a * a.inverse());
        assertMatrix(identity(3), a.inverse() * a);

        Matrix g = new Matrix(4, 2);
        g.data = new double[,] { { 1, 2 }, { 0, 1 }, { 3, -1 }, { 1, 1 } };
        Matrix q = Matrix.getQFromQRFactoration(g);
        assertMatrix(identity(4), q.transpose() * q);
        // The columns of g lie in the span of Q's first two columns: the rest of Q is orthogonal to them.
        Matrix rest = new Matrix(4, 2);
        rest.getSubmatrix(0, 2, q);
        assertMatrix(new double[2, 2], rest.transpose() * g);
    }

    [Fact]
    public void jointsLockedInXAndYUseThePlanarConstraint()
    {
        Character chara = smallCharacter(new double[] { 1, 0, 0, 0, 0, 0 });
        chara.mJoints[0].angularXMotion = ConfigurableJointMotion.Locked;
        chara.mJoints[0].angularYMotion = ConfigurableJointMotion.Locked;

        Matrix N = chara.getN2D();
        Assert.Equal(18, N.rows);
        // The 18 rows are 6 per part for 3 parts, and each of the 2 joints removes 5, leaving 8
        // columns. G2D has 10 rows, so G2D * N must be a 10 by 8 zero.
        Assert.Equal(6 * 3 - 5 * 2, N.cols);
        assertMatrix(new double[10, 8], chara.getG2D() * N);
    }
}
