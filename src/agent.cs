using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;


/// <summary>
/// Agent class for training HELM to climb stairs.
/// </summary>
public class agent : Agent
{
    #region Parameters

    //========================================================================================
    
    // Observations Parameters
    [Header("Observations")]
    [SerializeField, Space(10)] private float SprawlAngle; // O1 - (i)
    [SerializeField] private float FBEMAngle; // O2 - (ii)
    [SerializeField] private float PitchAngle; // O3 - (iii)
    [SerializeField] private float DistanceToStepInMM; // O4 - (iv)
    [SerializeField] private float StepHeightInMM; // O5 - (v)

    private float normalizedSprawl; // Normalization of Sprawl angle [0,1]
    private float normalizedFBEM; // Normalization of FBEM angle [0,1]
    private float normalizedPitchAngle; // Normalization of Pitch angle [0,1]
    private float normalizedDistance; // Normalization of distance to step [0,1]
    private float normalizedStep; // Normalization of step height [0,1]


    //========================================================================================

    // Action Parameters
    [Header("Actions")]
    [SerializeField, Space(20)] private float DriveThrottle; // A1 - (i)
    [SerializeField] private float SprawlChange; // A2 - (ii)
    [SerializeField] private float FBEMChange; // A3 - (iii)


    //========================================================================================

    // Rewards
    [Header("Rewards")]
    [SerializeField, Space(20)] private float DrivingReward;
    [SerializeField] private float FBEMReward;
    [SerializeField] private float SprawlReward;


    //========================================================================================

    // Constants
    private const float InitialSprawlAngle = 0; // Initial sprawl angle. Unit: Degree
    private const float InitialFBEMAngle = 0; // Initial FBEM angle. Unit: Degree
    /// <summary>
    /// Both distances are given in millimetres and divided by 1000 so they are stored in metres,
    /// matching Unity units.
    /// </summary>
    private const float StepOffset = 95.876f / 1000f; // Step offset from front wheel. Unit: m
    private const float InitialDistanceToStair = 55.876f / 1000f; // Initial distance to the stair. Unit: m
    private const float SprawlSpring = 10; // Spring stiffness for sprawl joint. Unit: N/m
    private const float SprawlDamper = 0.33f; // Damping coefficient for sprawl joint. Unit: N*s/m
    private const float FBEMSpring = 10; // Spring stiffness for FBEM joint. Unit: N/m
    private const float FBEMDamper = 0.33f; // Damping coefficient for FBEM joint. Unit: N*s/m
    private const float DriveMaxTorque = 10; // Maximum drive torque for the track wheels. Unit: N*m
    private const float MaxWheelVel = 1548.0f; // Maximum angular velocity for track wheels. Unit: degree/s.

    //========================================================================================

    // GameObjects
    [Header("GameObjects")]
    [SerializeField, Space(20)] private GameObject Step;
    [SerializeField] private Rigidbody FrontWheel;
    [SerializeField] private Rigidbody Wheel1;
    [SerializeField] private Rigidbody Wheel2;
    [SerializeField] private Rigidbody Wheel3;
    [SerializeField] private Rigidbody Wheel4;
    [SerializeField] private Rigidbody Wheel5;
    [SerializeField] private Rigidbody LeftLeg;
    [SerializeField] private Rigidbody RightLeg;
    [SerializeField] private Rigidbody Leftfoot;
    [SerializeField] private Rigidbody Rightfoot;
    [SerializeField] private Rigidbody RodLB;
    [SerializeField] private Rigidbody RodLF;
    [SerializeField] private Rigidbody RodRB;
    [SerializeField] private Rigidbody RodRF;
    [SerializeField] private Rigidbody RSTAR;

    /// <summary>
    /// The number of extra action calls a terminal condition waits before the episode ends. The
    /// flag field counts up to this value.
    /// </summary>
    private const int DecisionPeriod = 5;

    #endregion

    private float TargetSprawlAngle; // Target angle for sprawl joint
    private float TargetFBEMAngle; // Target angle for FBEM joint

