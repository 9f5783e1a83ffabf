/*
 * Exercises the lighter screen through LighterController: the lid springing open or falling
 * closed, sparking and lighting, the flame living, bending with tilt and dying, accelerometer
 * jolts, and the sparking odds. The helpers build on each other. NewController gives a closed
 * lighter with the first case, OpenController adds an open lid, and LitController adds a lit
 * flame. Swipes are sent to the private swipe handlers by name, with drags built as gesture
 * samples, and the frames that follow come from Harness.Run. FlameAndMotionRuleTests checks
 * Flame2D and Xcellerator on their own, without a controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using iLightrTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace iLightrXNA.Tests
{
    // The lighter screen's jobs. LighterController reads the mouse inside Update, so the drags
    // are handed to its swipe handlers as the GestureSamples that Update builds from the mouse.
    public class LighterTests
    {
        static List<CaseDefinition> Cases()
        {
            // Loads the case list each call; Cases()[0] is the first case in that list.
            return Harness.NewContent().Load<List<CaseDefinition>>("Resources/CaseList");
        }

        static LighterController NewController(string accelerometerInput = "")
        {
            // Standard input is replaced before the controller is built. The jolt test shows each
            // line reaching the Xcellerator history as an x y z sample, so the default empty
            // string feeds none.
            Console.SetIn(new StringReader(accelerometerInput));
            var content = Harness.NewContent();
            var controller = new LighterController(Harness.Game.GraphicsDevice, content);
            controller.CurrentLighter = new Lighter(Harness.Game.GraphicsDevice, content, Cases()[0]);
            // A tenth of a second loads the view and runs the first four frames.
            Harness.Run(controller, 0.1);
            return controller;
        }

        static GestureSample Drag(float dx, float dy)
        {
            // A free drag that moves from (300, 600) by (dx, dy), with that same offset as its
            // delta.
            return new GestureSample(GestureType.FreeDrag, TimeSpan.Zero, new Vector2(300 + dx, 600 + dy), Vector2.Zero, new Vector2(dx, dy), Vector2.Zero);
        }

        static LighterController OpenController(string sparkingOdds = "EveryTime")
        {
            // "EveryTime" makes the first spark light, which LitController and the sparking test
            // rely on.
            UserSettings.PersistentSettings.SparkingOdds = sparkingOdds;
            var controller = NewController();
            // 90 degrees is past the spring angle, which the hinge test puts between 60 and 90, so
            // half a second lets the lid spring fully open.
            controller.CurrentLighter.rotateLidCounterClockwiseBy(90);
            Harness.Run(controller, 0.5);
            return controller;
        }

        static LighterController LitController()
        {
            var controller = OpenController();
            // A 100-pixel downward drag on the sparker of the open lighter lights it; one more
            // tenth of a second moves it to Running.
            Harness.Call(controller, "HandleSwipeDown", Drag(0, 100));
            Harness.Run(controller, 0.1);
            return controller;
        }

        static VolumeRenderer2D FlameOf(LighterController controller)
        {
            return Harness.Get<VolumeRenderer2D>(controller, "m_Flame");
        }

        [Fact]
        public void DraggingAcrossTheLidPastTheSpringAngleSpringsItOpen()
        {
            var controller = NewController();
            // A drag up and to the left lifts the lid by a positive angle. The extra 80 degrees
            // then carries it past the spring angle, so it settles at the maximum.
            Harness.Call(controller, "HandleSwipeLid", Drag(-30, -40));
            Assert.True(controller.CurrentLighter.lidRotation > 0);

            controller.CurrentLighter.rotateLidCounterClockwiseBy(80);
            Harness.Run(controller, 0.5);
            Assert.Equal(Lighter.LighterState.LidOpen, controller.CurrentLighter.modelState);
            Assert.Equal(Lighter.kMaxLidAngle, controller.CurrentLighter.lidRotation);
        }

        [Fact]
        public void ALidLeftShortOfTheSpringAngleFallsClosed()
        {
            var controller = NewController();
            // 40 degrees is short of the spring angle, so within a second the lid drops back to 0
            // and the state returns to LidClosed.
            controller.CurrentLighter.rotateLidCounterClockwiseBy(40);
            Harness.Run(controller, 1);
            Assert.Equal(Lighter.LighterState.LidClosed, controller.CurrentLighter.modelState);
            Assert.Equal(0, controller.CurrentLighter.lidRotation);
        }

        [Fact]
        public void DraggingDownOnTheSparkerTurnsItSparksFlashesAndLightsTheFlame()
        {
            var controller = OpenController();
            Harness.Call(controller, "HandleSwipeDown", Drag(0, 100));
            Assert.True(controller.CurrentLighter.sparkerRotation > 0);
            Assert.Equal(Lighter.LighterState.Sparking, controller.CurrentLighter.modelState);

            // A single frame is enough to move from Sparking to Running and create the flame.
            Harness.Run(controller, 1.0 / 30);
            Assert.Equal(Lighter.LighterState.Running, controller.CurrentLighter.modelState);
            Assert.NotNull(FlameOf(controller));
            Assert.True(Harness.Get<int>(controller, "m_NumSparks") > 0);
            Assert.True(controller.CurrentLighter.Flash > 0);
        }

        [Fact]
        public void TheFlameIsSimulatedAndDrawnEveryFrameAndTiltBendsIt()
        {
            var controller = LitController();
            var flame = FlameOf(controller);
            Harness.Run(controller, 1);
            Assert.True(flame.g_flameIsAlive);
            Assert.NotNull(Harness.Get<object>(flame, "texture"));
            // Buoyancy stays at 0 while no tilt has been fed in.
            Assert.Equal(0, flame.g_buoyancyNormU);

            var xcellerator = Harness.Get<Xcellerator>(controller, "m_Xcellerator");
            // Ten identical samples fill the history with a steady sideways tilt; after a tenth of
            // a second the flame's buoyancy turns negative.
            for (int i = 0; i < 10; i++)
                xcellerator.updateHistory(0.6f, -0.8f, 0);
            Harness.Run(controller, 0.1);
            Assert.True(flame.g_buoyancyNormU < 0);
        }

        [Fact]
        public void SwipingRightOverTheOpenLidClosesItAndTheFlameDiesOutGradually()
        {
            var controller = LitController();
            // A 200-pixel swipe to the right over the open lid starts it closing at once, before
            // any frame runs.
            Harness.Call(controller, "HandleSwipeLidClosed", Drag(200, 0));
            Assert.Equal(Lighter.LighterState.LidClosing, controller.CurrentLighter.modelState);

            Harness.Run(controller, 1.0 / 30);
            Assert.NotNull(FlameOf(controller));
            // One frame later the flame still exists but has lost its inflow, so it fades instead
            // of vanishing.
            Assert.False(FlameOf(controller).g_doInflow);

            Harness.Run(controller, 0.5);
            Assert.Equal(Lighter.LighterState.LidClosed, controller.CurrentLighter.modelState);
            Assert.Equal(0, controller.CurrentLighter.lidRotation);

            // Three more seconds without inflow let the flame die, and the controller drops it.
            Harness.Run(controller, 3);
            Assert.Null(FlameOf(controller));
        }

        [Fact]
        public void AJoltFromTheAccelerometerOpensAClosedLidAndClosesAnOpenOne()
        {
            // Five resting samples and then one with x at 2, the jolt. The loop waits up to 50 ×
            // 20 ms of real time until that sample shows in history[0].
            var controller = NewController("0 0 -1\n0 0 -1\n0 0 -1\n0 0 -1\n0 0 -1\n2 0 -1\n");
            var xcellerator = Harness.Get<Xcellerator>(controller, "m_Xcellerator");
            for (int i = 0; i < 50 && Harness.Get<Vector3[]>(xcellerator, "history")[0].X != 2; i++)
                Thread.Sleep(20);
            Harness.Run(controller, 0.5);
            Assert.Equal(Lighter.LighterState.LidOpen, controller.CurrentLighter.modelState);

            // The jolt is fed straight into the history this time: five resting samples, then a
            // 2.5 jolt, which closes the now open lid.
            for (int i = 0; i < 5; i++)
                xcellerator.updateHistory(0, 0, -1);
            xcellerator.updateHistory(2.5f, 0, -1);
            Harness.Run(controller, 0.5);
            Assert.Equal(Lighter.LighterState.LidClosed, controller.CurrentLighter.modelState);
        }

        [Fact]
        public void SparkingOddsDecideHowOftenASparkLights()
        {
            var controller = NewController();
            // Each call makes one fresh decision, drawn at the current game time.
            Func<bool> spark = () => (bool)Harness.Call(controller, "shouldSparkingCauseLighting");

            UserSettings.PersistentSettings.SparkingOdds = "EveryTime";
            Assert.All(Enumerable.Range(0, 50), _ => Assert.True(spark()));

            // Sparks more than a second apart: "Sore thumb" lights about 3 in 100.
            UserSettings.PersistentSettings.SparkingOdds = "SoreThumb";
            // Fifty sparks, each 1.1 s after the last, so none counts as a quick follow-up. Fewer
            // than 25 lit is a loose bound for odds of about 3 in 100.
            int lit = 0;
            for (int i = 0; i < 50; i++)
            {
                Harness.Run(controller, 1.1);
                if (spark()) lit++;
            }
            Assert.True(lit < 25);

            // Quick consecutive sparks raise the odds: the third in a row at "Pretty good" always lights.
            UserSettings.PersistentSettings.SparkingOdds = "PrettyGood";
            for (int round = 0; round < 20; round++)
            {
                Harness.Run(controller, 1.1);
                // The || stops at the first success; up to three sparks are made with no time
                // between them, and at least one must light.
                Assert.True(spark() || spark() || spark());
            }
        }

        [Fact]
        public void LidAngleRulesFollowTheHingeSide()
        {
            // A negative pivot x gives a left hinge and a positive one gives a right hinge, as the
            // asserts on hasRightSideLidHinge show.
            var left = new Lighter(Harness.Game.GraphicsDevice, Harness.NewContent(), new CaseDefinition { LidPivotOffset = new Vector2(-40, -35) });
            Assert.False(left.hasRightSideLidHinge);
            Assert.True(left.isLidRotatedAtOrBelowXAxis);
            left.rotateLidCounterClockwiseBy(60);
            Assert.True(left.isLidRotatedOpen);
            Assert.False(left.isLidRotatedBeyondSpringAngle);
            left.rotateLidCounterClockwiseBy(30);
            Assert.True(left.isLidRotatedBeyondSpringAngle);
            // Rotation is clamped: 200 more degrees stop at kMaxLidAngle, and 400 degrees back
            // stop at 0.
            left.rotateLidCounterClockwiseBy(200);
            Assert.Equal(Lighter.kMaxLidAngle, left.lidRotation);
            Assert.True(left.isLidRotatedAtOrBeyondMaxAngle);
            left.rotateLidClockwiseBy(400);
            Assert.Equal(0, left.lidRotation);

            var right = new Lighter(Harness.Game.GraphicsDevice, Harness.NewContent(), new CaseDefinition { LidPivotOffset = new Vector2(40, -35) });
            Assert.True(right.hasRightSideLidHinge);
            // Counterclockwise does not move a closed right-hinged lid, which is why the clockwise
            // 90 that follows lands exactly on -90.
            right.rotateLidCounterClockwiseBy(90);
            Assert.False(right.isLidRotatedOpen);
            Assert.False(right.isLidRotatedBeyondSpringAngle);
            Assert.True(right.isLidRotatedAtOrBelowXAxis);
            // a right-hinged lid opens to negative angles
            right.rotateLidClockwiseBy(90);
            Assert.Equal(-90, right.lidRotation);
            Assert.True(right.isLidRotatedOpen);
            Assert.True(right.isLidRotatedBeyondSpringAngle);
            right.rotateLidClockwiseBy(200);
            Assert.Equal(-Lighter.kMaxLidAngle, right.lidRotation);
            Assert.True(right.isLidRotatedAtOrBeyondMaxAngle);
        }
    }

    public class FlameAndMotionRuleTests
    {
        static float Heat(Flame2D flame)
        {
            // The hottest cell of the temperature grid.
            return flame.T0.Max();
        }

        [Fact]
        public void InflowKeepsTheFlameAliveAndWithoutItRaisedCoolingKillsIt()
        {
            var flame = new Flame2D();
            // With inflow on by default, 60 steps bring the peak temperature above 1000.
            for (int i = 0; i < 60; i++)
                flame.update();
            Assert.True(flame.g_flameIsAlive);
            Assert.True(Heat(flame) > 1000);

            flame.g_doInflow = false;
            // Inflow is cut and cooling raised a thousandfold; up to 200 steps are allowed for the
            // flame to die.
            flame.g_coolModFactor = 1000;
            for (int i = 0; i < 200 && flame.g_flameIsAlive; i++)
                flame.update();
            Assert.False(flame.g_flameIsAlive);
        }

        [Fact]
        public void TiltBuoyancyPushesDownOnlyTheUpperHalfOfTheGrid()
        {
            var flame = new Flame2D();
            flame.update();
            Func<float, float[]> forces = tilt =>
            {
                // Both arrays are cleared so the forces hold only what addExtForces adds for this
                // tilt. The result is cloned because the next call clears the same array.
                Array.Clear(flame.T0);
                Array.Clear(Harness.Get<float[]>(flame, "fV0"));
                flame.g_buoyancyNormU = tilt;
                Harness.Call(flame, "addExtForces");
                return (float[])Harness.Get<float[]>(flame, "fV0").Clone();
            };
            float[] upright = forces(0), tilted = forces(1);
            // The grid is indexed row * 34 + column: column 17 in row 5 and in row 38. Tilt leaves
            // the low cell equal and pushes the high one down by more than 1.
            int low = 5 * 34 + 17, high = 38 * 34 + 17;
            Assert.Equal(upright[low], tilted[low]);
            Assert.True(tilted[high] < upright[high] - 1);
        }

        [Fact]
        public void ARadialTouchPushesTheFlameAwayFromTheFinger()
        {
            Func<Flame2D, float> centreX = f =>
            {
                float sum = 0, weighted = 0;
                // Temperature-weighted mean column over the cells from row 22 onward, using the
                // same 34-wide indexing.
                for (int id = 22 * 34; id < f.T0.Length; id++) { sum += f.T0[id]; weighted += f.T0[id] * (id % 34); }
                return weighted / sum;
            };
            var touchedLeft = new Flame2D();
            var touchedRight = new Flame2D();
            // Touches at 0.42 and 0.58 across the flame, equally far either side of 0.5. Pushing
            // away from the finger moves the left-touched flame's centre to the right of the
            // other's by more than one column.
            touchedLeft.enableRadialForceTouch(0.42f, 0.5f, 3, 1);
            touchedRight.enableRadialForceTouch(0.58f, 0.5f, 3, 1);
            for (int i = 0; i < 60; i++) { touchedLeft.update(); touchedRight.update(); }
            Assert.True(centreX(touchedLeft) > centreX(touchedRight) + 1, centreX(touchedLeft) + " " + centreX(touchedRight));
        }

        [Fact]
        public void AJoltPastTheThresholdIsAWhipSnapAndClearsTheHistoryASmallOneIsNot()
        {
            var x = new Xcellerator();
            for (int i = 0; i < 5; i++)
                x.updateHistory(0, 0, -1);
            // A 0.3 jump is below the 0.4 threshold, so it is not a whip snap.
            x.updateHistory(0.3f, 0, -1);
            Assert.False(x.didWhipSnapOccurAboveThreshold(0.4f));

            x.updateHistory(2, 0, -1);
            Assert.True(x.didWhipSnapOccurAboveThreshold(0.4f));
            // The detected snap clears the history, so asking again right away finds none.
            Assert.False(x.didWhipSnapOccurAboveThreshold(0.4f));
        }
    }
}
