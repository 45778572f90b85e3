using System.Collections.Generic;
using System.IO;
using MyCharacter;
using MyJoint;
using MyMatrix;
using UnityEngine;
using Xunit;

// Unity's statics (Time.timeScale, Application.dataPath, the logger) are global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets its own Assets folder, as Unity's Application.dataPath, with the CSV folder the scripts
// write to; what the scripts log goes to console, in place of Unity's console.
public abstract class Scene : System.IDisposable
{
    /// <summary>
    /// The handler in place before the test; Dispose puts it back so later code logs there again.
    /// </summary>
    readonly ILogHandler unityConsole = Debug.unityLogger.logHandler;
    protected readonly LogCapture console = new LogCapture();

    protected Scene()
    {
        // A fresh temporary folder per test, so a CSV left by one test never shows up in another's
        // csvLines.
        Application.dataPath = Directory.CreateTempSubdirectory("Assets").FullName;
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "CSV"));
        Debug.unityLogger.logHandler = console;
    }

    public void Dispose()
    {
        Debug.unityLogger.logHandler = unityConsole;
    }

    /// <summary>
    /// Trim drops the trailing newline, so no empty last line; an empty file reads as a single
    /// empty string.
    /// </summary>
    protected static string[] csvLines(string name) =>
        File.ReadAllText(Path.Combine(Application.dataPath, "CSV", name + ".csv")).Trim().Split('\n');

    // A character of three parts in a chain: joint 0 free, joint 1 locked in X and Y.
    // Its six modes are firstMode, then the unit vectors e1 to e5; the six rigid ones before them are zero.
    protected static Character smallCharacter(double[] firstMode)
    {
        List<GameObject> objs = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            GameObject part = new GameObject("part" + i);
            part.AddComponent<Rigidbody>();
            part.transform.position = new Vector3(0, i, 0);
            objs.Add(part);
        }
        List<ConfigurableJoint> joints = new List<ConfigurableJoint>();
        List<JointChara> jointsChara = new List<JointChara>();
        for (int i = 1; i < 3; i++)
        {
            ConfigurableJoint joint = objs[i].AddComponent<ConfigurableJoint>();
            joint.connectedBody = objs[i - 1].GetComponent<Rigidbody>();
            joint.anchor = new Vector3(0, -0.5f, 0);
            joints.Add(joint);
            jointsChara.Add(new JointChara { mJoint = joint, mChild = objs[i - 1], mParent = objs[i], mIdChild = i - 1, mIdParent = i,
                mRotationDesired = Quaternion.Euler(0, 30 * i, 0), mKs = new Vector3(100, 100, 100) });
        }
        // Only joints[1], between part1 and part2, is locked.
        joints[1].angularXMotion = ConfigurableJointMotion.Locked;
        joints[1].angularYMotion = ConfigurableJointMotion.Locked;
        List<Quaternion> targets = new List<Quaternion> { Quaternion.Euler(10, 0, 0), Quaternion.Euler(0, 0, 20) };
        Character chara = new Character(objs, joints, targets, new List<Vector3>());
        chara.mJointsChara = jointsChara;
        // Columns 0 to 5 stay zero as the rigid modes; columns 6 to 11 are firstMode, then e1 to
        // e5 as rows 1 to 5.
        Matrix modes = new Matrix(6, 12);
        modes.setColumn(6, firstMode);
        double[] freqs = new double[12];
        for (int c = 7; c < 12; c++)
        {
            modes.data[c - 6, c] = 1;
            // Column 7 gets 1.5, up to column 11 at 5.5; column 6, firstMode's, keeps 0.
            freqs[c] = c - 5.5;
        }
        chara.setModesAndRealFrequencies(modes, freqs);
        return chara;
    }
}

// Stands where Unity's console is, to read what the scripts log.
public class LogCapture : ILogHandler
{
    public readonly List<string> lines = new List<string>();
    public readonly List<System.Exception> exceptions = new List<System.Exception>();

    public void LogFormat(LogType logType, Object context, string format, params object[] args) =>
        lines.Add(logType + " " + string.Format(format, args));

    public void LogException(System.Exception exception, Object context) => exceptions.Add(exception);
}
