/*
 * Pointer handler for one note's UI image. Start locates the ChartEditor through the
 * GameController tag. A click deletes the note when its type matches the editor's current type;
 * otherwise it retypes the note. A drag resizes the note, and the end of a drag records one undo
 * snapshot. Select and Unselect show selection by filling the image's centre.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Evrotra.Sonanoka {
	public class EditorEvent : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler {
		public Note Note;
		NoteType m_notetype;
		int OldLength = -1;
		public NoteType NoteType { //装飾用
			get {
				return m_notetype;
			}
			// The colour is always applied. The snapshot is taken before Type changes, so it keeps
			// the old type, and it is skipped when the type is unchanged.
			set	{
				GetComponent<Image>().color = Note.GetNoteColor(value);
				m_notetype = value;
				if (this.Note.Type == value) return;
				
				Editor.AddSnapshot();
				this.Note.Type = value;
			}
		}
		
		ChartEditor Editor;
		void Start()
		{
			GameObject obj = GameObject.FindGameObjectWithTag("GameController");
			Editor = obj.GetComponent<ChartEditor>();
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			//ドラッグ終了直後は無視
			if(eventData.dragging) return;
			
			GameObject obj = GameObject.FindGameObjectWithTag("GameController");
			ChartEditor editor = obj.GetComponent<ChartEditor>();

			//現在の種類と同じものを押したら削除
			if(editor.CurrentNoteType == this.Note.Type){
				Editor.RemoveNote(this.Note, true);
			}else{
				this.NoteType = editor.CurrentNoteType;
				GetComponent<Image>().color = Note.GetNoteColor(this.Note.Type);
			}
		}
		public void OnDrag(PointerEventData eventData)
		{
			RectTransform rectTransform = GetComponent<RectTransform>();
			//最前面へ
			transform.SetAsLastSibling();
			//ノーツの長さ
			float x = eventData.position.x - rectTransform.position.x;
			// Pixel width is converted to ticks. For example, x=50, TimebaseNoteSize=100 and
			// Timebase=480 give 0.5*480=240. The int cast truncates toward zero.
			int length = (int)(x / Editor.TimebaseNoteSize * Editor.Timebase);
			Editor.ResizeNote(Note, length, true, false);
			
		}
		public void OnBeginDrag(PointerEventData eventData)
		{
			OldLength = Note.Length;
		}
		public void OnEndDrag(PointerEventData eventData)
		{
			//初回はスナップショット要らない
			if(OldLength == -1) return;

			if(OldLength != Note.Length) {
				//スナップショット登録直後にResizeNoteすると復元できないので
				int NewLength = Note.Length;
				// The old length is restored briefly so the snapshot clones the pre-drag state,
				// and then the new length is put back.
				Note.Length = OldLength;
				Editor.AddSnapshot();
				Note.Length = NewLength;
			}

			// Resetting to -1 marks that no drag is in progress.
			OldLength = -1;
		}

		/// <summary> 選択中か </summary>
		public bool IsSelected {
			get; private set;
		}
		/// <summary> 選択解除 </summary>
		internal void Unselect()
		{
			if(IsSelected) {
				IsSelected = false;
				GetComponent<Image>().fillCenter = false;
			}
		}
		/// <summary> 選択 </summary>
		internal void Select()
		{
			if(!IsSelected) {
				IsSelected = true;
				GetComponent<Image>().fillCenter = true;
			}
		}
	}
	
	
}
