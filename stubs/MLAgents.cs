// A small working replacement for the members of the ML-Agents package that src/agent.cs calls, not
// the package: no trainer, policy or communicator. The host collects observations, asks for actions
// and hands them on, one decision at a time.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        /// <summary>
        /// The observations added so far, in the order they were added.
        /// </summary>
        public readonly List<float> Observations = new List<float>();

        public void AddObservation(float observation)
        {
            Observations.Add(observation);
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSegment<T> where T : struct
    {
        public readonly T[] Array;

        public ActionSegment(T[] array)
        {
            Array = array;
        }

        public T this[int index] => Array[index];
    }

    public struct ActionBuffers
    {
        public ActionBuffers(float[] continuous)
        {
            ContinuousActions = new ActionSegment<float>(continuous);
        }

        public ActionSegment<float> ContinuousActions { get; }
    }
}

namespace Unity.MLAgents
{
    using Unity.MLAgents.Actuators;
    using Unity.MLAgents.Sensors;

    public class Agent : MonoBehaviour
    {
        /// <summary>
        /// The steps an episode may take; the agent scales its per-action rewards by it.
        /// </summary>
        public int MaxStep;

        private float cumulativeReward;

        /// <summary>
        /// The cumulative reward of the last episode that ended.
        /// </summary>
        public float LastEpisodeReward { get; private set; }

        public int CompletedEpisodes { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(ActionBuffers actions)
        {
        }

        public virtual void Heuristic(in ActionBuffers actionsOut)
        {
        }

        public void AddReward(float increment)
        {
            cumulativeReward += increment;
        }

        public float GetCumulativeReward()
        {
            return cumulativeReward;
        }

        /// <summary>
        /// Keeps the episode's reward as the last finished one, counts the episode and begins the
        /// next one at a reward of 0.
        /// </summary>
        public void EndEpisode()
        {
            LastEpisodeReward = cumulativeReward;
            CompletedEpisodes++;
            cumulativeReward = 0f;
            OnEpisodeBegin();
        }
    }
}
