/*
 * Runs the app's top level: it shows a splash image, then builds the lighter, case selection and
 * settings controllers and moves between them with wipes. m_State records the active screen. Back
 * goes to that screen's controller, a double tap on the lighter opens case selection, and the
 * children's OnExit and OnSettings events drive the other transitions. Each transition turns off
 * the outgoing controller's input at once and turns on the incoming one's input when its wipe
 * completes. The chosen case name is saved to PersistentSettings when leaving case selection and
 * read back when the views are built.
 */
using UIFramework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Input.Touch;

namespace iLightrXNA
{
    class ApplicationController : Controller
    {
        enum AppState
        {
            StateLighter,
            StateCaseSelect,
            StateSettings
        }

        const double tapTime = 0.5;


        AppState m_State = AppState.StateLighter;

        LighterController m_LighterController;
        CaseSelectionController m_CasesController;
        SettingsController m_SettingsController;


        double m_LastTap = 0;


        public ApplicationController(GraphicsDevice device, ContentManager manager) : base(device, manager)
        {
            // User idle detection stays disabled while the lighter screen is shown. Moving to case
            // selection enables it, and returning to the lighter disables it again.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;

            Theme.Applied["PhoneBackground"] = Color.Black;
            Theme.Applied["PhoneForeground"] = Color.White;
            Theme.Applied["PhoneSubtle"] = Color.Gray;

            // Input stays off until the splash fade's completion callback turns it on.
            AcceptInput = false;
        }

        protected override void InnerLoadContent(ContentManager content)
        {
            // Make stuff...
            View splashView = new View(new Point(480, 800), m_Device, m_Manager);
            // A 480 by 800 black view holding the Images/Default texture is added before anything
            // else.
            splashView.BackgroundColor = Color.Black;

            Sprite splashImage = new Sprite(m_Manager.Load<Texture2D>("Images/Default"));
            splashView.AddSubview(splashImage);
            AddSubview(splashView);

            // Animate fading (linear cheat cause it's done).
            Animate(8.0, 0.0, 4.0, null, delegate(double v)
            {
                // m_SettingsController is assigned last in InitViews, so it acts as a built-once
                // flag. The views are created on the first callback whose value is under 9.
                if (v < 9 && m_SettingsController == null)
                {
                    InitViews(splashView);
                }

                // Values of 1 and above keep the splash opaque, and only values below 1 fade it;
                // for example, 0.25 gives an opacity of 0.25.
                if (v >= 1)
                {
                    splashView.Opacity = 1;
                }
                else
                {
                    splashView.Opacity = (float)v;
                }
            }, delegate
            {
                // Builds the views here too, so they exist even if no update callback created
                // them, then removes the splash and enables input.
                if (m_SettingsController == null)
                {
                    InitViews(splashView);
                }

                splashView.Opacity = 0;
                RemoveSubview(splashView);
                AcceptInput = true;
            });

            base.InnerLoadContent(content);
        }

        void InitViews(View splashView)
        {
            m_LighterController = new LighterController(m_Device, m_Manager);
            View.InsertSubview(m_LighterController.View, splashView);
            // Only the lighter starts visible. Case selection and settings start hidden with input
            // off until a wipe brings them in.
            m_LighterController.View.Visible = true;
            m_LighterController.OnExit += new ExitDelegate(Exit);

            m_CasesController = new CaseSelectionController(m_Device, m_Manager);
            m_CasesController.AcceptInput = false;
            m_CasesController.View.Visible = false;
            m_CasesController.OnExit += new ExitDelegate(TransitionCaseSelectToLighter);
            m_CasesController.OnSettings += new EventDelegate(TransitionCaseSelectToSettings);
            View.AddSubview(m_CasesController.View);

            m_SettingsController = new SettingsController(m_Device, m_Manager);
            m_SettingsController.AcceptInput = false;
            m_SettingsController.View.Visible = false;
            m_SettingsController.OnExit += new ExitDelegate(TransitionSettingsToCaseSelect);
            View.AddSubview(m_SettingsController.View);

            // Update Cases
            m_LighterController.CurrentLighter = new Lighter(m_Device, m_Manager, m_CasesController.DefinitionForName(UserSettings.PersistentSettings.SelectedCase));
        }

