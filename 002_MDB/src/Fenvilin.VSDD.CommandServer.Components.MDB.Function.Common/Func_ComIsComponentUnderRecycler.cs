/*
 * Checks whether an object exists by resolving its ID to a path or its path to an ID, depending on
 * a case-insensitive object type. A non-empty ID takes precedence over the path. The Verify types
 * do a round trip (ID to path to ID, or path to ID to path), so both outputs come from the
 * database. For Program only the ID is mapped and only a non-empty result counts; for the other
 * types both an ID and a path are needed. The short overload forwards to the full one and discards
 * the resolved values.
 */
using log4net;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Orb3;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
  internal class ComCheckExisting : BaseFunction
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal ComCheckExisting(FuncData funcData)
      : base(funcData)
    {
    }

    /// <summary>
    /// Synchronized on the instance, so concurrent calls on one object run one at a time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    internal bool CheckExisting(CommandContext commandContext, string objectType, string inId, string inPath, out string outId, out string outPath)
    {
      bool ret = false;
      try
      {
        {
          log.Debug("Before CheckExisting();");

          var dbFolder = (this.DBManager.GetServerHandling("Folder") as Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbFolder);
          var dbComponent = (this.DBManager.GetServerHandling("Component") as Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbComponent);
          var dbDoc = (this.DBManager.GetServerHandling("Document") as Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbDocument);
          var serverHandlingToolSetup = this.DBManager.GetServerHandlingToolSetup();

          string pChangeId = null;
          string pChangePath = null;

          if (!string.IsNullOrEmpty(inId))
          {
            pChangeId = inId;

            if (string.Compare(objectType, "Folder", true) == 0)
            {
              pChangePath = dbFolder.FindFolderPath(pChangeId);
            }
            else if (string.Compare(objectType, "Component", true) == 0)
            {
              pChangePath = dbComponent.FindComponentPath(pChangeId);
            }
            else if (string.Compare(objectType, "Document", true) == 0)
            {
              pChangePath = dbDoc.FindDocumentPath(pChangeId);
            }
            else if (string.Compare(objectType, "FolderVerify", true) == 0)
            {
              pChangePath = dbFolder.FindFolderPath(pChangeId);
              pChangeId = dbFolder.FindFolderId(pChangePath);
            }
            else if (string.Compare(objectType, "ComponentVerify", true) == 0)
            {
              pChangePath = dbComponent.FindComponentPath(pChangeId);
              pChangeId = dbComponent.FindComponentId(pChangePath);
            }
            else if (string.Compare(objectType, "Program", true) == 0)
            {
              // For Program only the ID branch does anything; a call with just a path leaves the
              // ID null and returns false.
              pChangeId = serverHandlingToolSetup.FindProgramId(pChangeId);
            }
          }
          else if (!string.IsNullOrEmpty(inPath))
          {
            pChangePath = inPath;

            if (string.Compare(objectType, "Folder", true) == 0)
            {
              pChangeId = dbFolder.FindFolderId(pChangePath);
            }
            else if (string.Compare(objectType, "Component", true) == 0)
            {
              pChangeId = dbComponent.FindComponentId(pChangePath);
            }
            else if (string.Compare(objectType, "Document", true) == 0)
            {
              pChangeId = dbDoc.FindDocumentId(pChangePath);
            }
            else if (string.Compare(objectType, "FolderVerify", true) == 0)
            {
              pChangeId = dbFolder.FindFolderId(pChangePath);
              pChangePath = dbFolder.FindFolderPath(pChangeId);
            }
            else if (string.Compare(objectType, "ComponentVerify", true) == 0)
            {
              pChangeId = dbComponent.FindComponentId(pChangePath);
              pChangePath = dbComponent.FindComponentPath(pChangeId);
            }
          }

          // For a type matched by no branch, the input ID or path is echoed and the other output
          // stays null, so the result is false unless the type is Program.
          outId = pChangeId;
          outPath = pChangePath;

          if (string.Compare(objectType, "Program", true) == 0)
          {
            ret = !string.IsNullOrEmpty(outId);
          }
          else
          {
            // Example: objectType "folder" with an empty inId and inPath X/Y returns true only if
            // FindFolderId finds an ID for X/Y; outPath is then X/Y unchanged.
            ret = (!string.IsNullOrEmpty(outId)) && (!string.IsNullOrEmpty(outPath));
          }
        }
      }
      finally
      {
        log.Debug("After CheckExisting();");
      }
      return ret;
    }

    internal bool CheckExisting(CommandContext commandContext, string objectType, string inId, string inPath)
    {
      string pChangeId = null;
      string pChangePath = null;
      // The ID is passed when non-empty, otherwise the path, which matches the precedence of the
      // full overload.
      if (!string.IsNullOrEmpty(inId))
      {
        pChangeId = inId;
      }
      else if (!string.IsNullOrEmpty(inPath))
      {
        pChangePath = inPath;
      }
      string foundId, foundPath;
      return this.CheckExisting(commandContext, objectType, pChangeId, pChangePath, out foundId, out foundPath);
    }
  }
}
