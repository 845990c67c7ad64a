using System;
using UnityEngine;

namespace Evrotra.Sonanoka
{
    /// <summary>
    /// Opens a file on this machine through WWW, as Game.LoadChart and ChartEditor.MusicLoad hand
    /// over a plain path.
    /// </summary>
    public static class TotemoSugoiWWW
    {
        public static WWW OpenLocalFile(string path)
        {
            return new WWW(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);
        }
    }
}
