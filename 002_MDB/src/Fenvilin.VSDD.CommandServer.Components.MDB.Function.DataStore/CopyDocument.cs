/*
 * Carries one document's ID, name, type, comment and two timestamps as strings, and is stored in
 * CopyProgramDocument.Documents.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore
{
    internal class CopyDocument
    {
        internal string DocumentId { get; set; }
        internal string DocumentName { get; set; }
        internal string DocumentType { get; set; }
        internal string DocumentComment { get; set; }
        internal string DocumentCreationTime { get; set; }
        internal string DocumentLastWriteTime { get; set; }
    }
}
