/*
 * Queues methods to be called by reflection and runs them one by one on a separate thread. Add
 * records a type, a method name, the arguments and optional parameter types. Exec stores the retry
 * limit in a field and starts a thread on ExecAsync with the FuncData. For each entry, ExecAsync
 * builds a new FuncData from the passed one, creates the type with it as the sole constructor
 * argument and invokes the method. It retries SQL deadlocks, then commits and disconnects. Errors
 * are logged per entry and never reach Exec's caller, so later entries still run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using System.Data.SqlClient;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    public class AfterWorkMethodList
    {
        /// <summary>
        /// Instance logger. ExecAsync writes deadlock warnings and per-entry failures here from the
        /// worker thread.
        /// </summary>
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(AfterWorkMethodList));

        /// <summary>
        /// Set by each Exec call and read later by the worker thread, so a second Exec before the
        /// first thread finishes changes the limit the first thread sees. It counts retries, not
        /// attempts.
        /// </summary>
        private int MaxRetryCount;

        /// <summary>
        /// メソッドリストプロパティ
        /// </summary>
        private List<AfterWorkMethodInfo> methodList { get; set; }


        /// <summary>
        /// With no parameter types, ExecAsync looks the method up by name only.
        /// Type.GetMethod(string) throws AmbiguousMatchException when the name is overloaded, so
        /// pass parameterTypeList for overloaded methods.
        /// </summary>
        public void Add(Type type, string methodName, object[] parameters)
        {
            this.Add(type, methodName, parameters, null);
        }

        /// <summary>
        /// メソッドリスト（"ファンクション動作解除"メソッド）の追加
        /// </summary>
        /// <param name="type"></param>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <param name="parameterTypeList">メソッドのパラメタ型リスト</param>
        public void Add(Type type, string methodName, object[] parameters, Type[] parameterTypeList)
        {
            // The list is created on the first Add. If Add is never called it stays null and
            // ExecAsync does nothing. Entries run in the order added, and the same method can be
            // added more than once.
            if (this.methodList == null)
            {
                this.methodList = new List<AfterWorkMethodInfo>();
            }

            this.methodList.Add(new AfterWorkMethodInfo(type, methodName, parameters, parameterTypeList));
        }

        /// <summary>
        /// 非同期でAfterWorkInfoのメソッドを実行
        /// </summary>
        /// <param name="funcData"></param>
        /// <param name="maxRetryCount"></param>
        public void Exec(FuncData funcData, int maxRetryCount)
        {
            // Exec returns as soon as the thread has started, so the caller gets no result or
            // exception from the queued methods.
            this.MaxRetryCount = maxRetryCount;
            object obj = funcData;
            // A Thread created this way is a foreground thread by default, so the process keeps
            // running until every queued method has finished.
            Thread thread = new Thread(new ParameterizedThreadStart(this.ExecAsync));
            thread.Start(obj);
        }

        /// <summary>
        /// クライアントに返した後動作するメソッドを非同期で行う。Excについてるメソッドの動作
        /// </summary>
        /// <param name="obj"></param>
        private void ExecAsync(object obj)
        {
            if (this.methodList != null)
            {
                // AfterWorkInfoオブジェクトのメソッド情報でリトライする
                foreach (AfterWorkMethodInfo method in this.methodList)
                {
                    // Each entry gets its own FuncData, built from the one passed to Exec. The
                    // commit, rollback and disconnect calls below act on that instance.
                    FuncData funcInfo = new FuncData((FuncData)obj);

                    //----- 処理トランザクション開始 -----
                    try
                    {
                        // 関数をInvokeできるようにクラス型にキャストしておく
                        // AfterWorkInfo.Typeは各関数クラスのクラス型
                        object cast_target = Activator.CreateInstance(method.Type, new object[] { funcInfo });

                        // MethodInfo取得
                        System.Reflection.MethodInfo func_method = null;

                        if (method.ParameterTypeList != null)
                        {
                            // If no public method matches the name and types, GetMethod returns
                            // null, the Invoke below fails and the outer catch logs the entry as
                            // failed.
                            func_method = method.Type.GetMethod(method.MethodName, method.ParameterTypeList);
                        }
                        else
                        {
                            func_method = method.Type.GetMethod(method.MethodName);
                        }

                        // ret stays true while another attempt is needed. Example with
                        // MaxRetryCount 3: deadlocks at retry_count 0, 1 and 2 each roll back and
                        // retry, and a fourth deadlock is rethrown, so there are at most four
                        // invocations.
                        bool ret = true;
                        int retry_count = 0;
                        while (ret)
                        {
                            try
                            {
                                // 関数をDB参照以外ありの設定でInvokeして関数動作を行う
                                func_method.Invoke(cast_target, method.Parameters);
                                ret = false;
                            }
                            catch (SqlException sex)
                            {
                                // Reached when the SqlException is not wrapped. Error 1205 is SQL
                                // Server's deadlock-victim error.
                                log.WarnFormat("SqlException !! : [{0}]", sex.Number);
                                if (sex.Number == 1205 && retry_count < this.MaxRetryCount) // Table Deadlock
                                {
                                    RollBackForDeadLock(funcInfo);
                                    retry_count++;
                                    log.WarnFormat("Table Deadlock Retry !![{0}]", retry_count);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            catch (Exception ex)
                            {
                                // MethodInfo.Invoke wraps exceptions thrown by the called method
                                // in TargetInvocationException. A deadlock from inside the method
                                // therefore usually arrives here as the InnerException and gets
                                // the same retry rule.
                                if (ex.InnerException is SqlException)
                                {
                                    SqlException sex = ex.InnerException as SqlException;
                                    log.WarnFormat("InnerException is SqlException !! : [{0}]", sex.Number);
                                    if (sex.Number == 1205 && retry_count < this.MaxRetryCount) // Table Deadlock
                                    {
                                        RollBackForDeadLock(funcInfo);
                                        retry_count++;
                                        log.WarnFormat("Table Deadlock Retry !![{0}]", retry_count);
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                                else
                                {
                                    // Any other exception stops this entry without a retry.
                                    throw;
                                }
                            }
                        }

                        // メソッド1個目のDBコミット
                        funcInfo.DBManager.Commit();
                        // The commits run only when the invoke loop ended normally. When an
                        // exception is thrown they are skipped, the catch logs it, and finally
                        // disconnects with no explicit rollback here.
                        funcInfo.VaultOperator.Commit();
                        funcInfo.CommitSdd();
                    }
                    catch (Exception ex)
                    {
                        // The exception is swallowed so the loop moves on to the next entry.
                        log.Error(string.Format("AfterWork method failed : [{0}.{1}]", method.Type, method.MethodName), ex);
                    }
                    finally
                    {
                        // Connectionのクローズ
                        funcInfo.DBManager.DisConnection();
                        // Runs for every entry, on success or failure, including after a deadlock
                        // rollback has already disconnected.
                        funcInfo.DisconnectSdd();
                    }

                    // メソッド1個目が処理中のメソッドで使用しているVaultオブジェクトやDBConnectionを
                    // 開放するために500ミリ待つ。
                    Thread.Sleep(500);

                    // ----- 処理トランザクション終了 -----
                }
            }
        }

        /// <summary>
        /// Rolls back the deadlocked attempt on the database, vault and SDD and closes their
        /// connections, then pauses 300 ms before the next attempt on the same instance.
        /// </summary>
        private void RollBackForDeadLock(FuncData funcInfo)
        {
            funcInfo.DBManager.RollBack();
            funcInfo.DBManager.DisConnection();
            funcInfo.VaultOperator.RollBack();
            funcInfo.RollBackSdd();
            funcInfo.DisconnectSdd();

            Thread.Sleep(300);
        }
        /// <summary>
        /// フレームの処理の後行う処理のメソッド情報クラス
        /// </summary>
        private class AfterWorkMethodInfo
        {
            /// <summary>
            /// This three-argument form leaves ParameterTypeList null, which means the method is
            /// looked up by name only.
            /// </summary>
            public AfterWorkMethodInfo(Type type, string methodName, object[] parameters)
                : this(type, methodName, parameters, null)
            {

            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="type"></param>
            /// <param name="methodName"></param>
            /// <param name="parameters"></param>
            /// <param name="parameterTypeList">メソッドのパラメタ型リスト</param>
            public AfterWorkMethodInfo(Type type, string methodName, object[] parameters, Type[] parameterTypeList)
            {
                Type = type;
                MethodName = methodName;
                Parameters = parameters;
                ParameterTypeList = parameterTypeList;
            }

            /// <summary>
            /// 呼び出すメソッドがのっている関数のクラス
            /// <remarks>
            /// FuncAddUpdateContinue,FuncDelete,FuncDeleteContinue,FuncEndUpdate,FuncEndUpdateContinue
            /// </remarks>
            /// </summary>
            public Type Type { get; set; }

            /// <summary>
            /// 関数動作を解除するメソッドの名前
            /// </summary>
            public string MethodName { get; set; }

            /// <summary>
            /// メソッドのパラメタ
            /// </summary>
            public object[] Parameters { get; set; }

            /// <summary>
            /// メソッドのパラメタ型
            /// <remarks>
            /// MethodName の MemberInfo を取得する場合(メソッドのオーバーロードが可能となる)
            /// </remarks>
            /// </summary>
            public Type[] ParameterTypeList { get; set; }
        }
    }
}
