/*
 * Builds a jointed character from child objects found by name, drives each ConfigurableJoint
 * toward a preset pose with a per-group stiffness, and can compute the character's vibration
 * modes. Start runs the steps in a fixed order: it fills the static stiffness table, then the pose
 * angles. ConfigureCharacter then collects the body parts and the joint records into index-aligned
 * lists. Next a Character is built from those lists, and it is optionally given modes from a
 * native eigen solver. Awake turns off collisions among the character's own colliders. FixedUpdate
 * counts physics steps, and Update shows that count in a UI text.
 */
using UnityEngine;
using System;
using MyCharacter;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Demonstrations;
using Unity.MLAgents.Policies;

/// <summary>
/// Start must run before any use of chara, because chara is only built there.
/// </summary>
public class MakeModesVibrationCharaWalker : MonoBehaviour
{
    private List<GameObject> rootObjects = new List<GameObject>();
    /// <summary>
    /// Holds the joints in the order they were found; rootKs and jointsChara are appended in the
    /// same step, so index i refers to the same joint in all three lists.
    /// </summary>
    private List<ConfigurableJoint> rootJoints = new List<ConfigurableJoint>();
    private List<Quaternion> rootAngles = new List<Quaternion>();
    private List<Vector3> rootAnglesEuler = new List<Vector3>();
    private List<Vector3> rootKs = new List<Vector3>();
    public List<MyJoint.JointChara> jointsChara = new List<MyJoint.JointChara>();
    /// <summary>
    /// This list is static and shared by every instance, so each Start appends seven more entries.
    /// Indexes 0 to 6 keep the same values, because the same seven are appended each time.
    /// </summary>
    public static List<Vector3> rootDefaultKs = new List<Vector3>();

    public Character chara;
    public bool usekinematic;
    public bool usegravity;
    private bool default_normalized;
    private bool default_signal;
    private int active_mode;
    public bool build_modes;
    public Rigidbody root_body;
    private bool mode_incremental = false;
    public bool main_chara;
    private int paleta;

    private GameObject hips;
    private GameObject chest;
    private GameObject spine;
    private GameObject head;
    private GameObject thighL;
    private GameObject shinL;
    private GameObject footL;
    private GameObject thighR;
    private GameObject shinR;
    private GameObject footR;
    private GameObject forearmL;
    private GameObject armL;
    private GameObject forearmR;
    private GameObject armR;
    public bool individual_mode;
    public int mode_display = 0;

    public bool disable_fixed_root_body = true;

    public int maxTime = 3;
    /// <summary>
    /// Starts at -1 so the first FixedUpdate makes it 0.
    /// </summary>
    private int time_current = -1;
    public bool render_by_csv = false;
    public CanvasRenderer modes_actives;

    public static int palleta = 0;
    public Camera cam_0;
    public Camera cam_1;
    public Camera cam_2;
    public Camera cam_3;
    public Camera cam_4;
    public Camera cam_5;
    public Camera cam_6;
    public Camera cam_7;
    public Camera cam_8;
    public Camera cam_9;

    /// <summary>
    /// The native call takes row-major mass and stiffness arrays with their sizes. It returns a
    /// pointer that is read as n eigenvalues followed by n*n eigenvector entries, and the buffer is
    /// freed with MyMatrix.Matrix.release.
    /// </summary>
    [DllImport("/home/galdetia/Unity3D/ml-agents-release_3/Project/ProjectSettings/UnityPlusEigen")]
    public static extern IntPtr getEigenValuesAndVectors(int rowsM, int colsM, double[] pArrayM, int rowsK, int colsK, double[] pArrayK);

    int time_start;
    MyMatrix.Matrix modes;
    MyMatrix.Matrix saidaRede;
    private Color colorSelection;
    private Color colorBackground;

    void Start()
    {
        // Inverts and prints a 2x2 identity matrix; the result feeds nothing that follows.
        MyMatrix.Matrix m = new MyMatrix.Matrix(2, 2);
        m.setIdentity();
        m.inverse();
        m.print("Matrix", true);
        // The order matters: ConfigureCharacter, called from setPoseDefault, indexes
        // rootDefaultKs, so the table must exist first. buildCharacter needs the lists that
        // ConfigureCharacter filled, and buildModesVibration needs chara.
        VerifyKS();
        setPoseDefault();
        buildCharacter();
        if (build_modes)
        {
            buildModesVibration();
        }
    }

