/*
 * Drives the simulator through maps built from a stack of floors and checks each sector type,
 * ultimate and end-of-game rule by the events it records and by the ball's own fields. Each test
 * builds a simulator and its event log through the Simulator helper and advances game time with
 * RunUntil or Run. It then reads event arguments by position with Get<T>. Several tests build a
 * second, smaller map in the same method to check an edge of the same rule, such as a clamp at the
 * last floor or a span that wraps past sector zero.
 */
using System.Linq;
using Xunit;
using static Maps;

public class SimulatorTests
{
    /// <summary>
    /// Defaults give id 1, angle 5 and the Gravity ultimate; tests with several balls pass distinct
    /// ids and angles.
    /// </summary>
    private static BallData Ball(int id = 1, float angle = 5, UltimateType ultimate = UltimateType.Gravity) =>
        new BallData(id, ultimate) { Angle = angle };

    [Fact]
    public void BallFallsThroughTheStartGapAndBouncesOnANeutralSector()
    {
        var ball = Ball();
        var (simulator, events) = Simulator(new[] { ball }, 100f, Start(), Uniform(N), Uniform(FloorSectorType.Finish));

        // RunUntil returns whether the condition was met, so a run that never produces a collision
        // fails here.
        Assert.True(RunUntil(simulator, () => events.Has(SimulatorEvent.OnSectorCollision)));

        var collision = events.Of(SimulatorEvent.OnSectorCollision).First();
        // The first hit must be on a Neutrall sector and by ball 1, read from argument positions 2
        // and 3.
        Assert.Equal(FloorSectorType.Neutrall, collision.Get<FloorSectorType>(2));
        Assert.Equal(1, collision.Get<int>(3));
        // A Y between -2 and -1.9 places the ball on the first floor below the start, which sits
        // at -2.
        Assert.InRange(ball.Y, -2f, -1.9f);
        // FloorCompleted carries the floor index at position 1, and passing the start floor
        // reports index 0.
        Assert.Equal(0, events.Of(SimulatorEvent.FloorCompleted).First().Get<int>(1));
    }

    [Fact]
    public void DestroyableFloorBreaksWholeAndTheBallFallsThroughItNext()
    {
        var ball = Ball();
        var (simulator, events) = Simulator(new[] { ball }, 100f, Start(), Uniform(FloorSectorType.Destroyable), Uniform(N), Uniform(FloorSectorType.Finish));

        Assert.True(RunUntil(simulator, () => events.Has(SimulatorEvent.SectorsDestroyed)));
        var destroyed = events.Of(SimulatorEvent.SectorsDestroyed).First();
        // Read as floor 1, first sector 0 and a count of 16, the whole floor goes in one event.
        Assert.Equal((1, 0, 16), (destroyed.Get<int>(1), destroyed.Get<int>(2), destroyed.Get<int>(3)));
        // Every sector of floor 1 in the level data must be Destroyed, and the ball must then
        // complete that floor too.
        Assert.All(simulator.GetData().LevelData[1].Sectors, s => Assert.Equal(SectorState.Destroyed, s.State));

        Assert.True(RunUntil(simulator, () => events.Of(SimulatorEvent.FloorCompleted).Any(e => e.Get<int>(1) == 1)));
    }

    [Fact]
    public void GlueHoldsTheBallAndItsAngleUntilTheEffectEnds()
    {
        var ball = Ball();
        var (simulator, events) = Simulator(new[] { ball }, 100f, Start(), Uniform(FloorSectorType.Glue), Uniform(N), Uniform(FloorSectorType.Finish));

        Assert.True(RunUntil(simulator, () => ball.EffectApplied(EffectType.Glue)));
        // While glued, a 40 degree turn is ignored, and half a second later the ball still has
        // angle 5 and Y -2.
        simulator.RotateBall(1, 40);
        Run(simulator, 0.5f);
        Assert.Equal((5f, -2f), (ball.Angle, ball.Y));

        // The glue must end within one more second of game time; after that the same turn is
        // relative and takes angle 5 to 45.
        Assert.True(RunUntil(simulator, () => !ball.EffectApplied(EffectType.Glue), 1f));
        simulator.RotateBall(1, 40);
        Assert.Equal(45f, ball.Angle);

        // Sectors broken from a later index than the first take the glue of a ball on them.
        var glued = Ball(angle: 95);
        var (gluedMap, _) = Simulator(new[] { glued }, 100f, Start(), Uniform(FloorSectorType.Glue), Uniform(N), Uniform(FloorSectorType.Finish));
        Assert.True(RunUntil(gluedMap, () => glued.EffectApplied(EffectType.Glue)));
        // Angle 95 lies in sector 4 of 16, inside the span that starts at 3 with count 3 (sectors
        // 3 to 5), so breaking it clears the glue.
        gluedMap.OnSectorsDestroyed(false, 1, 3, 3);
        Assert.False(glued.EffectApplied(EffectType.Glue));
    }

