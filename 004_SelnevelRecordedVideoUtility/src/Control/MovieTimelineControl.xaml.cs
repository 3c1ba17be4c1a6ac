/*
 * Wraps a slider as the movie timeline, exposing integer Minimum, Maximum and Value and a
 * start/end window that holds the thumb. When the mouse or an arrow key is released, the position
 * is rounded to a whole number and clamped into StartValue..EndValue. ValueChanged is then raised
 * unless the thumb is still being dragged, and every other key except Tab is blocked. The
 * selection range methods only switch on and set the slider's highlighted span, apart from
 * StartValue and EndValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Selnevel.RecordedVideoUtility.Control
{
    /// <summary>
    /// Interaction logic for MovieTimelineControl.xaml
    /// </summary>
    public partial class MovieTimelineControl : UserControl
    {
        /// <summary>
        /// endValue is read once from the slider's Maximum after InitializeComponent, and the
        /// Maximum setter leaves it unchanged; the z-index places the slider above its siblings.
        /// </summary>
        public MovieTimelineControl()
        {
            InitializeComponent();
            startValue = 0;
            endValue = (int)Control_Slider_Timeline.Maximum;
            Panel.SetZIndex(Control_Slider_Timeline, 2);
        }

        public delegate void ValueChangedDelegate();
        /// <summary>
        /// Raised after a position change from code, mouse release or arrow key release, never
        /// while the thumb is being dragged.
        /// </summary>
        public ValueChangedDelegate ValueChanged;

        public delegate void MaximumChangedNotifyDelegate();
        public MaximumChangedNotifyDelegate MaximumChangedNotify;

        /// <summary>
        /// The getter casts the slider's double to int, which truncates, e.g. 4.7 reads as 4.
        /// </summary>
        public int Minimum
        {
            get
            {
                return (int)this.Control_Slider_Timeline.Minimum;
            }
            set
            {
                this.Control_Slider_Timeline.Minimum = value;
            }
        }

        /// <summary>
        /// Setting it always raises MaximumChangedNotify, even when the value is the same.
        /// </summary>
        public int Maximum
        {
            get
            {
                return (int)this.Control_Slider_Timeline.Maximum;
            }
            set
            {
                this.Control_Slider_Timeline.Maximum = value;
                if (this.MaximumChangedNotify != null)
                {
                    this.MaximumChangedNotify();
                }
            }
        }

        /// <summary>
        /// The setter clamps to Minimum..Maximum, not to StartValue..EndValue (with Maximum 100,
        /// setting 150 gives 100), and then raises ValueChanged unless dragging.
        /// </summary>
        public int Value
        {
            get
            {
                return (int)this.Control_Slider_Timeline.Value;
            }
            set
            {
                if (this.Control_Slider_Timeline.Maximum < value)
                {
                    this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Maximum;
                }
                else if (this.Control_Slider_Timeline.Minimum > value)
                {
                    this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Minimum;
                }
                else
                {
                    this.Control_Slider_Timeline.Value = value;
                }
                this.Control_Slider_Timeline_ValueChanged();
            }
        }

        /// <summary>
        /// Lower bound of the window AdjustSetValue keeps the thumb in; it is plain storage, never
        /// checked against Minimum or EndValue.
        /// </summary>
        int startValue = 0;
        public int StartValue
        {
            get { return this.startValue; }
            set { this.startValue = value; }
        }   
        int endValue = 0;
        public int EndValue
        {
            get { return this.endValue; }
            set { this.endValue = value; }
        }

 

        /// <summary>
        /// Clamps the released position, focuses the thumb found through the template part
        /// PART_Track (skipped when the template has none), then notifies listeners.
        /// </summary>
        private void TimelineSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // set the value nearest
            this.AdjustSetValue();

            // maintain a focus appearance
            Track track = Control_Slider_Timeline.Template.FindName("PART_Track", Control_Slider_Timeline) as Track;
            Thumb thumb = track == null ? null : track.Thumb;
            if (thumb != null)
            {
                thumb.Focus();
            }
            Control_Slider_Timeline_ValueChanged();
        }
        
        /// <summary>
        /// Rounds first, then clamps: with start 10 and end 50, 7.6 becomes 10 and 50.4 rounds to
        /// 50. Math.Round rounds halves to even, so 33.5 gives 34 but 32.5 gives 32.
        /// </summary>
        private void AdjustSetValue()
        {
            int value = (int)Math.Round(Control_Slider_Timeline.Value);
            if (this.startValue > value)
            {
                Control_Slider_Timeline.Value = this.startValue;
            }
            else if (this.endValue < value)
            {
                Control_Slider_Timeline.Value = this.endValue;
            }
            else
            {
                Control_Slider_Timeline.Value = value;
            }
        }

        /// <summary>
        /// Marks every key except Left, Right and Tab as handled in the preview stage, so the
        /// slider never acts on Home, End, Page or Up/Down keys.
        /// </summary>
        private void TimelineSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Left &&
                e.Key != Key.Right &&
                e.Key != Key.Tab)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clamping waits for key release, so a held arrow key can move the slider outside
        /// StartValue..EndValue until the key is let go.
        /// </summary>
        private void TimelineSlider_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left ||
                e.Key == Key.Right)
            {
                this.AdjustSetValue();
                Control_Slider_Timeline_ValueChanged();
            }
        }

        /// <summary>
        /// No notification while dragging; the mouse-up handler reports the final position instead.
        /// </summary>
        private void Control_Slider_Timeline_ValueChanged()
        {
            if (!Control_Slider_Timeline.IsThumbDragging)
            {
                if (this.ValueChanged != null)
                {
                    this.ValueChanged();
                }
            }
        }

        public void DisplaySelectionRange()
        {
            Control_Slider_Timeline.IsSelectionRangeEnabled = true;
        }

        /// <summary>
        /// Only sets the highlighted span on the slider; movement is still limited by StartValue
        /// and EndValue, not by this range.
        /// </summary>
        public void SetSelectionRange(int startValue, int endValue)
        {
            this.Control_Slider_Timeline.SelectionStart = startValue;
            this.Control_Slider_Timeline.SelectionEnd = endValue;
        }

        public void HideSelectionRange()
        {
            Control_Slider_Timeline.IsSelectionRangeEnabled = false;
        }
    }
}
