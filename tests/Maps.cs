/*
 * Builds floor templates from sector types and drives a Simulator for the rule tests. Floor turns
 * a list of types into a template, and Uniform and Start fill sixteen slots. Simulator registers a
 * Recorder, sets up the floors with the six effects from Effects, and starts the run. Run and
 * RunUntil then step it in fixed 1/60-second frames, and the Recorder keeps each notified event in
 * arrival order for later filtering.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

/// <summary>Floor templates and a simulator over them, for the rules tests.</summary>
public static class Maps
{
    /// <summary>
    /// One-letter aliases so the floor rows in tests read as sixteen columns.
    /// </summary>
    public const FloorSectorType N = FloorSectorType.Neutrall;
    public const FloorSectorType O = FloorSectorType.None;

    /// <summary>
    /// One sector template per argument, in argument order. Clearing RandomizeAngle keeps sector
    /// angles predictable for the assertions.
    /// </summary>
    public static FloorTemplate Floor(params FloorSectorType[] types)
    {
        var template = ScriptableObject.CreateInstance<FloorTemplate>();
        template.RandomizeAngle = false;
        template.SectorTemplates = types.Select(t => new SectorTemplate { Type = t }).ToArray();
        return template;
    }

    /// <summary>
    /// Sixteen sectors fill the circle at 22.5 degrees each.
    /// </summary>
    public static FloorTemplate Uniform(FloorSectorType type) => Floor(Enumerable.Repeat(type, 16).ToArray());

    /// <summary>Gaps at the four ball slots (0, 90, 180 and 270 degrees), as the start floor.</summary>
    public static FloorTemplate Start() =>
        Floor(Enumerable.Range(0, 16).Select(i => i % 4 == 0 ? O : N).ToArray());

    public static Dictionary<EffectType, EffectConfig> Effects() =>
        new[] { EffectType.Rocket, EffectType.Portal, EffectType.Glue, EffectType.Gravity, EffectType.Ghost, EffectType.Torpedo }
            .ToDictionary(t => t, t => new EffectConfig(t, 1f));

    /// <summary>
    /// The recorder is added before Setup and Start, so events raised while setting up or starting
    /// are captured too.
    /// </summary>
    public static (Simulator, Recorder) Simulator(BallData[] balls, float destroyerPos = 100f, params FloorTemplate[] floors)
    {
        var simulator = new Simulator();
        var recorder = new Recorder();
        simulator.AddListener(recorder);
        var data = new SimulatorData(floors.Select(f => new FloorData(f)).ToArray(), balls, Effects(), destroyerPos: destroyerPos);
        simulator.Setup(data);
        simulator.Start();
        return (simulator, recorder);
    }

    public static void Run(Simulator simulator, float seconds)
    {
        // The step is fixed, so the same script replays frame for frame.
        for (var t = 0f; t < seconds; t += 1 / 60f) simulator.Update(1 / 60f);
    }

    public static bool RunUntil(Simulator simulator, System.Func<bool> done, float seconds = 10)
    {
        // The condition is checked before each frame and once more at the end, so the result says
        // whether it holds, not whether time ran out. A condition already true gives zero updates
        // and returns true.
        for (var t = 0f; t < seconds && !done(); t += 1 / 60f) simulator.Update(1 / 60f);
        return done();
    }
}

/// <summary>
/// Keeps every notification in order; Of filters by type and Has tests for any.
/// </summary>
public class Recorder : INoticeListener<SimulatorEvent>
{
    public readonly List<(SimulatorEvent Type, EventData Data)> Events = new List<(SimulatorEvent, EventData)>();

    public void Notify(SimulatorEvent type, EventData data) => Events.Add((type, data));

    public IEnumerable<EventData> Of(SimulatorEvent type) => Events.Where(e => e.Type == type).Select(e => e.Data);

    public bool Has(SimulatorEvent type) => Events.Any(e => e.Type == type);
}
