/*
 * Rewrites the comment held in a SEM file in the vault, for element types that have one.
 * ChangeCommentSEM first filters by element type through HasSemFile. It then picks the vault file
 * to edit: the path's own file for a top component, otherwise its parent's. That file is copied to
 * a temp folder and edited there by SEMHandlerWrapper. The edited copy then replaces the vault
 * file, or is moved into place if the vault file is absent, and the temp copy is removed in the
 * finally block.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
        using System;
        using System.IO;       
        using System.Reflection;
        using Fenvilin.VSDD.Commons;
        using Fenvilin.VSDD.CommandServer.Engine;
        using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
        
        public class FuncChangeCommentSEM : BaseFunction {
                private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                
                public FuncChangeCommentSEM(FuncData funcData) : base(funcData) {
                }
                
                /// <summary>
                /// Synchronized locks on this instance, so two calls through the same object cannot
                /// interleave the copy, edit and write-back steps; calls through separate instances
                /// are not serialized by it.
                /// </summary>
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                public bool ChangeCommentSEM(CommandContext commandContext, string path, string comment) {
                        // Element types outside HasSemFile's list return true without touching any
                        // file, so a skipped path looks the same to the caller as a successful
                        // edit.
                        if (!HasSemFile(vSDDPath.GetElementType(path))) {
                                return true;
                        }
                        VaultOperator tempOperator = FuncData.VaultOperator;
                        // A non-top component has its comment changed in the parent's SEM file;
                        // isTop and the element title are passed on to the handler together with
                        // the temp copy of that file.
                        bool isTop = vSDDPath.IsTopComponent(path);
                        string semTarget = path;
                        if (!isTop) {
                                semTarget = vSDDPath.GetParentPath(path);
                        }
                        string vaultFilePath = tempOperator.GetVaultFilePath(semTarget);
                        // An unresolved vault path raises ApplicationException naming the caller's
                        // path, not semTarget.
                        if (string.IsNullOrEmpty(vaultFilePath)) {
                                throw new System.ApplicationException(string.Format("SEM file not found. path: {0}", path));
                        }
                        string tempFile = null;
                        try {
                                // All edits go to a temp copy, so the vault file is replaced only
                                // after the handler reports success.
                                tempFile = tempOperator.CopyVaultFileToTempFolder(vaultFilePath);
                                logger.DebugFormat("Path.GetTempPath 309 START value = {0}", tempFile);
                                // A false result is logged and thrown here, then logged a second
                                // time with its stack trace by the catch block below.
                                if (!SEMHandlerWrapper.ChangeCommentSEM(tempFile, isTop, comment, vSDDPath.GetElementTitle(path))) {
                                        logger.Error("Application error in FuncChangeCommentSEM. ");
                                        throw new System.ApplicationException("Application error in FuncChangeCommentSEM. ");
                                }
                                // When the vault file is missing the temp file is moved rather
                                // than copied, so it no longer exists afterwards and the finally
                                // block has nothing to delete.
                                if (File.Exists(vaultFilePath)) {
                                        File.Copy(tempFile, vaultFilePath, true);
                                } else {
                                        File.Move(tempFile, vaultFilePath);
                                }
                        } catch (System.Exception ex) {
                                logger.Error("Application error in FuncChangeCommentSEM. " + ex.StackTrace);
                                // A bare throw rethrows the original exception with its stack
                                // trace intact.
                                throw;
                        } finally {
                                logger.DebugFormat("Path.GetTempPath 309 END value = {0}", tempFile);
                                // Delete failures are swallowed so that cleanup cannot replace the
                                // exception already in flight or turn a finished edit into an
                                // error.
                                if (tempFile != null && File.Exists(tempFile)) {
                                        try {
                                                File.Delete(tempFile);
                                        } catch {
                                                // ignore
                                        }
                                }
                        }
                        return true;
                }
                
                private bool HasSemFile(string type) {
                        // The third argument true makes each comparison case-insensitive, so "sem"
                        // or "Assy" match as well as "SEM" or "ASSY".
                        if (string.Compare("ASSY", type, true) == 0 ||
                            string.Compare("SEM", type, true) == 0 ||
                            string.Compare("SM", type, true) == 0 ||
                            string.Compare("MOL", type, true) == 0 ||
                            string.Compare("NONSM", type, true) == 0) {
                                return true;
                        }
                        return false;
                }
        }
}
