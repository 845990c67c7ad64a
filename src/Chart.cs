/*
 * Holds the serializable data that the editor writes to and reads from JSON: a Chart with its
 * timing settings and note list, a Metadata record of text fields, and the Note type. Notes
 * compare equal by type, tick and length, and Clone copies those same three fields.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Evrotra.Sonanoka
{
    [Serializable]
    public class Chart
    {
        public string MusicFile;
        /// <summary>
        /// Ticks per beat. Playback turns ticks into seconds as 60 / BPM / Timebase, so Timebase
        /// ticks last one beat.
        /// </summary>
        public int Timebase;
        public double BPM;
        public double Note;
        public double Rhythm;
        /// <summary>
        /// Song length in seconds; the editor sets it from the loaded clip's length.
        /// </summary>
        public double Length;
        /// <summary>
        /// Seconds added to the audio position when ticks are mapped to playback time.
        /// </summary>
        public double StartSeconds;
        public List<Note> Notes;
    }

    [Serializable]
    public class Metadata
    {
        public string Composer;
        public string Arranger;
        public string Author;
        public string Description;
        public string Title;
        public string Original;
        public string Mastering;
    }

    [Serializable]
    public class Note : ICloneable
    {
        public NoteType Type;
        /// <summary>
        /// Start position and length, both in ticks; the editor keys its notes by Tick.
        /// </summary>
        public int Tick;//tick
        public int Length;
        public Note(NoteType type, int length, int tick)
        {
            Type = type;
            Length = length;
            Tick = tick;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Note;
            if (other != null)
            {
                return other.Type == Type && other.Tick == Tick && other.Length == Length;
            }
            // Anything that is not a Note falls back to the base comparison.
            return base.Equals(obj);
        }

        public static Color GetNoteColor(NoteType t)
        {
            // Channels are 0–255 values scaled into Unity's 0–1 range, and any type not listed
            // throws.
            switch(t)
            {
                case NoteType.None:
                    return new Color(1.0f, 1.0f, 1.0f, 1.0f);
                case NoteType.Sushi:
                    return new Color(83.0f / 255.0f, 161.0f / 255.0f, 97.0f/255.0f, 1.0f);
                case NoteType.Toy:
                    return new Color(237.0f / 255.0f, 95.0f / 255.0f, 95.0f / 255.0f, 1.0f);
                case NoteType.Makizushi:
                    return new Color(88.0f / 255.0f, 88.0f / 255.0f, 88.0f / 255.0f, 1.0f);
            }
            throw new Exception("shiruka");
        }

        public object Clone()
        {
            // Builds a new Note, so later edits to one object do not reach the other.
            return new Note(Type, Length, Tick);
        }
    }
}