    /// <summary>
    /// Fills the seven stiffness groups that ConfigureCharacter picks by index_i: 0 spine and
    /// chest, 1 head, 2 upper arms, 3 lower arms, 4 thighs, 5 shins, 6 feet. For example, thighR
    /// gets index 4, so (500, 10000, 500).
    /// </summary>
    void VerifyKS()
    {
        rootDefaultKs.Add(new Vector3(1000f, 10000f, 1000f));
        rootDefaultKs.Add(new Vector3(1000f, 10000f, 1000f));
        rootDefaultKs.Add(new Vector3(2500f, 10000f, 2500f));
        rootDefaultKs.Add(new Vector3(1000f, 10000f, 1000f));
        rootDefaultKs.Add(new Vector3(500f, 10000f, 500f));
        rootDefaultKs.Add(new Vector3(500f, 10000f, 500f));
        rootDefaultKs.Add(new Vector3(5000f, 10000f, 5000f));
    }

    void setPoseGravidadeZero()
    {
        // Only rootAngles is replaced here, with ten rotations; the other lists are left as they
        // are before ConfigureCharacter runs.
        rootAngles.Clear();
        rootAngles.Add(Quaternion.Euler(39f, 36f, -36f));// spine
        rootAngles.Add(Quaternion.Euler(-39f, -36f, -36f));// chest
        rootAngles.Add(Quaternion.Euler(-131f, -92f, 122f));// head
        rootAngles.Add(Quaternion.Euler(131f, 92f, 122f));// rarm
        rootAngles.Add(Quaternion.Euler(12f, 9f, 52f));// larm
        rootAngles.Add(Quaternion.Euler(-12f, -9f, -52f));// rforearm

        rootAngles.Add(Quaternion.Euler(-20f, 14f, -47f));// lforearm
        rootAngles.Add(Quaternion.Euler(20f, -14f, -47f));// rthigh

        rootAngles.Add(Quaternion.Euler(0f, 0f, -69f));// lthigh
        rootAngles.Add(Quaternion.Euler(0f, 0f, -69f));// rshin

        ConfigureCharacter();
    }

    void setPoseDefault()
    {
        // Clears every list so that ConfigureCharacter rebuilds them from empty rather than
        // appending to an earlier build.
        rootObjects.Clear();
        rootJoints.Clear();
        rootAngles.Clear();
        jointsChara.Clear();
        rootAnglesEuler.Clear();
        // Indexes 0 to 12 here match the rootAngles[i] lookups in ConfigureCharacter, so the order
        // of these entries must not change.
        rootAngles.Add(Quaternion.Euler(0f, 0f, 0f));// spine
        rootAngles.Add(Quaternion.Euler(0f, 0f, 0f));// chest
        rootAngles.Add(Quaternion.Euler(0f, 0f, 0f));// head
        rootAngles.Add(Quaternion.Euler(20f, 80f, 0f));// rarm
        rootAngles.Add(Quaternion.Euler(20f, -80f, 0f));// larm
        rootAngles.Add(Quaternion.Euler(95f, 0f, 0f));// rforearm

        rootAngles.Add(Quaternion.Euler(95f, 0f, 0f));// lforearm
        rootAngles.Add(Quaternion.Euler(-15f, 5f, 0f));// rthigh

        rootAngles.Add(Quaternion.Euler(-15f, -5f, 0f));// lthigh
        rootAngles.Add(Quaternion.Euler(35f, 0f, 0f));// rshin

        rootAngles.Add(Quaternion.Euler(35f, 0f, 0f));// lshin
        rootAngles.Add(Quaternion.Euler(0f, 0f, 0f));// rfoot

        rootAngles.Add(Quaternion.Euler(0f, 0f, 0f));// lfoot


        //rootAnglesEuler
        rootAnglesEuler.Add(new Vector3(0f, 0f, 0f));// spine
        rootAnglesEuler.Add(new Vector3(0f, 0f, 0f));// chest
        rootAnglesEuler.Add(new Vector3(0f, 0f, 0f));// head
        rootAnglesEuler.Add(new Vector3(20f, 80f, 0f));// rarm
        rootAnglesEuler.Add(new Vector3(20f, -80f, 0f));// larm
        rootAnglesEuler.Add(new Vector3(95f, 0f, 0f));// rforearm

        rootAnglesEuler.Add(new Vector3(95f, 0f, 0f));// lforearm
        rootAnglesEuler.Add(new Vector3(-15f, 5f, 0f));// rthigh

        rootAnglesEuler.Add(new Vector3(-15f, -5f, 0f));// lthigh
        rootAnglesEuler.Add(new Vector3(35f, 0f, 0f));// rshin

        rootAnglesEuler.Add(new Vector3(35f, 0f, 0f));// lshin
        rootAnglesEuler.Add(new Vector3(0f, 0f, 0f));// rfoot

        rootAnglesEuler.Add(new Vector3(0f, 0f, 0f));// lfoot

        ConfigureCharacter();
    }

