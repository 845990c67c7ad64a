/*
 * Turns pointer and Shift input on the editor canvas into note placement, cursor moves and a
 * rectangular selection box. There are two ways to select, and both share BeginDragPos and
 * DragPanel. A mouse drag anchors at the press position. Holding Shift in Update anchors at the
 * cursor's position on the first Shift frame and stretches the box to wherever the cursor moves.
 * The Dragging flag keeps the Shift path out while a mouse drag owns the anchor. Start must find a
 * GameController-tagged object carrying ChartEditor before Update or any handler runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evrotra.Sonanoka
{
    public class EditorCanvasEvent : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Set once in Start; every other method dereferences it without a null check.
        /// </summary>
        private ChartEditor Editor;
        /// <summary>
        /// True while a Shift selection is active, so only its first frame captures the anchor.
        /// </summary>
        private bool Selecting = false;
        public RectTransform DragPanel;

        private Vector3 BeginDragPos;
        /// <summary>
        /// Set by OnBeginDrag and OnDrag and cleared by OnEndDrag; while true, Update skips the
        /// Shift path so it cannot overwrite the mouse anchor.
        /// </summary>
        private bool Dragging = false;

        void Start()
        {
            var gameObject = GameObject.FindGameObjectWithTag("GameController");
            Editor = gameObject.GetComponent<ChartEditor>();
        }

        void Update()
        {
            if (!Dragging && Editor.Shift)
            {
                if (!Selecting)
                {
                    BeginDragPos = Editor.Cursor.localPosition;
                    Selecting = true;
                }

                // With the cursor still on the anchor there is no box to draw, so neither
                // DragPanel nor the selection changes.
                if(BeginDragPos==Editor.Cursor.localPosition)
                {
                    return;
                }

                var dragPos = BeginDragPos;
                
                var currentDragPos = Editor.Cursor.localPosition;

                // Normalises the corners so the panel has non-negative width: anchor (100, 50) and
                // cursor (40, 80) become (40, 50) and (100, 80), giving a panel at (40, 50) that
                // is 60 wide.
                if (dragPos.x > currentDragPos.x)
                {
                    Swap(ref dragPos.x, ref currentDragPos.x);
                }
                if (dragPos.y > currentDragPos.y)
                {
                    Swap(ref dragPos.y, ref currentDragPos.y);
                }

                DragPanel.localPosition = new Vector2(dragPos.x, dragPos.y);
                // Height is the cursor's own rect height rather than the y span, unlike the mouse
                // path.
                DragPanel.sizeDelta = new Vector2(currentDragPos.x - dragPos.x, Editor.Cursor.rect.height);

                // Moves the panel last among its siblings so it draws above them.
                DragPanel.SetAsLastSibling();

                Editor.Select(dragPos, currentDragPos);
                
            }
            else
            {
                // Releasing Shift hides the box, as the end of a mouse drag does.
                if (Selecting)
                {
                    // A zero size hides the panel without deactivating it.
                    DragPanel.sizeDelta = Vector2.zero;
                }
                Selecting = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.dragging)
            {
                // ドラッグ中はノートを追加して終わりたくないので。
                return;
            }

            var localPos = Editor.NoteCanvas.transform.InverseTransformPoint(eventData.pressPosition);
            var mcRt = Editor.MeasureCanvas.GetComponent<RectTransform>();

            // Notes are added only when the point lies further below the measure canvas's local y
            // than its height: with y 0 and height 100, a click at y -150 adds one and a click at
            // y -50 does not.
            if (mcRt.localPosition.y-localPos.y > mcRt.sizeDelta.y)
            {
                // Middle adds Makizushi, right adds Toy, and any other button uses the default
                // AddNote overload.
                if (eventData.button == PointerEventData.InputButton.Middle)
                {
                    Editor.AddNote(localPos, NoteType.Makizushi, true);
                }
                else if (eventData.button == PointerEventData.InputButton.Right)
                {
                    Editor.AddNote(localPos, NoteType.Toy, true);
                }
                else
                {

                    Editor.AddNote(localPos, true);
                }
            }


            // The cursor moves whether or not a note was added.
            Editor.MoveCursor(localPos);
        }

        /// <summary>
        /// Swaps (in-place) two ref variables.
        /// </summary>
        /// <typeparam name="T">The type of variables to swap.</typeparam>
        /// <param name="lhs">The left-hand object.</param>
        /// <param name="rhs">The right-hand object.</param>
        private static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Dragging = true;
            // Works on a copy so the swap below leaves the stored anchor unchanged.
            var beginPos = BeginDragPos;

            var endPos = Editor.NoteCanvas.transform.InverseTransformPoint(eventData.position);

            Editor.MoveCursor(endPos);

            if (beginPos.x > endPos.x)
            {
                Swap(ref beginPos.x, ref endPos.x);
            }
            if (beginPos.y > endPos.y)
            {
                Swap(ref beginPos.y, ref endPos.y);
            }

            DragPanel.localPosition = new Vector2(beginPos.x, beginPos.y);
            DragPanel.sizeDelta = new Vector2(endPos.x - beginPos.x, endPos.y - beginPos.y);

            DragPanel.SetAsLastSibling();

            Editor.Select(beginPos, endPos);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            Dragging = true;
            // Anchors at where the button went down, not where the drag was detected.
            BeginDragPos = Editor.NoteCanvas.transform.InverseTransformPoint(eventData.pressPosition);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            DragPanel.sizeDelta = Vector2.zero;
            Dragging = false;
        }
    }
}
