using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace iLightrXNA
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class iLightrGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Time in seconds from the previous press within which a new press counts as another tap.
        /// lastUp is set when the button goes down.
        /// </summary>
        private const double doubleTapThreshold = .5;

        private GraphicsDeviceManager m_DeviceManager;
        private ApplicationController m_RootController;
        public static GameTime CurrentTime;

        ButtonState leftButton = ButtonState.Released;
        int tapCount = 0;
        /// <summary>
        /// Starting at -1 makes lastUp + 0.5 negative, so the first press always starts a fresh
        /// count.
        /// </summary>
        double lastUp = -1;
        Vector2 lastPos = Vector2.Zero;
        bool escapeDown = false;

        public iLightrGame()
        {
            m_DeviceManager = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // We want our game fullscreen
            m_DeviceManager.PreferredBackBufferWidth = 480;
            m_DeviceManager.PreferredBackBufferHeight = 800;
            m_DeviceManager.IsFullScreen = true;
            // 333333 ticks of 100 ns is 33.3 ms per frame.
            TargetElapsedTime = TimeSpan.FromTicks(333333 /* 30fps */ );
        }

        /// <summary>
        /// Overridden to configure the TouchPanel for reliable gestures
        /// </summary>
        protected override void Initialize()
        {
            // TouchPanel reports only the gestures enabled here.
            TouchPanel.EnabledGestures = GestureType.Tap |
                                        GestureType.DoubleTap |
                                        GestureType.VerticalDrag |
                                        GestureType.HorizontalDrag |
                                        GestureType.DragComplete |
                                        GestureType.FreeDrag |
                                        GestureType.Flick;
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Normalize landscape / portrait
            int width = GraphicsDevice.Viewport.Width, height = GraphicsDevice.Viewport.Height;
            if (width > height)
            {
                // A landscape viewport gets the preferred sizes swapped, so the back buffer is
                // asked for in portrait.
                m_DeviceManager.PreferredBackBufferHeight = width;
                m_DeviceManager.PreferredBackBufferWidth = height;
                int temp = width;
                width = height;
                height = temp;
            }
            // Create root controller
            m_RootController = new ApplicationController(GraphicsDevice, Content);
            m_RootController.OnExit += Exit;
            m_Batch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }


        private SpriteBatch m_Batch;

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Set before the controller updates, so code that reads CurrentTime during Update sees
            // this frame.
            CurrentTime = gameTime;
            m_RootController.Update(gameTime);

            // Touch events
            MouseState next = Mouse.GetState();
            Vector2 position = new Vector2(next.X, next.Y);

            // The mouse stands in for a single touch. Begin, move and end are found by comparing
            // against the button state of the previous frame.
            if (leftButton == ButtonState.Released && next.LeftButton == ButtonState.Pressed)
            {
                // Touch has begun
                if (gameTime.TotalGameTime.TotalSeconds < lastUp + doubleTapThreshold)
                {
                    // Each press within 0.5 s of the one before raises the count. A third quick
                    // press gives 3, so DoubleTap below is sent only for the second.
                    ++tapCount;
                }
                else
                {
                    tapCount = 1;
                }
                m_RootController.TouchBegan(tapCount, position);
                if (tapCount == 2)
                {
                    // This synthesized DoubleTap comes on top of any DoubleTap that TouchPanel
                    // reports below.
                    m_RootController.Gesture(new GestureSample(GestureType.DoubleTap, gameTime.TotalGameTime, position, Vector2.Zero, Vector2.Zero, Vector2.Zero));
                }
                lastPos = position;
                lastUp = gameTime.TotalGameTime.TotalSeconds;
            }
            else if (leftButton == ButtonState.Pressed && next.LeftButton == ButtonState.Pressed)
            {
                // TouchMoved fires only when the position actually changed.
                if (lastPos != position)
                {
                    // Touch is dragging
                    m_RootController.TouchMoved(position, lastPos, (float)gameTime.ElapsedGameTime.TotalSeconds);
                    lastPos = position;
                }
            }
            else if (leftButton == ButtonState.Pressed && next.LeftButton == ButtonState.Released)
            {
                // Touch has ended
                m_RootController.TouchEnded(tapCount, position);
                lastPos = position;
            } 
            // This must come after the three branches, which compare against the previous state.
            leftButton = next.LeftButton;

            // Gestural events
            while (TouchPanel.IsGestureAvailable)
            {
                // Drains every queued gesture so none carry over to the next frame.
                m_RootController.Gesture(TouchPanel.ReadGesture());
            }

            base.Update(gameTime);

            // Back key (Escape stands in for the phone's)
            bool escape = Keyboard.GetState().IsKeyDown(Keys.Escape);
            // Escape is edge-triggered through escapeDown, so holding it calls Back once. The
            // gamepad Back button calls it on every frame it reads pressed.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || (escape && !escapeDown))
            {
                m_RootController.Back();
            }                        
            escapeDown = escape;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Lazy loading
            if (!m_RootController.View.Loaded)
            {
                // Views load on the first Draw, not in LoadContent.
                m_RootController.View.Load();
            }
            // Update transformations for controller hierarchy
            m_RootController.View.Prepare();

            // Make sure we draw into the framebuffer at the end
            GraphicsDevice.SetRenderTarget(null);

            // Clear the backbuffer
            GraphicsDevice.Clear(UIFramework.Theme.Applied.PhoneBackground);

            // Draw the UI hierarchy
            m_Batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            // A hidden or fully transparent root skips the whole tree.
            if (m_RootController.View.Visible && m_RootController.View.Opacity > 0f)
            {
                m_RootController.View.Draw(m_Batch);
            }
            m_Batch.End();

            base.Draw(gameTime);
        }
    }
}