    void buildCharacter()
    {
        // Passes the lists filled by ConfigureCharacter; if that method found no full set of body
        // parts, they are empty.
        chara = new Character(rootObjects, rootJoints, rootAngles, rootKs);
        chara.mJointsChara = jointsChara;
    }

    void buildModesVibration()
    {
        // With render_by_csv set, no modes are computed and chara keeps none.
        if (render_by_csv)
        {
            return;
        }
        MyMatrix.Matrix mat_mod;
        double[] vetor_freq;
        MyMatrix.Matrix mass = chara.getM();
        MyMatrix.Matrix n = chara.getN();
        MyMatrix.Matrix nt = n.transpose();
        MyMatrix.Matrix ks = chara.getK();
        MyMatrix.Matrix rt = chara.getRt();
        MyMatrix.Matrix rtt = rt.transpose();
        // Projects the mass and stiffness through N into reduced matrices: M = Nᵀ·Mass·N and K =
        // Nᵀ·Rt·Ks·Rtᵀ·N.
        MyMatrix.Matrix M = nt * mass * n;
        MyMatrix.Matrix K = nt * rt * ks * rtt * n;
        // Flattens row-major so that element (a, b) sits at a*cols + b. For example, with 3
        // columns, (1, 2) lands at index 5.
        double[] m = new double[M.cols * M.rows];
        for (int a = 0; a < M.rows; a++)
        {
            for (int b = 0; b < M.cols; b++)
            {
                m[a * M.cols + b] = M.data[a, b];
            }
        }
        double[] k = new double[K.cols * K.rows];
        for (int a = 0; a < K.rows; a++)
        {
            for (int b = 0; b < K.cols; b++)
            {
                k[a * K.cols + b] = K.data[a, b];
            }
        }
        IntPtr ptr = getEigenValuesAndVectors(M.rows, M.cols, m, K.rows, K.cols, k);
        // The buffer holds n eigenvalues followed by an n-by-n eigenvector block, so n + n² values
        // in total. It is copied out before the native memory is released.
        double[] eigenvec_eigenval = new double[M.rows + M.rows * M.rows];
        Marshal.Copy(ptr, eigenvec_eigenval, 0, M.rows + M.rows * M.rows);
        MyMatrix.Matrix.release(ptr);
        mat_mod = new MyMatrix.Matrix(M.rows, M.rows);
        vetor_freq = new double[M.rows];
        for (int a = 0; a < M.rows; a++)
        {
            // Treats each eigenvalue as a squared angular frequency and converts it to hertz. For
            // example, an eigenvalue of 4π² ≈ 39.48 gives sqrt = 2π and 1 Hz.
            vetor_freq[a] = System.Math.Sqrt(eigenvec_eigenval[a]) / (2 * System.Math.PI);

        }
        for (int a = 0; a < M.rows; a++)
        {
            for (int b = 0; b < M.rows; b++)
            {
                // Reads the eigenvector block row-major after the n eigenvalues. For example, with
                // n = 4, entry (1, 2) comes from index 4 + 4 + 2 = 10.
                mat_mod.setValue(a, b, eigenvec_eigenval[M.rows + a * M.rows + b]);
            }
        }
        // Maps the reduced mode shapes back through Rtᵀ·N before handing them to chara together
        // with the frequencies.
        MyMatrix.Matrix modes = rtt * n * mat_mod;
        chara.setModesAndRealFrequencies(modes, vetor_freq);
    }

    void printEigenValues()
    {

    }

