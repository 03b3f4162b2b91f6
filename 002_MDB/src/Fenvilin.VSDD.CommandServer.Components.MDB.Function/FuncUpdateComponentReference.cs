/*
 * Maintains component reference rows, each linking a component to a child component with a count.
 * One overload sets the count of an existing link and then recomputes the child's referenced count
 * on the component table. The other overload moves a link from one parent component to another and
 * merges the counts when the target link already exists. The merge path reuses the first overload
 * and then removes the old link through FuncDeleteComponentReference.
 */
using log4net;
using System;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this class はCOMPONENT_REFERENCEを更新する機能を定義します。
    /// </summary>
    public class FuncUpdateComponentReference : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public FuncUpdateComponentReference(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 指定キー項目起動数更新する機能です。
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="componentId">組立IDﾃﾞｰﾀID(*)</param>
        /// <param name="childComponentId">使用部品IDﾃﾞｰﾀID(*)</param>
        /// <param name="numberOfChild">子組立数</param>
        public void UpdateComponentReference(CommandContext commandContext,
           string componentId, string childComponentId, int numberOfChild)
        {
            IDbComponentReference dbComponentReference = FuncData.DBManager.GetServerHandlingComponentReference();

            //テーブルにデータがなければ、エラー
            if (dbComponentReference.Update(componentId, childComponentId, numberOfChild) == 0)
            {
                throw new System.ArgumentException(
                    string.Format("Update target not found. ComponentID: {0} ChildComponentID: {1}", componentId, childComponentId));
            }

            //参照カウントを更新
            int count = dbComponentReference.GetReferencedCount(childComponentId);
            IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
            dbComponent.UpdateNumberReferenced(childComponentId, count);
        }

        /// <summary>
        /// 親組立IDを指定して、指定キーの参照先となる組立IDを変更します。
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="orgComponentId">変更前組立IDﾃﾞｰﾀID(*)</param>
        /// <param name="orgChildComponentId">使用部品IDﾃﾞｰﾀID(*)</param>
        /// <param name="newComponentId">変更後組立IDﾃﾞｰﾀID(*)</param>
        public void UpdateComponentReference(CommandContext commandContext,
           string orgComponentId, string orgChildComponentId, string newComponentId)
        {
            IDbComponentReference dbComponentReference = FuncData.DBManager.GetServerHandlingComponentReference();

            //変更前組立ID、使用部品IDでの起動数取得
            int beforeNumberOfChild = 0;
            using (VSDDDataReader reader = dbComponentReference.Select(orgComponentId, orgChildComponentId))
            {
                while (reader.Read())
                {
                    // Only the first row is read; the break makes the loop a single read.
                    beforeNumberOfChild = reader.GetInt16("NumberOfChild");
                    break;
                }
            }

            // A missing row and a row whose NumberOfChild is 0 both throw here, since both leave
            // the value at 0.
            if (beforeNumberOfChild == 0)
            {
                //変更前組立ID、使用部品IDでデータが取れなければ、エラー
                throw new System.ArgumentException(
                    string.Format("Update target not found. ComponentID: {0} ChildComponentID: {1}", orgComponentId, orgChildComponentId));
            }
            else
            {
                //変更後組立と使用部品で参照回数を取得する
                int afterNumberOfChild = 0;
                using (VSDDDataReader reader = dbComponentReference.Select(newComponentId, orgChildComponentId))
                {
                    while (reader.Read())
                    {
                        afterNumberOfChild = reader.GetInt16( "NumberOfChild" );
                        break;
                    }
                }

                //すでに参照が存在している場合は、起動回数を加算してから削除
                if (afterNumberOfChild > 0)
                {
                    //起動回数を更新
                    this.UpdateComponentReference(commandContext, newComponentId, orgChildComponentId, afterNumberOfChild + beforeNumberOfChild);

                    //もともとあった変更前組立IDのデータが消えてしまうので、変更前組立IDを削除する。
                    FuncDeleteComponentReference funcDelete = new FuncDeleteComponentReference(FuncData);
                    funcDelete.DeleteComponentReference(commandContext, orgComponentId, orgChildComponentId);
                }
                else
                {
                    //参照先の組立IDを変更（変更後組立IDと使用部品の参照は存在しない）
                    dbComponentReference.Update(orgComponentId, orgChildComponentId, newComponentId);
                }
            }
        }
    }
}
