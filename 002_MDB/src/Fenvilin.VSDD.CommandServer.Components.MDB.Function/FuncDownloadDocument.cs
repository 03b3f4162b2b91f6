/*
 * Fetches a stored document from the vault in three forms: as a read-only stream placed in
 * LargeData, as a file written to a path the caller gives, or as a byte array. Each overload first
 * checks whether the key already has a path; if not, it looks the key's handle up through the
 * document DB handler and writes the found path back into the key. The path is then split into
 * parent path, file name and file type number for VaultOperator.GetFile. The stream and byte-array
 * forms download into a temporary file opened with DeleteOnClose, so that file disappears once its
 * stream is closed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Commons.IO;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// This class is a function for downloading a document synchronously.
	/// </summary>
	public class FuncDownloadDocument : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
		/// <summary>
		/// Is debug
		/// </summary>
		private bool isDebug;

		//------------------------------------------------------------------------------
		//Constructor
		//------------------------------------------------------------------------------
		public FuncDownloadDocument( FuncData funcData )
			: base( funcData )
		{
		}

		//------------------------------------------------------------------------------
		//Public Method
		//------------------------------------------------------------------------------
		public void DownloadDocument( CommandContext commandContext, IEntityKey documentKey, bool withStream )
		{
			logger.Debug( "Before DownloadDocument() WCF MessageContract;" );
			// Only this overload checks the key for null before use.
			if ( documentKey == null )
			{
				throw new ArgumentNullException( "documentKey" );
			}
			try
			{
				IDbDocument dbDocument = FuncData.DBManager.GetServerHandlingDocument();
				// Without a document handler the call fails with a bare Exception that carries no
				// message.
				if ( dbDocument == null )
				{
					throw new System.Exception();
				}

				// GetTempFileName creates an empty file on disk and returns its path; GetFile then
				// fills that file with the document.
				string tempFileName = System.IO.Path.GetTempFileName();
				logger.DebugFormat("Path.GetTempFileName 209 START value = {0}", tempFileName);
				// A key that already carries a path skips the DB lookup; a path that is found is
				// stored in the caller's key, so the same key object reuses it afterwards.
				if ( documentKey.Path == null )
				{
					documentKey.Path = dbDocument.FindDocumentPath( documentKey.Handle );
					if ( string.IsNullOrEmpty( documentKey.Path ) )
					{
						throw new System.ApplicationException( "document not found (ID: " + documentKey.Handle + ")" );
					}
				}

				// File name and type number are both taken from the resolved path, and GetFile
				// needs them together with the parent path.
				string name = vSDDPath.GetDocumentFileName( documentKey.Path );
				string fileTypeNo = vSDDPath.GetDocumentFileTypeNo( documentKey.Path );

				FuncData.VaultOperator.GetFile( vSDDPath.GetParentPath( documentKey.Path ), name, fileTypeNo, tempFileName );

				// The open stream is handed over through LargeData and the temporary file stays on
				// disk until whoever consumes LargeData closes it; DeleteOnClose then removes it,
				// and FileShare.Delete allows that deletion while the handle is open.
				this.LargeData = new FileStream(
						tempFileName,
						FileMode.Open, FileAccess.Read, FileShare.Delete, 8, FileOptions.DeleteOnClose
					);
			}
			finally
			{
				logger.Debug( "After DownloadDocument() WCF MessageContract;" );
			}
		}

		/// <summary>
		/// Downloads the specified document.
		/// </summary>
		/// <param name="commandContext">VSDD execute command context.</param>
		/// <param name="documentKey">Reserved information of the document downloaded.</param>
		[MethodImpl( MethodImplOptions.Synchronized )]
		public void DownloadDocument( CommandContext commandContext, IEntityKey documentKey, String downloadFilePath )
		{
			try
			{
				logger.Debug( "Before DownloadDocument();" );
				IDbDocument dbDocument = FuncData.DBManager.GetServerHandlingDocument();
				if ( dbDocument == null )
				{
					throw new System.Exception();
				}
				// Resolves a missing path the same way as the stream overload, including writing
				// it back into the caller's key.
				if ( documentKey.Path == null )
				{
					documentKey.Path = dbDocument.FindDocumentPath( documentKey.Handle );
					if ( string.IsNullOrEmpty( documentKey.Path ) )
					{
						throw new System.ApplicationException( "document not found (ID: " + documentKey.Handle + ")" );
					}
				}
				// Download from Vault
				string name = vSDDPath.GetDocumentFileName( documentKey.Path );
				string fileTypeNo = vSDDPath.GetDocumentFileTypeNo( documentKey.Path );
				// Writes straight to downloadFilePath; no temporary file is involved, so this
				// method leaves the downloaded file in place.
				FuncData.VaultOperator.GetFile( vSDDPath.GetParentPath( documentKey.Path ), name, fileTypeNo, downloadFilePath );
			}
			finally
			{
				logger.Debug( "After DownloadDocument();" );
			}
		}

		/// <summary>
		/// Downloads the specified document.
		/// </summary>
		/// <param name="commandContext">VSDD execute command context.</param>
		/// <param name="documentKey">Reserved information of the document downloaded.</param>
		public byte[] DownloadDocument( CommandContext commandContext, IEntityKey documentKey )
		{
			try
			{
				// The temporary file receives the download and is deleted when the stream in the
				// using block below is disposed.
				string FileName = System.IO.Path.GetTempFileName();
				logger.DebugFormat("Path.GetTempFileName 210 START value = {0}", FileName);
				logger.DebugFormat( "Before DownloadDocumentWCF tempFileName = [{0}]", FileName );

                var dbDocument = FuncData.DBManager.GetServerHandlingDocument();
				if ( dbDocument == null )
				{
					throw new System.Exception();
				}
                if (documentKey.Path == null)
                {
                    documentKey.Path = dbDocument.FindDocumentPath(documentKey.Handle);
                    if (string.IsNullOrEmpty(documentKey.Path))
                    {
                        throw new System.ApplicationException("document not found (ID: " + documentKey.Handle + ")");
                    }
                }

                string name = vSDDPath.GetDocumentFileName(documentKey.Path);
                string fileTypeNo = vSDDPath.GetDocumentFileTypeNo(documentKey.Path);
				FuncData.VaultOperator.GetFile( vSDDPath.GetParentPath(documentKey.Path), name, fileTypeNo, FileName );

				byte[] documentFile = null;
				// Disposing the stream at the end of the using block deletes the temporary file,
				// also when reading throws.
				using ( FileStream fs = new FileStream( FileName, FileMode.Open, FileAccess.Read, FileShare.Delete, 8, FileOptions.DeleteOnClose ) )
				{
					// The buffer is sized to the whole file, so memory use matches the document
					// size.
					documentFile = new byte[fs.Length];
					fs.Read( documentFile, 0, (int)fs.Length );
				}
				return documentFile;
			}
			finally
			{
				logger.Debug( "After DownloadDocumentWCF();" );
			}
		}
	}
}