    void ConfigureCharacter()
    {
        // Scans this object and all of its descendants by name. If two parts share a name, the
        // last one found wins.
        foreach (Transform part in this.GetComponentsInChildren<Transform>())
        {
            switch (part.name)
            {
                case "hips":
                    hips = part.gameObject;
                    root_body = hips.GetComponent<Rigidbody>();
                    break;
                case "spine":
                    spine = part.gameObject;
                    break;
                case "head":
                    head = part.gameObject;
                    break;
                case "chest":
                    chest = part.gameObject;
                    break;
                case "thighL":
                    thighL = part.gameObject;
                    break;
                case "thighR":
                    thighR = part.gameObject;
                    break;
                case "shinR":
                    shinR = part.gameObject;
                    break;
                case "shinL":
                    shinL = part.gameObject;
                    break;
                case "footR":
                    footR = part.gameObject;
                    break;
                case "footL":
                    footL = part.gameObject;
                    break;
                case "upper_arm_R":
                    armR = part.gameObject;
                    break;
                case "upper_arm_L":
                    armL = part.gameObject;
                    break;
                case "lower_arm_R":
                    forearmR = part.gameObject;
                    break;
                case "lower_arm_L":
                    forearmL = part.gameObject;
                    break;
            }
        }
        // The lists are filled only when all fourteen parts were found; otherwise they stay as
        // they were.
        if (hips != null && chest != null && spine != null && head != null &&
            thighL != null && shinL != null && footL != null &&
            thighR != null && footR != null && shinR != null &&
            forearmL != null && armL != null && forearmR != null && armR != null)
        {
            // This order fixes the indexes that mIdChild and mIdParent refer to.
            rootObjects.Add(hips);
            rootObjects.Add(spine);
            rootObjects.Add(chest);
            rootObjects.Add(head);
            rootObjects.Add(forearmR);
            rootObjects.Add(forearmL);
            rootObjects.Add(armR);
            rootObjects.Add(armL);
            rootObjects.Add(thighR);
            rootObjects.Add(thighL);
            rootObjects.Add(shinR);
            rootObjects.Add(shinL);
            rootObjects.Add(footR);
            rootObjects.Add(footL);

            for (int i = 0; i < rootObjects.Count; i++)
            {
                GameObject node = rootObjects[i];
                Rigidbody rb = node.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // Applies the inspector's kinematic and gravity choices to every part that has
                    // a Rigidbody, whether or not it has a joint.
                    rb.isKinematic = usekinematic;
                    rb.useGravity = usegravity;
                }
                if (node.GetComponent<ConfigurableJoint>() != null)
                {
                    ConfigurableJoint joint_node = node.GetComponent<ConfigurableJoint>();
                    // The Slerp mode makes the slerpDrive set below the drive that acts on
                    // targetRotation.
                    joint_node.rotationDriveMode = RotationDriveMode.Slerp;
                    int index_i = -1;
                    MyJoint.JointChara joint = new MyJoint.JointChara();
                    joint.mJoint = joint_node;
                    joint.mChild = joint_node.connectedBody.gameObject;
                    joint.mParent = joint_node.gameObject;
                    // FindIndex gives -1 when the body is not one of the fourteen parts.
                    joint.mIdChild = rootObjects.FindIndex(d => d == joint.mChild);
                    joint.mIdParent = rootObjects.FindIndex(d => d == joint.mParent);
                    // Defaults to the first pose entry; a matching name and connected-body pair
                    // below overrides it.
                    joint.mRotationDesired = rootAngles[0];
                    joint.mRotationDesiredEuler = rootAnglesEuler[0];

                    // The non-short-circuit & evaluates both name checks; each joint is matched by
                    // its own name together with the name of its connected body.
                    if (node.name == "spine" & joint_node.connectedBody.name == "hips")
                    {

                        joint_node.targetRotation = rootAngles[0];
                        joint.mRotationDesired = rootAngles[0];
                        joint.mRotationDesiredEuler = rootAnglesEuler[0];
                        index_i = 0;
                    }
                    if (node.name == "chest" & joint_node.connectedBody.name == "spine")
                    {

                        joint_node.targetRotation = rootAngles[1];
                        joint.mRotationDesired = rootAngles[1];
                        joint.mRotationDesiredEuler = rootAnglesEuler[1];
                        index_i = 0;
                    }
                    if (node.name == "head" & joint_node.connectedBody.name == "chest")
                    {

                        joint_node.targetRotation = rootAngles[2];
                        joint.mRotationDesired = rootAngles[2];
                        joint.mRotationDesiredEuler = rootAnglesEuler[2];
                        index_i = 1;
                    }
                    if (node.name == "upper_arm_R" & joint_node.connectedBody.name == "chest")
                    {

                        joint_node.targetRotation = rootAngles[3];
                        joint.mRotationDesired = rootAngles[3];
                        joint.mRotationDesiredEuler = rootAnglesEuler[3];
                        index_i = 2;
                    }
                    if (node.name == "upper_arm_L" & joint_node.connectedBody.name == "chest")
                    {

                        joint_node.targetRotation = rootAngles[4];
                        joint.mRotationDesired = rootAngles[4];
                        joint.mRotationDesiredEuler = rootAnglesEuler[4];
                        index_i = 2;
                    }
                    if (node.name == "lower_arm_R" & joint_node.connectedBody.name == "upper_arm_R")
                    {

                        joint_node.targetRotation = rootAngles[5];
                        joint.mRotationDesired = rootAngles[5];
                        joint.mRotationDesiredEuler = rootAnglesEuler[5];
                        index_i = 3;
                    }
                    if (node.name == "lower_arm_L" & joint_node.connectedBody.name == "upper_arm_L")
                    {

                        joint_node.targetRotation = rootAngles[6];
                        joint.mRotationDesired = rootAngles[6];
                        joint.mRotationDesiredEuler = rootAnglesEuler[6];
                        index_i = 3;
                    }
                    if (node.name == "thighR" & joint_node.connectedBody.name == "hips")
                    {

                        joint_node.targetRotation = rootAngles[7];
                        joint.mRotationDesired = rootAngles[7];
                        joint.mRotationDesiredEuler = rootAnglesEuler[7];
                        index_i = 4;
                    }
                    if (node.name == "thighL" & joint_node.connectedBody.name == "hips")
                    {

                        joint_node.targetRotation = rootAngles[8];
                        joint.mRotationDesired = rootAngles[8];
                        joint.mRotationDesiredEuler = rootAnglesEuler[8];
                        index_i = 4;
                    }
                    if (node.name == "shinR" & joint_node.connectedBody.name == "thighR")
                    {

                        joint_node.targetRotation = rootAngles[9];
                        joint.mRotationDesired = rootAngles[9];
                        joint.mRotationDesiredEuler = rootAnglesEuler[9];
                        index_i = 5;
                    }
                    if (node.name == "shinL" & joint_node.connectedBody.name == "thighL")
                    {

                        joint_node.targetRotation = rootAngles[10];
                        joint.mRotationDesired = rootAngles[10];
                        joint.mRotationDesiredEuler = rootAnglesEuler[10];
                        index_i = 5;
                    }
                    if (node.name == "footR" & joint_node.connectedBody.name == "shinR")
                    {

                        joint_node.targetRotation = rootAngles[11];
                        joint.mRotationDesired = rootAngles[11];
                        joint.mRotationDesiredEuler = rootAnglesEuler[11];
                        index_i = 6;
                    }
                    if (node.name == "footL" & joint_node.connectedBody.name == "shinL")
                    {

                        joint_node.targetRotation = rootAngles[12];
                        joint.mRotationDesired = rootAngles[12];
                        joint.mRotationDesiredEuler = rootAnglesEuler[12];
                        index_i = 6;
                    }
                    // Every joint gets the same spring, damper and force limit; the stiffness
                    // groups only differ in mKs and rootKs.
                    JointDrive jd = new JointDrive { positionSpring = 20000f, positionDamper = 800f, maximumForce = 25000f };
                    joint_node.slerpDrive = jd;
                    rootJoints.Add(joint_node);
                    // rootKs, rootJoints and jointsChara grow together here, which keeps them
                    // index-aligned.
                    rootKs.Add(rootDefaultKs[index_i]);
                    joint.mKs = rootDefaultKs[index_i];
                    jointsChara.Add(joint);
                }
            }
        }
    }

    void Awake()
    {
        Collider[] allColliders = GetComponentsInChildren<Collider>();
        for (int i = 0; i < allColliders.Length; ++i)
        {
            // Starting at ii = i visits each pair once, including a collider with itself, so n
            // colliders make n(n+1)/2 calls. For example, 14 colliders make 105 calls.
            for (int ii = i; ii < allColliders.Length; ++ii)
            {
                Physics.IgnoreCollision(allColliders[i], allColliders[ii]);
            }
        }
    }

    void FixedUpdate()
    {
        // Counts physics steps since Start; show_values_ks reads this counter.
        time_current++;
    }

    void check_change_ks()
    {
    }

    /// <summary>
    /// Needs a Text component on the same object as modes_actives. It shows the step count modulo
    /// 400, so at step 1205 it shows 5.
    /// </summary>
    public void show_values_ks()
    {
        if (modes_actives != null)
        {
            // Nothing is shown until VerifyKS has filled the static table.
            if (rootDefaultKs.Count > 0)
            {
                modes_actives.GetComponent<Text>().text = string.Format("{0:###}", time_current % 400);
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Refreshes the displayed counter every rendered frame, separately from the physics steps
        // that advance it.
        show_values_ks();
    }
}
