/*
 * Checks case selection, the settings screen and the remembered settings through the controllers
 * joined as in the game, plus UIFramework rules in FrameworkRuleTests. Taps are a touch began and
 * ended at one point, followed by 1.5 s of frames so animations finish.
 * UserSettings.PersistentSettings is one shared object, so tests that change it put back known
 * values before and after. AppInSettings reaches the settings screen from the lighter by a double
 * tap and then the gear button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UIFramework;
using Xunit;

namespace iLightrXNA.Tests
{
    // Case selection, settings and what is remembered, through the controllers as the game joins them.
    public class SettingsTests
    {
        static void Tap(Controller controller, float x, float y)
        {
            var at = new Vector2(x, y);
            controller.TouchBegan(1, at);
            controller.TouchEnded(1, at);
            Harness.Run(controller, 1.5);
        }

        static ApplicationController AppInSettings(out SettingsController settings)
        {
            var app = NavigationTests.StartedApp();
            NavigationTests.DoubleTap(app);
            // The gear button on case selection opens settings.
            Tap(app, 420, 85);
            settings = Harness.Get<SettingsController>(app, "m_SettingsController");
            return app;
        }

        /// <summary>
        /// The values the settings tests expect when they start; the dimming list's preselected row
        /// depends on "Time5Minutes".
        /// </summary>
        static void ResetSettings()
        {
            var s = UserSettings.PersistentSettings;
            s.SelectedCase = "sharkTooth";
            s.SparkingOdds = "EveryTime";
            s.DelayDimming = "Time5Minutes";
            s.SoundEffects = true;
            s.CaseInstructions = true;
        }

        [Fact]
        public void CasesLoadInTheBackgroundWithReflectionsAndADragSnapsToTheNearestWithinBothEnds()
        {
            // Building the controller starts a background thread, m_LoadThread, that loads the
            // case images.
            var cases = new CaseSelectionController(Harness.Game.GraphicsDevice, Harness.NewContent());
            // The loader leaves the drawn view alone; the main thread's Update adds what it loaded.
            var loader = Harness.Get<System.Threading.Thread>(cases, "m_LoadThread");
            // Up to 500 × 10 ms; queued work is run on this thread each round so the loader's
            // graphics work can finish.
            for (int i = 0; i < 500 && loader.IsAlive; i++)
            {
                Harness.RunQueued();
                System.Threading.Thread.Sleep(10);
            }
            var caseViews = Harness.Get<List<IView>>(Harness.Get<View>(cases, "m_CaseView"), "m_Subviews");
            // Even with the loader finished, the case view has no subviews until an Update on this
            // thread adds them.
            Assert.Empty(caseViews);
            Harness.Run(cases, 0.1);
            Assert.Contains(Harness.Get<List<Sprite>>(cases, "m_Reflections")[0], caseViews);
            Assert.All(Harness.Get<List<Sprite>>(cases, "m_Cases"), c => Assert.NotNull(c));
            Assert.All(Harness.Get<List<Sprite>>(cases, "m_Reflections"), r => Assert.Equal(SpriteEffects.FlipVertically, r.Effects));

            // Sets the offset and direction a drag would leave behind, runs 2 s, then checks where
            // it snapped. Pages are 480 wide: -300 moving left goes to -480, and -420 moving right
            // stays at -480. 200 before the start returns to 0, and -1300 past the end stops at
            // -960, the "blackMatte" page.
            Action<int, float, int> release = (offset, direction, expected) =>
            {
                Harness.Set(cases, "m_Offset", offset);
                Harness.Set(cases, "m_Direction", direction);
                Harness.Run(cases, 2);
                Assert.Equal(expected, Harness.Get<int>(cases, "m_Offset"));
            };
            release(-300, -1f, -480);
            Assert.Equal("brassClassic", cases.SelectedCase.Name);
            release(-420, 1f, -480);
            release(200, 1f, 0);
            release(-1300, -1f, -960);
            Assert.Equal("blackMatte", cases.SelectedCase.Name);
        }

        [Fact]
        public void ChoosingFromAListStoresItShowsItAndBackKeepsTheCurrentChoice()
        {
            ResetSettings();
            var app = AppInSettings(out var settings);
            var dimming = Harness.Get<Table<string>>(settings, "m_SelectDimmingDelay");
            var sparking = Harness.Get<Table<string>>(settings, "m_SelectSparkRate");

            // The dimming row opens its list with row 2 preselected, the "Time5Minutes" set by
            // ResetSettings. The tap at y 270 then picks two minutes, which is stored, shown in
            // the menu and closes the list.
            Tap(app, 240, 190);
            Assert.True(dimming.Visible);
            Assert.Equal(2, dimming.SelectedIndex);
            Tap(app, 240, 270);
            Assert.Equal("Time2Minutes", UserSettings.PersistentSettings.DelayDimming);
            Assert.Equal("2 minutes", Harness.Get<TextSprite>(settings, "m_ValueDimming").Text);
            Assert.False(dimming.Visible);

            // Back on an open list closes it, shows the menu again and leaves the stored sparking
            // choice unchanged.
            Tap(app, 240, 285);
            Assert.True(sparking.Visible);
            app.Back();
            Harness.Run(app, 1.5);
            Assert.False(sparking.Visible);
            Assert.True(Harness.Get<View>(settings, "m_MenuView").Visible);
            Assert.Equal("EveryTime", UserSettings.PersistentSettings.SparkingOdds);
            ResetSettings();
        }

        [Fact]
        public void CheckboxesToggleAndCaseInstructionsOffHidesTheHintOnTheNextStart()
        {
            ResetSettings();
            var app = AppInSettings(out var settings);
            // The checkbox at y 383 toggles sound effects, and the one at y 480 turns case
            // instructions off.
            Tap(app, 50, 383);
            Assert.False(UserSettings.PersistentSettings.SoundEffects);
            Tap(app, 50, 383);
            Assert.True(UserSettings.PersistentSettings.SoundEffects);
            Tap(app, 50, 480);
            Assert.False(UserSettings.PersistentSettings.CaseInstructions);

            // A lighter screen built after instructions are turned off loads without the
            // tap-to-choose hint.
            var lighter = new LighterController(Harness.Game.GraphicsDevice, Harness.NewContent());
            lighter.View.Load();
            Assert.DoesNotContain(Harness.Get<List<IView>>(lighter, "m_Subviews"), v => v is TextSprite && ((TextSprite)v).Text == AppResources.TapToChoose);
            ResetSettings();
        }

        [Fact]
        public void TheAddressLineOpensTheWebBrowserTask()
        {
            var app = AppInSettings(out var settings);
            // Console output is captured because the browser launcher prints the address it opens;
            // it is restored in finally even if the tap throws.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { Tap(app, 240, 600); }
            finally { Console.SetOut(console); }
            Assert.Contains("WebBrowserTask: " + AppResources.URL, output.ToString());
        }

        [Fact]
        public void IdleDimmingFollowsTheDelayDimmingSetting()
        {
            // Sets the delay, builds a fresh lighter with a case that has only a spark image, runs
            // it for the given seconds and reads the idle mode that results.
            Func<string, double, IdleDetectionMode> after = (delay, seconds) =>
            {
                UserSettings.PersistentSettings.DelayDimming = delay;
                var lighter = new LighterController(Harness.Game.GraphicsDevice, Harness.NewContent());
                lighter.CurrentLighter = new Lighter(Harness.Game.GraphicsDevice, Harness.NewContent(), new iLightrTypes.CaseDefinition { SparkImage = "Spark", SparkerImage = "", SparkerHighlight = "", SpringImage = "", BodyImage = "", LidImage = "" });
                Harness.Run(lighter, seconds);
                return PhoneApplicationService.Current.UserIdleDetectionMode;
            };
            Assert.Equal(IdleDetectionMode.Enabled, after("Off", 1));
            Assert.Equal(IdleDetectionMode.Disabled, after("Forever", 200));
            // With the two-minute delay, dimming stays blocked at 100 s and is allowed again at
            // 125 s, past 120.
            Assert.Equal(IdleDetectionMode.Disabled, after("Time2Minutes", 100));
            Assert.Equal(IdleDetectionMode.Enabled, after("Time2Minutes", 125));
            ResetSettings();
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAndAnUnreadableFileGivesTheDefaults()
        {
            var s = UserSettings.PersistentSettings;
            s.SelectedCase = "blackMatte";
            s.SparkingOdds = "IFeelLucky";
            s.DelayDimming = "Forever";
            s.SoundEffects = false;
            s.CaseInstructions = false;
            // Reloading right after the five setters returns their values, so each setter left the
            // value in the stored file.
            var loaded = (UserSettings)Harness.Call(s, "LoadSettings");
            Assert.Equal(new object[] { "blackMatte", "IFeelLucky", "Forever", false, false },
                new object[] { loaded.SelectedCase, loaded.SparkingOdds, loaded.DelayDimming, loaded.SoundEffects, loaded.CaseInstructions });

            // A file cut off partway through its XML cannot be read, so loading falls back to the
            // defaults checked next.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile("AppSettings.xml")))
                writer.Write("<UserSettings><SelectedCase>");
            loaded = (UserSettings)Harness.Call(s, "LoadSettings");
            Assert.Equal(new object[] { "sharkTooth", "EveryTime", "Time5Minutes", true, true },
                new object[] { loaded.SelectedCase, loaded.SparkingOdds, loaded.DelayDimming, loaded.SoundEffects, loaded.CaseInstructions });
            ResetSettings();
        }
    }

    public class FrameworkRuleTests
    {
        static Table<string> NewTable(out List<string> selected)
        {
            var device = Harness.Game.GraphicsDevice;
            var content = Harness.NewContent();
            // A table of four 480 × 90 text cells; every selection is recorded through onSelect.
            var font = content.Load<SpriteFont>("Fonts/Segue@30");
            var table = new Table<string>(s => new TextCell(s, font, new Point(480, 90), device, content), device, content);
            table.AddData(new List<string> { "a", "b", "c", "d" });
            var chosen = new List<string>();
            table.onSelect += () => chosen.Add(table.SelectedData);
            selected = chosen;
            Harness.Run(table, 0.1);
            return table;
        }

        [Fact]
        public void ATableSelectsTheTappedCellAndScrollsBackIntoRangeAfterADrag()
        {
            var table = NewTable(out var selected);
            // A tap at y 250 selects the second row, "b", once.
            table.TouchBegan(1, new Vector2(100, 250));
            table.TouchEnded(1, new Vector2(100, 250));
            Assert.Equal(new[] { "b" }, selected);
            Assert.Equal(1, table.SelectedIndex);

            table.TouchBegan(1, new Vector2(100, 150));
            // A 200-pixel downward drag selects nothing. The table is pulled past its top, then
            // eases back to offset 0 within a second.
            table.TouchMoved(new Vector2(100, 350), new Vector2(100, 150), 0.1f);
            table.TouchEnded(1, new Vector2(100, 350));
            Assert.Single(selected);
            Harness.Run(table, 0.1);
            Assert.True(Harness.Get<float>(table, "m_Offset") > 100);
            Harness.Run(table, 1);
            Assert.Equal(0, Harness.Get<float>(table, "m_Offset"));

            table.TouchBegan(1, new Vector2(100, 400));
            // A 350-pixel upward drag on four rows also settles back at offset 0.
            table.TouchMoved(new Vector2(100, 50), new Vector2(100, 400), 0.1f);
            table.TouchEnded(1, new Vector2(100, 50));
            Harness.Run(table, 1.5);
            Assert.Equal(0, Harness.Get<float>(table, "m_Offset"));
        }

        [Fact]
        public void AnimationsRunTheirCourseAndAWipeCompletesOnce()
        {
            var controller = NewTable(out _);
            double value = -1;
            int done = 0;
            // Animates from 0 to 10 over one second: halfway it is between 3 and 7, and after 1.1
            // s it is exactly 10 with the completion called once.
            controller.Animate(0, 10, 1, null, v => value = v, () => done++);
            Harness.Run(controller, 0.5);
            Assert.InRange(value, 3, 7);
            Harness.Run(controller, 0.6);
            Assert.Equal(10, value);
            Assert.Equal(1, done);

            // Animate returns a cancel action; once it is called, the completion never runs.
            var cancel = controller.Animate(0, 10, 1, null, v => value = v, () => done++);
            cancel();
            Harness.Run(controller, 1.2);
            Assert.Equal(1, done);

            var from = new View(new Point(480, 800), Harness.Game.GraphicsDevice, Harness.NewContent());
            var to = new View(new Point(480, 800), Harness.Game.GraphicsDevice, Harness.NewContent());
            // A one-second left wipe ends with the old view 480 to the left and hidden, the new
            // one at 0 and visible, and its completion called once.
            controller.Wipe(from, to, Controller.WipeDirection.Left, 1, Controller.EaseCurve, () => done++);
            Harness.Run(controller, 1.2);
            Assert.Equal(2, done);
            Assert.False(from.Visible);
            Assert.True(to.Visible);
            Assert.Equal(-480, from.Frame.X);
            Assert.Equal(0, to.Frame.X);
        }

        [Fact]
        public void TouchesReachOnlyVisibleSubviewsUnderThem()
        {
            var device = Harness.Game.GraphicsDevice;
            var root = new View(new Point(480, 800), device, Harness.NewContent());
            // The button sits at (50, 50) inside a view placed at (100, 100), so it covers 150 to
            // 210 on screen. A touch at 180 hits it, while touches at 60 and 140 fall outside it.
            // Once hidden, it gets no touches.
            var inner = new View(new Point(200, 200), device, Harness.NewContent()) { Frame = new Rectangle(100, 100, 200, 200) };
            var button = new Button(new Point(60, 60), device, Harness.NewContent()) { Frame = new Rectangle(50, 50, 60, 60) };
            int presses = 0;
            button.OnPress += () => presses++;
            root.AddSubview(inner);
            inner.AddSubview(button);

            root.TouchEnded(1, new Vector2(180, 180));
            Assert.Equal(1, presses);
            root.TouchEnded(1, new Vector2(60, 60));
            root.TouchEnded(1, new Vector2(140, 140));
            Assert.Equal(1, presses);
            button.Visible = false;
            root.TouchEnded(1, new Vector2(180, 180));
            Assert.Equal(1, presses);
        }
    }
}
