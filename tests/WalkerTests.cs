/*
 * Sends the walker Unity's messages and checks the results. Awake turns off collisions between
 * every pair of its colliders. Start wires the Character to the 14 parts and 13 joints with their
 * drive settings, builds 39 vibration modes and writes them to All_Modes.csv. FixedUpdate calls
 * are counted in the modes text. Each test gets its own walker and its own Scene folder.
 */
using System;
using MyJoint;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The walker that the example builds, run as Unity runs it.
public class WalkerTests : Scene
{
    /// <summary>
    /// Derived field initializers run before the Scene constructor. That is harmless here because
    /// building the walker writes no file.
    /// </summary>
    readonly GameObject walker = WalkerScene.buildWalker();

    MakeModesVibrationCharaWalker scene => walker.GetComponent<MakeModesVibrationCharaWalker>();

    [Fact]
    public void awakeIgnoresCollisionsBetweenAllColliders()
    {
        walker.SendMessage("Awake");
        Collider[] colliders = walker.GetComponentsInChildren<Collider>();
        Assert.Equal(14, colliders.Length);
        foreach (Collider a in colliders)
        {
            foreach (Collider b in colliders)
            {
                // The loop also pairs each collider with itself, so Awake's ignore list must cover
                // those pairs too.
                Assert.True(Physics.GetIgnoreCollision(a, b));
            }
        }
    }

    [Fact]
    public void startConfiguresTheCharacter()
    {
        walker.SendMessage("Awake");
        walker.SendMessage("Start");
        Assert.Equal(14, scene.chara.mObjects.Count);
        Assert.Equal(13, scene.chara.mJoints.Count);
        Assert.Equal(13, scene.chara.mTarget.Count);
        Assert.Equal(13, scene.chara.mKs.Count);
        Assert.Same(scene.jointsChara, scene.chara.mJointsChara);
        Assert.Equal(13, scene.jointsChara.Count);
        foreach (JointChara joint in scene.jointsChara)
        {
            // The joint's own part is found at mIdParent and its connected body's part at
            // mIdChild.
            Assert.Same(joint.mJoint.gameObject, scene.chara.mObjects[joint.mIdParent]);
            Assert.Same(joint.mJoint.connectedBody.gameObject, scene.chara.mObjects[joint.mIdChild]);
            Assert.Equal(RotationDriveMode.Slerp, joint.mJoint.rotationDriveMode);
            Assert.Equal(20000f, joint.mJoint.slerpDrive.positionSpring);
            Assert.Equal(800f, joint.mJoint.slerpDrive.positionDamper);
            Assert.Equal(25000f, joint.mJoint.slerpDrive.maximumForce);
            Assert.Equal(joint.mRotationDesired, joint.mJoint.targetRotation);
        }
        JointChara shinR = scene.jointsChara.Find(j => j.mJoint.name == "shinR");
        Assert.Equal(Quaternion.Euler(35f, 0f, 0f), shinR.mJoint.targetRotation);
        Assert.Equal(new Vector3(500f, 10000f, 500f), shinR.mKs);
        Assert.Equal(new Vector3(5000f, 10000f, 5000f), scene.jointsChara.Find(j => j.mJoint.name == "footL").mKs);
    }

    [Fact]
    public void startBuildsTheVibrationModes()
    {
        walker.SendMessage("Awake");
        walker.SendMessage("Start");
        Assert.Equal(39, scene.chara.mNaturalModes.Count);
        double previous = 0;
        foreach (MyModes.Modes mode in scene.chara.mNaturalModes)
        {
            // Frequencies must rise strictly from above zero and stay finite.
            Assert.True(double.IsFinite(mode.fr) && mode.fr > previous, "fr " + mode.fr + " after " + previous);
            previous = mode.fr;
            Assert.Equal(39, mode.mode.Length);
            double length = 0;
            foreach (double v in mode.mode)
            {
                length += v * v;
            }
            Assert.Equal(1, length, 9);
            // The first entry larger than 0.01 in size must be positive, which fixes each mode's
            // sign.
            Assert.True(Array.Find(mode.mode, v => Math.Abs(v) > 0.01) > 0);
        }
        string[] rows = csvLines("All_Modes");
        Assert.Equal(39, rows.Length);
        // TrimEnd drops the last semicolon, so a row of 39 values splits into exactly 39 fields.
        Assert.All(rows, row => Assert.Equal(39, row.TrimEnd(';').Split(';').Length));
    }

    [Fact]
    public void framesAreCountedInTheModesText()
    {
        walker.SendMessage("Awake");
        walker.SendMessage("Start");
        for (int frame = 0; frame < 3; frame++)
        {
            walker.SendMessage("FixedUpdate");
        }
        walker.SendMessage("Update");
        Assert.Equal("2", scene.modes_actives.GetComponent<Text>().text);
    }
}
