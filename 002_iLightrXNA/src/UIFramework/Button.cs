/*
 * Makes a View that fires its OnPress event whenever a touch ends on it, then hands the touch to
 * the View's own handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace UIFramework
{
    class Button : View
    {
        public event EventDelegate OnPress;

        public Button(Point size, GraphicsDevice device, ContentManager content)
            : base(size, device, content)
        {
            
        }

        /// <summary>
        /// Any ending touch counts as a press, whatever its count or position; subscribers run
        /// before base.TouchEnded.
        /// </summary>
        public override void TouchEnded(int count, Vector2 position)
        {
            if (OnPress != null)
                OnPress();
            base.TouchEnded(count, position);
        }
    }
}
