/*
 * Shows a progress bar, a message, a "current/total" counter, a delayed "this takes time" notice
 * and a cancel button for a long-running operation. Setting ProgressType resets the layout and
 * picks the message text from application resources. For the list-update and download-state kinds,
 * it also starts a one-shot 30-second timer that reveals the notice through the dispatcher.
 * SetProcessCount stores a copy of per-group counts and sets the maximum to their sum, and
 * ProgressValue then turns the raw value into a 1-based group number for the counter. Set
 * ProgressType before the counts or values, because its setter empties the counter text.
 */
namespace Selnevel.RecordedVideoUtility.Control {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// アプリケーション処理の実行中を示すプログレスバーを表示するコンポーネントです。
    /// </summary>
    public partial class ProgressControl : UserControl {
        /// <summary>
        /// キャンセルボタンが押された時に実行する関数のためのデリゲート
        /// </summary>
        public delegate void CancelledDelegate();
        /// <summary>
        /// Public delegate field, not an event; the cancel click invokes it with no arguments, and
        /// a null value means nobody is notified.
        /// </summary>
        public CancelledDelegate Cancelled;

        /// <summary>
        /// プログレスバーの処理種別を表す列挙型です。
        /// </summary>
        public enum Type {
            UpdateMovieList,
            DownloadMovie,
            DeleteMovie,
            ConvertToMov,
            UpdateDownloadStatus,
            DeleteLocalImage,
            MoveLocalImage,
        }

        // 処理種別
        private Type progressType = Type.ConvertToMov;

        // 処理回数リスト
        private List<int> processCountList;

        // デフォルトのマージン
        private readonly Thickness defaultMargin;

        // 表示完了までにかかる時間のラベルが表示されるまでのタイマー
        private readonly Timer takesTimeLabelvisibilityChangeTimer;

        // 動画数
        private int movieCount;
        /// <summary>
        /// ViewModelのMovieCount
        /// </summary>
        public int MovieCount {
            // The label is rewritten only during a list update while the cancel button is visible.
            // After a cancel click hides the button, later counts no longer overwrite the
            // "canceling" message.
            set {
                this.movieCount = value;

                // 動画一覧更新中の処理
                if (this.progressType == Type.UpdateMovieList && this.Control_Button_Cancel.Visibility == Visibility.Visible) {
                    // Uses the same resource as the ProgressType setter, but as a format string
                    // with the movie count as its argument.
                    this.Control_Label_Message.Content = string.Format((string)Application.Current.FindResource("Content_ProgressControlLabelMessage_Updating"), this.movieCount);
                }
            }
            get {
                return this.movieCount;
            }
        }

        /// <summary>
        /// コントロールが現在何の処理をしているかを示すProgressType
        /// </summary>
        public Type ProgressType {
            set {
                this.progressType = value;

                // takesTimeLabelvisibilityChangeTimerをストップし、画面構成を初期化
                this.takesTimeLabelvisibilityChangeTimer.Stop();
                // Lines from here to the switch restore every part to its default, so each case
                // below only sets what differs.
                this.Control_Grid_Content.Margin = this.defaultMargin;
                this.Control_Label_MessageAppend.Visibility = Visibility.Visible;
                this.Control_Label_MessageAppend.Content = string.Empty;
                this.Control_ProgressBar_Progress.IsIndeterminate = false;
                this.Control_TextBlock_TakesTime.Visibility = Visibility.Hidden;
                this.Control_TextBlock_TakesTime.Text = string.Empty;
                this.Control_Button_Cancel.Visibility = Visibility.Visible;
                this.Control_Button_Cancel.IsEnabled = true;

                // Other kinds leave the notice hidden and the timer stopped.
                switch (this.progressType) {
                    case Type.ConvertToMov:
                        this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_Mp4Converting");
                        break;
                    case Type.DeleteMovie:
                        this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_Deleting");
                        break;
                    case Type.DownloadMovie:
                        this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_Downloading");
                        break;
                    case Type.UpdateMovieList:
                        this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_Updating");
                        this.Control_Label_MessageAppend.Visibility = Visibility.Hidden;
                        // The list update has no known total, so the bar animates instead of
                        // showing a value.
                        this.Control_ProgressBar_Progress.IsIndeterminate = true;
                        this.Control_TextBlock_TakesTime.Text = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_TakesTimeToGetVideoList");
                        // AutoReset is false, so the notice is revealed once, 30 seconds after
                        // this call, unless ProgressType is set again first.
                        this.takesTimeLabelvisibilityChangeTimer.Start();
                        break;
                    case Type.UpdateDownloadStatus:
                        this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_DownloadStateUpdating");
                        this.Control_Label_MessageAppend.Visibility = Visibility.Hidden;
                        this.Control_TextBlock_TakesTime.Text = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_TakesTimeToUpdateDownloadState");
                        this.takesTimeLabelvisibilityChangeTimer.Start();
                        break;
                    case Type.DeleteLocalImage:
                        this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_LocalImageDeleting");
                        break;
                    case Type.MoveLocalImage:
                        this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_LocalImageMoving");
                        break;
                    // Every defined value has a case, so this branch keeps the previous message.
                    default:
                        // 上記以外の場合は、何もしない
                        break;
                }
            }
            get {
                return this.progressType;
            }
        }

        public double ProgressMaximum {
            set {
                this.Control_ProgressBar_Progress.Maximum = value;
                // Changing the range restarts progress at zero, which also rewrites the counter
                // text.
                this.ProgressValue = 0;
            }
            get {
                return this.Control_ProgressBar_Progress.Maximum;
            }
        }

