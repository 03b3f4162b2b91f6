/*
 * Validates a list of per-program item dictionaries, then creates or updates one component of type
 * "WELD-TP" at the given element path, then saves each item against that component through
 * FuncdoUpdateToolSetupAdditionals. CheckParameter runs first and only reads, so any
 * ArgumentException it raises is thrown before anything is written. SaveComponent reports through
 * an out flag whether the component already existed and returns the ID the item saves attach to.
 * For each item, MakeRegisteringData turns the object dictionary into a flat string dictionary
 * with fixed defaults, which SavePI_PP_TS then passes on. GetCreationTimeFromId keeps the stored
 * creation time when an existing component is resaved.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
	/// <summary>
	/// T/P保存クラス
	/// </summary>
	public class FuncSaveTP : BaseFunction {
		/// <summary>
		/// Logger
		/// </summary>
		private static readonly log4net.ILog logger
			= log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// T/P保存クラスのコンストラクタ
		/// </summary>
		/// <param name="funcData">データストア</param>
		public FuncSaveTP(Function.DataStore.FuncData funcData)
			: base(funcData) {
		}

		/// <summary>
		/// T/P保存
		/// </summary>
		/// <param name="commandContext">CommandContext</param>
		/// <param name="elementPath">Component格納先パス</param>
		/// <param name="comment">Component コメント</param>
		/// <param name="itemList">TP情報リスト</param>
		/// <returns>保存ComponentID</returns>
		public string SaveTP(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext, string elementPath, string comment, System.Collections.Generic.IList<System.Collections.Generic.IDictionary<string, object>> itemList) {
			// Validation comes before SaveComponent so that a bad path, a missing folder or a bad
			// item stops the call before the component is created or changed.
			CheckParameter(elementPath, itemList);
			// Placeholder only; SaveComponent always assigns it through its out parameter.
			bool bExists = false;

			//Component保存
			string componentId = SaveComponent(commandContext, elementPath, comment, out bExists);

			//I/P, P/P保存
			foreach (System.Collections.Generic.IDictionary<string, object> items in itemList) {
				// Each item is converted on its own; the existence flag from SaveComponent is
				// passed through as the update flag.
				System.Collections.Generic.IDictionary<string, string> dicItems = MakeRegisteringData(items, bExists);
				// Every item is attached to the single component ID returned above, in list order.
				SavePI_PP_TS(commandContext, componentId, dicItems);
			}//Fend
			// This is the ID reported back by FuncSaveComponent, not the one found by the
			// existence check.
			return componentId;
		}

		/// <summary>
		/// 保存パラメータチェック
		/// </summary>
		/// <param name="elementPath">Component格納先パス</param>
		/// <param name="itemList">TP情報リスト</param>
		private void CheckParameter(string elementPath, System.Collections.Generic.IList<System.Collections.Generic.IDictionary<string, object>> itemList)
        {
            // A null or empty path is rejected before any database lookup.
            if (string.IsNullOrEmpty(elementPath))
            {
                throw new System.ArgumentException("elementPath is not specified.");
            }

            //フォルダの存在確認
            string folderPath = Fenvilin.VSDD.Commons.vSDDPath.GetParentFolderPath(elementPath);
            // Checks through "FolderVerify" that the parent folder of the element path exists; no
            // command context is passed for this lookup.
            Common.ComCheckExisting checkExisting = new Common.ComCheckExisting(FuncData);
            string id;
            string path;

            // Only the boolean result is used; the returned id and path are ignored.
            bool bFolderExists = checkExisting.CheckExisting(null, "FolderVerify", null, folderPath, out id, out path);
            // A component is never created in a folder that does not already exist.
            if (!bFolderExists)
            {
                throw new System.ArgumentException(string.Format("folder does not exists. folderpath:[{0}]", folderPath));
            }
            // Maps each MachineName to the ProgramNames seen so far, so that one ProgramName
            // cannot appear twice for the same machine anywhere in itemList.
            System.Collections.Generic.IDictionary<string, System.Collections.Generic.List<string>> checkList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
            // Maps each MachineName to the ProgramNo values seen so far, compared as integers.
            System.Collections.Generic.IDictionary<string, System.Collections.Generic.List<int>> checkListNo = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>();

            foreach (System.Collections.Generic.IDictionary<string, object> items in itemList)
            {
                // Items that carry a non-empty string ProgramID skip the required-field checks
                // below. Items without one must have MachineName, AssySetupName, ProgramName and
                // ProgramStatus as non-empty strings.
                if ((!items.ContainsKey("ProgramID")) || (!(items["ProgramID"] is string)) || string.IsNullOrEmpty((string)items["ProgramID"]))
                {
                    if ((!items.ContainsKey("MachineName")) || (!(items["MachineName"] is string)) || string.IsNullOrEmpty((string)items["MachineName"]))
                    {
                        throw new System.ArgumentException("MachineName is not specified.");
                    }

                    if ((!items.ContainsKey("AssySetupName")) || (!(items["AssySetupName"] is string)) || string.IsNullOrEmpty((string)items["AssySetupName"]))
                    {
                        throw new System.ArgumentException("AssySetupName is not specified.");
                    }
                    if ((!items.ContainsKey("ProgramName")) || (!(items["ProgramName"] is string)) || string.IsNullOrEmpty((string)items["ProgramName"]))
                    {
                        throw new System.ArgumentException("ProgramName is not specified.");
                    }//Fend
                    // Without a ProgramNo, the program number is taken from ProgramName with every
                    // "JOB" removed. For example "JOB12" gives 12 and "7" gives 7, but "PRG1"
                    // fails. MakeRegisteringData repeats this parse to build NodeName, so the
                    // check keeps it from failing there.
                    if ((items.ContainsKey("ProgramName")) && (!items.ContainsKey("ProgramNo")))
                    {
                        try
                        {
                            int.Parse(((string)items["ProgramName"]).Replace("JOB", ""));
                        }
                        catch
                        {
                            // Any parse failure, including a value too large for int, is reported
                            // as an ArgumentException that names the bad ProgramName.
                            throw new System.ArgumentException(string.Format("ProgramName is Invalid Format. ProgramName:[{0}]", (string)items["ProgramName"]));
                        }
                    }

                    if ((!items.ContainsKey("ProgramStatus")) || (!(items["ProgramStatus"] is string)) || string.IsNullOrEmpty((string)items["ProgramStatus"]))
                    {
                        throw new System.ArgumentException("ProgramStatus is not specified.");
                    }//Fend
                }
                // Duplicate names are detected per machine with case-sensitive comparison. Two
                // items for "M1" with "JOB01" throw here, while "M1"/"JOB01" and "M2"/"JOB01" are
                // both accepted.
                if ((items.ContainsKey("MachineName")))
                {
                    if ((checkList.ContainsKey((string)items["MachineName"])))
                    {
                        if ((checkList[(string)items["MachineName"]].Contains((string)items["ProgramName"])))
                        {
                            throw new System.ArgumentException(string.Format("ProgramName is Duplicated. MachineName:[{0}] ProgramName:[{1}]", items["MachineName"], items["ProgramName"]));
                        }
                        else
                        {
                            checkList[(string)items["MachineName"]].Add((string)items["ProgramName"]);
                        }
                    }
                    else
                    {
                        // The first program for a machine starts its list.
                        checkList.Add((string)items["MachineName"], new System.Collections.Generic.List<string>() { (string)items["ProgramName"] });

                    }
                }
                // ProgramNo is parsed from its string form, so "1" and "01" count as the same
                // number. A value that does not parse as an int throws FormatException rather than
                // ArgumentException.
                if ((items.ContainsKey("MachineName") && (items.ContainsKey("ProgramNo"))))
                {
                    int nProgNo = int.Parse(items["ProgramNo"].ToString());
                    if ((checkListNo.ContainsKey((string)items["MachineName"])))
                    {
                        if ((checkListNo[(string)items["MachineName"]].Contains(nProgNo)))
                        {
                            throw new System.ArgumentException(string.Format("ProgramNo is Duplicated. MachineName:[{0}] ProgramNo:[{1}]", items["MachineName"], nProgNo));
                        }
                        else
                        {
                            checkListNo[(string)items["MachineName"]].Add(nProgNo);
                        }
                    }
                    else
                    {
                        checkListNo.Add((string)items["MachineName"], new System.Collections.Generic.List<int>() { nProgNo });
                    }
                }

                // This check also runs for items that carry a ProgramID, whenever a non-empty
                // status is present.
                if ((items.ContainsKey("ProgramStatus")) && (!string.IsNullOrEmpty((string)items["ProgramStatus"])))
                {
                    int nStatus;
                    // Because && binds tighter than ||, this throws when the text is not an
                    // integer, or when the integer is none of New, Modify, Deleted or Cancel.
                    if (int.TryParse((string)items["ProgramStatus"], out nStatus) == false || (nStatus != (int)ProgramStatus.New) && (nStatus != (int)ProgramStatus.Modify ) &&
                        (nStatus != (int)ProgramStatus.Deleted) && (nStatus != (int)ProgramStatus.Cancel ))
                    {
                        throw new System.ArgumentException(string.Format("ProgramStatus is Invalid Format. ProgramStatus:[{0}]", (string)items["ProgramStatus"]));
                    }
                }
            }
		}

		/// <summary>
		/// 登録用データ作成
		/// </summary>
		/// <param name="items">登録用入力データ</param>
		/// <param name="bUpdate">更新を行うかのフラグ</param>
		/// <returns>登録用データ</returns>
		private System.Collections.Generic.IDictionary<string, string> MakeRegisteringData(System.Collections.Generic.IDictionary<string, object> items, bool bUpdate) {
			//Commentの英数記号登録用リスト作成
			System.Collections.Generic.List<string> listData = new System.Collections.Generic.List<string>();
			// These keys are copied from the input only when their value is a string; other values
			// and keys not listed here are dropped.
			listData.Add("Comment");
			listData.Add("MachineName");
			listData.Add("ProcessTimeInSeconds");
			listData.Add("ProgramName");
			listData.Add("ProcessStatus");
			listData.Add("ProgramID");
			listData.Add("ProgramComment");
			listData.Add("ProgramStatus");
			listData.Add("AssySetupName");

			//登録用ハッシュテーブル作成
			System.Collections.Generic.IDictionary<string, string> dicTmp = new System.Collections.Generic.Dictionary<string, string>();
			foreach (string key in listData) {
				// A listed key that is missing or holds a non-string value gets no entry at this
				// point.
				if ((items.ContainsKey(key)) && (items[key] is string)) {
					dicTmp.Add(key, (string)items[key]);
				}
			}

			//ProgramNoが無い場合はProgramNameからNodeNameを取得し、ある場合はProgramNoをそのまま使用
			if ((items.ContainsKey("ProgramName") && (!items.ContainsKey("ProgramNo")))) {
				// NodeName is the program number padded to at least two digits: "JOB5" gives "05"
				// and "JOB123" gives "123".
				dicTmp.Add("NodeName", string.Format("{0:D2}", int.Parse(((string)items["ProgramName"]).Replace("JOB", ""))));
			}
			// This condition and the one above cannot both hold, so NodeName is added at most
			// once. An item with no ProgramName gets no NodeName.
			if ((items.ContainsKey("ProgramName") && (items.ContainsKey("ProgramNo")))) {
				dicTmp.Add("NodeName", string.Format("{0:D2}", int.Parse(items["ProgramNo"].ToString())));
			}

			// Matches the component type that SaveComponent sets, so the item and its component
			// carry the same type and use.
			dicTmp.Add("Type", "WELD-TP");
			dicTmp.Add("Uses", "PRODUCT");
			dicTmp.Add("InstanceName", "DEFAULT");
			dicTmp.Add("Category", "Welding");
			dicTmp.Add("ProcessName", "Welding");
			// Stored as the text "True" because every value in this dictionary is a string.
			dicTmp.Add("IsUpdateLastWriteTime", bool.TrueString);

            //スプレッドシートに出ないItemは、Nullでセットしておく
            dicTmp.Add("InstanceComment", null);
            // Every key needed downstream gets an entry, most of them null. Dictionary.Add throws
            // on a duplicate key, so none of these keys may also appear in the copied list above.
            dicTmp.Add("MergedUnfold", null);
            dicTmp.Add("SizeX", null);
            dicTmp.Add("SizeY", null);
            dicTmp.Add("AvoidBendDeformation", null);
            dicTmp.Add("Quality", null);
            dicTmp.Add("Specification", null);
            dicTmp.Add("Rotation", null);
            dicTmp.Add("ThreeZT", null);
            dicTmp.Add("CurrentInstanceFlg", null);
            dicTmp.Add("ProcessComment", null);
            dicTmp.Add("ProcessType", null);
            dicTmp.Add("DataType", null);
            dicTmp.Add("LaserMaterialName", null);
            // SelsavikType, LayoutName and Line get non-null defaults; LayoutName's empty string
            // becomes the layout argument in SavePI_PP_TS.
            dicTmp.Add("SelsavikType", "0");
            dicTmp.Add("Generator", null);
            dicTmp.Add("IsMultiToolSetups", null);
            dicTmp.Add("LayoutName", "");
            dicTmp.Add("PunchName", null);
            dicTmp.Add("DieName", null);
            dicTmp.Add("SetupNumber", null);
            dicTmp.Add("MaterialSizeX", null);
            dicTmp.Add("MaterialSizeY", null);
            dicTmp.Add("MaterialName", null);
            dicTmp.Add("AssignmentAngle", null);
            dicTmp.Add("MaterialCode", null);
            dicTmp.Add("SetupFlg", null);
            dicTmp.Add("Line", "0");
            dicTmp.Add("Obverse", null);
            dicTmp.Add("RotationAngle", null);
            // The concrete type is Dictionary, which the cast in SavePI_PP_TS depends on.
            return dicTmp;
		}

		/// <summary>
		/// Component保存
		/// </summary>
		/// <param name="commandContext">CommandContext</param>
		/// <param name="elementPath">Component格納先パス</param>
		/// <param name="comment">Component コメント</param>
		/// <param name="bExists">既存かのフラグ</param>
		/// <returns>保存ComponentID</returns>
		private string SaveComponent(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext, string elementPath, string comment, out bool bExists) {
			//Createかの調査
			string id = string.Empty;
			// Both start empty; CheckExisting overwrites them through its out parameters.
			string path = string.Empty;

			//Newかの確認
			Common.ComCheckExisting checkExisting = new Common.ComCheckExisting(FuncData);
			// bExists becomes true when a component already sits at elementPath, and id then
			// receives that component's ID.
			bExists = checkExisting.CheckExisting(commandContext, "ComponentVerify", null, elementPath, out id, out path);

			//Component作成
			System.Collections.Generic.Dictionary<string, object> dicInfo = new System.Collections.Generic.Dictionary<string, object>();
			// One record describes the component; it is passed as a one-element list to
			// FuncSaveComponent.
			dicInfo.Add("ItemType", "Component");
			// For an existing component this is its found ID, so the save updates that component
			// instead of adding another.
			dicInfo.Add("ID", id);
			dicInfo.Add("Path", elementPath);
			dicInfo.Add("Title", Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(elementPath));
			dicInfo.Add("Type", "WELD-TP");
			dicInfo.Add("Uses", "PRODUCT");
			dicInfo.Add("Comment", comment);
			// A new component is stamped with the current local time. An existing one keeps the
			// creation time read back from the database.
			if (!bExists) {
				dicInfo.Add("CreationTime", System.DateTime.Now);
			}
			else {
				dicInfo.Add("CreationTime", GetCreationTimeFromId(id));
			}
			// Unlike the string "True" in the item dictionaries, this record takes a real boolean.
			dicInfo.Add("IsUpdateLastWriteTime", true);
			// The component is saved with an empty attribute map.
			dicInfo.Add("Attributes", new System.Collections.Generic.Dictionary<string, Shell.vSDDAttribute>());

			// FuncSaveComponent does the actual write and shares this function's FuncData.
			FuncSaveComponent funcSaveComponent = new FuncSaveComponent(FuncData);

			//Component保存
			id = (string)funcSaveComponent.SaveComponent(commandContext, elementPath, new System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>() { dicInfo }, bExists, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName, false, null, 0, true)[0]["ID"];
            // The "ID" of the first result record, taken after the save.
            return id;
		}

		/// <summary>
		/// I/P、P/P、TSの保存
		/// </summary>
		/// <param name="commandContext">CommandContext</param>
		/// <param name="componentId">Component ID</param>
		/// <param name="items">保存用データ</param>
		private void SavePI_PP_TS(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext, string componentId,
			System.Collections.Generic.IDictionary<string, string> items) {
			// Each value defaults to an empty string when its key is absent. InstanceName,
			// ProcessName and LayoutName are always present, because MakeRegisteringData adds them
			// with fixed values.
			string instanceName = "";
			if (items.ContainsKey("InstanceName")) {
				instanceName = items["InstanceName"];
			}

			string processName = "";
			if (items.ContainsKey("ProcessName")) {
				processName = items["ProcessName"];
			}

			string machineName = "";
			if (items.ContainsKey("MachineName")) {
				machineName = items["MachineName"];
			}

			string progName = "";
			if (items.ContainsKey("ProgramName")) {
				progName = items["ProgramName"];
			}

			string layout = "";
			if (items.ContainsKey("LayoutName")) {
				layout = items["LayoutName"];
			}

			string progId = "";
			if (items.ContainsKey("ProgramID")) {
				progId = items["ProgramID"];
			}

			string assySetupName = "";
			if (items.ContainsKey("AssySetupName")) {
				assySetupName = items["AssySetupName"];
			}

			//実行指示情報、プログラム編集情報、工程用の追加属性テーブルと工程の更新
			FuncdoUpdateToolSetupAdditionals updateToolSetupAdditionals = new FuncdoUpdateToolSetupAdditionals(FuncData);
			// Without a ProgramID, the update is keyed by component, instance, assembly setup,
			// process, machine, program name and layout, with two empty strings. With a ProgramID,
			// only that ID and the full item dictionary are passed.
			if (string.IsNullOrEmpty(progId)) {
				// The cast succeeds because MakeRegisteringData builds a Dictionary<string,
				// string>.
				updateToolSetupAdditionals.doUpdateToolSetupAdditionals(commandContext, null, componentId, instanceName, assySetupName, processName, machineName, progName, layout, string.Empty, string.Empty, (System.Collections.Generic.Dictionary<string, string>)items);
			}
			else {
				updateToolSetupAdditionals.doUpdateToolSetupAdditionals(commandContext, progId, (System.Collections.Generic.Dictionary<string, string>)items);
			}
		}

		/// <summary>
		/// idから作成日時を取得する
		/// </summary>
		/// <param name="id">componentId</param>
		/// <returns>DateTime型の作成日時</returns>
		private System.DateTime GetCreationTimeFromId(string id) {
			// Gets the component database handler registered under "Component".
			DBHandling.IDbComponent dbComponent = (DBHandling.IDbComponent)DBManager.GetServerHandling("Component");
			string creationStr = null;

			System.Collections.Hashtable dsParam = new System.Collections.Hashtable();
			// The component ID is bound as a named query parameter.
			dsParam.Add("@componentId", id);

			using (Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader vsddDataReader = dbComponent.LoadComponent(dsParam)) {
				// Only the first row is read; when no row is returned, creationStr stays null.
				if (vsddDataReader.Read()) {
					creationStr = vsddDataReader.GetString("CreationTime");
				}
			}

			System.DateTime creationTime;
			// A missing or unparsable creation time falls back to the current local time, so an
			// existing component still gets a creation time.
			if (!System.DateTime.TryParse(creationStr, out creationTime)) {
				creationTime = System.DateTime.Now;
			}
			return creationTime;
		}
	}
}
