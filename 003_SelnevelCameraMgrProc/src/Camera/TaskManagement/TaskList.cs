/*
 * Describes a unit of work by its kind, status, result code and error message, and records when it
 * was entered, started and ended. Setting the status stamps those times, so the status setter is
 * the only way they change. A queue-like list of such tasks can be built, and every camera in a
 * list can be given its own fresh task or reset to a blank one.
 */
using System;
using System.Collections.Generic;
using Selnevel.CameraMgrProc.Camera.Base;
using System.Windows;

namespace Selnevel.CameraMgrProc.Camera.TaskManagement
{
    /// <summary>
    /// 実行するタスクのデータ
    /// </summary>
    public class TaskData
    {
        /// <summary>
        /// 実行するタスクの列挙型
        /// </summary>
        public enum EnumTaskName
        {
            /// <summary>
            /// 無し
            /// </summary>
            NONE,
            /// <summary>
            /// 基本設定画面で実行する処理
            /// </summary>
            BasicSettingWindow,
            /// <summary>
            /// 詳細設定画面で実行する処理
            /// </summary>
            DetailSettingTreeViewWindow,
            /// <summary>
            /// 設定ファイル反映画面で実行する処理
            /// </summary>
            SettingFromFileWindow,
            /// <summary>
            /// 機種検索画面で実行する処理
            /// </summary>
            SettingAtSearchWindow,
            /// <summary>
            /// 管理者ユーザ変更画面で実行する処理
            /// </summary>
            SetAdminUserWindow,
            /// <summary>
            /// MU要求画面で実行する処理
            /// </summary>
            MUView,
            /// <summary>
            /// FWUP要求画面で実行する処理
            /// </summary>
            FWUPView,
            /// <summary>
            /// BK要求画面で実行する処理
            /// </summary>
            BKView,
            /// <summary>
            /// RS要求画面で実行する処理
            /// </summary>
            RSView,
            /// <summary>
            /// プロファイル登録で実行する処理
            /// </summary>
            FileUpload
        }

        /// <summary>
        /// タスクのステータスの列挙型
        /// </summary>
        public enum EnumTaskStatus
        {
            /// <summary>
            /// 未処理
            /// </summary>
            Waiting,
            /// <summary>
            /// タスク開始
            /// </summary>
            Begining,
            /// <summary>
            /// タスク中断中
            /// </summary>
            Stopping,
            /// <summary>
            /// タスク中断完了
            /// </summary>
            Stop,
            /// <summary>
            /// タスク成功
            /// </summary>
            Succeeded,
            /// <summary>
            /// タスク失敗
            /// </summary>
            Failed
        }

        /// <summary>
        /// タスクの処理結果コードの列挙型(Utilities.Code.Code の番号)
        /// </summary>
        public enum EnumTaskProcResultCode
        {
            /// <summary>
            /// クライアント側のネットワークエラー
            /// </summary>
            ClientSidenetworkError = 301
        }

        /// <summary>
        /// 任意タイミングで再起動するか
        /// </summary>
        public bool Rebooted;

        /// <summary>
        /// タスク名
        /// </summary>
        private EnumTaskName _taskName;
        /// <summary>
        /// The setter is private, so the kind is fixed once the constructor has run.
        /// </summary>
        public EnumTaskName TaskName
        {
            get { return _taskName; }
            private set { _taskName = value; }
        }

        /// <summary>
        /// タスクエントリー時間
        /// </summary>
        private DateTime _entryTime;
        /// <summary>
        /// Set only when TaskStatus becomes Waiting, which the constructor does, so a new task
        /// already has its entry time.
        /// </summary>
        public DateTime EntryTime
        {
            get { return _entryTime; }
        }

        /// <summary>
        /// タスク実行時間
        /// </summary>
        private DateTime _beginTime;
        /// <summary>
        /// Stays at default(DateTime) until TaskStatus is set to Begining.
        /// </summary>
        public DateTime BeginTime
        {
            get { return _beginTime; }
        }

