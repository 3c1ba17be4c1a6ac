/*
 * A TextBox that rejects any edit leaving a character that matches InvalidPattern: it restores the
 * last accepted text and reselects the range the rejected change touched. IME composition is
 * tracked through the start and commit preview events, so the check runs only on committed text
 * and never on half-composed input. OnTextChanged records the offset and removed length of the
 * first change after each check, then either saves the text as the new baseline or calls
 * ResetText. ResetText raises flags to block its own re-entrant TextChanged event.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.CameraMgrProc.Utilities
{
    /// <summary>
    /// Class for controliing character type of input text. (Binding version)
    /// </summary>
    public class InputLimitationTextBoxForBinding : TextBox
    {
        #region Property.

        /// <summary>
        /// Whether the text contains an invalid character.
        /// </summary>
        protected bool IsInvalidInput
        {
            // The pattern is searched anywhere in the text, so one disallowed character makes the
            // whole text invalid; with the default pattern "cam-01" passes and "cam 01" fails on
            // the space, and empty text matches nothing and is valid.
            get { return Regex.IsMatch(this.Text, this.InvalidPattern, RegexOptions.Compiled); }
        }

        /// <summary>
        /// Invalid caracter string pattern.
        /// </summary>
        public string InvalidPattern = @"[^a-zA-Z0-9_-]";

        #endregion

        #region Instance Variable.

        /// <summary>
        /// Start text element's position of old text.
        /// </summary>
        protected int oldSelectionStart;

        /// <summary>
        /// Removed tect element's length of old text.
        /// </summary>
        protected int oldSelectionLength;

        /// <summary>
        /// Old text.
        /// </summary>
        protected string oldText = string.Empty;

        /// <summary>
        /// Text starting Flag.
        /// </summary>
        private bool isStartingTextComposition;

        /// <summary>
        /// Reset processing flag.
        /// </summary>
        private bool isResetProcessing;

        /// <summary>
        /// Flag of update old selection.
        /// </summary>
        private bool isOldSelectionUpdated = true;

        #endregion

        /// <summary>
        /// constructor.
        /// </summary>
        public InputLimitationTextBoxForBinding()
        {
            // Drag and drop is not allowed.
            this.AllowDrop = false;

            // Preview handlers are added so the composition flag is set before the TextChanged
            // raised by that input; the start event fires when composition begins and the input
            // event fires when it is committed.
            TextCompositionManager.AddPreviewTextInputStartHandler(this, OnPreviewTextInputStart);
            TextCompositionManager.AddPreviewTextInputHandler(this, OnPreviewTextInput);
        }

        /// <summary>
        /// Regist event that start text input.
        /// </summary>
        private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            // From here until commit, OnTextChanged skips the validity check, so intermediate IME
            // text is never reverted.
            this.isStartingTextComposition = true;
        }

        /// <summary>
        /// Regist event that input text.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Clearing the flag lets the TextChanged from the committed text run the check.
            this.isStartingTextComposition = false;
        }

        /// <summary>
        ///  Event when changed text.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Assigning Text in ResetText raises TextChanged again; returning here stops that
            // event from recording a selection, re-validating, or reaching base.OnTextChanged.
            if (this.isResetProcessing)
            {
                return;
            }
            // The flag starts true, so the first change records nothing and the selection stays 0,
            // 0; after each check it is cleared, so the next change records its own position,
            // which for an IME input is where composition began.
            if (!this.isOldSelectionUpdated)
            {
                this.SetOldSelection(e);
                this.isOldSelectionUpdated = true;
            }

            // While composing, neither the check nor the baseline update runs, and the recorded
            // selection from the composition's first change is kept.
            if (!this.isStartingTextComposition)
            {
                // Invalid character determination
                if (this.IsInvalidInput)
                {
                    // Return to the state prior to inputting
                    this.ResetText();
                }
                else
                {
                    // Only valid text becomes the baseline that ResetText restores.
                    this.oldText = string.Copy(this.Text);
                }
                // Clearing the flag makes the next text change record its offset and removed
                // length before it is checked.
                this.isOldSelectionUpdated = false;
            }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// Set start text element's position of old text and removed tect element's length of old value from argument.
        /// </summary>
        /// <param name="e">TextChangedEventArgs</param>
        protected void SetOldSelection(TextChangedEventArgs e)
        {
            // Only the first non-null change is used; when the event carries no changes, the
            // selection falls back to offset 0 and length 0.
            TextChange[] array = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(array, 0);
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] != null)
                {
                    this.oldSelectionStart = array[i].Offset;
                    this.oldSelectionLength = array[i].RemovedLength;
                    return;
                }
            }
            this.oldSelectionStart = 0;
            this.oldSelectionLength = 0;
        }

        /// <summary>
        /// Reset text.
        /// </summary>
        protected void ResetText()
        {
            // The flag must be set before Text is assigned so the re-entrant OnTextChanged returns
            // at once; for example, with baseline "abc", selecting "b" (offset 1, removed 1) and
            // typing a space restores "abc" and reselects "b".
            this.isResetProcessing = true;
            this.Text = string.Copy(this.oldText);
            this.Select(this.oldSelectionStart, this.oldSelectionLength);
            this.isResetProcessing = false;
        }
    }
}
