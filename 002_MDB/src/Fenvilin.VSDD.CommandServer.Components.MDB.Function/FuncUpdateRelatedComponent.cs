/*
 * Links a component to a related component by their IDs and, when asked, renames the linked
 * components so their names carry a fresh unique copy suffix. Paths are resolved to IDs through
 * the component handler. The link is made through the RelatedPart handler by a release call on the
 * related ID followed by an update of the pair. Renaming moves each component to a placeholder
 * name, asks FuncCreateCopiedUniqueCompName for a suffix based on the pre-copy names, and then
 * renames each one from its placeholder path. The placeholder paths computed later must match
 * where the first rename put each component.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncUpdateRelatedComponent : BaseFunction
	{
		public FuncUpdateRelatedComponent(Components.MDB.Function.DataStore.FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// コマンドで取得した部品名、関連部品名で関連部品情報を更新する。
		/// </summary>
		/// <param name="dmy"></param>コマンド引数
		/// <param name="elementPath"></param>component path
		/// <param name="relatedElementPath"></param>
		public void UpdateRelatedComponent(Engine.CommandContext dmy, string elementPath, string relatedElementPath)
		{
			this.UpdateRelatedComponent(elementPath,relatedElementPath);
		}

		/// <summary>
		/// VSDDシステムで保持している部品とパス、関連部品パスで関連部品情報を更新する。
		/// </summary>
		/// <param name="elementPath"></param>component path
		/// <param name="relatedElementPath"></param>
		public void UpdateRelatedComponent(string elementPath, string relatedElementPath)
		{
			DBHandling.IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
			if (dbComponent == null) { throw new System.Exception(); }
			string compID = dbComponent.FindComponentId(elementPath);
			string relatedCompID = dbComponent.FindComponentId(relatedElementPath);
			// どちらかのidが見つからなかったら処理しない
			if (string.IsNullOrEmpty(compID) || string.IsNullOrEmpty(relatedCompID)) {
				log.InfoFormat("UpdateRelatedComponent not found. elementPath = {0}, relatedElementPath = {1}, componentID = {2}, relatedComponentID = {3}",
					elementPath , relatedElementPath , compID , relatedCompID);
				return;
			}

			// 関連部品情報の更新
			UpdateRelatedComponentByID(compID, relatedCompID);
		}

		/// <summary>
		/// id指定で関連部品情報を更新する
		/// </summary>
		/// <param name="componentID"></param>
		/// <param name="relatedComponentID"></param>
		public void UpdateRelatedComponentByID(string componentID, string relatedComponentID)
		{
			DBHandling.IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as DBHandling.IDbRelatedPart;
			try
			{
				dbRelatedPart.ReleaseRelatedIDByTypeSDD(relatedComponentID);
				dbRelatedPart.UpdateRelatedID(componentID, relatedComponentID);
			}
			catch (System.Exception ex)
			{
				log.Error(ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Links the pair first. With bAdjustName set, it then renames the component when its title
		/// differs from the related one's; equal titles leave the names alone.
		/// </summary>
		public void UpdateRelatedComponent(Engine.CommandContext ctx, string elementPath, string relatedElementPath, bool bAdjustName, string originalName)
		{
			this.UpdateRelatedComponent(elementPath, relatedElementPath);
			if (bAdjustName)
			{
				//compTitleチェック
				string title = Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(elementPath);
				string relTitle = Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(relatedElementPath);

				if (!title.Equals(relTitle))
				{
					//必要であればoriginalNameにタイプを付与(絶対必要順序注意))
					if (!originalName.Contains(Fenvilin.VSDD.Commons.vSDDPath.FileTypeSeparatorChar.ToString()))
					{
						originalName = originalName + Fenvilin.VSDD.Commons.vSDDPath.FileTypeSeparatorChar + Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath);
					}

					DBHandling.IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
					if (dbComponent == null) { throw new System.Exception(); }

					string compID = dbComponent.FindComponentId(elementPath);
					string relatedCompID = dbComponent.FindComponentId(relatedElementPath);

					string type = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath);
					string relType = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(relatedElementPath);
					string dummyTempName = this.GetDummyName(type);
					string dummyPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(Fenvilin.VSDD.Commons.vSDDPath.GetParentPath(elementPath), this.GetDummyName(type));

					// The component is renamed to the placeholder "$$$$$$" plus separator and type
					// in the same parent, and then the new title is computed. The second rename
					// finds the component by that placeholder path, so these three calls must stay
					// in this order.
					this.RenameComponent(ctx,new Fenvilin.VSDD.Components.Persistences.EntityKey(compID, elementPath), dummyTempName);
					string newName = this.CreateNewTitle(ctx, elementPath, relatedElementPath, originalName);
					this.RenameComponent(ctx,new Fenvilin.VSDD.Components.Persistences.EntityKey(compID,dummyPath), newName + Fenvilin.VSDD.Commons.vSDDPath.FileTypeSeparatorChar + type);
				}
			}

		}

		private void RenameComponent(Engine.CommandContext ctx,Fenvilin.VSDD.Components.Persistences.IEntityKey key, string newName)
		{
			var func = new FuncRenameComponent(this.FuncData);
			func.RenameComponent(ctx, key, newName, null, null, null, true);
		}

		private string CreateNewSuffix(Engine.CommandContext ctx, string folderId,string orgTopName, System.Collections.Generic.IList<string> orgSubNameList, System.Collections.Generic.IList<string> orgRelNameList)
		{
			var func = new FuncCreateCopiedUniqueCompName(this.FuncData);
			return func.CreateCopiedUniqueCompName(ctx,folderId, orgTopName, orgSubNameList, orgRelNameList);
		}

		/// <summary>
		/// Builds the new title as the title of orgName plus a suffix from
		/// FuncCreateCopiedUniqueCompName. That helper receives the folder ID of the element's
		/// parent folder and one related name made of the original title and the related type; no
		/// sub-component names are passed.
		/// </summary>
		private string CreateNewTitle(Engine.CommandContext ctx, string elementPath, string relatedElementPath, string orgName)
		{
			string folderId = this.GetFolderId(Fenvilin.VSDD.Commons.vSDDPath.GetParentFolderPath(elementPath));
			string type = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath);
			string relType = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(relatedElementPath);
			string newSuffix = this.CreateNewSuffix(ctx, folderId, orgName, null, 
				new System.Collections.Generic.List<string>() { Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(orgName) + Fenvilin.VSDD.Commons.vSDDPath.FileTypeSeparatorChar + relType });
			return Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(orgName) + newSuffix;

		}

		private string GetFolderId(string folderPath)
		{
			return this.DBManager.GetServerHandlingFolder().FindFolderId(folderPath);
		}

		/// <summary>
		/// Links each sub and related pair under the top path. With bAdjustName set, it renames the
		/// whole set unless every sub name and related name carries the same copy suffix as the
		/// top.
		/// </summary>
		public void UpdateRelatedComponent(Engine.CommandContext ctx, string topElementPath, System.Collections.Generic.IDictionary<string,string> subAndRelatedNameList, bool bAdjustName)
		{
			foreach (var sub in subAndRelatedNameList)
			{
				string subPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(topElementPath, sub.Key);
				string relPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(topElementPath, sub.Value);
				this.UpdateRelatedComponent(subPath, relPath);
			}

			//リネームする必要があるか確認
			if (bAdjustName)
			{
				bool bAdjust = true;
				string topSuffix = this.GetCopiedSuffixFromPath(topElementPath);
				// Example: top "Frame-COPY2" with sub "Part-COPY2" and related "Rel-COPY2" keeps
				// bAdjust true, and nothing is renamed. A single name ending in "-COPY" or
				// carrying no suffix sets it false.
				foreach (var sub in subAndRelatedNameList)
				{
					string subSuffix = this.GetCopiedSuffixFromPath(sub.Key);
					if (!topSuffix.Equals(subSuffix))
					{
						bAdjust = false;
						break;
					}
					string relSuffix = this.GetCopiedSuffixFromPath(sub.Value);
					if (!topSuffix.Equals(relSuffix))
					{
						bAdjust = false;
						break;
					}
				}

				if (!bAdjust)
				{
					DBHandling.IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
					if (dbComponent == null) { throw new System.Exception(); }

					//コピー前のアレコレ取得
					System.Collections.Generic.IList<string> orgSubCompNames = new System.Collections.Generic.List<string>();
					System.Collections.Generic.IList<string> orgRelCompNames = new System.Collections.Generic.List<string>();
					System.Collections.Generic.IDictionary<string, string> renameCompList = new System.Collections.Generic.Dictionary<string, string>();
					// Each sub is renamed to its component ID plus the placeholder name, which
					// keeps sibling placeholders distinct. renameCompList maps each ID to its
					// original path, and Dictionary.Add throws if two entries share a component
					// ID.
					foreach (var sub in subAndRelatedNameList)
					{
						string compName = sub.Key;
						string orgSubCompName = this.GetBeforeCopyPathFromCopiedPath(compName);//コピー前ファイル名取得
						orgSubCompNames.Add(orgSubCompName);
						string subCompPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(topElementPath, compName);
						string compID = dbComponent.FindComponentId(subCompPath);
						string type = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(compName);

						renameCompList.Add(compID, subCompPath);
						this.RenameComponent(ctx,new Fenvilin.VSDD.Components.Persistences.EntityKey(compID, subCompPath), compID + this.GetDummyName(type));
					}

					// The top moves to the plain placeholder name last. The sub placeholder paths
					// are later built under topDummyPath, so they are addressed relative to the
					// renamed top.
					string orgTopName = this.GetBeforeCopyPathFromCopiedPath(topElementPath);//コピー前ファイル名取得
					string topID = dbComponent.FindComponentId(topElementPath);
					string topType = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(orgTopName);
					renameCompList.Add(topID, topElementPath);
					this.RenameComponent(ctx,new Fenvilin.VSDD.Components.Persistences.EntityKey(topID, topElementPath), this.GetDummyName(topType));
					string topDummyPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(Fenvilin.VSDD.Commons.vSDDPath.GetParentPath(topElementPath), this.GetDummyName(topType));

					string folderId = this.GetFolderId(Fenvilin.VSDD.Commons.vSDDPath.GetParentFolderPath(topElementPath));

					// The suffix is requested with the folder ID and the pre-copy names of the top
					// and of every sub.
					string newSuffix = this.CreateNewSuffix(ctx, folderId, orgTopName, orgSubCompNames, orgRelCompNames);
					// Each recorded component is renamed from its placeholder path to its pre-copy
					// element name plus the new suffix through AddSuffix. The top uses
					// topDummyPath, and each sub uses its own ID-based placeholder under it.
					foreach (var name in renameCompList)
					{
						string compID = name.Key;
						string newName = Fenvilin.VSDD.Commons.vSDDPath.AddSuffix(Fenvilin.VSDD.Commons.vSDDPath.GetElementName(this.GetBeforeCopyPathFromCopiedPath(name.Value)), newSuffix);
						string currentPath = compID == topID ? topDummyPath : Fenvilin.VSDD.Commons.vSDDPath.Combine(topDummyPath, compID + this.GetDummyName(Fenvilin.VSDD.Commons.vSDDPath.GetElementType(name.Value)));
						this.RenameComponent(ctx,new Fenvilin.VSDD.Components.Persistences.EntityKey(compID,currentPath), newName);
					}
				}
			}
		}

		/// <summary>
		/// Returns the copy suffix at the end of the title: "-COPY" for "Bracket-COPY", and
		/// "-COPY12" for "Bracket-COPY12" (cut from the last "-COPY"). It returns an empty string
		/// when neither pattern matches, as with "Bracket" or "Bracket-COPYX".
		/// </summary>
		private string GetCopiedSuffixFromPath(string path)
		{
			string title = Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(path);

			//最後が-COPYで終わっている場合
			string suffix = "-COPY";
			if (title.EndsWith(suffix))
			{ 
				return suffix;
			}

			if (System.Text.RegularExpressions.Regex.IsMatch(title,"-COPY\\d+$"))
			{
				int index = title.LastIndexOf(suffix);
				return title.Substring(index);
			}
			return "";
		}

		/// <summary>
		/// Strips that suffix and rebuilds the path in the same parent with the same type, so
		/// parent/Bracket-COPY12 of a type becomes parent/Bracket of that type. A path without a
		/// suffix comes back unchanged.
		/// </summary>
		private string GetBeforeCopyPathFromCopiedPath(string path)
		{
			string title = Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(path);
			string suffix = this.GetCopiedSuffixFromPath(path);
			string type = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(path);
			string parentPath = Fenvilin.VSDD.Commons.vSDDPath.GetParentPath(path);

			if (string.IsNullOrEmpty(suffix)) { return path; }

			string commonTitle = title.Substring(0, title.LastIndexOf(suffix));

			return Fenvilin.VSDD.Commons.vSDDPath.Combine(parentPath, commonTitle + Fenvilin.VSDD.Commons.vSDDPath.FileTypeSeparatorChar + type);

		}

		/// <summary>
		/// The placeholder name is the fixed title "$$$$$$" with the type, so every placeholder of
		/// one type in one parent has the same name.
		/// </summary>
		private string GetDummyName(string type)
		{
			return "$$$$$$" + Fenvilin.VSDD.Commons.vSDDPath.FileTypeSeparatorChar + type;
		}

		/// <summary>ログ</summary>
		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	}
}
