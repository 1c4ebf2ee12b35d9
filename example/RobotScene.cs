using System.Collections.Generic;
using System.Reflection;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

/// <summary>
/// Does the engine's part for the agent: builds the robot as its scene holds it, hands the scene's
/// objects to the agent's serialized fields, starts the agent and runs its decisions as the toolkit
/// does in heuristic mode.
/// </summary>
public class RobotScene
{
    /// <summary>
    /// The robot's root, which holds the agent.
    /// </summary>
    public readonly GameObject Robot = new GameObject("Robot");

    /// <summary>
    /// The step the robot climbs.
    /// </summary>
    public readonly GameObject Step = new GameObject("Step");

    /// <summary>
    /// The actions of the last decision.
    /// </summary>
    public ActionBuffers Actions;

    private readonly agent Agent;

    public RobotScene()
    {
        Rigidbody root = Robot.AddComponent<Rigidbody>();
        Agent = Robot.AddComponent<agent>();
        Agent.MaxStep = 5000;

        // The children's order is the one CreateJoints reads and their hinges the order GetJoints
        // reads: 0 FrontWheel, 1 REM1, 2 REM2.
        Rigidbody frontWheel = Body("FrontWheel", Robot.transform, false);
        frontWheel.transform.localPosition = new Vector3(0f, 0f, 0.1f);
        Rigidbody[] left = Mechanism("REM1", true);
        Rigidbody[] right = Mechanism("REM2", false);

        var fields = new Dictionary<string, object>
        {
            ["Step"] = Step,
            ["FrontWheel"] = frontWheel,
            ["Wheel1"] = left[3],
            ["Wheel2"] = left[4],
            ["Wheel3"] = left[5],
            ["Wheel4"] = right[3],
            ["Wheel5"] = right[4],
            ["LeftLeg"] = left[0],
            ["RightLeg"] = right[0],
            ["Leftfoot"] = left[1],
            ["Rightfoot"] = right[1],
            ["RodLF"] = left[6],
            ["RodLB"] = left[7],
            ["RodRF"] = right[6],
            ["RodRB"] = right[7],
            ["RSTAR"] = root,
        };
        foreach (KeyValuePair<string, object> field in fields)
        {
            // The engine's loader fills serialized private fields by name.
            typeof(agent).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Agent, field.Value);
        }

        Agent.Initialize();
        Agent.OnEpisodeBegin();
    }

    /// <summary>
    /// Holds the keys, collects the observations, fills three continuous actions through Heuristic
    /// and hands them to the agent. Returns the observations.
    /// </summary>
    public List<float> Decide(string keys)
    {
        Input.HeldKeys.Clear();
        foreach (char key in keys)
        {
            Input.HeldKeys.Add(key.ToString());
        }
        var sensor = new VectorSensor();
        Agent.CollectObservations(sensor);
        Actions = new ActionBuffers(new float[3]);
        Agent.Heuristic(in Actions);
        Agent.OnActionReceived(Actions);
        return sensor.Observations;
    }

    /// <summary>
    /// A mechanism under the root, with its hinge and, in child order, its body, RA, RB, RC, RD,
    /// PMA and PMP. PMA holds one more hinge on an object under it, and so does PMP where asked.
    /// Returns the mechanism's body and then its children's.
    /// </summary>
    private Rigidbody[] Mechanism(string name, bool linkUnderPmp)
    {
        Rigidbody mechanism = Body(name, Robot.transform, true);
        var bodies = new List<Rigidbody> { mechanism };
        foreach (string part in new[] { "Body", "RA", "RB", "RC", "RD", "PMA", "PMP" })
        {
            // The body and RA carry no hinge of their own; RA is the wheels' hub.
            bodies.Add(Body(name + part, mechanism.transform, part != "Body" && part != "RA"));
        }
        Body(name + "PMALink", bodies[6].transform, true);
        if (linkUnderPmp)
        {
            Body(name + "PMPLink", bodies[7].transform, true);
        }
        return bodies.ToArray();
    }

    private static Rigidbody Body(string name, Transform parent, bool hinge)
    {
        var body = new GameObject(name);
        body.transform.SetParent(parent);
        if (hinge)
        {
            body.AddComponent<HingeJoint>();
        }
        return body.AddComponent<Rigidbody>();
    }
}
