// Stand-in for MEC (More Effective Coroutines): Timing runner, CoroutineHandle, Segment, waits, extensions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>
    /// Unlike MEC, this enum has no SlowUpdate segment.
    /// </summary>
    public enum Segment
    {
        Invalid = -1,
        Update,
        FixedUpdate,
        LateUpdate,
        RealtimeUpdate
    }

    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        private readonly int id;

        internal CoroutineHandle(int id)
        {
            this.id = id;
        }

        internal int Id => id;
        public bool IsRunning => id != 0 && Timing.IsRunningId(id);

        public bool Equals(CoroutineHandle other) => id == other.id;
        public override bool Equals(object other) => other is CoroutineHandle h && h.id == id;
        public override int GetHashCode() => id;
    }

    public class Timing : MonoBehaviour
    {
        private sealed class Proc
        {
            public int Id;
            public IEnumerator<float> Routine;
            public Segment Segment;
            public float WaitUntil = float.NegativeInfinity;
            public Func<bool> Waiting;
            public bool Dead;
        }

        public const float WaitForOneFrame = float.NegativeInfinity;

        private static Timing instance;
        private static int nextId;
        private static Segment currentSegment = Segment.Update;
        private static Func<bool> pendingWait;

        private readonly Dictionary<int, Proc> running = new Dictionary<int, Proc>();
        private readonly List<Proc>[] lists = { new List<Proc>(), new List<Proc>(), new List<Proc>(), new List<Proc>() };
        private readonly float[] localTimes = new float[4];

        public static Timing Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("Timing Controller");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Timing>();
                }
                return instance;
            }
        }

        public static float LocalTime => Instance.localTimes[(int)currentSegment];

        internal static bool IsRunningId(int id) => instance != null && instance.running.ContainsKey(id);

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment = Segment.Update)
        {
            if (coroutine == null)
            {
                return default;
            }
            Timing t = Instance;
            Proc p = new Proc { Id = ++nextId, Routine = coroutine, Segment = segment };
            t.running[p.Id] = p;
            t.lists[(int)segment].Add(p);
            t.Step(p);
            return new CoroutineHandle(p.Id);
        }

        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime))
            {
                waitTime = 0f;
            }
            return LocalTime + waitTime;
        }

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            pendingWait = () => otherCoroutine.IsRunning;
            return float.NaN;
        }

        public static float WaitUntilDone(IEnumerator<float> newCoroutine)
        {
            return WaitUntilDone(RunCoroutine(newCoroutine, currentSegment));
        }

        public static float WaitUntilTrue(Func<bool> evaluatorFunc)
        {
            pendingWait = () => !evaluatorFunc();
            return float.NaN;
        }

        public static float WaitUntilFalse(Func<bool> evaluatorFunc)
        {
            pendingWait = evaluatorFunc;
            return float.NaN;
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            if (instance == null || !instance.running.TryGetValue(handle.Id, out Proc p))
            {
                return 0;
            }
            instance.Kill(p);
            return 1;
        }

        private void Kill(Proc p)
        {
            p.Dead = true;
            running.Remove(p.Id);
            lists[(int)p.Segment].Remove(p);
        }

        private void Step(Proc p)
        {
            Segment prevSegment = currentSegment;
            Func<bool> prevWait = pendingWait;
            currentSegment = p.Segment;
            pendingWait = null;
            bool alive;
            try
            {
                alive = p.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                alive = false;
            }
            if (alive && !p.Dead)
            {
                float next = p.Routine.Current;
                p.Waiting = float.IsNaN(next) ? pendingWait : null;
                p.WaitUntil = float.IsNaN(next) ? float.NegativeInfinity : next;
            }
            else if (!p.Dead)
            {
                Kill(p);
            }
            currentSegment = prevSegment;
            pendingWait = prevWait;
        }

        private void Process(Segment segment, float deltaTime)
        {
            int s = (int)segment;
            localTimes[s] += deltaTime;
            foreach (Proc p in lists[s].ToArray())
            {
                if (p.Dead)
                {
                    continue;
                }
                if (p.Waiting != null)
                {
                    bool waiting;
                    try
                    {
                        waiting = p.Waiting();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Kill(p);
                        continue;
                    }
                    if (waiting)
                    {
                        continue;
                    }
                    p.Waiting = null;
                }
                if (localTimes[s] >= p.WaitUntil)
                {
                    Step(p);
                }
            }
        }

        private void Update()
        {
            Process(Segment.Update, Time.deltaTime);
            Process(Segment.RealtimeUpdate, Time.unscaledDeltaTime);
        }

        private void FixedUpdate()
        {
            Process(Segment.FixedUpdate, Time.fixedDeltaTime);
        }

        private void LateUpdate()
        {
            Process(Segment.LateUpdate, Time.deltaTime);
        }
    }
}
