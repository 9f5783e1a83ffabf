/*
 * Checks app startup by running an ApplicationController through Harness.Run steps, reading
 * private fields by name via Harness.Get: input stays blocked early, then the lighter shows the
 * saved case and the tap-to-choose hint fades out.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using UIFramework;
using Xunit;

namespace iLightrXNA.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashFadesOntoTheLighterWithTheSavedCaseAndTheHintFades()
        {
            UserSettings.PersistentSettings.CaseInstructions = true;
            var app = new ApplicationController(Harness.Game.GraphicsDevice, Harness.NewContent());
            Harness.Run(app, 2);
            Assert.False(app.AcceptInput);

            // Runs add up, so this check comes after both steps.
            Harness.Run(app, 2.5);
            Assert.True(app.AcceptInput);
            var lighter = Harness.Get<LighterController>(app, "m_LighterController");
            Assert.Equal(UserSettings.PersistentSettings.SelectedCase, lighter.CurrentLighter.Definition.Name);
            Assert.True(lighter.View.Visible);

            // Single also asserts exactly one matching hint view exists.
            var hint = (TextSprite)Harness.Get<List<IView>>(lighter, "m_Subviews").Single(v => v is TextSprite && ((TextSprite)v).Text == AppResources.TapToChoose);
            Assert.Equal(1, hint.Opacity);
            Harness.Run(app, 7);
            Assert.Equal(0, hint.Opacity);
        }
    }
}