    [Fact]
    public void PortalDropsTheBallTwoAndAHalfFloorsButNotBelowTheLastFloor()
    {
        var ball = Ball();
        var (simulator, events) = Simulator(new[] { ball }, 100f, Start(), Uniform(FloorSectorType.Portal), Uniform(N), Uniform(N), Uniform(N), Uniform(FloorSectorType.Finish));
        Assert.True(RunUntil(simulator, () => ball.EffectApplied(EffectType.Portal)));
        // Landing on floor 1 at -2 and dropping two and a half floors of 2 units each gives -2 - 5
        // = -7.
        Assert.Equal(-7f, ball.Y);

        var short1 = Ball();
        var (shortMap, _) = Simulator(new[] { short1 }, 100f, Start(), Uniform(FloorSectorType.Portal), Uniform(FloorSectorType.Finish));
        Assert.True(RunUntil(shortMap, () => short1.EffectApplied(EffectType.Portal)));
        // With only the finish floor below, the drop stops at that floor's height, -4, rather than
        // reaching -7.
        Assert.Equal(-4f, short1.Y);
    }

    [Fact]
    public void StoneFloorReadiesTheUltimateOncePerFloor()
    {
        var ball = Ball();
        var (simulator, events) = Simulator(new[] { ball }, 100f, Start(), Uniform(FloorSectorType.Stone), Uniform(FloorSectorType.Finish));

        Assert.True(RunUntil(simulator, () => ball.UltimateReady));
        // LastUltimateFloor records floor 1, so a second hit after the flag is cleared by hand
        // leaves UltimateReady false.
        Assert.Equal(1, ball.LastUltimateFloor);
        ball.UltimateReady = false;
        Assert.True(RunUntil(simulator, () => events.Of(SimulatorEvent.OnSectorCollision).Count() == 2));
        Assert.False(ball.UltimateReady);
    }

    [Fact]
    public void GhostPassesThroughSectorsButNotTheLastFloor()
    {
        var ball = Ball(ultimate: UltimateType.Ghost);
        ball.UltimateReady = true;
        var (simulator, events) = Simulator(new[] { ball }, 100f, Start(), Uniform(N), Uniform(FloorSectorType.Finish));
        // Activation spends the ready flag and applies Ghost at once, before any frame runs.
        simulator.ActivateUltimate(1);

        Assert.True(ball.EffectApplied(EffectType.Ghost));
        Assert.False(ball.UltimateReady);
        Assert.True(RunUntil(simulator, () => events.Has(SimulatorEvent.OnSectorCollision)));
        // The first collision reported is already on the Finish floor, so the floor in between was
        // passed through.
        Assert.Equal(FloorSectorType.Finish, events.Of(SimulatorEvent.OnSectorCollision).First().Get<FloorSectorType>(2));
    }

    [Fact]
    public void GravityKeepsDestroyableFloorsAndGlueFromActing()
    {
        var ball = Ball();
        ball.UltimateReady = true;
        var (simulator, events) = Simulator(new[] { ball }, 100f, Start(), Uniform(FloorSectorType.Destroyable), Uniform(FloorSectorType.Glue), Uniform(FloorSectorType.Finish));
        simulator.ActivateUltimate(1);
        // Activating the Gravity ultimate sets the ball's gravity coefficient to 2.
        Assert.Equal(2f, ball.GravityCoef);

        Assert.True(RunUntil(simulator, () => events.Has(SimulatorEvent.OnSectorCollision)));
        // By the first collision no sectors were destroyed and no glue was applied, even with a
        // Destroyable floor and a Glue floor below the start.
        Assert.False(events.Has(SimulatorEvent.SectorsDestroyed));
        Assert.False(ball.EffectApplied(EffectType.Glue));
    }

