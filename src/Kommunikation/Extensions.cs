using System;

namespace Common.Extensions
{
    /// <summary>
    /// URL aus Protokoll, Host, Port und Pfad, z. B. http://host:80/pfad
    /// </summary>
    public class URL
    {
        public string protokoll { get; set; }
        public string host { get; set; }
        public int? port { get; set; }
        public string path { get; set; }

        public override string ToString()
        {
            return protokoll + "://" + host + (port.HasValue ? ":" + port.Value : "") + path;
        }
    }

    public static class ArrayExtensions
    {
        /// <summary>Liefert eine Kopie des Arrays.</summary>
        public static T[] CloneArray<T>(this T[] array)
        {
            return (T[])array.Clone();
        }

        /// <summary>Liefert true, wenn das Array den Wert enthält.</summary>
        public static bool ArrayContains<T>(this T[] array, T wert)
        {
            return Array.IndexOf(array, wert) >= 0;
        }
    }
}
