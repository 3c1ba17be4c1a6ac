/*
 * Uses a named system mutex so that only one instance of a tool runs at a time, across processes.
 * Start builds the name from MutexName plus an optional tool suffix, creates the mutex asking for
 * initial ownership, and reports whether this call created it. End releases whatever ownership
 * this instance holds and closes the handle, and Dispose calls End. CheckConflict only tests
 * whether a mutex of the same name exists, without taking it. An instance holds at most one mutex;
 * further Start calls while one is held return false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Selnevel.Common.Tools
{
    // 各ツールの排他起動制御
    public class ExclusiveStartControl : IDisposable
    {
        // メンバー
        private Mutex mutex;
        /// <summary>
        /// True only when Start created the mutex and so holds its initial ownership; End uses it
        /// to release that ownership a second time.
        /// </summary>
        private Boolean owned;
        /// <summary>
        /// Base name shared by every process; Start and CheckConflict must build the same name for
        /// a conflict to be seen.
        /// </summary>
        private const String MUTEX_NAME_FOR_VB = "VB Administrator Tools for xx"; // 変更禁止

        // プロパティ
        public String MutexName { get; set; }

        // コンストラクタ
        public ExclusiveStartControl()
        {
            // 初期化
            this.MutexName = MUTEX_NAME_FOR_VB;
        }
        /// <summary>
        /// The finalizer passes false, so Dispose(bool) skips End; the mutex is released only
        /// through Dispose() or End.
        /// </summary>
        ~ExclusiveStartControl()
        {
            this.Dispose(false);
        }

        // 管理ツール名
        public enum AdminToolsNames
        {
            /// <summary>
            /// Log and Record index ADMIN_TOOLS by their values; None and Other add no suffix to
            /// the mutex name.
            /// </summary>
            None = -1,
            Log = 0, 
            Record = 1,
            Other = 2,
        }
        /// <summary>
        /// For example, Record casts to 1 and selects "_Record", giving a name of MutexName
        /// followed by "_Record".
        /// </summary>
        public static ReadOnlyCollection<String> ADMIN_TOOLS = Array.AsReadOnly(new String[] { "_Log", "_Record" });

        // 管理ツールの排他起動（ミューテックスを新規作成できたかどうか）
        public Boolean Start()
        {
            // Other leaves the mutex name as MutexName with no suffix.
            return this.Start(AdminToolsNames.Other);
        }

        // 管理ツールの排他起動（ミューテックスを新規作成できたかどうか）
        public Boolean Start(AdminToolsNames startTool)
        {
            Boolean result = false;
            String mutexName = this.MutexName;
            // Only Log and Record extend the name; None and Other use the base name.
            if (startTool == AdminToolsNames.Log || startTool == AdminToolsNames.Record)
            {
                mutexName += ADMIN_TOOLS[(int)startTool];
            }
            // mutex生成とハンドル取得
            if (this.mutex == null)
            {
                // 新しいMutexの生成
                this.mutex = new Mutex(true, mutexName, out result);
                // Result is true only when the named mutex did not exist and this process created
                // and owns it; if another process already had it, result is false and no ownership
                // is granted.
                this.owned = result;
            }
            // If a mutex is already held by this instance, nothing is created and false is
            // returned.
            return result;
        }

        // 排他起動の終了
        public void End()
        {
            // ミューテックスを解放する
            if (this.mutex != null)
            {
                // WaitOne(0) adds one ownership count, released at once; the initial ownership
                // from Start is released as well when owned is set. If another process holds the
                // mutex, the wait fails and nothing is released. If the holder exited without
                // releasing it, the wait throws AbandonedMutexException but still grants
                // ownership.
                try
                {
                    // 所有できれば解放する (放棄されたmutexも取得して解放する)
                    if (mutex.WaitOne(0)) { mutex.ReleaseMutex(); if (this.owned) mutex.ReleaseMutex(); }
                }
                catch (AbandonedMutexException)
                {
                    // Releases the ownership granted by the abandoned wait so the mutex is not
                    // left held by this thread.
                    mutex.ReleaseMutex();
                }
                // mutexのクローズ
                mutex.Close();

                // mutexオブジェクトを削除
                mutex = null;
                // Clearing the handle and flag lets a later Start create the mutex again.
                this.owned = false;
            }
        }

        // 競合ミューテックスの検出
        public Boolean CheckConflict(AdminToolsNames startTool)
        {
            // Builds the name the same way as Start, so both refer to the same mutex for a given
            // tool.
            String mutexName = this.MutexName;
            if (startTool == AdminToolsNames.Log || startTool == AdminToolsNames.Record)
            {
                mutexName += ADMIN_TOOLS[(int)startTool];
            }
            Mutex result = null;
            // OpenExisting throws WaitHandleCannotBeOpenedException when no mutex has that name,
            // which is read as no conflict and returns true; other exceptions propagate to the
            // caller.
            try
            {
                // 競合があれば取得できるはず
                result = Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // なくてよい
                return true;
            }
            // mutexのクローズ
            if (result != null)
            {
                // The handle was opened only to prove the mutex exists; closing it without waiting
                // leaves the other holder's ownership untouched, and false reports the conflict.
                result.Close();
                result = null;
            }
            return false;
        }

        // 終了処理 IDisposable
        public void Dispose()
        {
            // ファイナライザ(Dispose(false))を抑制する !!!必ず呼ぶ!!!
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        // 終了処理 disposingがfalseの時はファイナライザから呼ばれる
        protected virtual void Dispose(bool disposing)
        {
            // End runs only on an explicit Dispose; when called from the finalizer this method
            // releases nothing.
            if (disposing)
            {
                // ここにリソースを解放する明示的な呼び出しを記述する。
                this.End();
            }
        }
    }
}
