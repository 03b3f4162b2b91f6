/*
 * Describes one program for document copying: its ID, the name fields and assignment name that
 * CopyPartProgramDocument.getProgramId compares with a ProgramKeys, and its documents in the
 * Documents dictionary.
 */
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore
{
    internal class CopyProgramDocument
    {
        internal IDictionary<string, CopyDocument> Documents = new Dictionary<string, CopyDocument>();

        internal string ProgramId { get; set; }
        internal string InstanceName { get; set; }
        internal string ProcessName { get; set; }
        internal string MachineName { get; set; }
        internal string ProgramName { get; set; }
        internal string LayoutName { get; set; }
        internal string AssignmentName { get; set; }
        internal string Line { get; set; }
    }
}
