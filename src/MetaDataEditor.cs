/*
 * Edits a chart's metadata through six input fields, stored as JSON at the path typed into
 * FileName. Load reads and parses that file into Metadata and copies each value into its field;
 * Save builds Metadata from the fields and writes it back. Both log exceptions instead of
 * throwing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;

namespace Evrotra.Sonanoka
{
    class MetaDataEditor: MonoBehaviour
    {
        public InputField Composer;
        public InputField Arranger;
        public InputField Author;
        public InputField Description;
        public InputField Title;
        public InputField Original;

        public InputField FileName;

        public void Load()
        {
            try
            {
                // The path is used exactly as typed; a relative path resolves against the process
                // working directory.
                string metaStr = File.ReadAllText(FileName.text);
                Metadata metaData = JsonUtility.FromJson<Metadata>(metaStr);

                Composer.text = metaData.Composer;
                Arranger.text = metaData.Arranger;
                Author.text = metaData.Author;
                Description.text = metaData.Description;
                Title.text = metaData.Title;
                Original.text = metaData.Original;
            }
            catch (Exception me)
            {
                // A read or parse failure throws before any field is assigned, so the fields keep
                // their previous text.
                Debug.Log(me);
            }
        }

        public void Close()
        {
            // Only hides the panel; unsaved edits remain in the fields.
            gameObject.SetActive(false);
        }

        public void Save()
        {
            var data = new Metadata()
            {
                Composer = Composer.text,
                Arranger = Arranger.text,
                Author = Author.text,
                Description = Description.text,
                Original = Original.text,
                Title = Title.text
            };

            try
            {
                // Replaces any existing file at that path.
                File.WriteAllText(FileName.text, JsonUtility.ToJson(data));
            }
            catch (Exception me)
            {
                Debug.Log(me);
            }
        }
    }
}
