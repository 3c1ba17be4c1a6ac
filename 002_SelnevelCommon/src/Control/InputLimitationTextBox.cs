/*
 * A TextBox that rejects any edit leaving text that matches InvalidPattern, by restoring the last
 * accepted text and the selection from before the edit. The two composition handlers raise and
 * lower a flag, so TextChanged events that arrive between a composition start and its final input
 * skip validation. OnTextChanged records where the first edit after a validated state began, then
 * either snapshots the text into oldText or calls ResetText. ResetText sets isResetProcessing
 * around its own Text write so that the TextChanged this write raises is ignored. Drag-and-drop
 * input is switched off in the constructor.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 入力制限追加テキストボックス
    /// </summary>
    public class InputLimitationTextBox : TextBox
    {
        /// <summary>
        /// Textプロパティ変更開始のフラグ
        /// </summary>
        bool isStartingTextComposition = false;

        /// <summary>
        /// Textプロパティ再設定処理中のフラグ
        /// </summary>
        bool isResetProcessing = false;

        /// <summary>
        /// Textプロパティ変更前の選択開始位置
        /// </summary>
        protected int oldSelectionStart = 0;

        /// <summary>
        /// Textプロパティ変更前の選択文字数
        /// </summary>
        protected int oldSelectionLength = 0;

        /// <summary>
        /// 無効な文字を取得・設定する
        /// </summary>
        public string InvalidPattern { get; set; }

        /// <summary>
        /// 現在の値に無効な文字が含まれているか取得する
        /// </summary>
        protected bool IsInvalidInput
        {
            get
            {
                // A null or empty pattern means nothing is invalid; otherwise a match anywhere in
                // the whole current Text counts. For example, the pattern "[^0-9]" makes "12a"
                // invalid and leaves "12" valid.
                return !string.IsNullOrEmpty(InvalidPattern) && Regex.IsMatch(Text, InvalidPattern, RegexOptions.Compiled);
            }
        }

        /// <summary>
        /// 選択系プロパティ変更済みのフラグ
        /// </summary>
        private bool isOldSelectionUpdated = true;

        /// <summary>
        /// Textプロパティ変更前の値
        /// </summary>
        protected string oldText = string.Empty;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InputLimitationTextBox()
        {
            // ドラッグ＆ドロップによる文字列入力を止める
            this.AllowDrop = false;

            // The start handler sets isStartingTextComposition and the input handler clears it.
            // TextChanged events raised between the two, such as those during an IME composition,
            // skip validation and keep the last snapshot.
            TextCompositionManager.AddPreviewTextInputStartHandler(this, OnPreviewTextInputStart);
            TextCompositionManager.AddPreviewTextInputHandler(this, OnPreviewTextInput);
        }

        /// <summary>
        /// 文字入力開始ハンドラ
        /// </summary>
        private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            isStartingTextComposition = true;
        }

        /// <summary>
        /// 文字入力ハンドラ
        /// </summary>
        void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            isStartingTextComposition = false;
        }

        /// <summary>
        /// テキスト変更イベントで無効な入力の検査を行う
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Textのリセット中は処理しない
            if (isResetProcessing == true)
            {
                // Assigning Text inside ResetText raises TextChanged again. Returning here keeps
                // that write from being validated, snapshotted or recorded as a new edit position.
                return;
            }

            // Textプロパティが変更された直後の場合
            if (isOldSelectionUpdated == false)
            {
                // 変更開始位置･変更文字数を保存しておく
                SetOldSelection(e);
                // Only the first TextChanged after a validated state records the position, so
                // edits made during a composition keep the position where the composition began.
                isOldSelectionUpdated = true; // 選択系プロパティ変更済み
            }

            // 文章変換中は無効な入力チェックをしない
            if (isStartingTextComposition == false)
            {
                // 無効な文字列が入力されたかチェックする
                if (IsInvalidInput == true)
                {
                    // 無効な文字列を破棄（無効な文字列を入力前にリセットする）
                    ResetText();
                }
                else
                {
                    // Textプロパティ変更後の値を保持しておく
                    oldText = string.Copy(Text);
                }

                // 次回にTextプロパティが変更される場合に備える
                isOldSelectionUpdated = false;
            }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// 変更開始位置･変更文字数を保存する
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected void SetOldSelection(TextChangedEventArgs e)
        {
            // 最初の変更を選択範囲の基準とする
            TextChange[] changes = new TextChange[e.Changes.Count];
            // The first non-null change supplies the offset to return to and the number of
            // characters it replaced. For example, typing over "34" at offset 2 gives start 2 and
            // length 2, so a rejected edit reselects that "34".
            e.Changes.CopyTo(changes, 0);
            for (int i = 0; i < changes.Length; i++)
            {
                if (changes[i] != null)
                {
                    // カーソル表示位置
                    oldSelectionStart = changes[i].Offset;

                    // 選択文字数
                    oldSelectionLength = changes[i].RemovedLength;

                    return;
                }
            }

            // If no change entry is usable, the selection is restored as an empty caret at the
            // start.
            oldSelectionStart = 0;
            oldSelectionLength = 0;
        }

        /// <summary>
        /// Textプロパティ再設定処理を行う
        /// </summary>
        protected void ResetText()
        {
            // 再設定時はこのメソッドに入らないようフラグ設定
            isResetProcessing = true;

            // Textプロパティ再設定
            Text = string.Copy(oldText);

            // 入力文字を消す前の選択状態に戻す
            Select(oldSelectionStart, oldSelectionLength);

            // 処理を終わるためフラグを戻す
            isResetProcessing = false;
        }
    }
}
