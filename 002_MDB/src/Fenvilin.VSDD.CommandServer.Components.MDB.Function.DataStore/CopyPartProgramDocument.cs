/*
 * Groups the programs of one component for document copying, each in Programs with its own
 * documents. IsCopyTarget reports whether any program has a document to copy. getProgramId finds a
 * program by comparing its name fields with a ProgramKeys.
 */
using Fenvilin.VSDD.Components.Persistences;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore
{
    internal class CopyPartProgramDocument
    {
        internal IDictionary<string, CopyProgramDocument> Programs = new Dictionary<string, CopyProgramDocument>();

        internal string ComponentId { get; set; }

        /// <summary>
        /// Returns false for an empty Programs and also when every program has zero documents; one
        /// document anywhere is enough for true.
        /// </summary>
        internal bool IsCopyTarget()
        {
            if (Programs.Count == 0)
            {
                return false;
            }
            foreach (CopyProgramDocument copyProgramDocument in Programs.Values)
            {
                if (copyProgramDocument.Documents.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>キーからプログラムIdを取得する</summary>
        /// <param name="keys">ProgramKeysインスタンス</param>
        /// <returns>プログラムId</returns>
        internal string getProgramId(ProgramKeys keys)
        {
            string programId = string.Empty;

            // A linear scan in which the first program matching all six fields and one of the
            // assignment rules below wins, in dictionary enumeration order. If nothing matches,
            // the result is an empty string. string.Compare is case-sensitive and treats two nulls
            // as equal.
            foreach (CopyProgramDocument copyProgramDocument in Programs.Values)
            {
                if (string.Compare(copyProgramDocument.InstanceName, keys.InstanceName) == 0 &&
                    string.Compare(copyProgramDocument.ProcessName, keys.ProcessName) == 0 &&
                    string.Compare(copyProgramDocument.MachineName, keys.MachineName) == 0 &&
                    string.Compare(copyProgramDocument.ProgramName, keys.ProgramName) == 0 &&
                    string.Compare(copyProgramDocument.LayoutName, keys.LayoutName) == 0 &&
                    string.Compare(copyProgramDocument.Line, keys.Line) == 0)
                {
                    if (string.Compare(copyProgramDocument.AssignmentName, keys.AssignmentName) == 0)
                    {
                        programId = copyProgramDocument.ProgramId;
                        break;
                    }
                    else if (string.IsNullOrEmpty(keys.AssignmentName) && string.Compare(copyProgramDocument.AssignmentName, keys.MachineName) == 0)
                    {
                        programId = copyProgramDocument.ProgramId;
                        break;
                    }
                }
            }

            return programId;
        }
    }
}
