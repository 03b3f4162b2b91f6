/*
 * Keeps a process-wide two-way map between ids and paths, guarded by one lock, so each can be
 * looked up from the other. Paths are stored without leading backslashes, and Add keeps the
 * pairing one-to-one by skipping any id or path already present. Between beginTrx and endTrx both
 * lookups return null.
 */
using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Persistences
{
    public static class CacheMapIdToPath
    {
        static Dictionary<string, string> ID_Path_Map = new Dictionary<string, string>();

        static Dictionary<string, string> Path_ID_Map = new Dictionary<string, string>();

        static object objlock = new object();

        /// <summary>
        /// A single flag read and written outside the lock rather than a counter, so the first
        /// endTrx turns lookups back on even after nested beginTrx calls; Add and Remove keep
        /// working meanwhile.
        /// </summary>
        static bool isInTrx = false;

        public static void beginTrx()
        {
            isInTrx = true;
        }

        public static void endTrx()
        {
            isInTrx = false;
        }

        public static void Add(string id, string path)
        {
            lock (objlock)
            {
                if (path == null) throw new ArgumentNullException("path");
                // Leading backslashes are trimmed, so \A\B and A\B are the same key; ContainsId
                // enters objlock again, which the lock allows on the same thread.
                path = path.TrimStart('\\');
                if (!ContainsId(id) && !Path_ID_Map.ContainsKey(path))
                {
                    ID_Path_Map.Add(id, path);
                    Path_ID_Map.Add(path, id);
                }
            }
        }

        public static string GetPath(string id)
        {
            if (isInTrx) return null;
            lock (objlock)
            {
                try
                {
                    // A missing or null id raises an exception, which is caught and turned into
                    // null.
                    return ID_Path_Map[id];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static string GetId(string path)
        {
            if (isInTrx) return null;
            try
            {
                if (path == null) throw new ArgumentNullException("path");
                // A null path also ends as null, because the throw happens inside the try.
                path = path.TrimStart('\\');
                lock (objlock)
                {
                    return Path_ID_Map[path];
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool ContainsId(string key)
        {
            lock (objlock)
            {
                return ID_Path_Map.ContainsKey(key);
            }
        }

        public static bool ContainsPath(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            path = path.TrimStart('\\');
            lock (objlock)
            {
                return Path_ID_Map.ContainsKey(path);
            }
        }

        public static bool Remove(string id)
        {
            lock (objlock)
            {
                // Returns true in every case, also for a null or unknown id; both entries of a
                // pair are removed together.
                string mapKey = null; if (id != null) ID_Path_Map.TryGetValue(id, out mapKey);
                if (string.IsNullOrEmpty(mapKey)) return true;
                ID_Path_Map.Remove(id);
                Path_ID_Map.Remove(mapKey);
                return true;
            }
        }

        public static void Clear()
        {
            lock (objlock)
            {
                ID_Path_Map.Clear();
                Path_ID_Map.Clear();
            }
        }
    }
}
