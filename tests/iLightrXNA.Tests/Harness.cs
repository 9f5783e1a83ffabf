/*
 * Gives every test one shared game, its graphics device and services, and a game clock that keeps
 * running across calls and tests, so test classes are not run in parallel. Run plays a controller
 * frame by frame as the game loop would: it advances the clock, publishes the time, loads the view
 * once, updates and prepares it, then runs the work other threads queued for this thread. Get, Set
 * and Call reach non-public fields and methods by name so tests can read and drive controller
 * internals.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using UIFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iLightrXNA.Tests
{
    // One game window (under Xvfb) gives the tests a graphics device and the built content.
    public static class Harness
    {
        /// <summary>
        /// Created on the first read of Game and then shared by every test.
        /// </summary>
        static iLightrGame s_Game;
        /// <summary>
        /// Starts at one second and only grows; each Run frame adds to it, so the game time keeps
        /// moving forward from one Run, and one test, to the next.
        /// </summary>
        static TimeSpan s_Time = TimeSpan.FromSeconds(1);
        // The game loop runs what other threads queue for the graphics thread (textures loaded in the background).
        static readonly MethodInfo s_RunQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        public static iLightrGame Game
        {
            get
            {
                if (s_Game == null)
                {
                    // One frame is run right away so the graphics device and content are ready
                    // before any test builds a controller.
                    s_Game = new iLightrGame();
                    s_Game.RunOneFrame();
                }
                return s_Game;
            }
        }

        public static ContentManager NewContent()
        {
            return new ContentManager(Game.Services, "Content");
        }

        // Runs a controller for the given seconds at 30 fps, preparing its views as iLightrGame.Draw does.
        internal static void Run(Controller controller, double seconds)
        {
            // 333333 ticks is 33.3333 ms, about 1/30 s. The loop runs while the summed frame time
            // is below the request, so for 0.1 s the total reaches 0.0999999 after three frames
            // and a fourth frame still runs.
            TimeSpan frame = TimeSpan.FromTicks(333333);
            for (double t = 0; t < seconds; t += frame.TotalSeconds)
            {
                s_Time += frame;
                var time = new GameTime(s_Time, frame);
                // Set before Update so code that reads the static current time sees this frame.
                iLightrGame.CurrentTime = time;
                // Load happens only once, before the view's first Update.
                if (!controller.View.Loaded)
                    controller.View.Load();
                controller.Update(time);
                controller.View.Prepare();
                // Runs after every frame, so textures loaded on a background thread are finished
                // on this thread while the controller runs.
                RunQueued();
            }
        }

        internal static void RunQueued()
        {
            // The queued-work method is static, so it is invoked with no target and no arguments.
            s_RunQueued.Invoke(null, null);
        }

        // Waits, as the real-time splash does, until the case images have loaded in the background.
        internal static void WaitForCases(CaseSelectionController cases, Controller running)
        {
            // At most 200 rounds, each 0.1 s of game time plus 10 ms of real time. It stops as
            // soon as no reflection slot is null; if loading never finishes it returns without
            // error and the caller's asserts show it.
            for (int i = 0; i < 200 && Get<System.Collections.Generic.List<Sprite>>(cases, "m_Reflections").Contains(null); i++)
            {
                Run(running, 0.1);
                System.Threading.Thread.Sleep(10);
            }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)Find(target.GetType(), field).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            Find(target.GetType(), field).SetValue(target, value);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Walks from the runtime type up through its base types, because private members
            // declared on a base class are not found through the derived type.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (m != null)
                    return m.Invoke(target, args);
            }
            // Reached only after the walk has passed object without a match.
            throw new MissingMethodException(method);
        }

        static FieldInfo Find(Type type, string field)
        {
            // Same base-type walk as Call, for fields, so private fields declared on a base class
            // are found too.
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return f;
            }
            throw new MissingFieldException(field);
        }
    }
}
