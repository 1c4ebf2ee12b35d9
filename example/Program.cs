// The start: builds the robot's scene, then runs one decision for each line of standard input, the
// keys held for it (for example "we"), and prints what the decision saw and did.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

var scene = new RobotScene();
agent robot = scene.Robot.GetComponent<agent>();
Transform left = scene.Robot.transform.GetChild(1);
string keys;
while ((keys = Console.ReadLine()) != null)
{
    var observations = scene.Decide(keys.Trim());
    float[] actions = scene.Actions.ContinuousActions.Array;
    // The joints are rebuilt at every episode's start, so they are looked up again each time.
    float wheel = left.GetChild(2).GetComponent<HingeJoint>().motor.targetVelocity;
    float sprawl = left.GetComponent<HingeJoint>().spring.targetPosition;
    float fbem = left.GetChild(5).GetComponent<HingeJoint>().spring.targetPosition;
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
        "observations {0} | actions {1} | wheels {2} deg/s | sprawl {3} | FBEM {4} | reward {5:F6} | episodes {6}",
        string.Join(" ", observations.Select(o => o.ToString("F3", CultureInfo.InvariantCulture))),
        string.Join(" ", actions.Select(a => a.ToString(CultureInfo.InvariantCulture))),
        wheel, sprawl, fbem, robot.GetCumulativeReward(), robot.CompletedEpisodes));
}
