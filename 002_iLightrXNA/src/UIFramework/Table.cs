/*
 * Shows a vertically scrolling list of cells, each built by the factory from one data item. m_Data
 * and m_Cells are parallel lists, so index i refers to the same item in both. TouchBegan records
 * the start point and cancels any settle animation. TouchMoved shifts m_Offset by the finger's
 * vertical travel and flags a drag beyond 20 units. TouchEnded without a drag hit-tests the cells,
 * selects one and raises onSelect. Update stacks the cells from m_Offset every frame and, while
 * untouched, animates an overscrolled list back within bounds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace UIFramework
{
    internal class Table<T> : Controller
    {
        private List<T> m_Data = new List<T>();
        private List<ICell> m_Cells = new List<ICell>();
        private const float m_DragThreshold = 20f;

        /// <summary>
        /// -1 means nothing is selected; SelectedData needs a valid index.
        /// </summary>
        private int m_SelectedIndex = -1;
        public int SelectedIndex
        {
            get { return m_SelectedIndex; }
            // Only the cell at the index is marked selected. An index outside the list leaves
            // every cell unselected.
            set
            {
                m_SelectedIndex = value;
                for (int i = 0; i < m_Cells.Count; i++)
                {
                    if (i == m_SelectedIndex)
                    {
                        m_Cells[i].Selected = true;
                    }
                    else
                    {
                        m_Cells[i].Selected = false;
                    }
                }
            }
        }
        public T SelectedData { get { return m_Data[SelectedIndex]; } }

        public event EventDelegate onSelect;
        private float m_InitialY, m_InitialOffset;
        private float m_Offset;
        private bool m_Moved, m_Touched;

        private CellFactory<T> m_Factory;

        private View m_CellContainer;

        /// <summary>
        /// Holds the cancel handle of the running settle animation, and is non-null only while one
        /// runs.
        /// </summary>
        private Controller.CancelAnimation m_Cancel;

        public Table(CellFactory<T> factory, GraphicsDevice device, ContentManager content)
            : base(device, content)
        {
            m_Factory = factory;
            // The container is the preferred size minus a border on each side and a 40-unit strip
            // at the top. For example, 400x600 with a 10,10 border gives 380x540, placed at (10,
            // 50).
            m_CellContainer = new View(new Point(m_PreferredSize.X - (int)Theme.Applied.Border.X * 2, m_PreferredSize.Y - (int)(40 + Theme.Applied.Border.Y * 2)), device, content);
            m_CellContainer.Frame = new Rectangle((int)Theme.Applied.Border.X, (int)Theme.Applied.Border.Y + 40, m_CellContainer.Frame.Width, m_CellContainer.Frame.Height);
            AddSubview(m_CellContainer);
        }

        public void AddData(T data)
        {
            // The factory runs first, then both lists grow together so their indices stay matched.
            ICell cell = m_Factory(data);
            m_Data.Add(data);
            m_Cells.Add(cell);
            m_CellContainer.AddSubview(cell);
        }
        public void AddData(List<T> listData)
        {
            foreach (T data in listData) AddData(data);
        }
        public List<T> Data { get { return m_Data; } }

        public override void TouchBegan(int count, Vector2 position)
        {
            m_InitialY = position.Y;
            // Moves are measured from where this touch started, not summed from per-frame deltas.
            m_InitialOffset = m_Offset;
            m_Moved = false;
            m_Touched = true;
            // A new touch stops the settle animation, so the finger takes over at the current
            // offset.
            if (m_Cancel != null)
            {
                m_Cancel();
                m_Cancel = null;
            }
            base.TouchBegan(count, position);
        }
        public override void TouchMoved(Vector2 newPosition, Vector2 oldPosition, float timeDelta)
        {
            // For example, with offset 0 and a touch starting at y 100, a move to 130 gives offset
            // 30 and counts as a drag, since 30 > 20.
            m_Offset = m_InitialOffset + (newPosition.Y - m_InitialY);
            if (Math.Abs(newPosition.Y - m_InitialY) > m_DragThreshold)
            {
                m_Moved = true;
            }
            base.TouchMoved(newPosition, oldPosition, timeDelta);
        }
        public override void TouchEnded(int count, Vector2 position)
        {
            if (m_Touched && !m_Moved)
            {
                // The first cell's screen top is the container's global Y plus the scroll offset;
                // each cell's height is then added. With Y 50, offset -20 and cells 40 high, cell
                // 0 spans 30–70, so a tap at 75 selects cell 1.
                float offset = m_Offset + m_CellContainer.GlobalOrigin.Y;
                for (int i = 0; i < m_Cells.Count; i++)
                {
                    if (offset <= position.Y && offset + m_Cells[i].Frame.Height > position.Y)
                    {
                        SelectedIndex = i;
                        if (onSelect != null) onSelect();
                        break;
                    }
                    offset += m_Cells[i].Frame.Height;
                }
            }
            // Cleared in all cases so that Update may start settling.
            m_Touched = false;
            base.TouchEnded(count, position);
        }
        public override void Update(GameTime gameTime)
        {
            // Cells are restacked every frame from m_Offset, and their heights are summed into the
            // content height.
            float height = 0;
            for (int i = 0; i < m_Cells.Count; i++)
            {
                Rectangle rect = m_Cells[i].Frame;
                rect.Y = (int)(m_Offset + height);
                height += rect.Height;
                m_Cells[i].Frame = rect;
            }
            // Settling waits until no animation runs and no finger is down.
            if (m_Cancel == null && !m_Touched)
            {
                // This is the lowest allowed offset, capped at 0 so that short content rests at
                // the top. For example, content 800 high in a 540 container gives -260, while
                // content 300 high gives 60, which is capped to 0.
                float bottomOffset = -(height - m_CellContainer.Frame.Height);
                if (bottomOffset > 0) bottomOffset = 0;
                if (m_Offset > 0)
                {
                    // Pulled down past the top: animate back to 0, with a duration proportional to
                    // distance, so an offset of 100 takes 0.25.
                    m_Cancel = Animate(
                        m_Offset, 0,
                        m_Offset / 400,
                        DecelerateCurve,
                        delegate(double val)
                        {
                            m_Offset = (float)val;
                        },
                        delegate()
                        {
                            // Clearing the handle lets later overscrolls start a new settle.
                            m_Cancel = null;
                        });
                }
                else if (m_Offset < bottomOffset)
                {
                    // Pushed up past the end: animate to bottomOffset, with the same
                    // distance-based duration.
                    m_Cancel = Animate(
                        m_Offset, bottomOffset,
                        Math.Abs(bottomOffset - m_Offset) / 400,
                        DecelerateCurve,
                        delegate(double val)
                        {
                            m_Offset = (float)val;
                        },
                        delegate()
                        {
                            m_Cancel = null;
                        });
                }
            }
            base.Update(gameTime);
        }
    }
}
