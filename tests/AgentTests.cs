/*
 * Each test gets a fresh RobotScene, since xunit builds a new instance of the class for every
 * test, so episode counts and rewards start at 0. The helpers place the front wheel relative to
 * the step's edge and repeat decisions. The tests then read hinge targets, observations, rewards
 * or episode counts, and the expected values double as the agent's rules.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The agent's jobs and the rules they rest on, through RobotScene as the start joins them. Input's
/// held keys are static, so every test stays in this one class, one xunit collection.
/// </summary>
public class AgentTests
{
    private const float StepEdge = 0.1694165f;
    /// <summary>
    /// Equals the Agent.MaxStep that RobotScene sets; per-decision rewards below are divided by it.
    /// </summary>
    private const float MaxStep = 5000f;

    private readonly RobotScene Scene = new RobotScene();

    private agent Agent => Scene.Robot.GetComponent<agent>();

    /// <summary>
    /// Indexes the 15 hinges left after set-up in depth-first order. 0 is REM1's own hinge, 1 to 3
    /// its RB, RC and RD, 4 its PMA, 5 PMALink, 6 PMP and 7 PMPLink. 8 to 14 repeat this for REM2,
    /// which has no PMPLink.
    /// </summary>
    private HingeJoint Hinge(int index) => Scene.Robot.transform.GetComponentsInChildren<HingeJoint>()[index];

    /// <summary>
    /// Moves the unturned robot so that its front wheel stands this far past the step's edge.
    /// </summary>
    private void PlaceFrontWheel(float millimetres)
    {
        float wheel = Scene.Robot.transform.GetChild(0).localPosition.z;
        // The robot is unturned, so the wheel's world z is the root's z plus the wheel's local z.
        // For a wheel at local z 0.1 and 320.5 mm, the root goes to 0.1694165 + 0.3205 - 0.1 =
        // 0.3899165. The height 0.04 matches the reset height checked below.
        Scene.Robot.transform.localPosition = new Vector3(0f, 0.04f, StepEdge + millimetres / 1000f - wheel);
    }

    private void Decide(string keys, int times)
    {
        for (int i = 0; i < times; ++i)
        {
            Scene.Decide(keys);
        }
    }

    [Fact]
    public void SetUpRebuildsTheBoundHingesAndLeavesTheOthers()
    {
        HingeJoint[] hinges = Scene.Robot.transform.GetComponentsInChildren<HingeJoint>();
        Assert.Equal(15, hinges.Length);
        Assert.Equal(15, hinges.Select(h => h.gameObject).Distinct().Count());
        // Only the rebuilt hinges are connected to a body.
        int[] rebuilt = Enumerable.Range(0, 15).Where(i => hinges[i].connectedBody != null).ToArray();
        // The three links (5, 7, 13) keep their hinge with no connected body.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 6, 8, 9, 10, 11, 12, 14 }, rebuilt);
    }

    [Fact]
    public void EpisodeBeginPutsTheRobotBackAndSetsTheStep()
    {
        Scene.Robot.transform.localPosition = new Vector3(1f, 2f, 3f);
        Scene.Robot.transform.localRotation = Quaternion.Euler(10f, 20f, 30f);
        Scene.Robot.GetComponent<Rigidbody>().velocity = new Vector3(1f, 1f, 1f);
        Scene.Robot.transform.GetChild(0).GetComponent<Rigidbody>().angularVelocity = new Vector3(2f, 2f, 2f);

        Agent.OnEpisodeBegin();

        Vector3 position = Scene.Robot.transform.localPosition;
        Assert.Equal((0f, 0.04f), (position.x, position.y));
        Assert.Equal(0.055876f - 0.12f, position.z, 6);
        Assert.Equal(1f, Scene.Robot.transform.localRotation.w);
        Vector3 scale = Scene.Step.transform.localScale;
        // The step's height is read in millimetres and must be a whole multiple of 3 within 0..60.
        float height = Mathf.Round(scale.y * 1000f);
        Assert.Equal((0.4f, 0.3f), (scale.x, scale.z));
        Assert.Equal(height, scale.y * 1000f, 3);
        Assert.InRange(height, 0f, 60f);
        Assert.Equal(0f, height % 3f);
        Assert.Equal(0f, Scene.Robot.GetComponent<Rigidbody>().velocity.x);
        Assert.Equal(0f, Scene.Robot.transform.GetChild(0).GetComponent<Rigidbody>().angularVelocity.x);
    }

    [Fact]
    public void ObservationsAreNormalized()
    {
        Scene.Robot.transform.GetChild(0).localPosition = new Vector3(0f, 0f, StepEdge + 0.1f - Scene.Robot.transform.localPosition.z);
        Hinge(0).angle = 48f;

        float[] observed = Scene.Decide("").ToArray();

        // The last observation is the step's height in millimetres over 69, so a 30 mm step gives
        // about 0.4348.
        float step = Scene.Step.transform.localScale.y * 1000f / 69f;
        float[] expected = { 0.5f, 0.5f, 0f, 620f / 840f, step };
        Assert.All(Enumerable.Range(0, 5), i => Assert.Equal(expected[i], observed[i], 4));
    }

    [Fact]
    public void ActionsDriveTheWheelsAndMoveTheSprawlTarget()
    {
        Scene.Decide("w");
        Assert.All(new[] { 1, 2, 3, 9, 10, 11 }, i => Assert.Equal(1548f, Hinge(i).motor.targetVelocity));

        Decide("e", 2);
        Assert.Equal(1f, Hinge(0).spring.targetPosition);
        Assert.Equal(1f, Hinge(8).spring.targetPosition);
        // Three decisions were made: one drive costing 0.2 and two reconfigurations costing 0.5
        // each. That gives -1.2 / 5000 = -0.00024.
        Assert.Equal(-(0.2f + 0.5f + 0.5f) / MaxStep, Agent.GetCumulativeReward(), 7);
    }

    [Fact]
    public void ReachingTheStepEndsTheEpisodeWithOne()
    {
        PlaceFrontWheel(320.5f);

        Scene.Decide("");

        Assert.Equal(1, Agent.CompletedEpisodes);
        Assert.Equal(1f, Agent.LastEpisodeReward);
        // Reaching the step both counts the episode and resets the robot to the start position.
        Assert.Equal(0.055876f - 0.12f, Scene.Robot.transform.localPosition.z, 6);
    }

    [Fact]
    public void InputManagerKeysBecomeTheActions()
    {
        Scene.Decide("wed");
        Assert.Equal(new[] { 1f, 1f, 1f }, Scene.Actions.ContinuousActions.Array);
        Scene.Decide("sqa");
        Assert.Equal(new[] { -1f, -1f, -1f }, Scene.Actions.ContinuousActions.Array);
    }

    [Theory]
    [InlineData(-30f, 30f)]
    [InlineData(30f, -30f)]
    [InlineData(-120f, 120f)]
    public void PitchIsSignedNoseUpAndPastUprightWhenUpsideDown(float turnAboutX, float pitch)
    {
        Scene.Robot.transform.localRotation = Quaternion.Euler(turnAboutX, 0f, 0f);

        // The third observation times 113 gives degrees. A turn of -120 about x reads as +120,
        // past upright.
        Assert.Equal(pitch, Scene.Decide("")[2] * 113f, 3);
    }

    [Theory]
    [InlineData(-520.5f, 0f, -1f)]
    [InlineData(0f, -120f, -1f / MaxStep)]
    public void FallingBackOrTippingEndsTheEpisode(float millimetres, float turnAboutX, float reward)
    {
        PlaceFrontWheel(millimetres);
        Scene.Robot.transform.localRotation = Quaternion.Euler(turnAboutX, 0f, 0f);

        Scene.Decide("");

        Assert.Equal(1, Agent.CompletedEpisodes);
        Assert.Equal(reward, Agent.LastEpisodeReward, 7);
    }

    [Fact]
    public void LaterTerminalsWaitTheDecisionPeriodWithNoOtherTerminalReward()
    {
        // This first decision ends episode 1 by falling back.
        PlaceFrontWheel(-600f);
        Scene.Decide("");
        // Tipped and past the step at once: the tip's wait holds the reach's +1 back.
        PlaceFrontWheel(500f);
        Scene.Robot.transform.localRotation = Quaternion.Euler(-120f, 0f, 0f);

        // The five decisions end nothing and add no reward, so the wait covers them. The sixth
        // decision ends the episode with only the tip's -1/5000.
        Decide("", 5);
        Assert.Equal(1, Agent.CompletedEpisodes);
        Assert.Equal(0f, Agent.GetCumulativeReward());

        Scene.Decide("");
        Assert.Equal(2, Agent.CompletedEpisodes);
        Assert.Equal(-1f / MaxStep, Agent.LastEpisodeReward, 7);
    }

    [Theory]
    [InlineData("q", 2, 0, 0f)]
    [InlineData("e", 210, 0, 100f)]
    [InlineData("d", 160, 4, 75f)]
    [InlineData("a", 160, 4, -75f)]
    public void TargetsStopAtTheirLimits(string keys, int decisions, int hinge, float target)
    {
        // The sprawl target moves 0.5 per decision, so 210 presses of "e" would reach 105 but stop
        // at 100. Two presses of "q" stop at 0.
        Decide(keys, decisions);

        Assert.Equal(target, Hinge(hinge).spring.targetPosition);
    }

    [Theory]
    [InlineData("e", -6f * 0.5f / MaxStep)]
    [InlineData("d", -6f * 0.5f / MaxStep)]
    [InlineData("w", -0.2f / MaxStep)]
    public void PastTheMarkReconfiguringCostsSixTimes(string keys, float reward)
    {
        // At 200 mm past the edge, a reconfiguring action costs 6 × 0.5, while driving still costs
        // 0.2.
        PlaceFrontWheel(200f);

        Scene.Decide(keys);

        Assert.Equal(reward, Agent.GetCumulativeReward(), 7);
    }
}
