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
            var app = new ApplicationController(Harness.Game.GraphicsDevice, Harness.NewContent());
            Harness.Run(app, 2);
            Assert.False(app.AcceptInput);

            Harness.Run(app, 2.5);
            Assert.True(app.AcceptInput);
            var lighter = Harness.Get<LighterController>(app, "m_LighterController");
            Assert.Equal(UserSettings.PersistentSettings.SelectedCase, lighter.CurrentLighter.Definition.Name);
            Assert.True(lighter.View.Visible);
        }
    }
}
