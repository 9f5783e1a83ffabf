/*
 * Declares the contracts the UI layer shares: controllers own a view and take per-frame updates
 * and back presses, views form a tree through superview and subview links with frame, opacity and
 * visibility, and cells are selectable views. All three also receive touch and gesture input.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


namespace UIFramework
{
    /// <summary>
    /// Builds one cell from one item of type T.
    /// </summary>
    delegate ICell CellFactory<T>(T data);
    delegate void EventDelegate();
    delegate void ExitDelegate();


    interface IUserInteraction
    {
        void TouchBegan(int count, Vector2 position);
        void TouchMoved(Vector2 newPosition, Vector2 oldPosition, float timeDelta);
        void TouchEnded(int count, Vector2 position);
        void Gesture(GestureSample sample);
    }

    interface IController : IUserInteraction
    {
        void Back();

        void Update(GameTime gameTime);

        event ExitDelegate OnExit;

        IView View { get; }
    }

    interface IView : IUserInteraction
    {
        void Prepare();
        void Load();
        void Draw(SpriteBatch batch);

        void AddSubview(IView subview);
        void InsertSubview(IView subview, IView before);
        void RemoveSubview(IView subview);

        Boolean Visible { get; set; }
        Boolean Loaded { get; }

        Rectangle Frame { get; set; }
        IView Superview { get; set; }
        float Opacity { get; set; }

        /// <summary>
        /// These are values combined along the superview chain; TextSprite, for example, adds its
        /// offset to the superview's GlobalOrigin and multiplies its opacity by the superview's
        /// GlobalOpacity.
        /// </summary>
        Point GlobalOrigin { get; }
        float GlobalOpacity { get; }
    }

    interface ICell : IView, IUserInteraction
    {
        bool Selected { get; set; }
    }
}
