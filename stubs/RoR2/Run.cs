// Stand-in for Risk of Rain 2, not Risk of Rain 2: Run (difficulty scaling, next stage pick), Stage and the run's random numbers.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class Run : NetworkBehaviour {
    public static Run instance { get; private set; }
    public static event Action<Run> onRunStartGlobal, onRunDestroyGlobal;
    public float difficultyScaling = 2;
    public int participatingPlayerCount = 1, stageClearCount;
    public ulong seed;
    public float fixedTime, runStartTime;
    public float difficultyCoefficient { get; private set; } = 1;
    public SceneDef nextStageScene;
    public bool isGameOverServer { get; internal set; }
    public bool NetworkinSceneTransition { get; internal set; }
    public Xoroshiro128Plus runRNG, nextStageRng, stageRngGenerator, stageRng, spawnRng, treasureRng;
    internal void Begin(ulong runSeed) {
        instance = this; seed = runSeed; runStartTime = Time.fixedTime;
        runRNG = new(seed); nextStageRng = new(runRNG.nextUlong); stageRngGenerator = new(runRNG.nextUlong);
        GenerateStageRNG();
        RecalculateDifficultyCoefficent();
        onRunStartGlobal?.Invoke(this);
    }
    internal void GenerateStageRNG() { stageRng = new(stageRngGenerator.nextUlong); spawnRng = new(stageRng.nextUlong); treasureRng = new(stageRng.nextUlong); }
    /// <summary>
    /// The difficulty here rises with all fixed time since Begin, with no pause, while the game
    /// scales it by the run stopwatch, which can be paused.
    /// </summary>
    void FixedUpdate() { fixedTime = Time.fixedTime - runStartTime; RecalculateDifficultyCoefficent(); }
    void OnDestroy() { if (instance != this) return; instance = null; onRunDestroyGlobal?.Invoke(this); }
    public void RecalculateDifficultyCoefficent() {
        float players = Mathf.Max(1, participatingPlayerCount), minutes = fixedTime / 60;
        difficultyCoefficient = (1 + .3f * (players - 1) + .0506f * difficultyScaling * Mathf.Pow(players, .2f) * minutes) * Mathf.Pow(1.15f, stageClearCount);
    }
    public int GetDifficultyScaledCost(int baseCost, float difficultyCoefficient) => Mathf.RoundToInt(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));
    public int GetDifficultyScaledCost(int baseCost) => GetDifficultyScaledCost(baseCost, difficultyCoefficient);
    /// <summary>
    /// Any non-null scene passes in this stub, whereas the game also rejects scenes whose required
    /// expansion is not enabled.
    /// </summary>
    public bool CanPickStage(SceneDef sceneDef) => sceneDef;
    public void PickNextStageSceneFromCurrentSceneDestinations() {
        var choices = new WeightedSelection<SceneDef>(8);
        var current = SceneCatalog.mostRecentSceneDef;
        if (current) current.AddDestinationsToWeightedSelection(choices, CanPickStage);
        PickNextStageScene(choices);
    }
    public void PickNextStageScene(WeightedSelection<SceneDef> choices) {
        On.RoR2.Run.orig_PickNextStageScene f = (s, c) => { if (c.Count > 0) s.nextStageScene = c.Evaluate(s.nextStageRng.nextNormalizedFloat); };
        foreach (var h in On.RoR2.Run.pickNextStageScene) { var next = f; var hook = h; f = (s, c) => hook(next, s, c); }
        f(this, choices);
    }
    public partial struct FixedTimeStamp {
        public readonly float t;
        public FixedTimeStamp(float t) { this.t = t; }
        public static float tNow => instance ? instance.fixedTime : Time.fixedTime;
        public static FixedTimeStamp now => new(tNow);
        public static readonly FixedTimeStamp negativeInfinity = new(float.NegativeInfinity);
        public float timeUntil => t - tNow;
        public bool hasPassed => t <= tNow;
        public static FixedTimeStamp operator +(FixedTimeStamp a, float b) => new(a.t + b);
        public static FixedTimeStamp operator -(FixedTimeStamp a, float b) => new(a.t - b);
    }
}
public partial class Stage : NetworkBehaviour {
    public static Stage instance { get; private set; }
    public static event Action<Stage> onServerStageBegin;
    public SceneDef sceneDef;
    public float entryDifficultyCoefficient = 1;
    internal void Begin(Action spawnPlayers) {
        instance = this;
        if (Run.instance) entryDifficultyCoefficient = Run.instance.difficultyCoefficient;
        if (NetworkServer.active) { onServerStageBegin?.Invoke(this); spawnPlayers(); }
    }
    void OnDestroy() { if (instance == this) instance = null; }
}
public partial class Xoroshiro128Plus {
    ulong s0, s1;
    public Xoroshiro128Plus(ulong seed) { ulong x = seed; s0 = Mix(ref x); s1 = Mix(ref x); }
    static ulong Mix(ref ulong x) { ulong z = x += 0x9E3779B97F4A7C15; z = (z ^ z >> 30) * 0xBF58476D1CE4E5B9; z = (z ^ z >> 27) * 0x94D049BB133111EB; return z ^ z >> 31; }
    public ulong nextUlong { get { ulong a = s0, b = s1, r = a + b; b ^= a; s0 = (a << 55 | a >> 9) ^ b ^ b << 14; s1 = b << 36 | b >> 28; return r; } }
    public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1UL << 24);
    public float RangeFloat(float minInclusive, float maxExclusive) => minInclusive + (maxExclusive - minInclusive) * nextNormalizedFloat;
    public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)((ulong)(maxExclusive - minInclusive) * (nextUlong >> 32) >> 32);
}
}