        public double ProgressMinimum {
            set {
                this.Control_ProgressBar_Progress.Minimum = value;
                this.ProgressValue = 0;
            }
            get {
                return this.Control_ProgressBar_Progress.Minimum;
            }
        }

        public double ProgressValue {
            set {
                this.Control_ProgressBar_Progress.Value = value;

                // 動画の削除中の処理
                // プログレスバーが最大値に達した場合はキャンセルボタンを無効にする
                if (this.progressType == Type.DeleteMovie && this.Control_ProgressBar_Progress.Value >= this.Control_ProgressBar_Progress.Maximum) {
                    this.Control_Button_Cancel.IsEnabled = false;
                }

                string current = value.ToString();
                // Without a group list, the counter shows the raw value over the truncated
                // maximum, for example 4 of 10.0 gives "4" and "10".
                string all = ((int)this.ProgressMaximum).ToString();
                if (this.processCountList != null && this.processCountList.Count > 0) {
                    // With a group list, the total is the number of groups rather than the sum of
                    // their counts.
                    all = this.processCountList.Count.ToString();

                    int divideMax = 0;
                    // Finds the first group whose running sum reaches the value. Example: counts
                    // [3,5,2] with value 4 give sums 3 and then 8, so the counter is "2/3". A
                    // value of 0 gives "1/3". A value above the sum never breaks, so the raw value
                    // stays.
                    for (int i = 0; i < this.processCountList.Count; ++i) {
                        divideMax += this.processCountList[i];
                        if (divideMax >= value) {
                            current = (i + 1).ToString();
                            break;
                        }
                    }
                }

                // The format resource receives the current position and the total as its two
                // arguments.
                this.Control_Label_MessageAppend.Content = string.Format((string)Application.Current.FindResource("Content_ProgressControlLabelMessageAppend_Format"), current, all);  // XXX/YYを表記
            }
            get {
                return this.Control_ProgressBar_Progress.Value;
            }
        }

        /// <summary>
        /// ProgressControlオブジェクトのコンストラクタです。
        /// </summary>
        public ProgressControl() {
            // InitializeComponent must run first, because the margin saved at the end of the
            // constructor is read from a control it creates.
            this.InitializeComponent();

            // 30秒のインターバルの掛かる場合の処理を表示させるタイマーの作成
            this.takesTimeLabelvisibilityChangeTimer = new Timer() {
                AutoReset = false,
                Interval = 30000,
            };
            // 30秒後に実行される処理
            this.takesTimeLabelvisibilityChangeTimer.Elapsed += (a, b) => {
                ((System.Timers.Timer)a).Stop();

                // コントロールの更新はUIスレッドで行う必要がある
                this.Dispatcher.Invoke(() => {
                    // Elapsed runs off the UI thread, so the visibility change goes through
                    // Dispatcher.Invoke.
                    this.Control_TextBlock_TakesTime.Visibility = Visibility.Visible;
                });
            };

            // デフォルトのマージンを予め保存しておく
            this.defaultMargin = this.Control_Grid_Content.Margin;
        }

        /// <summary>
        /// キャンセルボタンを表示、非表示にする関数
        /// </summary>
        /// <param name="visibility">表示状態</param>
        public void SetCancelButtonVisibility(Visibility visibility) {
            // Hiding the button here also stops MovieCount from updating the message, since that
            // setter checks this visibility.
            this.Control_Button_Cancel.Visibility = visibility;
        }

        /// <summary>
        /// 処理回数のリストを設定し、プログレスバーの最大値を更新する処理
        /// </summary>
        /// <param name="countList">処理回数のリスト</param>
        public void SetProcessCount(List<int> countList) {
            // A null or empty list is ignored, keeping any earlier list and maximum.
            if (countList != null && countList.Count > 0) {
                // 処理回数をコピーする
                this.processCountList = new List<int>(countList);

                // Example: counts [3,5,2] give a maximum of 10. The setter then resets the value
                // to 0, so the counter reads "1/3".
                int processMaximum = 0;
                for (int i = 0; i < countList.Count; ++i) {
                    processMaximum += countList[i];
                }
                this.ProgressMaximum = processMaximum;
            }
        }

        /// <summary>
        /// "キャンセル"ボタンクリック時の処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e) {
            // 動画一覧更新中の表示も合わせて"キャンセル中"を表示するように
            if (this.progressType == Type.UpdateMovieList) {
                // Shows a canceling message and hides the button, which prevents a second click
                // and stops MovieCount from replacing the message.
                this.Control_Label_Message.Content = (string)Application.Current.FindResource("Content_ProgressControlLabelMessage_CancelingUpdate");
                this.Control_Button_Cancel.Visibility = Visibility.Hidden;
            }

            // Runs after the message change, so the caller's handler sees the button already
            // hidden during a list update.
            if (this.Cancelled != null) {
                this.Cancelled();
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Checks the control's own Visibility property rather than the event arguments.
            if (this.Visibility == Visibility.Visible) {
                // 非表示->表示される場合
                this.Control_ProgressBar_Progress.Value = 0;
            } else {
                // 表示->非表示される場合
                if (this.processCountList != null) {
                    // Dropping the list makes the next operation fall back to the raw
                    // value/maximum counter unless SetProcessCount is called again.
                    this.processCountList.Clear();
                    this.processCountList = null;
                }
            }
        }
    }
}