    [Fact]
    public void TorpedoBreaksThroughNeutralSectorsAndDestroysItsNeighbours()
    {
        var ball = Ball(angle: 50, ultimate: UltimateType.Torpedo);
        ball.UltimateReady = true;
        var floor = Floor(N, FloorSectorType.Destroyable, FloorSectorType.Neutrall, FloorSectorType.Glue, N, N, N, N, N, N, N, N, N, N, N, N);
        var (simulator, events) = Simulator(new[] { ball }, 100f, Floor(N, N, O, N, N, N, N, N, N, N, N, N, N, N, N, N), floor, Uniform(N), Uniform(FloorSectorType.Finish));
        simulator.ActivateUltimate(1);

        Assert.True(RunUntil(simulator, () => events.Has(SimulatorEvent.SectorsDestroyed)));
        var destroyed = events.Of(SimulatorEvent.SectorsDestroyed).First();
        // With 16 sectors of 22.5 degrees, angle 50 lies in sector 2, so the break starts at
        // neighbour 1 and spans 3 sectors: the Destroyable, Neutrall and Glue ones.
        Assert.Equal((1, 1, 3), (destroyed.Get<int>(1), destroyed.Get<int>(2), destroyed.Get<int>(3)));
        // Floor 1 must count as completed and the ball must end below its height of -2.
        Assert.True(events.Of(SimulatorEvent.FloorCompleted).Any(e => e.Get<int>(1) == 1));
        Assert.True(ball.Y < -2f);

        // Across zero too: the last sector ends where the first starts.
        var across = Ball(angle: 5, ultimate: UltimateType.Torpedo);
        across.UltimateReady = true;
        var edges = Floor(N, FloorSectorType.Destroyable, N, N, N, N, N, N, N, N, N, N, N, N, N, FloorSectorType.Destroyable);
        var (acrossMap, acrossEvents) = Simulator(new[] { across }, 100f, Floor(O, N, N, N, N, N, N, N, N, N, N, N, N, N, N, N), edges, Uniform(N), Uniform(FloorSectorType.Finish));
        acrossMap.ActivateUltimate(1);
        Assert.True(RunUntil(acrossMap, () => acrossEvents.Has(SimulatorEvent.SectorsDestroyed)));
        var wrapped = acrossEvents.Of(SimulatorEvent.SectorsDestroyed).First();
        // Angle 5 lies in sector 0, so the span starts at 15 and wraps to cover sectors 15, 0 and
        // 1.
        Assert.Equal((15, 3), (wrapped.Get<int>(2), wrapped.Get<int>(3)));
    }

    [Fact]
    public void ThreeCleanFloorsStartTheRocketWhichBreaksTheNextLandingAndEnds()
    {
        var open = Floor(O, N, N, N, N, N, N, N, N, N, N, N, N, N, N, N);
        var (rocketMap, rocketEvents) = Simulator(new[] { Ball(2) }, 100f, Start(), open, open, Uniform(FloorSectorType.Destroyable), Uniform(N), Uniform(FloorSectorType.Finish));
        // The ball is read back from the simulator's data rather than kept from the helper call.
        var rocketBall = rocketMap.GetData().Balls[0];

        // The rocket is detected by an EffectStart event whose position-1 argument is Rocket, and
        // by then three clean floors are counted.
        Assert.True(RunUntil(rocketMap, () => rocketEvents.Of(SimulatorEvent.EffectStart).Any(e => e.Get<EffectType>(1) == EffectType.Rocket)));
        Assert.Equal(3, rocketBall.CleanFloors);
        Assert.True(rocketBall.InRocketMode);

        // The next landing ends the rocket, resets the clean-floor count to 0 and reports
        // destroyed sectors in the same run.
        Assert.True(RunUntil(rocketMap, () => rocketEvents.Has(SimulatorEvent.OnSectorCollision)));
        Assert.True(rocketEvents.Of(SimulatorEvent.EffectEnd).Any(e => e.Get<EffectType>(1) == EffectType.Rocket));
        Assert.Equal(0, rocketBall.CleanFloors);
        Assert.True(rocketEvents.Has(SimulatorEvent.SectorsDestroyed));
    }