        void TransitionLighterToCaseSelect()
        {
            // Marks the lighter's current case in the list before the wipe reveals it.
            m_CasesController.SelectCase(m_LighterController.CurrentLighter.Definition.Name);

            // The incoming controller gets input only in the completion callback, while the
            // outgoing one loses it at once below, so neither child accepts input during the wipe.
            Wipe(m_LighterController.View, m_CasesController.View, Controller.WipeDirection.Left, 1, Controller.EaseCurve, delegate
            {
                m_CasesController.AcceptInput = true;
            });

            m_State = AppState.StateCaseSelect;
            m_LighterController.AcceptInput = false;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        void TransitionCaseSelectToLighter()
        {
            // The selection is saved first, and the new Lighter is then built from the same
            // definition.
            UserSettings.PersistentSettings.SelectedCase = m_CasesController.SelectedCase.Name;

            m_LighterController.CurrentLighter = new Lighter(m_Device, m_Manager, m_CasesController.SelectedCase);

            Wipe(m_CasesController.View, m_LighterController.View, Controller.WipeDirection.Right, 1, Controller.EaseCurve, delegate
            {
                m_LighterController.AcceptInput = true;
            });

            m_State = AppState.StateLighter;
            m_CasesController.AcceptInput = false;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
        }

        void TransitionCaseSelectToSettings()
        {
            // The selection is also saved here, because settings is reached from case selection
            // without passing through the lighter.
            UserSettings.PersistentSettings.SelectedCase = m_CasesController.SelectedCase.Name;

            Wipe(m_CasesController.View, m_SettingsController.View, Controller.WipeDirection.Left, 1, Controller.EaseCurve, delegate
            {
                m_SettingsController.AcceptInput = true;
            });

            m_State = AppState.StateSettings;
            m_CasesController.AcceptInput = false;
        }

        void TransitionSettingsToCaseSelect()
        {
            Wipe(m_SettingsController.View, m_CasesController.View, Controller.WipeDirection.Right, 1, Controller.EaseCurve, delegate
            {
                m_CasesController.AcceptInput = true;
            });

            m_State = AppState.StateCaseSelect;
            m_SettingsController.AcceptInput = false;
        }


		public override void Back()
		{
            // Back is handed to the child that m_State marks as active, with the lighter as the
            // fallback.
            if (m_State == AppState.StateSettings)
            {
                m_SettingsController.Back();
            }
            else if (m_State == AppState.StateCaseSelect)
            {
                m_CasesController.Back();
            }
            else
            {
                m_LighterController.Back();
            }
        }

        public override void TouchEnded(int count, Vector2 position)
        {
            // Touch ends and gestures are dropped while AcceptInput is off, which covers the
            // splash fade.
            if (!AcceptInput)
                return;

            base.TouchEnded(count, position);
        }

        public override void Gesture(GestureSample sample)
        {
            if (!AcceptInput)
                return;

            // A double tap on the lighter screen opens case selection, and the gesture is still
            // passed to the base afterwards.
            if (m_State == AppState.StateLighter && sample.GestureType == GestureType.DoubleTap)
            {
                TransitionLighterToCaseSelect();
            }
            base.Gesture(sample);
        }

        public override void Update(GameTime gameTime)
        {
            // Children are null until InitViews runs. Once they exist, all three are updated every
            // frame whether visible or not, before the base update.
            if (m_LighterController != null)
            {
                m_LighterController.Update(gameTime);
            }
            if (m_CasesController != null)
            {
                m_CasesController.Update(gameTime);
            }
            if (m_SettingsController != null)
            {
                m_SettingsController.Update(gameTime);
            }

            base.Update(gameTime);
        }
    }
}
