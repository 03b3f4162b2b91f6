/*
 * Removes IGA data from the SDD components that belong to a part or an assembly. The caller's key
 * is resolved to a path, and GetSddIds maps that path to SDD component ids. Each id is then
 * handled one of two ways. If IsDeleteComponent finds no BMF or tool setup counted for it, the
 * whole component is removed with FuncDeleteComponent. Otherwise only its IGA document, found by
 * GetIgaDocumentKey, is removed with FuncDeleteDocument. Element types other than SEM, MOL and
 * ASSY lead to no deletion.
 */
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Sdd.Element;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Sdd.Element.Attribute;
using System;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteIGAinTypeSDD : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteIGAinTypeSDD(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// Synchronized locks on this instance, so calls made through the same object run one at a
        /// time. Separate instances are not serialized against each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteIGAinTypeSDD(CommandContext commandContext, IEntityKey componentKey, string computerName, string userName, string applicationName)
        {
            if (componentKey == null)
            {
                throw new ArgumentNullException("componentKey");
            }

            try
            {
                logger.Debug("Before DeleteIGAinTypeSDD();");

                // A key given by handle alone gets its path looked up from the real id. The path
                // is written back into the caller's key object, so the caller sees it afterwards.
                if (componentKey.Path == null)
                {
                    string id = Component.GetRealId(componentKey.Handle);
                    Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbComponent component = FuncData.DBManager.GetServerHandlingComponent();
                    componentKey.Path = component.FindComponentPath(id);
                }

                // 曲げシミュレーションじゃなかったら終わる
                if (string.IsNullOrEmpty(componentKey.Path))
                {
                    return;
                }

                List<string> sddIdList = GetSddIds(componentKey.Path);
                foreach (var sddId in sddIdList)
                {
                    // 削除対象のコンポーネントか？
                    if (IsDeleteComponent(sddId))
                    {
                        var funcDeleteComponent = new FuncDeleteComponent(FuncData);
                        funcDeleteComponent.DeleteComponent(null, new EntityKey(sddId, null), false, computerName, userName, applicationName);
                        continue;
                    }

                    // IGAファイルだけ削除
                    var igaDocumentKey = GetIgaDocumentKey(sddId);
                    // A null key or one with an empty handle means the SDD has no matching IGA
                    // document, and that SDD is left untouched.
                    if (igaDocumentKey != null && !string.IsNullOrEmpty(igaDocumentKey.Handle))
                    {
                        var funcDeleteDocumens = new FuncDeleteDocument(FuncData);
                        funcDeleteDocumens.DeleteDocument(null, igaDocumentKey, computerName, userName, applicationName, true);
                    }
                }
            }
            finally
            {
                logger.Debug("After DeleteIGAinTypeSDD();");
            }
        }

        /// <summary>
        /// Returns SDD component ids for a path, with the type compared case-insensitively. For a
        /// SEM or MOL element it looks up one component in the same parent folder, named by the
        /// element title, the type separator and SDD. For an ASSY it does the same for each SEM or
        /// MOL child, skipping ids already collected. Any other type, or a lookup that finds no id,
        /// adds nothing.
        /// </summary>
        private List<string> GetSddIds(string partsPath)
        {
            List<string> sddIdList = new List<string>();
            string sddId = string.Empty;
            string sddPath = string.Empty;

            string elementTitle = vSDDPath.GetElementTitle(partsPath);
            string elementType = vSDDPath.GetElementType(partsPath);
            // SY5＋SDDが直接指定されていたら
            if (string.Compare(elementType, "SEM", true) == 0 ||
                string.Compare(elementType, "MOL", true) == 0)
            {
                string parentFolderPath = vSDDPath.GetParentFolderPath(partsPath);
                string sddFileName = string.Concat(elementTitle, vSDDPath.TypeSeparatorChar, "SDD");
                sddPath = vSDDPath.Combine(parentFolderPath, sddFileName);

                sddId = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, sddPath, false);
                if (!string.IsNullOrEmpty(sddId))
                {
                    sddIdList.Add(sddId);
                }
            }
            // 合成
            else if (string.Compare(elementType, "ASSY", true) == 0)
            {
                var subComponents = new List<string>();
                var componentDictionary = new Dictionary<string, string>();
                try
                {
                    var funcFindSubComponents = new FuncFindSubComponents(FuncData);
                    // 子カテゴリの取得
                    componentDictionary = funcFindSubComponents.FindSubComponents(null, partsPath, null);
                }
                catch (NotFoundIdFromPathException)
                {
                    // 子がいない場合はreturnも可
                }

                // When FindSubComponents throws NotFoundIdFromPathException, the dictionary stays
                // empty, so this loop adds nothing and an empty list is returned.
                foreach (var componentPath in componentDictionary)
                {
                    elementTitle = vSDDPath.GetElementTitle(componentPath.Value);
                    elementType = vSDDPath.GetElementType(componentPath.Value);

                    if (string.Compare(elementType, "SEM", true) == 0 ||
                        string.Compare(elementType, "MOL", true) == 0)
                    {
                        // The SDD is looked up in the folder that holds the assembly (partsPath),
                        // not in the child's own folder. So a child stored elsewhere only matches
                        // an SDD of the same title next to the assembly.
                        string parentFolderPath = vSDDPath.GetParentFolderPath(partsPath);
                        string sddFileName = string.Concat(elementTitle, vSDDPath.TypeSeparatorChar, "SDD");
                        sddPath = vSDDPath.Combine(parentFolderPath, sddFileName);

                        sddId = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, sddPath, false);
                        if (!string.IsNullOrEmpty(sddId) && !sddIdList.Contains(sddId))
                        {
                            sddIdList.Add(sddId);
                        }
                    }
                }
            }

            return sddIdList;
        }

        /// <summary>
        /// True when the BMF and tool setup count for this SDD is zero, which sends it to full
        /// component deletion.
        /// </summary>
        private bool IsDeleteComponent(string sddId)
        {
            bool result = false;
            if (FuncData.DBManager.GetServerHandlingToolSetup().GetCountBMFandToolSetup(sddId) == 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Scans the component's documents for one whose Type equals 12001, whose Name ends in .IGA
        /// ignoring case, and which carries a DocumentID. When several match, the last one read
        /// wins. A missing Name or Type stays an empty string and never matches. Returns null when
        /// nothing matches.
        /// </summary>
        private EntityKey GetIgaDocumentKey(string sddId)
        {
            EntityKey sddKey = new EntityKey(sddId, null);
            var action = new FuncLoadDocumentsOfComponent(this.FuncData);
            var result = action.LoadDocumentsOfComponent(null, sddKey);

            string igaDocumentId = null;
            foreach (var fileKeyInfo in result)
            {
                string fileName = string.Empty;
                string fileType = string.Empty;
                object value = null;
                // ファイル名文字列が取得できたら
                if (fileKeyInfo.TryGetValue("Name", out value))
                {
                    fileName = (string)value;
                }
                if (fileKeyInfo.TryGetValue("Type", out value))
                {
                    fileType = (string)value;
                }

                if (string.Compare(fileType, "12001", true) == 0 &&
                    fileName.EndsWith(".IGA", StringComparison.InvariantCultureIgnoreCase) &&
                    fileKeyInfo.TryGetValue("DocumentID", out value))
                {
                    igaDocumentId = (string)value;
                }
            }

            if (string.IsNullOrEmpty(igaDocumentId))
            {
                return null;
            }

            return new EntityKey(igaDocumentId, null);
        }
    }
}