    // Arrays of HingeJoint components of the reconfigurable mechanisms and wheels
    [SerializeField] HingeJoint[] LeftWheels = new HingeJoint[3];
    [SerializeField] HingeJoint[] RightWheels = new HingeJoint[3];
    [SerializeField] HingeJoint[] MechanismsJoints = new HingeJoint[6];
    HingeJoint[] hingeJoints;

    #region Initialize functions

    /// <summary>
    /// The indices depend on the order GetComponentsInChildren returns joints, which is a
    /// depth-first walk of the hierarchy. Reordering, adding or removing child objects with a
    /// HingeJoint moves these indices and silently rebinds wheels and mechanisms.
    /// </summary>
    void GetJoints()
    {
        // This needs at least 15 HingeJoints under the agent, because index 14 is read below.
        // Indices 5, 7 and 13 are left unassigned.
        hingeJoints = GetComponentsInChildren<HingeJoint>();
        LeftWheels[0] = hingeJoints[1];
        LeftWheels[1] = hingeJoints[2];
        LeftWheels[2] = hingeJoints[3];
        RightWheels[0] = hingeJoints[9];
        RightWheels[1] = hingeJoints[10];
        RightWheels[2] = hingeJoints[11];
        MechanismsJoints[0] = hingeJoints[0];
        MechanismsJoints[1] = hingeJoints[8];
        MechanismsJoints[2] = hingeJoints[4];
        MechanismsJoints[3] = hingeJoints[6];
        MechanismsJoints[4] = hingeJoints[12];
        MechanismsJoints[5] = hingeJoints[14];
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the old joints still exist while
    /// CreateJoints adds new ones. The arrays are overwritten straight afterwards, so later code
    /// never touches the old components.
    /// </summary>
    void DestroyJoints()
    {
        Destroy(MechanismsJoints[0]);
        Destroy(MechanismsJoints[1]);
        Destroy(MechanismsJoints[2]);
        Destroy(MechanismsJoints[3]);
        Destroy(MechanismsJoints[4]);
        Destroy(MechanismsJoints[5]);
        Destroy(LeftWheels[0]);
        Destroy(LeftWheels[1]);
        Destroy(LeftWheels[2]);
        Destroy(RightWheels[0]);
        Destroy(RightWheels[1]);
        Destroy(RightWheels[2]);
    }

    /// <summary>
    /// This rebuilds every mechanism and wheel hinge at a fixed anchor, giving each episode the
    /// same joint geometry whatever pose the previous episode ended in. The child indices fix the
    /// required order of children under the agent and under each mechanism.
    /// </summary>
    void CreateJoints()
    {
        // Reconfigurable mechanisms
        GameObject REM1 = transform.GetChild(1).gameObject;
        GameObject REM2 = transform.GetChild(2).gameObject;
        GameObject REM1PMA = REM1.transform.GetChild(5).gameObject;
        GameObject REM1PMP = REM1.transform.GetChild(6).gameObject;
        GameObject REM2PMA = REM2.transform.GetChild(5).gameObject;
        GameObject REM2PMP = REM2.transform.GetChild(6).gameObject;
        GameObject REM1RA = REM1.transform.GetChild(1).gameObject;
        GameObject REM1RB = REM1.transform.GetChild(2).gameObject;
        GameObject REM1RC = REM1.transform.GetChild(3).gameObject;
        GameObject REM1RD = REM1.transform.GetChild(4).gameObject;
        GameObject REM2RA = REM2.transform.GetChild(1).gameObject;
        GameObject REM2RB = REM2.transform.GetChild(2).gameObject;
        GameObject REM2RC = REM2.transform.GetChild(3).gameObject;
        GameObject REM2RD = REM2.transform.GetChild(4).gameObject;

        // Create (recreate) joints to the reconfigurable mechanisms
        Quaternion LocalRotate10 = REM1.transform.localRotation;
        LocalRotate10.eulerAngles = new Vector3(0, 0, 0);
        REM1.transform.localRotation = LocalRotate10;
        HingeJoint REM1_joint = REM1.AddComponent<HingeJoint>();
        REM1_joint.connectedBody = GetComponent<Rigidbody>();
        // Auto-configuration is off so the connected anchor stays at the fixed point below and
        // does not follow wherever the body currently sits.
        REM1_joint.autoConfigureConnectedAnchor = false;
        REM1_joint.connectedAnchor = new Vector3(-0.028575f, 0.08390107f, -0.029126f);
        // Infinite break limits mean these joints never break under load during training.
        REM1_joint.breakForce = Mathf.Infinity;
        REM1_joint.breakTorque = Mathf.Infinity;
        REM1_joint.anchor = new Vector3(0, 0, 0);
        REM1_joint.axis = new Vector3(0, 0, -1);
        MechanismsJoints[0] = REM1_joint;
        
        Quaternion LocalRotate20 = REM2.transform.localRotation;
        LocalRotate20.eulerAngles = new Vector3(0, 0, 0);
        REM2.transform.localRotation = LocalRotate20;
        HingeJoint REM2_joint = REM2.AddComponent<HingeJoint>();
        REM2_joint.connectedBody = GetComponent<Rigidbody>();
        REM2_joint.autoConfigureConnectedAnchor = false;
        REM2_joint.connectedAnchor = new Vector3(0.028575f, 0.083901f, -0.029126f);
        REM2_joint.breakForce = Mathf.Infinity;
        REM2_joint.breakTorque = Mathf.Infinity;
        REM2_joint.anchor = new Vector3(0, 0, 0);
        // The axis is opposite to the one on REM1, so the same positive target angle moves the two
        // mirrored sides symmetrically.
        REM2_joint.axis = new Vector3(0, 0, 1);
        MechanismsJoints[1] = REM2_joint;


        // The PMA and PMP joints both take the FBEM spring in Configuration, so they are zeroed
        // and rebuilt together.
        Quaternion LocalRotate11 = REM1PMA.transform.localRotation;
        LocalRotate11.eulerAngles = new Vector3(0, 0, 0);
        REM1PMA.transform.localRotation = LocalRotate11;
        Quaternion LocalRotate12 = REM1PMP.transform.localRotation;
        LocalRotate12.eulerAngles = new Vector3(0, 0, 0);
        REM1PMP.transform.localRotation = LocalRotate12;
        HingeJoint REM1PMA_joint = REM1PMA.AddComponent<HingeJoint>();
        HingeJoint REM1PMP_joint = REM1PMP.AddComponent<HingeJoint>();
        REM1PMA_joint.connectedBody = REM1.GetComponent<Rigidbody>();
        REM1PMA_joint.autoConfigureConnectedAnchor = false;
        REM1PMA_joint.connectedAnchor = new Vector3(0.0002526511f, -0.01383807f, -0.023019f);
        REM1PMA_joint.breakForce = Mathf.Infinity;
        REM1PMA_joint.breakTorque = Mathf.Infinity;
        REM1PMA_joint.anchor = new Vector3(0, 0, 0);
        REM1PMA_joint.axis = new Vector3(1, 0, 0);  // Around X
        REM1PMP_joint.connectedBody = REM1.GetComponent<Rigidbody>();
        REM1PMP_joint.autoConfigureConnectedAnchor = false;
        REM1PMP_joint.connectedAnchor = new Vector3(0.0002526511f, -0.01391607f, 0.027281f);
        REM1PMP_joint.breakForce = Mathf.Infinity;
        REM1PMP_joint.breakTorque = Mathf.Infinity;
        REM1PMP_joint.anchor = new Vector3(0, 0, 0);
        REM1PMP_joint.axis = new Vector3(1, 0, 0);   // Around X
        MechanismsJoints[2] = REM1PMA_joint;
        MechanismsJoints[3] = REM1PMP_joint;

        Quaternion LocalRotate21 = REM2PMA.transform.localRotation;
        LocalRotate21.eulerAngles = new Vector3(0, 0, 0);
        REM2PMA.transform.localRotation = LocalRotate21;
        Quaternion LocalRotate22 = REM2PMP.transform.localRotation;
        LocalRotate22.eulerAngles = new Vector3(0, 0, 0);
        REM2PMP.transform.localRotation = LocalRotate22;
        HingeJoint REM2PMA_joint = REM2PMA.AddComponent<HingeJoint>();
        HingeJoint REM2PMP_joint = REM2PMP.AddComponent<HingeJoint>();
        REM2PMA_joint.connectedBody = REM2.GetComponent<Rigidbody>();
        REM2PMA_joint.autoConfigureConnectedAnchor = false;
        REM2PMA_joint.connectedAnchor = new Vector3(-0.0004026219f, -0.01365107f, -0.02310391f);
        REM2PMA_joint.breakForce = Mathf.Infinity;
        REM2PMA_joint.breakTorque = Mathf.Infinity;
        REM2PMA_joint.anchor = new Vector3(0, 0, 0);
        REM2PMA_joint.axis = new Vector3(1, 0, 0);  // Around X
        REM2PMP_joint.connectedBody = REM2.GetComponent<Rigidbody>();
        REM2PMP_joint.autoConfigureConnectedAnchor = false;
        REM2PMP_joint.connectedAnchor = new Vector3(-0.0004026219f, -0.01360107f, 0.0272561f);
        REM2PMP_joint.breakForce = Mathf.Infinity;
        REM2PMP_joint.breakTorque = Mathf.Infinity;
        REM2PMP_joint.anchor = new Vector3(0, 0, 0);
        REM2PMP_joint.axis = new Vector3(1, 0, 0);   // Around X
        MechanismsJoints[4] = REM2PMA_joint;
        MechanismsJoints[5] = REM2PMP_joint;

        // The rods are zeroed and jointed to RA, which acts as the hub for the three wheel hinges
        // on each side.
        Quaternion LocalRotate12_rod = REM1RB.transform.localRotation;
        LocalRotate12_rod.eulerAngles = new Vector3(0, 0, 0);
        REM1RB.transform.localRotation = LocalRotate12_rod;
        Quaternion LocalRotate13_rod = REM1RC.transform.localRotation;
        LocalRotate13_rod.eulerAngles = new Vector3(0, 0, 0);
        REM1RC.transform.localRotation = LocalRotate13_rod;
        Quaternion LocalRotate14_rod = REM1RD.transform.localRotation;
        LocalRotate14_rod.eulerAngles = new Vector3(0, 0, 0);
        REM1RD.transform.localRotation = LocalRotate14_rod;
        HingeJoint REM1RB_joint = REM1RB.AddComponent<HingeJoint>();
        HingeJoint REM1RC_joint = REM1RC.AddComponent<HingeJoint>();
        HingeJoint REM1RD_joint = REM1RD.AddComponent<HingeJoint>();
        REM1RB_joint.connectedBody = REM1RA.GetComponent<Rigidbody>();
        REM1RC_joint.connectedBody = REM1RA.GetComponent<Rigidbody>();
        REM1RD_joint.connectedBody = REM1RA.GetComponent<Rigidbody>();
        REM1RB_joint.autoConfigureConnectedAnchor = false;
        REM1RB_joint.connectedAnchor = new Vector3(-0.01096706f, -0.0005100071f, -0.06990164f);
        REM1RB_joint.breakForce = Mathf.Infinity;
        REM1RB_joint.breakTorque = Mathf.Infinity;
        REM1RB_joint.anchor = new Vector3(0, 0, 0);
        REM1RB_joint.axis = new Vector3(1, 0, 0);
        // Index 0 must stay a wheel hinge, because Drive copies the motor settings from
        // LeftWheels[0].
        LeftWheels[0] = REM1RB_joint;

        REM1RC_joint.autoConfigureConnectedAnchor = false;
        REM1RC_joint.connectedAnchor = new Vector3(-0.01096705f, -0.0005099997f, 0.07569654f);
        REM1RC_joint.breakForce = Mathf.Infinity;
        REM1RC_joint.breakTorque = Mathf.Infinity;
        REM1RC_joint.anchor = new Vector3(0, 0, 0);
        REM1RC_joint.axis = new Vector3(1, 0, 0);
        LeftWheels[1] = REM1RC_joint;

        REM1RD_joint.autoConfigureConnectedAnchor = false;
        REM1RD_joint.connectedAnchor = new Vector3(0.01232535f, -0.0005099997f, 0.002843336f);
        REM1RD_joint.breakForce = Mathf.Infinity;
        REM1RD_joint.breakTorque = Mathf.Infinity;
        REM1RD_joint.anchor = new Vector3(0, 0, 0);
        REM1RD_joint.axis = new Vector3(1, 0, 0);
        LeftWheels[2] = REM1RD_joint;

        Quaternion LocalRotate22_rod = REM2RB.transform.localRotation;
        LocalRotate22_rod.eulerAngles = new Vector3(0, 0, 0);
        REM2RB.transform.localRotation = LocalRotate22_rod;
        Quaternion LocalRotate23_rod = REM2RC.transform.localRotation;
        LocalRotate23_rod.eulerAngles = new Vector3(0, 0, 0);
        REM2RC.transform.localRotation = LocalRotate23_rod;
        Quaternion LocalRotate24_rod = REM2RD.transform.localRotation;
        LocalRotate24_rod.eulerAngles = new Vector3(0, 0, 0);
        REM2RD.transform.localRotation = LocalRotate24_rod;
        HingeJoint REM2RB_joint = REM2RB.AddComponent<HingeJoint>();
        HingeJoint REM2RC_joint = REM2RC.AddComponent<HingeJoint>();
        HingeJoint REM2RD_joint = REM2RD.AddComponent<HingeJoint>();
        REM2RB_joint.connectedBody = REM2RA.GetComponent<Rigidbody>();
        REM2RC_joint.connectedBody = REM2RA.GetComponent<Rigidbody>();
        REM2RD_joint.connectedBody = REM2RA.GetComponent<Rigidbody>();
        REM2RB_joint.autoConfigureConnectedAnchor = false;
        REM2RB_joint.connectedAnchor = new Vector3(0.01111687f, -0.0005100071f, -0.06995658f);
        REM2RB_joint.breakForce = Mathf.Infinity;
        REM2RB_joint.breakTorque = Mathf.Infinity;
        REM2RB_joint.anchor = new Vector3(0, 0, 0);
        REM2RB_joint.axis = new Vector3(1, 0, 0);
        RightWheels[0] = REM2RB_joint;

        REM2RC_joint.autoConfigureConnectedAnchor = false;
        REM2RC_joint.connectedAnchor = new Vector3(0.01111689f, -0.0005099997f, 0.07564139f);
        REM2RC_joint.breakForce = Mathf.Infinity;
        REM2RC_joint.breakTorque = Mathf.Infinity;
        REM2RC_joint.anchor = new Vector3(0, 0, 0);
        REM2RC_joint.axis = new Vector3(1, 0, 0);
        RightWheels[1] = REM2RC_joint;

        REM2RD_joint.autoConfigureConnectedAnchor = false;
        REM2RD_joint.connectedAnchor = new Vector3(-0.01217538f, -0.0005099997f, 0.002888901f);
        REM2RD_joint.breakForce = Mathf.Infinity;
        REM2RD_joint.breakTorque = Mathf.Infinity;
        REM2RD_joint.anchor = new Vector3(0, 0, 0);
        REM2RD_joint.axis = new Vector3(1, 0, 0);
        RightWheels[2] = REM2RD_joint;
    }
    #endregion
    
    // Method for resetting rigidbody velocities
    void ResetVelocities()
    {
        FrontWheel.velocity = Vector3.zero;
        FrontWheel.angularVelocity = Vector3.zero;
        Wheel1.velocity = Vector3.zero;
        Wheel1.angularVelocity = Vector3.zero;
        Wheel2.velocity = Vector3.zero;
        Wheel2.angularVelocity = Vector3.zero;
        Wheel3.velocity = Vector3.zero;
        Wheel3.angularVelocity = Vector3.zero;
        Wheel4.velocity = Vector3.zero;
        Wheel4.angularVelocity = Vector3.zero;
        Wheel5.velocity = Vector3.zero;
        Wheel5.angularVelocity = Vector3.zero;
        LeftLeg.velocity = Vector3.zero;
        LeftLeg.angularVelocity = Vector3.zero;
        RightLeg.velocity = Vector3.zero;
        RightLeg.angularVelocity = Vector3.zero;
        Leftfoot.velocity = Vector3.zero;
        Leftfoot.angularVelocity = Vector3.zero;
        Rightfoot.velocity = Vector3.zero;
        Rightfoot.angularVelocity = Vector3.zero;
        RodLB.velocity = Vector3.zero;
        RodLB.angularVelocity = Vector3.zero;
        RodLF.velocity = Vector3.zero;
        RodLF.angularVelocity = Vector3.zero;
        RodRB.velocity = Vector3.zero;
        RodRB.angularVelocity = Vector3.zero;
        RodRF.velocity = Vector3.zero;
        RodRF.angularVelocity = Vector3.zero;
        RSTAR.velocity = Vector3.zero;
        RSTAR.angularVelocity = Vector3.zero;
    }


    /// <summary>
    /// The flag starts equal to DecisionPeriod, so the first terminal condition ends the episode at
    /// once. After that the flag is 0, so every later terminal condition waits DecisionPeriod
    /// action calls. The flag is not reset in OnEpisodeBegin.
    /// </summary>
    private int flag = DecisionPeriod; // Flag for decision period
    private float OffsetDistance = 0.12f;

    /// <summary>
    /// Initialize method from Unity ML agent library. Called once when the agent is first initialized.
    /// </summary>
    public override void Initialize()
    {
        RSTAR = GetComponent<Rigidbody>();
        GetJoints();
    }

    /// <summary>
    /// Called when an agent begins an episode
    /// </summary>
    public override void OnEpisodeBegin()
    {
        // Set HELM vehicle position
        transform.localPosition = new Vector3(0f, 0.04f, InitialDistanceToStair - OffsetDistance);

        // Randomize the step height in between [0, 6] cm
        StepHeightInMM = 3f * Random.Range(0, 21);

        // Final HELM vehicle rotation
        transform.localRotation = Quaternion.Euler(0, 0, 0);

        // Update step height size
        Step.transform.localScale = new Vector3(0.4f, StepHeightInMM / 1000f, 0.3f);

        // Reset mechanism angles
        TargetSprawlAngle = InitialSprawlAngle;
        TargetFBEMAngle = InitialFBEMAngle;

        // initialize drive velocity
        DriveThrottle = 0;

        // Destroy then recreate mechanisms joints
        DestroyJoints();
        CreateJoints();

        // Reset velocity of all of HELM's rigidbody components
        ResetVelocities();
    }

    /// <summary>
    /// Called to collect vector observations from the environment, and called every step.
    /// Normalized observations for normalized training.
    /// </summary>
    public override void CollectObservations(VectorSensor sensor)
    {
        // Calculate distance to step
        DistanceToStepInMM = -1000f * (0.1694165f - FrontWheel.worldCenterOfMass.z);

        // Get joint angles
        SprawlAngle = MechanismsJoints[0].angle;
        FBEMAngle = MechanismsJoints[2].angle;
        PitchAngle = GetPitchAngle();

        // Normalized observations
        normalizedSprawl = (SprawlAngle - InitialSprawlAngle) / (96f - InitialSprawlAngle);
        normalizedFBEM = (FBEMAngle + 67f) / (67f + 67f);
        normalizedPitchAngle = (PitchAngle - 0f) / (113f - 0f);
        // This maps the terminal range −520..320 mm onto 0..1. For example, a distance of 0 gives
        // 520/840 ≈ 0.62.
        normalizedDistance = (DistanceToStepInMM + 520f) / (320f + 520f);
        normalizedStep = (StepHeightInMM - 0f) / (69f - 0f);

        // Collect normalized observations
        sensor.AddObservation(normalizedSprawl);
        sensor.AddObservation(normalizedFBEM);
        sensor.AddObservation(normalizedPitchAngle);
        sensor.AddObservation(normalizedDistance);
        sensor.AddObservation(normalizedStep);
    }

    /// <summary>
    /// Called when the agent receives an action.
    /// Ranges on the neural networks' output [-1, 1]
    /// </summary>
    public override void OnActionReceived(ActionBuffers action)
    {
        // Actions
        DriveThrottle = Mathf.Clamp(action.ContinuousActions[0] * 3.3f, -1, 1);     // scaled by 3.3 and clamped to [-1, 1]
        // These are deltas added to persistent targets, not absolute angles, so holding an action
        // accumulates change over steps.
        SprawlChange = action.ContinuousActions[1] * 0.5f;                          // at most 0.5 degrees of sprawl change per action
        FBEMChange = action.ContinuousActions[2] * 0.5f;                            // at most 0.5 degrees of FBEM change per action

        // Perform the drive
        Drive();

        // Perform the mechanism configuration based on the desired angles
        Configuration();
        
        // Rewards

        // Negative rewards - to try minimize number of adjustments to the mechanism angles and driving throttle and get the fastest way to climb the step
        DrivingReward = -0.2f * Mathf.Abs(DriveThrottle) / MaxStep;
        FBEMReward = -1 * Mathf.Abs(FBEMChange) / MaxStep;
        SprawlReward = -1 * Mathf.Abs(SprawlChange) / MaxStep;

        // Add (negative) rewards
        AddReward(DrivingReward);
        AddReward(FBEMReward);
        AddReward(SprawlReward);

        // Past 182 mm, reconfiguration costs six times the base rate in total: the base reward
        // plus 5 more.
        if(DistanceToStepInMM > 182f)  // 182 mm
        {
            AddReward(FBEMReward * 5);                        // 5 times the normal FBEM reward
            AddReward(SprawlReward  * 5);                     // 5 times the normal sprawl reward
        }

        // Robot tips - pitch angle above 113 degree
        if (PitchAngle > 113f)                                              
        {
            // Wait for some time every decision period to view the robot freezing, then end episode
            if (flag < DecisionPeriod)                                                                      
            {
                flag++;
                // This returns before the reach and backward checks, so during the wait no other
                // terminal reward is given.
                return;
            }
            // reset flag and add rewards
            flag = 0;                                               
            AddReward(-1f / MaxStep);
            EndEpisode();
        }

        // Reach Step 
        if (DistanceToStepInMM >= 320f)                                             // 320 mm
        {
            // Wait for some time every decision period to view the robot freezing
            if (flag < DecisionPeriod)
            {
                flag++;
                return;
            }

            // reset flag and add rewards
            flag = 0;
            AddReward(1f);
            EndEpisode();
        }

        // Drive backwards too far
        else if (DistanceToStepInMM <= -520f)                                       // -520 mm
        {
            // Wait for some time every decision period to view the robot freezing
            if (flag < DecisionPeriod)
            {
                flag++;
                return;
            }
            // reset flag and add rewards
            flag = 0;
            AddReward(-1f);
            EndEpisode();
        }
    }

    /// <summary>
    /// Method for providing a drive motor command at the track wheels every decision steps
    /// </summary>
    public void Drive()
    {
        // Allocate memory for a new joint motor
        // Assign values to each variable of a joint motor
        JointMotor motor1 = LeftWheels[0].motor;
        motor1.force = DriveMaxTorque;  // Max Hinge force/torque
        // With full throttle the target is ±1548 deg/s, with torque capped at DriveMaxTorque.
        motor1.targetVelocity = MaxWheelVel * DriveThrottle;    // Maximum wheel angular velocity times drive throttle
        motor1.freeSpin = true;

        // The loop uses LeftWheels.Length for both sides, so RightWheels must be at least as long.
        for (int i = 0; i < LeftWheels.Length; ++i)
        {
            LeftWheels[i].motor = motor1;
            RightWheels[i].motor = motor1;
            LeftWheels[i].useMotor = true;
            RightWheels[i].useMotor = true;
        }
    }


    /// <summary>
    /// Method for providing a motor command at the joints of reconfigurable mechanisms every decision steps
    /// </summary>
    public void Configuration()
    {
        // Assign the angles change on the sprawl and FBEM joints based on the neural networks output actions
        TargetSprawlAngle = Mathf.Clamp(TargetSprawlAngle + SprawlChange, InitialSprawlAngle, 100);
        TargetFBEMAngle = Mathf.Clamp(TargetFBEMAngle + FBEMChange, -75, 75);

        // Instantiate new joint springs for sprawl and FBEM
        // Assign values to each variable of a joint spring
        JointSpring SprawlJointSpring = MechanismsJoints[0].spring;
        SprawlJointSpring.spring = SprawlSpring;
        SprawlJointSpring.damper = SprawlDamper;
        SprawlJointSpring.targetPosition = TargetSprawlAngle;   // Target angle

        JointSpring FBEMJointSpring = MechanismsJoints[2].spring;
        FBEMJointSpring.spring = FBEMSpring;
        FBEMJointSpring.damper = FBEMDamper;
        FBEMJointSpring.targetPosition = TargetFBEMAngle;   // Target angle

        // Joints 0–1 (both sides) share the sprawl target, and joints 2–5 share the FBEM target,
        // so the two sides always get the same command.
        for (int i = 0; i < 6; ++i)
        {
            if (i < 2)
            {
                MechanismsJoints[i].spring = SprawlJointSpring;
                MechanismsJoints[i].useSpring = true;
            }
            else
            {
                MechanismsJoints[i].spring = FBEMJointSpring;
                MechanismsJoints[i].useSpring = true;
            }
        }
    }


    /// <summary>
    /// Method for retrieving the pitch angle of the HELM robot regardless orientation
    /// </summary>
    public float GetPitchAngle()
    {
        // Retrieve HELM's Euler angles
        Vector3 EulerRotate = transform.eulerAngles;
        float PitchAngle = EulerRotate.x;

        // 0 - 90
        // 270 - 360
        // upright
        if (Vector3.Dot(transform.up, Vector3.up) >= 0f)
        {
            if (EulerRotate.x >= 0 && EulerRotate.x <= 90)
            {
                PitchAngle = EulerRotate.x;
            }
            if (EulerRotate.x >= 270 && EulerRotate.x <= 360)
            {
                PitchAngle = EulerRotate.x - 360;
            }
        }

        // 0 - 90
        // 270 - 360
        // upside down
        if (Vector3.Dot(transform.up, Vector3.up) < 0f)
        {
            if (EulerRotate.x >= 0 && EulerRotate.x <= 90)
            {
                PitchAngle = 180f - EulerRotate.x;
            }
            if (EulerRotate.x >= 270 && EulerRotate.x <= 360)
            {
                PitchAngle = 180f - EulerRotate.x;
            }
        }
        return -Mathf.Round(PitchAngle);
    }

    /// <summary>
    /// Heuristic method for yielding manual input from you if no neural network policy files is attached.
    /// Manual input from player for driving throttle, sprawl and FBEM angle changes.
    /// </summary>
    public override void Heuristic(in ActionBuffers actionsOut)
    {
        // The "Sprawl" and "FBEM" axes must be defined in the Input Manager, or GetAxis throws.
        actionsOut.ContinuousActions.Array[0] = Input.GetAxis("Vertical");
        actionsOut.ContinuousActions.Array[1] = Input.GetAxis("Sprawl");
        actionsOut.ContinuousActions.Array[2] = Input.GetAxis("FBEM");
        
    }
}
