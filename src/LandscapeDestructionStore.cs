using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Saves and restores dug/filled landscape terrain.
    ///
    /// The raw operation list is written to disk as JSON. On Start the operations replay onto
    /// the clean terrain.
    /// </summary>
    public static class LandscapeDestructionStore
    {
        /// <summary>
        /// Subfolder under Application.persistentDataPath; every landscape's save file sits
        /// directly inside it, one JSON file per id.
        /// </summary>
        const string FolderName = "UltimateProceduralUnderwaterAndIslands";

        /// <summary>Full path of the save file for a landscape id.</summary>
        public static string GetSavePath(string landscapeId)
        {
            string dir = Path.Combine(Application.persistentDataPath, FolderName);
            // The id is sanitized before use, so two ids that differ only in invalid characters
            // map to the same file, e.g. "a/b" and "a:b" can both become "a_b.json".
            return Path.Combine(dir, Sanitize(landscapeId) + ".json");
        }

        /// <summary>True when a save exists for this landscape.</summary>
        public static bool Exists(string landscapeId)
        {
            return File.Exists(GetSavePath(landscapeId));
        }

        /// <summary>Writes the operation list to disk.</summary>
        public static void Save(string landscapeId, IReadOnlyList<LandscapeDeformOperation> operations)
        {
            // Any IO or serialization failure is logged and swallowed, so a failed save never
            // throws into gameplay code.
            try
            {
                var data = new LandscapeDestructionData { landscapeId = landscapeId };
                if (operations != null) data.operations.AddRange(operations);

                string path = GetSavePath(landscapeId);
                // Creates the folder on the first save; CreateDirectory does nothing when it
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
                // Overwrites the whole file each time, so the file always holds the full operation
                // list rather than a delta.
                File.WriteAllText(path, JsonUtility.ToJson(data));
            }
            catch (Exception e)
            {
                Debug.LogError($"LandscapeDestructionStore: failed to save '{landscapeId}': {e.Message}");
            }
        }

        /// <summary>Reads any saved operations. Returns false when there is no save or it cannot be read.</summary>
        public static bool TryLoad(string landscapeId, out List<LandscapeDeformOperation> operations)
        {
            // Assigned before any early return so callers always get a non-null list, empty when
            // there is no save or it cannot be read.
            operations = new List<LandscapeDeformOperation>();

            string path = GetSavePath(landscapeId);
            if (!File.Exists(path)) return false;

            try
            {
                LandscapeDestructionData data = JsonUtility.FromJson<LandscapeDestructionData>(File.ReadAllText(path));
                // A file whose JSON has no operations still counts as loaded and returns true with
                // an empty list.
                if (data?.operations != null)
                {
                    operations = data.operations;
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"LandscapeDestructionStore: failed to load '{landscapeId}': {e.Message}");
                return false;
            }
        }

        /// <summary>Deletes the save file, so the terrain starts pristine next time.</summary>
        public static void Delete(string landscapeId)
        {
            try
            {
                string path = GetSavePath(landscapeId);
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception e)
            {
                Debug.LogError($"LandscapeDestructionStore: failed to delete '{landscapeId}': {e.Message}");
            }
        }

        static string Sanitize(string id)
        {
            // Null or empty ids fall back to one shared file name, so all unnamed landscapes share
            // one save.
            if (string.IsNullOrEmpty(id)) return "landscape";

            // Keep only characters that are safe in a file name on every platform.
            var sb = new StringBuilder(id.Length);
            foreach (char c in id)
            {
                // Each invalid character becomes '_' instead of being dropped, so the name keeps
                // the id's length.
                bool unsafeChar = Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0;
                sb.Append(unsafeChar ? '_' : c);
            }
            return sb.ToString();
        }
    }
}
