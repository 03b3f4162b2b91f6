/*
 * Caches folder and component elements found while reading database rows, keyed by entity ID and
 * also by path, ignoring case. GetEntity creates an element the first time a key is seen: Folder
 * when the key ends in 'f', Component otherwise. It seeds the element from the reader's columns,
 * minus an ignore list per type. After loading, SetParenthood registers each element with its
 * parent Component through the path map. AddWaiting moves elements out of both maps into a waiting
 * list that GetWaiting hands over and replaces, and Remove drops an element from both maps.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell;
using vSDDDocument = Fenvilin.VSDD.Components.Document;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    class FoundEntityMap : Dictionary<string, vSDDElement>
    {
        #region <SECTION 定義>

        #region logger

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     ロガー   </summary>
        /// ----------------------------------------------------------------------------------------------------------
        static readonly private log4net.ILog log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region 変数定義   
       
        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     待ちスレッド数の上限</summary>
        /// ----------------------------------------------------------------------------------------------------------
        public static int MAX_WAITING_COUNT = 1;
   
        #endregion
        
        #region 初期データに設定しない列名

        /// <summary>
        /// Columns not copied into a new document's initial data; OwnerID is skipped only for
        /// documents. Contains uses case-sensitive string equality, so names must match exactly.
        /// </summary>
        private static readonly IList<string> ignoreDocDataNames = new List<string>
        {
            "OwnerID",
            "ObjectID",
            "Name",
            "Type",
            "AttributeName",
            "AttributeValue"
        };

        /// <summary>
        /// Components additionally skip Hop.
        /// </summary>
        private static readonly IList<string> ignoreComponentDataNames = new List<string>
        {
            "Hop",
            "ObjectID",
            "Name",
            "Type",
            "AttributeName",
            "AttributeValue"
        };

        /// <summary>
        /// Folders skip only the shared identity and attribute columns, so Hop and OwnerID are
        /// copied.
        /// </summary>
        private static readonly IList<string> ignoreFolderDataNames = new List<string>
        {
            "ObjectID",
            "Name",
            "Type",
            "AttributeName",
            "AttributeValue"
        };

        #endregion

        #region "member"

        /// <summary>
        /// Elements moved out by AddWaiting, kept until GetWaiting takes them.
        /// </summary>
        private IList<vSDDElement> waiting = new List<vSDDElement>();
        /// <summary>
        /// Second index by path, compared ignoring case; entries are added only when a path is
        /// known and are removed together with the key.
        /// </summary>
        private IDictionary<string, vSDDElement> pathMap = new Dictionary<string, vSDDElement>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The three flags are passed to every NewFromId call this map makes.
        /// </summary>
        private bool loadAttributes = true;
        private bool loadDocuments = true;
        private bool loadSubComponents = true;

        #endregion

        #endregion
        #region コンストラクタ

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     初期化処理。</summary>
        /// <param name="loadAttributes">
        ///     true の時、属性を初期化する。ComponentEntity、FolderEntity のみ有効</param>
        /// <param name="loadDocuments">
        ///     true の時、ドキュメントの一覧も初期化する。ComponentEntity、FolderEntity のみ有効</param>
        /// <param name="loadSubComponents">
        ///     true の時、子コンポーネントを含めて初期化する。ComponentEntity のみ有効</param>
        /// ----------------------------------------------------------------------------------------------------------
        internal FoundEntityMap(bool loadAttributes, bool loadDocuments, bool loadSubComponents)
        {
            this.loadAttributes = loadAttributes;
            this.loadDocuments = loadDocuments;
            this.loadSubComponents = loadSubComponents;
        }
        #endregion

        #region 公開メソッド

        #region @ 親パス、子パスを連携するメソッド

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     
        ///     親パス、子パスをリンクする</summary>
        /// ----------------------------------------------------------------------------------------------------------
        internal void SetParenthood()
        {
            // Call after loading: an element whose parent path is in the map is handed to that
            // parent with SetInitialData("Component"). A parent that is a Folder, or one that was
            // never loaded, receives nothing.
            foreach (vSDDElement element in pathMap.Values)
            {
                string parentPath = element.ParentPath;
                if (pathMap.ContainsKey(parentPath))
                {
                    Component parent = pathMap[parentPath] as Component;
                    if (parent != null)
                    {
                        parent.SetInitialData("Component", element);
                    }
                }
            }
        }

        #endregion
        #region @ vSDDElement から独自判定で要求Entity タイプへコンバートして返すメソッド

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     キーから<see cref="vSDDElement"/>のオブジェクト(Entity)を取得する。
        ///     キーが 'f' で終わる場合はフォルダ、それ以外はコンポーネントとして生成する。</summary>
        /// <param name="entityKey">
        ///     キー</param>
        /// <param name="reader">
        ///     属性等を登録するための参照情報</param>
        /// <param name="path">
        ///     フルパス</param>
        /// <returns>
        ///     vSDDElement のオブジェクト</returns>
        /// ----------------------------------------------------------------------------------------------------------
        internal vSDDElement GetEntity(string entityKey, VSDDDataReader reader, string path)
        {
            vSDDElement element;
            // A known key returns the cached element; reader and path below still apply while its
            // FullPath is null.
            if (ContainsKey(entityKey))
            {
                element = base[entityKey];
            }
            else
            {
                // The suffix test is case-sensitive: only a lowercase 'f' makes a Folder.
                if (entityKey.EndsWith("f"))
                {
                    element = Folder.NewFromId(
                            entityKey, loadAttributes, loadDocuments);
                }
                else
                {
                    // The new element goes through this class's Add, which also indexes it by path
                    // if FullPath is already set.
                    element = Component.NewFromId(
                            entityKey, loadAttributes, loadDocuments, loadSubComponents);
                }
                //リストに知らせる
                Add(entityKey, element);
            }

       
            //基本情報を変数化によるセット
            if (element.FullPath == null)
            {
                // Initial data is written only while FullPath is null; the first path given is
                // indexed, and a path already indexed keeps its earlier element.
                if (path != null)
                {
                    element.SetInitialData("Path", path);
                    if (!pathMap.ContainsKey(path))
                    {
                        pathMap.Add(path, element);
                    }
                }

                if (reader != null)
                {
                    int max = reader.FieldCount;
                    // Folder keys use the folder ignore list, other keys the component list.
                    if (entityKey.EndsWith("f"))
                    {

                        for (int i = 0; i < max; i++)
                        {
                            string name = reader.GetName(i);
                            if (!ignoreFolderDataNames.Contains(name))
                            {
                                object value = reader.GetValue(i);
                                element.SetInitialData(name, value);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < max; i++)
                        {
                            string name = reader.GetName(i);
                            if (!ignoreComponentDataNames.Contains(name))
                            {
                                object value = reader.GetValue(i);
                                element.SetInitialData(name, value);
                            }
                        }
                    }
                }
            }
            return element;
        }

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     親オブジェクトからドキュメントを取得する。</summary>
        /// <param name="ownerKey">
        ///     親オブジェクトのキー</param>
        /// <param name="documentKey">
        ///     ドキュメントのキー</param>
        /// <param name="reader">
        ///     属性等を登録するための参照情報</param>
        /// <param name="path">
        ///     フルパス</param>
        /// <returns>
        ///     vSDDDocument のオブジェクト</returns>
        /// ----------------------------------------------------------------------------------------------------------
        internal vSDDDocument GetDocumentEntityOf(string ownerKey, string documentKey, VSDDDataReader reader, string path)
        {
            // The owner is fetched or created without data; an owner created here has no path and
            // no columns until a later GetEntity call supplies them.
            vSDDElement ownerElement = GetEntity(ownerKey, null, null);
            vSDDDocument document = ownerElement.GetDocumentById(documentKey);
            // A new document needs a non-null reader; an existing document is returned as is, and
            // reader and path are not read.
            if (document == null)
            {
                document = Document.NewFromId(
                    documentKey, loadAttributes);
                document.SetInitialData("Path", path);
                int max = reader.FieldCount;
                for (int i = 0; i < max; i++)
                {
                    string name = reader.GetName(i);
                    if (!ignoreDocDataNames.Contains(name))
                    {
                        object value = reader.GetValue(i);
                        document.SetInitialData(name, value);
                    }
                }
                // Only a newly built document is attached to its owner; a document the owner
                // already returns is not attached again.
                ownerElement.SetInitialData("Document", document);
            }
            return document;
        }

        #endregion

        #region 待ち状況の実装集

        internal int GetWaitingCount()
        {
            return waiting.Count;
        }

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     待ち状況のオブジェクトを返し、待ちリストを新しくする。</summary>
        /// <returns>
        ///     IList 値が返る</returns>
        /// ----------------------------------------------------------------------------------------------------------
        internal IList<vSDDElement> GetWaiting()
        {
            // The caller gets the old list and owns it; later AddWaiting calls fill the fresh
            // list, so the two never share entries.
            IList<vSDDElement> swap = waiting;
            waiting = new List<vSDDElement>();
            return swap;
        }

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     待ち状況の追加</summary>
        /// ----------------------------------------------------------------------------------------------------------
        internal void AddWaiting(string entityKey)
        {
            //waitingにキー追加
            vSDDElement element = GetEntity(entityKey, null, null);
            // An unknown key is first created by GetEntity. The element leaves both maps but stays
            // in the waiting list, so a later GetEntity with the same key builds a new element.
            string path = element.Path;
            log.DebugFormat("<<<FindAllWith>>> Component: {0}", path);
            // 待ち状態へ含まれる
            waiting.Add(element);
            //移管
            RemoveInternal(entityKey);
            pathMap.Remove(path);
        }
        /// ----------------------------------------------------------------------------------------------------------

        internal vSDDElement GetEntityByPath(string path)
        {
            // Lookup ignores case and returns null when no element is indexed under the path.
            if (pathMap.ContainsKey(path))
            {
                return pathMap[path];
            }
            return null;
        }

        #endregion
        #region キーやパス名を除去するメソッド

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     指定したタイプのオブジェクト（Entity）をリストから削除する。</summary>
        /// <param name="entityKey">
        ///     キー</param>
        /// ----------------------------------------------------------------------------------------------------------
        internal void Remove(string entityKey)
        {
            // Hides Dictionary.Remove and goes through GetEntity, so an unknown key creates an
            // element that is removed again at once; the path index entry is removed by the
            // element's Path.
            vSDDElement element = GetEntity(entityKey, null, null);
            if (element != null)
            {
                RemoveInternal(entityKey);
                pathMap.Remove(element.Path);
            }
        }

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///     指定したタイプのオブジェクト（Entity）をリストから削除する。</summary>
        /// <param name="entityKey">
        ///     キー</param>
        /// ----------------------------------------------------------------------------------------------------------
        private void RemoveInternal(string entityKey)
        {
            // Calls the base removal directly, because this class's own Remove would call
            // GetEntity again.
            base.Remove(entityKey);
        }

        /// ----------------------------------------------------------------------------------------------------------

        #endregion
        #region リストに追加するメソッド

        internal void Add(string entityKey, vSDDElement entity)
        {
            // Hides Dictionary.Add: the key is added first, then the path index when FullPath is
            // set. Each Add throws on a duplicate, and a duplicate path leaves the key already
            // added.
            base.Add(entityKey, entity);
            if (entity.FullPath != null)
            {
                pathMap.Add(entity.Path, entity);
            }
        }
        #endregion

        #endregion
    }
}
