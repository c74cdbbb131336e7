/*
 * Gives each object a sequential number on its first request and returns that same number, as a
 * string, afterward.
 */
using System.Runtime.CompilerServices;

namespace Plugin.BravoRia
{
    internal static class DebugHelper
    {
        /// <summary>
        /// Weak keys: an entry never keeps its object alive.
        /// </summary>
        static ConditionalWeakTable<object, object> _Ids = new ConditionalWeakTable<object, object>();
        static uint _NextId = 0;

        public static string GetId(this object o)
        {
            uint v = 0;
            if (_Ids.TryGetValue(o, out object id))
            {
                v = (uint)id;
            }
            else
            {
                v = _NextId++;
                _Ids.Add(o, v);
            }
            return v.ToString();
        }
    }
}
