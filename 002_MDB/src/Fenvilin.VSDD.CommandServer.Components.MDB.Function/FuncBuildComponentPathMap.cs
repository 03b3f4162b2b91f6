/*
 * Builds a map of component entries reachable from a component key and a folder key, and returns
 * it as a plain string dictionary. The folder map is built first from the folder key and its
 * own-folder and recursion flags. That map is then passed, together with the component options, to
 * the component map builder, which takes it as an input.
 */
#region Import directives

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.DirArch;
using Fenvilin.VSDD.Components;
using log4net;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

#endregion

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Functional Model
	/// Involved in modeling the functional and/or data semantics
	/// Encapsulate and protect the business logic object
	/// </summary>
	public class FuncBuildComponentPathMap : BaseFunction
	{

		#region Construction and Destruction

		/// <summary>
		/// Constructor
		/// </summary>
        public FuncBuildComponentPathMap(FuncData funcData) : base(funcData)
		{}
		#endregion // Construction and Destruction

		/// <summary>
		/// 2つのフォルダパスにより構築できる構成単位名のセットを作成する
		/// </summary>
		/// <returns>
		///     作成された構成単位名の集合を返す
		/// </returns>
            public IDictionary<string, string> BuildComponentPathMap( CommandContext dmy,IEntityKey componentKey, bool includesOwnComponent, bool isComponentRecursive, IEntityKey folderKey, bool includesOwnFolder, bool isFolderRecursive)
		{
			

            ComBuildFolderPathMap comBuildFolderPathMap = new ComBuildFolderPathMap(FuncData);
            ComBuildComponentPathMap comBuildComponentPathMap = new ComBuildComponentPathMap(FuncData);
			
			// フォルダパスから構成できるフォルダハッシュ
			IOrderedDictionary i_folderPathMap = comBuildFolderPathMap.BuildFolderPathMap(includesOwnFolder, folderKey, isFolderRecursive); 
			// フォルダパスとコンポーネントパスから構成できるコンポーネントハッシュ
			IOrderedDictionary i_componentPathMap  = comBuildComponentPathMap.BuildComponentPathMap(componentKey, includesOwnComponent,isComponentRecursive, folderKey, includesOwnFolder, isFolderRecursive, i_folderPathMap);

                // Copies the ordered result into a Dictionary. Each value is cast with as, so any
                // value that is not a string is stored as null. A Dictionary does not promise to
                // keep the insertion order of the source.
                var tmp = new Dictionary<string, string>();
                foreach (string key in i_componentPathMap.Keys)
                {
                    tmp.Add(key, ((IDictionary)i_componentPathMap)[key] as string);
                }
                return tmp;
		}
    }
}
//end of file