    [Fact]
    public void DestroyerBreaksEachFloorItPassesWhenMaster()
    {
        var ball = Ball(angle: 45);
        var (simulator, events) = Simulator(new[] { ball }, 0.5f, Uniform(N), Uniform(N), Uniform(N), Uniform(FloorSectorType.Finish));

        // After 3.6 seconds of game time, floors 0 and 1 have been broken but floor 2 has not.
        Run(simulator, 1f + 2.6f);
        var floors = events.Of(SimulatorEvent.SectorsDestroyed).Select(e => e.Get<int>(1)).ToList();
        Assert.Contains(0, floors);
        Assert.Contains(1, floors);
        Assert.DoesNotContain(2, floors);

        var (slave, slaveEvents) = Simulator(new[] { Ball(angle: 45) }, 0.5f, Uniform(N), Uniform(N), Uniform(FloorSectorType.Finish));
        // With Master cleared, the same kind of run over 3.6 seconds must break nothing.
        slave.GetData().Master = false;
        Run(slave, 3.6f);
        Assert.False(slaveEvents.Has(SimulatorEvent.SectorsDestroyed));
    }

    [Fact]
    public void FinishSectorFinishesTheBallAndTheGameEndsWhenAllAreFinishedOrDisconnected()
    {
        var first = Ball(1);
        var second = Ball(2, angle: 95);
        var (simulator, events) = Simulator(new[] { first, second }, 100f, Start(), Uniform(FloorSectorType.Finish));

        // Balls at angles 5 and 95 must both reach the Finish floor.
        Assert.True(RunUntil(simulator, () => first.Finished && second.Finished));
        var finished = events.Of(SimulatorEvent.BallFinished).First();
        // The first BallFinished event carries false at position 0 and a positive float at
        // position 2.
        Assert.False(finished.Get<bool>(0));
        Assert.True(finished.Get<float>(2) > 0);
        // FinishGame fires exactly once even though two balls finish.
        Assert.Single(events.Of(SimulatorEvent.FinishGame));

        var alone = Ball(3);
        var gone = Ball(4, angle: 200);
        gone.Online = true;
        var (waiting, waitingEvents) = Simulator(new[] { alone, gone }, 100f, Start(), Uniform(FloorSectorType.Finish));
        // The Online ball never finishes here, so the game stays open until it is marked
        // Disconnected and CheckGameFinish is called.
        Assert.True(RunUntil(waiting, () => alone.Finished));
        Assert.False(waitingEvents.Has(SimulatorEvent.FinishGame));
        gone.Disconnected = true;
        waiting.CheckGameFinish();
        Assert.True(waitingEvents.Has(SimulatorEvent.FinishGame));
    }

    [Fact]
    public void BotTurnsToTheGapAndFallsThroughIt()
    {
        var bot = Ball(1000000, angle: 100);
        bot.Bot = true;
        bot.Online = true;
        var gapFloor = Floor(N, N, N, N, N, N, N, N, N, N, N, N, N, N, O, N);
        var human = Ball(1, angle: 0);
        var (simulator, events) = Simulator(new[] { human, bot }, 100f, Floor(O, N, N, N, O, N, N, N, N, N, N, N, N, N, N, N), gapFloor, Uniform(N), Uniform(FloorSectorType.Finish));

        // The bot must get through floor 1, whose layout differs from the start floor's, and by
        // then its Online flag is cleared.
        Assert.True(RunUntil(simulator, () => events.Of(SimulatorEvent.FloorCompleted).Any(e => e.Get<int>(1) == 1), 20));
        Assert.False(bot.Online);
    }
}
