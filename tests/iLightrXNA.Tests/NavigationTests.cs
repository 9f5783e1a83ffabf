/*
 * Drives ApplicationController through its screens with a double tap and Back, fed as touch began,
 * gesture, touch ended. StartedApp runs past the app's start and waits for the case images, so
 * each test begins on the lighter with a known case. The current screen is read from the private
 * m_State by name. DoubleTap and StartedApp are shared with the settings tests.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace iLightrXNA.Tests
{
    // Double tap and Back, handed to ApplicationController as iLightrGame.Update hands them.
    public class NavigationTests
    {
        internal static ApplicationController StartedApp()
        {
            // Set before the app is built so every test starts from the same case.
            UserSettings.PersistentSettings.SelectedCase = "sharkTooth";
            var app = new ApplicationController(Harness.Game.GraphicsDevice, Harness.NewContent());
            // 4.5 s of frames carry the app past its start; WaitForCases then waits until the case
            // images have loaded.
            Harness.Run(app, 4.5);
            Harness.WaitForCases(Harness.Get<CaseSelectionController>(app, "m_CasesController"), app);
            return app;
        }

        internal static void DoubleTap(ApplicationController app)
        {
            var at = new Vector2(240, 300);
            // Touch id 2 at the middle of the screen, wrapped around the gesture in the order the
            // game sends them.
            app.TouchBegan(2, at);
            app.Gesture(new GestureSample(GestureType.DoubleTap, TimeSpan.Zero, at, Vector2.Zero, Vector2.Zero, Vector2.Zero));
            app.TouchEnded(2, at);
            // 1.5 s lets the screen change animation finish before anything is checked.
            Harness.Run(app, 1.5);
        }

        internal static string State(ApplicationController app)
        {
            return Harness.Get<object>(app, "m_State").ToString();
        }

        [Fact]
        public void DoubleTapOnTheLighterOpensCaseSelection()
        {
            var app = StartedApp();
            DoubleTap(app);
            Assert.Equal("StateCaseSelect", State(app));
            var cases = Harness.Get<CaseSelectionController>(app, "m_CasesController");
            Assert.True(cases.AcceptInput && cases.View.Visible);
            Assert.False(Harness.Get<LighterController>(app, "m_LighterController").View.Visible);
        }

        [Fact]
        public void DoubleTapOnCaseSelectionReturnsToTheLighterWithTheCaseItShows()
        {
            var app = StartedApp();
            DoubleTap(app);
            // Moving case selection to "blackMatte" before the second double tap makes the lighter
            // come back with that case and store it as the selected case.
            Harness.Get<CaseSelectionController>(app, "m_CasesController").SelectCase("blackMatte");
            DoubleTap(app);
            Assert.Equal("StateLighter", State(app));
            Assert.Equal("blackMatte", Harness.Get<LighterController>(app, "m_LighterController").CurrentLighter.Definition.Name);
            Assert.Equal("blackMatte", UserSettings.PersistentSettings.SelectedCase);
        }

        [Fact]
        public void BackFromSettingsReturnsToCaseSelection()
        {
            var app = StartedApp();
            DoubleTap(app);
            // The gear button's spot on the case selection screen.
            var gear = new Vector2(420, 85);
            app.TouchBegan(1, gear);
            app.TouchEnded(1, gear);
            Harness.Run(app, 1.5);
            Assert.Equal("StateSettings", State(app));

            app.Back();
            Harness.Run(app, 1.5);
            Assert.Equal("StateCaseSelect", State(app));
            Assert.True(Harness.Get<CaseSelectionController>(app, "m_CasesController").AcceptInput);
        }

        [Fact]
        public void BackOnTheLighterExits()
        {
            var app = StartedApp();
            bool exited = false;
            // Back on the lighter raises OnExit during the Back call itself, so no frame is run
            // before the check.
            app.OnExit += () => exited = true;
            app.Back();
            Assert.True(exited);
        }
    }
}
