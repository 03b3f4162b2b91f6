/*
 * Decides which selected recycle-bin folders cannot be restored to their original places because
 * restoring them would produce folders with clashing titles. CanRestoreRecycleFolders first loads
 * every folder path. It splits them into recycle-bin paths and ordinary ones, and maps each
 * recycle path inside a selection to the path it would be restored to. It then runs three checks
 * in order and stops at the first one that finds anything: duplicate titles inside one selected
 * subtree, clashes between two selected subtrees, and clashes with ordinary folders. Every title
 * and path comparison goes through IsMatch, which asks the database to compare the two strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Commons;

using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncCanRestoreRecycleFolders : BaseFunction
    {

        #region Constructors

        public FuncCanRestoreRecycleFolders(FuncData funcData)
            : base(funcData)
        {
            // The database helper is fetched once here and reused by every IsMatch call, so each
            // single comparison costs one database query.
            dbCommmon = FuncData.DBManager.GetServerHandlingCommon();
        }
        #endregion

        #region Fields

        private IDbCommon dbCommmon;

        #endregion

        #region Public Methods

        /// <summary>
        /// Check restore after changed.(Change the target that may overwrite existing names.)
        /// </summary>
        /// <param name="selectedRecycleFolders">Recycle lower directory that was selected.( Key:Selected path of recycler , Value:Original path )</param>
        /// <returns>A list of the folder that cannot restore</returns>
        public List<string> CanRestoreRecycleFolders(CommandContext ctx, Dictionary<string, string> selectedRecycleFolders)
        {


            // Logs the selected recycle paths, one per line, before any checking starts.
            StringBuilder sb = new StringBuilder();
            foreach (string path in selectedRecycleFolders.Keys)
            {
                sb.AppendLine(path);
            }
            log.Info(sb.ToString());

			// Load all FolderPaths
			List<string> normalFolderPaths = new List<string>();
			List<string> recycleFolderPaths = new List<string>();
			Dictionary<string, string> recyleAndOriginalFolders = new Dictionary<string, string>();
			Dictionary<string, List<string>> selectedSubFlderPaths = new Dictionary<string, List<string>>();
			// Fills the four collections passed in; the checks that follow only read them.
			LoadFolders(selectedRecycleFolders, normalFolderPaths, recycleFolderPaths, recyleAndOriginalFolders, selectedSubFlderPaths);

			// Pattern 1.RecycleNew 2. TreeNew 3.Recyle
			List<string> cannotFolders = null;
			// Check 1: a selection whose own subtree holds two folders with matching titles is
			// reported, and the remaining checks are skipped.
			cannotFolders = SearchSameFolderInFolderTree(selectedSubFlderPaths);
			if (0 < cannotFolders.Count)
			{
				return cannotFolders;
			}

			// Check 2: pairs of different selections whose folders share a title but would be
			// restored to different paths.
			cannotFolders = SearchSameFolderInRecycleSelected(selectedSubFlderPaths, recyleAndOriginalFolders);
			if (0 < cannotFolders.Count)
			{
				return cannotFolders;
			}

			// Check 3 runs only when checks 1 and 2 found nothing, so cannotFolders is still empty
			// here and the result holds only check 3's hits.
			List<string> cannotFolders2 = SearchSameFolderInNormalFolders(selectedSubFlderPaths, normalFolderPaths, recyleAndOriginalFolders); ;
			cannotFolders.AddRange(cannotFolders2);
			return cannotFolders;
        }

		private void LoadFolders(Dictionary<string, string> selectedRecycleFolders,
			List<string> normalFolderPaths,
			List<string> recycleFolderPaths,
			Dictionary<string, string> recyleAndOriginalFolders,
			Dictionary<string, List<string>> selectedSubFlderPaths)
		{

			IEntityKey componentKey = new EntityKey(null, string.Empty);
			FuncLoadFolderPaths func = new FuncLoadFolderPaths(FuncData);
			IList<string> folderPaths = func.LoadFolderPaths(null, componentKey, true);
			FuncLoadRecycler loadRecyler = new FuncLoadRecycler(this.FuncData);
			foreach (string path in folderPaths)
			{
				// The comparison ignores case: "recycler" and "Recycler\Old" both count as
				// recycle-bin paths, while "RecyclerX" does not.
				if (string.Compare(path, "RECYCLER", true) == 0
					|| path.ToUpper().StartsWith(@"RECYCLER\"))
				{
					recycleFolderPaths.Add(path);
					loadRecyler.LoadRecycler(null, path);
					continue;
				}
				// Other special top-level folders and their subfolders go into neither list, so
				// they never take part in check 3.
				if (IsSpecialFolder(path))
				{
					continue;
				}
				normalFolderPaths.Add(path);
			}

			//Load sub folder path of selected recycle
			foreach (var recyleAndOriginal in selectedRecycleFolders)
			{
				string selectedRecyleFolderPath = recyleAndOriginal.Key;
				string originalFolderPath = recyleAndOriginal.Value;
				// Takes the selected folder and every path below it; the added backslash keeps
				// "RECYCLER\A" from matching "RECYCLER\AB". The query is deferred, so it is
				// evaluated once for the stored list and again by the loop below.
				IEnumerable<string> enumerable = recycleFolderPaths.Where(path => path == selectedRecyleFolderPath || path.StartsWith(selectedRecyleFolderPath + @"\"));
				selectedSubFlderPaths.Add(recyleAndOriginal.Key, enumerable.ToList<string>());
				foreach (var target in enumerable)
				{
					// Maps the recycle path to its restored path by substituting the selected path
					// with the original one. For example, selection "RECYCLER\A" with original
					// "Work\A" turns "RECYCLER\A\B" into "Work\A\B".
					string after = target.Replace(selectedRecyleFolderPath, originalFolderPath);
					try
					{
						// A path can fall under two overlapping selections; the first mapping is
						// kept and the repeat is only logged.
						recyleAndOriginalFolders.Add(target, after);
					}
					catch (ArgumentException)
					{
						// Duplicate path
						log.InfoFormat("RecyclePath is duplicate.Path:{0}", target);
						continue;
					}
				}
			}
		}


		private List<string> SearchSameFolderInNormalFolders(Dictionary<string, List<string>> selectedSubFlderPaths, List<string> normalFolderPaths, Dictionary<string, string> recyleAndOriginalFolders)
		{
			List<string> cannotFolders = new List<string>();
			// Pattern 3.In recyler
			foreach (var check in selectedSubFlderPaths)
			{
				// Reports the selection key, not the subfolder that clashed.
				if (this.IsExistCannotRestoreFolder2Normal(check.Value, normalFolderPaths, recyleAndOriginalFolders))
				{
					log.InfoFormat("Cannot restore folder.Path:{0}", check.Key);
					cannotFolders.Add(check.Key);
				}
			}
			return cannotFolders;
		}


		private bool IsExistCannotRestoreFolderInRecycle(List<string> folderPathsFrom, List<string> folderPathsTo, Dictionary<string, string> recyleAndOriginalFolders)
		{
			foreach (var from in folderPathsFrom)
			{
				foreach (var to in folderPathsTo)
				{
					// A clash is two folders with matching titles whose restored paths differ.
					// Every path in both lists has an entry in the map because LoadFolders added
					// it while building the lists.
					if ((IsMatch(vSDDPath.GetElementTitle(from), vSDDPath.GetElementTitle(to)))
						&& (!IsMatch(recyleAndOriginalFolders[from], recyleAndOriginalFolders[to])))
					{
						log.InfoFormat("Cannot restore folder.[{0}]  [{1}]", from, to);
						return true;
					}
				}
			}
			return false;
		}


		private bool IsExistCannotRestoreFolder2Normal(List<string> recycleFolderPaths, List<string> normalFolderPaths, Dictionary<string, string> recyleAndOriginalFolders)
		{
			foreach (string from in recycleFolderPaths)
			{
				foreach (string to in normalFolderPaths)
				{
					// Parent path of the place where this recycle folder would be restored.
					string parent = vSDDPath.GetElementPath(recyleAndOriginalFolders[from]);
					// Flags an ordinary folder whose title matches the recycle folder's title
					// while its path does not match that restored parent path; the first such pair
					// ends the search.
					if ((IsMatch(vSDDPath.GetElementTitle(from), vSDDPath.GetElementTitle(to)))
						&& (!IsMatch(parent, to)))
					{
						log.InfoFormat("Cannot restore folder.[{0}]  [{1}]", from, to);
						return true;
					}
				}
			}
			return false;
		}

        private List<string> SearchSameFolderInFolderTree(Dictionary<string, List<string>> selectedSubFlderPaths)
        {
            List<string> cannotFolders = new List<string>();
            // Pattern 1.Find same folder in recycleList
            foreach (var check in selectedSubFlderPaths)
            {
				List<string> values = check.Value;
				// Titles seen so far in this subtree. Contains compares each new title with all of
				// them through IsMatch, so a subtree of n folders can cost up to n(n-1)/2 queries.
				List<string> containnItems = new List<string>();
				foreach (var folder in values)
				{
					string title = vSDDPath.GetElementTitle(folder);
					if (Contains(containnItems, title))
					{
						log.InfoFormat("Cannot restore folder.Path:{0} Cause name:{1}", check.Key, title);
						cannotFolders.Add(check.Key);
						// One clash is enough to report the selection, so the rest of its subtree
						// is skipped.
						break;
					}
					containnItems.Add(title);
				}
            }
            return cannotFolders;
        }

        private List<string> SearchSameFolderInRecycleSelected(Dictionary<string, List<string>> selectedSubFlderPaths, Dictionary<string, string> recyleAndOriginalFolders)
        {
            List<string> cannotFolders = new List<string>();
            // Pattern 2.existance in recyle folders
            foreach (var from in selectedSubFlderPaths)
            {
                foreach (var to in selectedSubFlderPaths)
                {
                    // Skips pairing a selection with itself, using a case-sensitive comparison of
                    // the keys.
                    if (string.Compare(from.Key, to.Key) == 0)
                    {
                        continue;
                    }
                    if (IsExistCannotRestoreFolderInRecycle(from.Value, to.Value, recyleAndOriginalFolders))
                    {
						log.InfoFormat("Cannot restore folder.Path:{0}", from.Key);
						// A selection is added once for every other selection it clashes with, so
						// it can appear more than once in the result.
						cannotFolders.Add(from.Key);
                    }
                }
            }
            return cannotFolders;
        }

        #endregion
        #region Private methods

        private bool IsMatch(string strA, string strB)
        {
            // CompareValue returns rows with a Compare column. Any row equal to 0 counts as a
            // match; no such row, including no rows at all, means no match.
            using (VSDDDataReader reader = dbCommmon.CompareValue(strA, strB))
            {
                while (reader.Read())
                {
                    int value = reader.GetInt32("Compare");
                    if (value != 0)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Judge whether contained.(Consider uppercase and lowercase characters.)
		/// </summary>
		/// <param name="containItems"></param>
		/// <param name="addItem"></param>
		/// <returns></returns>
		private bool Contains(List<string> containItems, string addItem)
		{
			foreach (string item in containItems)
			{
				if (IsMatch(item, addItem))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Judge whether the path is special folder.
		/// </summary>
		/// <param name="folderPath"></param>
		/// <returns></returns>
		private bool IsSpecialFolder(string folderPath)
		{
			// Covers the recycle bin and two other fixed top-level names, each on its own or as
			// the start of a subfolder path, all compared without regard to case.
			if (string.Compare(folderPath, "RECYCLER", true) == 0
				|| string.Compare(folderPath, "SCHEDULE", true) == 0
				|| string.Compare(folderPath, "SCHEDULEBENDLLLLLLLLLLLLLLLLLLLL", true) == 0
				|| folderPath.ToUpper().StartsWith(@"RECYCLER\")
				|| folderPath.ToUpper().StartsWith(@"SCHEDULE\")
				|| folderPath.ToUpper().StartsWith(@"SCHEDULEBENDLLLLLLLLLLLLLLLLLLLL\"))
			{
				return true;
			}
			return false;
		}
		#endregion




		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