        /// <summary>
        /// タスク完了時間
        /// </summary>
        private DateTime _endTime;
        /// <summary>
        /// Stays at default(DateTime) until TaskStatus reaches Succeeded, Failed or Stop; Stopping
        /// leaves it untouched.
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
        }

        /// <summary>
        /// タスクの結果
        /// </summary>
        public int ProcResultCode;

        /// <summary>
        /// タスクのステータス
        /// </summary>
        private EnumTaskStatus _taskStatus;
        public EnumTaskStatus TaskStatus
        {
            get { return _taskStatus; }
            set
            {
                // Each assignment overwrites the matching stamp, so setting Waiting again moves
                // the entry time forward, and a second Begining replaces the start time.
                if (value == EnumTaskStatus.Waiting) _entryTime = DateTime.Now;
                else if (value == EnumTaskStatus.Begining) _beginTime = DateTime.Now;
                else if ((value == EnumTaskStatus.Succeeded) || (value == EnumTaskStatus.Failed) || (value == EnumTaskStatus.Stop))
                {
                    _endTime = DateTime.Now;
                }
                // The status is stored for every value, including Stopping, which stamps no time.
                _taskStatus = value;
            }
        }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string StrErrMsg;

        /// <summary>
        /// clear task
        /// </summary>
        public TaskData(EnumTaskName name)
        {
            // Construction always yields a Waiting task with no reboot, result code 0 and an empty
            // message.
            InitializeTaskData(name);
        }

        private void InitializeTaskData(EnumTaskName name)
        {
            // Goes through the property rather than the field so that EntryTime is stamped as the
            // task is created.
            TaskStatus = EnumTaskStatus.Waiting;
            TaskName = name;
            Rebooted = false;
            ProcResultCode = 0;
            StrErrMsg = string.Empty;
        }
    }

    /// <summary>
    /// 実行するタスクのリスト
    /// </summary>
    public class TaskList
    {
        /// <summary>
        /// 詳細設定画面で実行するタスクのリスト
        /// </summary>
        public List<TaskData> TaskDataList;

        /// <summary>
        /// Starts with an empty list, so TaskDataList is never null after construction.
        /// </summary>
        public TaskList()
        {
            TaskDataList = new List<TaskData>();
        }

        /// <summary>
        /// Appends at the end, so earlier tasks stay at the front; index 0 is the one
        /// StartTaskAsync checks.
        /// </summary>
        public void SetTask(TaskData.EnumTaskName name)
        {
            TaskDataList.Add(new TaskData(name));
        }

        /// <summary>
        /// Replaces whatever task each camera held; for example, three cameras get three separate
        /// Waiting tasks of the same kind, each with its own status and times.
        /// </summary>
        public static void SetTaskForCameraList(TaskData.EnumTaskName name, List<CameraBase> c)
        {
            for (int i = 0; i < c.Count; i++)
            {
                // A new object per camera keeps one camera's status changes from affecting the
                // others.
                c[i].CurrentTask = new TaskData(name);
            }
        }

        /// <summary>
        /// Cameras are reset to a NONE task rather than to null, so CurrentTask stays an object
        /// with a Waiting status.
        /// </summary>
        public static void ClearTaskForCameraList(List<CameraBase> c)
        {
            for (int i = 0; i < c.Count; i++)
            {
                c[i].CurrentTask = new TaskData(TaskData.EnumTaskName.NONE);
            }
        }

        private void StartTask()
        {

        }

        private void StartTaskAsync()
        {
            // Only the first task is examined, and it is moved to Begining only while it is still
            // Waiting; with an empty list the indexer throws ArgumentOutOfRangeException.
            if (TaskDataList[0].TaskStatus == TaskData.EnumTaskStatus.Waiting) TaskDataList[0].TaskStatus = TaskData.EnumTaskStatus.Begining;
        }
    }
}
