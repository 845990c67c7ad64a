/*
 * Snapshot of a chart used for undo and redo. The constructor deep-clones the note dictionary and
 * stores the cursor tick. Undo puts the editor back to that state and records the editor's current
 * notes and cursor for Redo. Redo swaps the snapshot's notes for the recorded ones, so it needs an
 * Undo first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Evrotra.Sonanoka {
	public class ChartSnapshot : ChartBuffer {
		public Dictionary<int, Note> Buffer; //過去のスナップショット
		public Dictionary<int, Note> RedoBuffer;
		public int CursorTick;
		int RedoTick;
		public ChartSnapshot(Dictionary<int, Note> notes, int cursorTick)
		{
			Buffer = DeepClone(notes);
			CursorTick = cursorTick;
		}
		/// <summary>
		/// Copies each entry, with the same key and a Clone of the value. A Clone result that is
		/// not a V becomes null through the as cast.
		/// </summary>
		static Dictionary<K, V> DeepClone<K,V>(Dictionary<K, V> d) where V:class, ICloneable {
			Dictionary<K, V> dic = new Dictionary<K, V>(d.Count);
			foreach(var v in d) {
				dic.Add(v.Key, v.Value.Clone() as V);
			}
			return dic;
		}
		public override void Redo(ChartEditor c)
		{
			// Redo first removes the notes in Buffer, then adds back RedoBuffer; Redo is only
			// meaningful after Undo has filled RedoBuffer.
			//旧スナップショットに含まれるノートを削除
			foreach(var p in Buffer) {
				c.RemoveNote(p.Value, false);
			}
			//やり直し用スナップショットに含まれるノートを復元
			foreach(var p in RedoBuffer) {
				c.AddNote(p.Value, false);
			}
			//カーソル位置を復元
			c.ScrollCursorTick(RedoTick);
		}

		public override void Undo(ChartEditor c)
		{
			//やり直し用スナップショットの作成
			RedoTick = c.CursorTick;
			// The Dictionary copy constructor copies references, so the redo state shares the Note
			// objects that are live at this point.
			RedoBuffer = new Dictionary<int, Note>(c.Notes);

			Dictionary<int, Note> deleteBuffer = new Dictionary<int, Note>(c.Notes);
			// The loop runs over a copy of the notes, because changing a dictionary while
			// enumerating it throws, and UpdateNote may change c.Notes.
			foreach(var p in new Dictionary<int, Note>(c.Notes)) {
				//Keyが一致するものを復元

				if(Buffer.ContainsKey(p.Key)) {
					Note n = Buffer[p.Key];
					// This is a reference comparison, so an equal-valued but distinct Note is
					// still updated.
					if(p.Value != n) {
						c.UpdateNote(p.Value, n, false);
					}
					deleteBuffer.Remove(p.Key);
				}
			}
			
			//含まれてないものを削除
			foreach(var p in deleteBuffer) {
				c.RemoveNote(p.Value, false);
			}
			//消えたものを復元
			foreach(var p in Buffer) {
				if(!c.Notes.ContainsKey(p.Key)) {
					c.AddNote(p.Value, false);
				}
			}
			//カーソル位置を復元
			c.ScrollCursorTick(CursorTick);
		}
	}
	
	
}
