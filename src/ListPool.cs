using System.Collections.Generic;

namespace Evrotra.Sonanoka
{
    /// <summary>
    /// The engine keeps its list pool internal, so the game has its own.
    /// </summary>
    internal static class ListPool<T>
    {
        public static List<T> Get()
        {
            return new List<T>();
        }
    }
}
