/*
 * Runs the external SEMHandler helper executable as a child process to read, query and rewrite SEM
 * files, one static method per helper command. Each method builds a quoted argument string whose
 * first item names the command and starts the helper from the assembly's directory with no window
 * and no shell. Results come back in one of three ways: a parsed line of standard output, the
 * process exit code, or a temporary file that the method reads and then deletes. Free-text values
 * pass through EscapeParameterForCommand before they are quoted. The GUID and update-time methods
 * first copy SEM files into a randomly named folder under vSDDInfo.TempDirectoryPath and delete
 * that folder in a finally block.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores
{
    using System;
	using System.IO;
	using System.Diagnostics;
	using System.Collections;
	using System.Reflection;
	using System.Collections.Generic;
	using System.Text;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;

	/// <summary>
	/// SEM.exe・コネクタラッパー
	/// </summary>
	///
	internal class SEMHandlerWrapper
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private bool isDebug = false;			// メッセージウインドウにデバッグ情報を出力するかどうか

        // コマンド
        private const string SemHandlerChangeMatchSemGuid = "ChangeMatchSemGuid";
        private const string SemHandlerChangeSemGuid = "ChangeSemGuid";
        private const string SemHandlerResultFile = "Result";
        /// <summary>
        /// Relative path of the helper; each method joins it to an assembly's directory, so the
        /// helper must sit in a SEMHandler subfolder next to that assembly.
        /// </summary>
        private static readonly string SemHandlerName = Path.Combine("SEMHandler", "SEMHandler.exe");
        private const string SemHandlerLoadModelUpdateTime = "GetModelUpdateTime";

		/// <summary>
		/// SEMファイルから製品情報を取得する
		/// </summary>
		/// <param name="semFilePath">SEMファイルのフルパス</param>
		/// <param name="isMOL">MOL部材として検索するか</param>
		/// <returns>製品情報Dictionaryリスト</returns>
		public static List<Dictionary<string, string>> GetProcessInformationFromSEM( string semFilePath, bool isMOL )
		{
			// 返却用
			 List<Dictionary<string,string>> reslist = new List<Dictionary<string, string>>();

            // SEM.exeと同じディレクトリパスを取得する
			string semBinDirName = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location);

            // 情報取得情報出力先ファイルパス
            string tempDirectoryName = vSDDInfo.TempDirectoryPath;
            string pathSeparator = "\\";
            // A random file name with a 14-digit timestamp appended makes it unlikely that two
            // concurrent calls share one output file.
            string name = Path.GetRandomFileName() + DateTime.Now.ToString("yyyyMMddHHmmss");
            string outFileName = tempDirectoryName + pathSeparator + name;
			logger.DebugFormat("Path.GetRandomFileName 114 START value = {0}", outFileName);

            // ProcessStartInfoを作成する
            ProcessStartInfo psi = new ProcessStartInfo( Path.Combine(semBinDirName, SemHandlerName ));
			// Arguments are the command, the SEM path, isMOL as "True" or "False", and the file
			// the helper writes its result into.
			psi.Arguments = "\"GetProcessInformationFromSEM\" \"" + semFilePath + "\" \"" + isMOL.ToString() + "\" \"" + outFileName + "\"";
			// コンソール・ウィンドウを開かない
			psi.CreateNoWindow = true;
			// シェル機能を使用しない
			psi.UseShellExecute = false;
            // 標準出力をリダイレクト
            psi.RedirectStandardOutput = true;
			// アプリケーションを起動する
			Process process = Process.Start( psi );
			// 終了待ち
			process.WaitForExit(30000);

            // If the helper has not written the output file, the StreamReader constructor throws
            // and the empty catch turns that into an empty list.
            StreamReader fs = null;
            try{
                fs = new StreamReader( outFileName );

                Dictionary<string, string> resdic = new Dictionary<string, string>();

                // The file holds alternating key and value lines, with each dictionary closed by
                // an "END DICTIONARY" line; for example "Name", "A1", "Qty", "2", "END DICTIONARY"
                // yields one dictionary {Name=A1, Qty=2}.
                int linecnt = 0;
                string key = string.Empty;
                string val = string.Empty;
                while( fs.Peek() >= 0 )
                {
                    string nowstr = fs.ReadLine();
                    // The comparison ignores case; pairs after the last terminator line are
                    // dropped, because only the terminator adds resdic to the list.
                    if( nowstr.ToUpper().Equals("END DICTIONARY") )
                    {
                        reslist.Add( resdic );
                        resdic = new Dictionary<string, string>();
                        linecnt = 0;
                    }
                    else
                    {
                        if( linecnt %2 == 0 )
                        {
                            key = nowstr;
                            linecnt++;
                        }
                        else
                        {
                            val = nowstr;
                            // A duplicate key makes Add throw, and the catch then returns only the
                            // dictionaries completed before that line.
                            resdic.Add( key, val );
                            key = string.Empty;
                            val = string.Empty;
                            linecnt++;
                        }
                    }
                }
            }
            catch (Exception) { }
            finally{
                // The reader is closed before the delete, since Windows will not delete a file
                // that is still open.
                if (fs != null) { fs.Close(); }

                // 出力情報ファイル削除処理
                if( File.Exists( outFileName ) )
                {
                    File.Delete( outFileName );

					logger.DebugFormat("Path.GetRandomFileName 114 END value = {0}", outFileName);
                }
            }

			return reslist;
		}

		/// <summary>
		/// SEMがBMF部材から変換したものかを返す
		/// </summary>
		/// <param name="semFilePath">SEM物ファイルパス</param>
		/// <returns></returns>
		public static bool IsConvertedFromBMF( string semFilePath )
		{
			// 返却用
			bool bconv = false;

			// 処理
			 ProcessStartInfo ps = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SemHandlerName ));
			ps.Arguments = "\"IsConvertedFromBMF\" \"" + semFilePath + "\"";
			ps.CreateNoWindow = true;
			ps.UseShellExecute = false;
			ps.RedirectStandardOutput = true;

			Process proc = Process.Start( ps );
			// Standard output is read to the end before waiting, so the helper cannot block on a
			// full pipe while this process waits for it to exit.
			string result = proc.StandardOutput.ReadToEnd();
			proc.WaitForExit();

			// 結果を取得
			if( !Boolean.TryParse( result, out bconv ) )
			{
				bconv = false;
			}

			// Any output that does not parse as true or false gives false, so false also covers a
			// failed or silent helper.
			return bconv;
		}

		/// <summary>
		/// SEM物の製品名、ドローイング名を変更する
		/// </summary>
		/// <param name="semFileName"></param>
		/// <param name="newTopTitle"></param>
		/// <param name="subNameDict"></param>
		/// <returns></returns>
		public static bool RenameSEM( string semFileName, string newTopTitle, IDictionary<string,string> subNameDict )
		{
			bool bans = false;

			string semBinDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			StringBuilder sb = new StringBuilder();

			// Only the title and the name pairs are escaped; the SEM path is quoted as given. A
			// null or empty title is escaped to null, which AppendFormat writes as "".
			sb.AppendFormat( "\"RenameSEM\" \"{0}\" \"{1}\"", semFileName, EscapeParameterForCommand( newTopTitle ) );
			if( subNameDict != null && subNameDict.Count > 0 )
			{
				// Each entry adds an old-name and new-name pair, so {"P1":"Q1"} appends ` "P1"
				// "Q1"` after the title.
				foreach( KeyValuePair<string,string> pair in subNameDict )
				{
					string oldname = EscapeParameterForCommand( pair.Key );
					string newname = EscapeParameterForCommand( pair.Value );
					sb.AppendFormat( " \"{0}\" \"{1}\"", oldname, newname );
				}
			}

			ProcessStartInfo ps = new ProcessStartInfo(Path.Combine(semBinDirName, SemHandlerName ));
			ps.Arguments = sb.ToString();
			ps.CreateNoWindow = true;
			ps.UseShellExecute = false;
			ps.RedirectStandardOutput = true;

			Process proc = Process.Start( ps );
			string result = proc.StandardOutput.ReadToEnd();
			proc.WaitForExit();

			// 結果を取得
			if( !Boolean.TryParse( result, out bans ) )
			{
				bans = false;
			}

			// True only when the helper prints a parseable true.
			return bans;
		}

		/// <summary>
		/// SEM物のコメントを書き換える
		/// </summary>
		/// <param name="semFileName"></param>
		/// <param name="bTopComponent"></param>
		/// <param name="comment"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static bool ChangeCommentSEM( string semFileName, bool bTopComponent, string comment, string name)
		{
			bool bans = false;

			string semBinDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


			// The top-component flag is sent as "1" or "0" rather than as a bool string.
			int parent = 0;
			if( bTopComponent )
			{
				parent = 1;
			}

			comment = EscapeParameterForCommand( comment );
			name = EscapeParameterForCommand( name );

			string arg
				= string.Format( "\"ChangeCommentSEM\" \"{0}\" \"{1}\" \"{2}\" \"{3}\"",
				semFileName, parent, comment, name
				);

			ProcessStartInfo ps = new ProcessStartInfo(Path.Combine(semBinDirName, SemHandlerName ));
			ps.Arguments = arg;
			ps.CreateNoWindow = true;
			ps.UseShellExecute = false;
			ps.RedirectStandardOutput = true;

			Process proc = Process.Start( ps );
			string result = proc.StandardOutput.ReadToEnd();
			proc.WaitForExit();

			// 結果を取得
			if( !Boolean.TryParse( result, out bans ) )
			{
				bans = false;
			}

			return bans;
		}

		/// <summary>
		/// SEM物GUIDが同一かを判定する
		/// </summary>
		/// <param name="semFilePath1"></param>
		/// <param name="semFilePath2"></param>
		/// <returns></returns>
		public static bool IsSameGUID( string semFilePath1, string semFilePath2 )
		{
			bool bans = false;

			string semBinDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			string arg
				= string.Format( "\"IsSameGUID\" \"{0}\" \"{1}\"",
				semFilePath1, semFilePath2
				);

			ProcessStartInfo ps = new ProcessStartInfo(Path.Combine(semBinDirName, SemHandlerName ));
			ps.Arguments = arg;
			ps.CreateNoWindow = true;
			ps.UseShellExecute = false;
			ps.RedirectStandardOutput = true;

			Process proc = Process.Start( ps );
			string result = proc.StandardOutput.ReadToEnd();
			// ReadToEnd returns only once the helper closes its output, so the 30-second wait that
			// follows rarely has any time left to run.
			proc.WaitForExit(30000);

			// 結果を取得
			if( !Boolean.TryParse( result, out bans ) )
			{
				bans = false;
			}

			return bans;
		}

		/// <summary>
		/// 指定した曲げ順データをマージする
		/// </summary>
		/// <param name="serverSEMFilePath"></param>
		/// <param name="clientSEMFilePath"></param>
		/// <returns>SEMHandlerで備え付けられた番号</returns>
		/// <remarks>常にサーバーから取得データを上書きする</remarks>
		public static int ForceMergeBendingProgram( string serverSEMFilePath, string clientSEMFilePath )
		{
			// -1 is the result whenever the helper's output is not an integer.
			int ians = -1;

			string semBinDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			string arg
				= string.Format( "\"ForceMergeBendingProgram\" \"{0}\" \"{1}\"",
				serverSEMFilePath, clientSEMFilePath
				);

			ProcessStartInfo ps = new ProcessStartInfo(Path.Combine(semBinDirName, SemHandlerName ));
			ps.Arguments = arg;
			ps.CreateNoWindow = true;
			ps.UseShellExecute = false;
			ps.RedirectStandardOutput = true;

			Process proc = Process.Start( ps );
			string result = proc.StandardOutput.ReadToEnd();
			// The merge gets a 60-second wait, twice the limit used by the other timed calls.
			proc.WaitForExit(60000);

			// 結果を取得
			if( !Int32.TryParse( result, out ians ) )
			{
				ians = -1;
			}

			return ians;
		}

		/// <summary>
		/// 実定義の改行をCommandLine用にEscapeして返却する
		/// </summary>
		/// <param name="param">パラメータ文字列</param>
		/// <returns></returns>
		/// <remarks>
		/// <list type="Bullet">
		/// <item>最後がバックスラッシュで終わっていると()</item>
		/// </list>
		/// 
		/// </remarks>
		static string EscapeParameterForCommand( string param )
		{
			// Returning null lets string.Format and AppendFormat write an empty quoted argument
			// for missing text.
			if( string.IsNullOrEmpty( param ) )
			{
				return null;
			}

			StringBuilder sbans = new StringBuilder();

			// '"'の後は'\\' or '\'とも'\\'で取得する必要がある
			// true の場合はリテラル文字の前に'\\'を付ける
			bool bLiteral = false;

			// The scan runs from the end because backslashes must be doubled only when they come
			// right before a quote. A trailing backslash counts as one of those, since the
			// caller's closing quote follows it.
			if( param.EndsWith( "\\" ) )
			{
				bLiteral = true;
			}

			// Characters are inserted at the front, so the output keeps the input's order while
			// the flag reflects what follows each character.
			for( int i = param.Length-1; i>= 0; i-- )
			{
				string nowstr = new string( param[i], 1 );
				if ( nowstr.Equals( "\\" ) )
				{
					if( bLiteral )
					{
						// For a backslash run that precedes a quote, each backslash is doubled, so
						// the receiving parser reads it back as a single literal backslash.
						sbans.Insert( 0, "\\\\" );
					}
					else
					{
						sbans.Insert( 0, "\\" );
					}
				}
				else if ( nowstr.Equals( "\"" ) )
				{
					// An embedded quote becomes \" and turns on doubling for any backslashes just
					// before it; for example, a\"b becomes a\\\"b.
					sbans.Insert( 0, "\\\"" );
					bLiteral = true;
				}
				else
				{
					sbans.Insert( 0, nowstr.ToString() );
					// Any other character ends a backslash run, so the backslashes in c:\dir\x
					// stay single, while c:\dir\ becomes c:\dir\\.
					bLiteral = false;
				}
			}


			return sbans.ToString();
		}

		/// <summary>
		/// IGAファイルを出力する
		/// </summary>
		/// <param name="semFilePath">SEM物ファイルパス</param>
		/// <param name="partsName">パーツ名称</param>
		/// <param name="instanceName">インスタンス名称</param>
		/// <param name="igaFilePath">出力IGAファイルパス</param>
		/// <returns></returns>
		public static int GetIGAFromSEM( string semFilePath, string partsName, string instanceName, string igaFilePath )
		{
            int iAns = -1;

            // SEM.exeと同じディレクトリパスを取得する
            string semBinDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // ProcessStartInfoを作成する
            string strCmdArg = string.Format("\"GetIGAFromSEM\" \"{0}\" \"{1}\" \"{2}\" \"{3}\"", semFilePath, EscapeParameterForCommand(partsName), EscapeParameterForCommand(instanceName), igaFilePath);
      
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(semBinDirName, SemHandlerName));
			psi.Arguments = strCmdArg;
            // コンソール・ウィンドウを開かない
            psi.CreateNoWindow = true;
            // シェル機能を使用しない
            psi.UseShellExecute = false;
            // 標準出力をリダイレクト
            psi.RedirectStandardOutput = true;            
            // アプリケーションを起動する
            Process process = Process.Start(psi);
            // The helper prints an integer result code on standard output; output that is not
            // numeric becomes -1.
            string result = process.StandardOutput.ReadToEnd();
			// 終了待ち
            process.WaitForExit();

            if (!Int32.TryParse(result, out iAns))
            {
                iAns = -1;
            }

			return iAns;
        }

		/// <summary>
		/// SEMファイルから見積情報を取得する
		/// </summary>
		/// <param name="semFilePath">SEMファイルのフルパス</param>
		/// <param name="isMOL">MOL部材として検索するか</param>
		/// <returns>製品情報Dictionaryリスト</returns>
		public static List<Dictionary<string, string>> GetEstimateInfo( string semFilePath, bool isMOL )
		{
			// 返却用
			List<Dictionary<string, string>> reslist = new List<Dictionary<string, string>>();

			// SEM.exeと同じディレクトリパスを取得する
			string semBinDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			// 情報取得情報出力先ファイルパス
            string tempDirectoryName = vSDDInfo.TempDirectoryPath;
            string pathSeparator = "\\";
            string name = Path.GetRandomFileName() + DateTime.Now.ToString("yyyyMMddHHmmss");
            string outFileName = tempDirectoryName + pathSeparator + name;
			logger.DebugFormat("Path.GetRandomFileName 115 START value = {0}", outFileName);

			// ProcessStartInfoを作成する
			string isMOLStr = null;

			// This command takes isMOL as "1" or "0", unlike GetProcessInformationFromSEM, which
			// sends "True" or "False".
			if ( isMOL )
			{
				isMOLStr = "1";
			}
			else
			{
				isMOLStr = "0";
			}

			// The argument order here is the SEM path, then the output file, then the flag, which
			// differs from GetProcessInformationFromSEM.
			String commandArg = String.Format("\"GetEstimateInfo\" \"{0}\" \"{1}\" \"{2}\"",
				semFilePath, outFileName, isMOLStr);

			ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(semBinDirName, SemHandlerName));
			psi.Arguments = commandArg;

			// コンソール・ウィンドウを開かない
            psi.CreateNoWindow = true;
            // シェル機能を使用しない
            psi.UseShellExecute = false;
            // 標準出力をリダイレクト
            psi.RedirectStandardOutput = true;

            // アプリケーションを起動する
            Process process = Process.Start(psi);

			// 終了待ち
            process.WaitForExit(30000);


            // Unlike GetProcessInformationFromSEM, a missing output file or a parse error here
            // makes the method return null, not an empty list.
            StreamReader fs = null;
            try{
                fs = new StreamReader( outFileName );

                Dictionary<string, string> resdic = new Dictionary<string, string>();

                int linecnt = 0;
                string key = string.Empty;
                string val = string.Empty;
                while (!fs.EndOfStream)
                {
                    string nowstr = fs.ReadLine();
                    // Case-insensitive match on the terminator line; the key and value parity
                    // resets after each dictionary.
                    if( string.Compare(nowstr, "END DICTIONARY", true) == 0 )
                    {
                        reslist.Add( resdic );
                        resdic = new Dictionary<string, string>();
                        linecnt = 0;
                    }
                    else
                    {
                        if( linecnt %2 == 0 )
                        {
                            key = nowstr;
                            linecnt++;
                        }
                        else
                        {
                            val = nowstr;
                            // A repeated key throws here, which discards every dictionary and
                            // returns null.
                            resdic.Add( key, val );
                            key = string.Empty;
                            val = string.Empty;
                            linecnt++;
                        }
                    }
                }
            }
            catch (Exception)
            {
	            return null;
            }
            finally{
                // The finally still runs after the catch's return, so the output file is removed
                // on the failure path too.
                if (fs != null) { fs.Close(); }

                // 出力情報ファイル削除処理
                if( File.Exists( outFileName ) )
                {
                    File.Delete( outFileName );

					logger.DebugFormat("Path.GetRandomFileName 115 END value = {0}", outFileName);
				}
            }

			return reslist;
		}

		/// <summary>
		/// Sem物ファイルGUIDを書き換える
		/// </summary>
		/// <param name="semPathList">SEMファイルパス</param>
		/// <returns>実行正常終了チェック</returns>
		public static bool ChangeSemSameGuid( List<string> semPathList )
		{
			// A null list throws ArgumentNullException and an empty list throws ArgumentException;
			// paths in the list that do not exist are skipped later.
			if( semPathList == null )
			{
				throw new ArgumentNullException( "semPathList" );
			}
			if( semPathList.Count == 0 )
			{
				throw new ArgumentException( "semPathList" );
			}

			string baseTempPath = vSDDInfo.TempDirectoryPath;
			
			// TempDirectoryPath直下で運用するとIIS Express起動中にテンポラリフォルダーが
			// インターネットインフォメーションサービス（IIS）がデータベースをホストしている場所として
			// 勝手に定義しているようで、中身をDirectory.Deleteで消すとSQLServerの対象すべてが
			// アクセス不能に陥り、テンポラリフォルダー配下の全ファイル・フォルダーが利用不能となるため
			// テンポラリフォルダー配下に管理フォルダーを作り、そちらを運用する
			string tempPath = Path.GetRandomFileName();
			// A random subfolder isolates this call's copies, and the finally deletes the whole
			// folder.
			string opePath = Path.Combine( baseTempPath, tempPath );

			Dictionary<string,string> vaultSemMap 
				= new Dictionary<string, string>();

			try
			{
				if( Directory.Exists( opePath ) )
				{
					Directory.Delete( opePath, true );
				}
				Directory.CreateDirectory( opePath );

				// テンプレートをテンポラリディレクトリにコピー
				foreach( string vaultSemPath in semPathList )
				{
					// Files that are missing are skipped, so they never reach the helper or the
					// copy-back.
					if( !File.Exists( vaultSemPath ) )
					{
						continue;
					}
					Path.GetFileNameWithoutExtension( vaultSemPath );

					string newTempName = Path.GetRandomFileName();

					// Each copy gets a random name with a .SEM extension, so originals that share
					// a file name cannot collide in the folder.
					string tempSemFilePath
						= Path.Combine( opePath, newTempName+".SEM" );

					File.Copy( vaultSemPath, tempSemFilePath, true );

					// Maps each temporary copy back to its source; the helper's result file lists
					// temporary paths, which this map turns back into originals.
					vaultSemMap.Add( tempSemFilePath, vaultSemPath );
				}

				string resultFilePath
					= Path.Combine( opePath, SemHandlerResultFile );

				// The helper is resolved from the entry assembly's directory here, not the
				// executing assembly's, and it receives the whole folder plus the path for its
				// result file.
				Process proc
					= Process.Start( 
					new ProcessStartInfo(
					Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
					SemHandlerName ))
					{Arguments = "\"" + SemHandlerChangeMatchSemGuid + "\" \"" + opePath + "\" \"" + resultFilePath,
					CreateNoWindow = true,
					UseShellExecute = false,
					RedirectStandardOutput = true
					}
					);

				proc.WaitForExit();

				// プロセス終了状態
				int ans = proc.ExitCode;

				// A non-zero exit code returns false before any original is overwritten; the
				// finally still removes the folder.
				if( ans != 0 )
				{
					return false;
				}

				// If the helper wrote no result file, nothing is copied back and the method still
				// returns true.
				if( File.Exists( resultFilePath ) )
				{
                    List<string> copyFailSemPathList = new List<string>();

					using( StreamReader sr = new StreamReader(
						resultFilePath ) )
					{
						while( sr.Peek() > -1 )
						{
							// Each line is a temporary file path; only paths that still exist are
							// copied over their originals.
							string tmpSemFilePath = sr.ReadLine();
							
							if( !File.Exists( tmpSemFilePath ) )
							{
								continue;
							}


                            // コピーの失敗確認を見送る
                            // 理由：毎回見積計算のタイミングでチェックされ、同系統を変えたときに、
                            // 配下部材のSemGUIDを書き換えるロジックが動作する
                            // これをチェックすると、同系統変更のタイミングではないのに警告が画面に出る
                            File.Copy(tmpSemFilePath, vaultSemMap[tmpSemFilePath], true);
						}
					}
                }
			}
			catch( IOException )
			{
				// Only IOException becomes false; any other exception propagates after the folder
				// is deleted.
				return false;
			}
			finally
			{
				// 一時ファイル準備フォルダが存在するか確認
				if( string.IsNullOrEmpty(opePath) == false )
				{
					if( Directory.Exists( opePath ) )
					{
						Directory.Delete( opePath, true );
					}
				}
			}

			return true;
		}
		

		/// <summary>
		/// Sem物ファイルGUIDを書き換える
		/// </summary>
		/// <param name="vaultSemFilePath">SEMファイルパス</param>
		/// <returns>実行正常終了チェック</returns>
		public static bool ChangeSemSameGuid( string vaultSemFilePath )
		{
			// A null, empty or nonexistent path returns false without starting the helper.
			if( string.IsNullOrEmpty( vaultSemFilePath ) )
			{
				return false;
			}
			if( File.Exists(vaultSemFilePath) == false )
			{
				return false;
			}

            // 規定ファイルパス
			
			string baseTempPath = vSDDInfo.TempDirectoryPath;
			
			// TempDirectoryPath直下で運用するとIIS Express起動中にテンポラリフォルダーが
			// インターネットインフォメーションサービス（IIS）がデータベースをホストしている場所として
			// 勝手に定義しているようで、中身をDirectory.Deleteで消すとSQLServerの対象すべてが
			// アクセス不能に陥り、テンポラリフォルダー配下の全ファイル・フォルダーが利用不能となるため
			// テンポラリフォルダー配下に管理フォルダーを作り、そちらを運用する
			string tempPath = Path.GetRandomFileName();
			string opePath = Path.Combine( baseTempPath, tempPath );

			try
			{
				if( Directory.Exists( opePath ) )
				{
					Directory.Delete( opePath, true );
				}
				Directory.CreateDirectory( opePath );

				string semFileTitle = Path.GetFileNameWithoutExtension( vaultSemFilePath );

				// The copy keeps the source's name without its extension, inside the fresh folder.
				string tempSemFilePath
					= Path.Combine( opePath, semFileTitle );

				// File.Copy without overwrite is enough here, because the folder was just created
				// empty.
				File.Copy( vaultSemFilePath, tempSemFilePath );

				Process proc
					= Process.Start( 
					new ProcessStartInfo(
					Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
					SemHandlerName ))
					{Arguments = "\"" + SemHandlerChangeSemGuid + "\" \"" + tempSemFilePath + "\"",
						CreateNoWindow = true,
					UseShellExecute = false,
					RedirectStandardOutput = true
					}
					);

				// SEMHandlerの処理が終了するまで待つ
				// 今回しか使わないので、メソッド追加して共有はしない
				proc.WaitForExit();

				// プロセス終了状態
				int ans = proc.ExitCode;

				// The rewritten copy replaces the original only when the helper exits with code 0.
				if( ans == 0 )
				{
					File.Copy( tempSemFilePath, vaultSemFilePath, true );
					return true;
				}

				// Any other exit code leaves the original file unchanged.
				return false;
			}
			finally
			{
				// 一時ファイル準備フォルダが存在するか確認
				if( string.IsNullOrEmpty(opePath) == false )
				{
					if( Directory.Exists( opePath ) )
					{
						Directory.Delete( opePath, true );
					}
				}
			}
		}

		/// <summary>
		/// モデル更新日を取得する
		/// </summary>
		/// <param name="vaultSemFilePath">SEMファイルパス</param>
		/// <returns>モデル更新日文字列</returns>
		public static string LoadModelUpdateTime( string vaultSemFilePath )
		{
			// An invalid path gives an empty string rather than an exception.
			if( string.IsNullOrEmpty( vaultSemFilePath ) )
			{
				return string.Empty;
			}
			if( File.Exists(vaultSemFilePath) == false )
			{
				return string.Empty;
			}

            // 規定ファイルパス
			
			string baseTempPath = vSDDInfo.TempDirectoryPath;
			
			// TempDirectoryPath直下で運用するとIIS Express起動中にテンポラリフォルダーが
			// インターネットインフォメーションサービス（IIS）がデータベースをホストしている場所として
			// 勝手に定義しているようで、中身をDirectory.Deleteで消すとSQLServerの対象すべてが
			// アクセス不能に陥り、テンポラリフォルダー配下の全ファイル・フォルダーが利用不能となるため
			// テンポラリフォルダー配下に管理フォルダーを作り、そちらを運用する
			string tempPath = Path.GetRandomFileName();
			string opePath = Path.Combine( baseTempPath, tempPath );

			try
			{
				if( Directory.Exists( opePath ) )
				{
					Directory.Delete( opePath, true );
				}
				Directory.CreateDirectory( opePath );

				string semFileTitle = Path.GetFileNameWithoutExtension( vaultSemFilePath );

				string tempSemFilePath
					= Path.Combine( opePath, semFileTitle );

				// The helper reads a copy, so the original SEM file is never opened by the child
				// process.
				File.Copy( vaultSemFilePath, tempSemFilePath );

				// Like the list overload of ChangeSemSameGuid, this resolves the helper from the
				// entry assembly's directory.
				Process proc
					= Process.Start(
					new ProcessStartInfo(
					Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
					SemHandlerName))
					{Arguments = "\"" + SemHandlerLoadModelUpdateTime + "\" \"" + tempSemFilePath + "\"",
						CreateNoWindow = true,
					UseShellExecute = false,
					RedirectStandardOutput = true
					}
					);

				// Standard output is read fully before the wait, so the helper cannot stall on a
				// full pipe.
				string result = proc.StandardOutput.ReadToEnd();

				// SEMHandlerの処理が終了するまで待つ
				// 今回しか使わないので、メソッド追加して共有はしない
				proc.WaitForExit();

				// The raw output is returned unparsed, including any trailing line break the
				// helper writes, and the finally still deletes the folder after this return.
				return result;

			}
			finally
			{
				// 一時ファイル準備フォルダが存在するか確認
				if( string.IsNullOrEmpty(opePath) == false )
				{
					if( Directory.Exists( opePath ) )
					{
						Directory.Delete( opePath, true );
					}
				}
			}

		}
	}
}
