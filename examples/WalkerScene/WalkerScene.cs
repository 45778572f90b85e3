// Does Unity's part for the walker scene: builds the walker ragdoll, sets the inspector fields,
// sends Awake and Start, then runs one frame per command-line argument, the argument being the
// key pressed in that frame (0 to 9; anything else presses no key).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using MLAgentsExamples;

public static class WalkerScene
{
    // name, parent, position, mass, inertia tensor, joint anchor (in the part's own space)
    static readonly (string, string, Vector3, float, Vector3, Vector3)[] parts =
    {
        ("hips", null, new Vector3(0f, 1.0f, 0f), 15f, new Vector3(0.15f, 0.18f, 0.12f), new Vector3()),
        ("spine", "hips", new Vector3(0f, 1.2f, 0f), 10f, new Vector3(0.10f, 0.12f, 0.08f), new Vector3(0f, -0.1f, 0f)),
        ("chest", "spine", new Vector3(0f, 1.4f, 0f), 12f, new Vector3(0.14f, 0.16f, 0.10f), new Vector3(0f, -0.1f, 0f)),
        ("head", "chest", new Vector3(0f, 1.7f, 0f), 5f, new Vector3(0.03f, 0.03f, 0.03f), new Vector3(0f, -0.15f, 0f)),
        ("upper_arm_R", "chest", new Vector3(0.3f, 1.4f, 0f), 2.5f, new Vector3(0.02f, 0.004f, 0.02f), new Vector3(0f, 0.15f, 0f)),
        ("upper_arm_L", "chest", new Vector3(-0.3f, 1.4f, 0f), 2.5f, new Vector3(0.02f, 0.004f, 0.02f), new Vector3(0f, 0.15f, 0f)),
        ("lower_arm_R", "upper_arm_R", new Vector3(0.3f, 1.1f, 0f), 1.5f, new Vector3(0.01f, 0.002f, 0.01f), new Vector3(0f, 0.15f, 0f)),
        ("lower_arm_L", "upper_arm_L", new Vector3(-0.3f, 1.1f, 0f), 1.5f, new Vector3(0.01f, 0.002f, 0.01f), new Vector3(0f, 0.15f, 0f)),
        ("thighR", "hips", new Vector3(0.1f, 0.7f, 0f), 7f, new Vector3(0.1f, 0.02f, 0.1f), new Vector3(0f, 0.2f, 0f)),
        ("thighL", "hips", new Vector3(-0.1f, 0.7f, 0f), 7f, new Vector3(0.1f, 0.02f, 0.1f), new Vector3(0f, 0.2f, 0f)),
        ("shinR", "thighR", new Vector3(0.1f, 0.3f, 0f), 4f, new Vector3(0.05f, 0.01f, 0.05f), new Vector3(0f, 0.2f, 0f)),
        ("shinL", "thighL", new Vector3(-0.1f, 0.3f, 0f), 4f, new Vector3(0.05f, 0.01f, 0.05f), new Vector3(0f, 0.2f, 0f)),
        ("footR", "shinR", new Vector3(0.1f, 0.05f, 0.05f), 1f, new Vector3(0.005f, 0.005f, 0.002f), new Vector3(0f, 0.05f, -0.05f)),
        ("footL", "shinL", new Vector3(-0.1f, 0.05f, 0.05f), 1f, new Vector3(0.005f, 0.005f, 0.002f), new Vector3(0f, 0.05f, -0.05f)),
    };

    /// <summary>
    /// Creates one GameObject per row of parts, each a direct child of the WalkerRagdoll root with
    /// a Rigidbody and a CapsuleCollider. The parent column only chooses the joint's connected
    /// body, not the transform hierarchy. Rows must list a parent before its children, because the
    /// lookup below only sees bodies already built.
    /// </summary>
    public static GameObject buildWalker()
    {
        GameObject walker = new GameObject("WalkerRagdoll");
        foreach (var (name, parent, position, mass, inertia, anchor) in parts)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(walker.transform);
            part.transform.position = position;
            Rigidbody body = part.AddComponent<Rigidbody>();
            body.mass = mass;
            body.inertiaTensor = inertia;
            part.AddComponent<CapsuleCollider>();
            if (parent != null)
            {
                ConfigurableJoint joint = part.AddComponent<ConfigurableJoint>();
                // Searches every body under the root by GameObject name. For example, spine gets
                // the hips body. Array.Find gives null when no name matches.
                joint.connectedBody = Array.Find(walker.GetComponentsInChildren<Rigidbody>(), b => b.name == parent);
                joint.anchor = anchor;
            }
        }
        // This object is not parented to the walker, so it is outside the walker's children. The
        // script reaches its Text through the CanvasRenderer put on the same object, the way Main
        // reads it when printing.
        GameObject modesActives = new GameObject("modes_actives");
        modesActives.AddComponent<Text>();
        MakeModesVibrationCharaWalker scene = walker.AddComponent<MakeModesVibrationCharaWalker>();
        scene.build_modes = true;
        scene.modes_actives = modesActives.AddComponent<CanvasRenderer>();
        // The component sits on the walker itself, so the Update messages sent to the walker reach
        // it and the number keys change Time.timeScale.
        walker.AddComponent<AdjustTrainingTimescale>();
        return walker;
    }

    static void Main(string[] args)
    {
        // The path is resolved against the working directory, so the program must run from the
        // folder that holds src. The scripts' CSV files then land in src/Assets/CSV.
        Application.dataPath = Path.GetFullPath("src/Assets");
        GameObject walker = buildWalker();
        MakeModesVibrationCharaWalker scene = walker.GetComponent<MakeModesVibrationCharaWalker>();
        // SendMessage reaches only components on the root object, not those on the parts, and
        // Awake is sent before Start as in Unity.
        walker.SendMessage("Awake");
        walker.SendMessage("Start");
        for (int frame = 0; frame < args.Length; frame++)
        {
            // A digit argument such as 5 presses KeyCode.Alpha0 + 5, which is Alpha5 (53).
            // Arguments such as 12 or x press nothing.
            bool digit = args[frame].Length == 1 && char.IsDigit(args[frame][0]);
            // The key stays down for both messages of this frame and is replaced in the next, so
            // each argument lasts one frame.
            Input.SetKeyDown(digit ? KeyCode.Alpha0 + (args[frame][0] - '0') : KeyCode.None);
            // FixedUpdate comes before Update, one of each per frame.
            walker.SendMessage("FixedUpdate");
            walker.SendMessage("Update");
            Console.WriteLine("frame {0}: key {1}, Time.timeScale {2}, modes_actives \"{3}\"",
                frame + 1, args[frame], Time.timeScale, scene.modes_actives.GetComponent<Text>().text);
        }
        // This is printed after the last frame, so a run with no arguments still shows the modes
        // that Start built.
        Console.WriteLine("chara.mNaturalModes: {0} modes", scene.chara.mNaturalModes.Count);
        for (int i = 0; i < scene.chara.mNaturalModes.Count; i++)
        {
            Console.WriteLine("mode {0}: fr {1:0.####} Hz", i, scene.chara.mNaturalModes[i].fr);
        }
        Console.WriteLine("CSV files in {0}", Path.Combine(Application.dataPath, "CSV"));
    }
}
