using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Selnevel.RecordedVideoUtility.Control
{
    public partial class MovieTimelineRangeControl : UserControl
    {

        public delegate void SliderRangetValueChangedDelegate(SliderType type);
        public SliderRangetValueChangedDelegate SliderRangeValueChanged;

        public enum SliderType
        {
            Start,
            End,
            InitBoth
        };
        private delegate bool MoveSliderPositionDelegate(double curPos, ref int index);
        private MoveSliderPositionDelegate MoveSliderPosition;
        private const double SLIDER_OFFSET = 12.5;
        /// <summary>
        /// Frame count set as the start position of the start slider.
        /// </summary>
        private int startValue;
        /// <summary>
        /// Frame count set as the end position of the end slider.
        /// </summary>
        private int endValue = 1;
        /// <summary>
        /// Max value of the wide slider.
        /// </summary>
        private int timelineMax;
        /// <summary>
        /// List of slider positions, which have increased in tick order of axis of abscissas.
        /// </summary>
        private List<double> positionList;
        /// <summary>
        /// Interval width of each slider.
        /// </summary>
        private double halfWidth;
        /// <summary>
        /// Index to adjust the time to move the slider by frame.
        /// </summary>
        private int adjudstOffset;
        /// <summary>
        /// Frame count set as the start position of the start slider.
        /// </summary>
        public int StartValue
        {
            get { return startValue; }
            set { startValue = value; }
        }
        /// <summary>
        /// Frame count set as the end position of the end slider.
        /// </summary>
        public int EndValue
        {
            get { return endValue; }
            set { endValue = (value > TimelineMax) ? TimelineMax : value; }
        }
        /// <summary>
        /// Max value of the wide slider.
        /// </summary>
        public int TimelineMax
        {
            get { return timelineMax; }
            set { timelineMax = value; Initialize(); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MovieTimelineRangeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        public void Initialize()
        {
            CreatePositionList();
            startValue = 0;
            endValue = timelineMax;
            Canvas.SetLeft(Control_Start_Slider, positionList[startValue]);
            Canvas.SetLeft(Control_End_Slider, positionList[endValue]);
            SliderRangeValueChanged(SliderType.InitBoth);
        }

        /// <summary>
        /// Create a list of slider positions which have increased in tick order of axis of abscissas.
        /// </summary>
        private void CreatePositionList()
        {
            if (positionList != null)
            {
                positionList.Clear();
            }
            positionList = new List<double>();

            // Side area is avoided, and then divide the remaining region by the number of increments.
            double add = (this.Width - 44) / timelineMax;
            double position = SLIDER_OFFSET;

            for (int i = 0; i <= timelineMax; i++)
            {
                positionList.Add(position);
                position += add;
            }

            // Lastly, set the right edge.
            positionList[timelineMax] = (this.Width - 44) + SLIDER_OFFSET;

            // Index to adjust the time to move the slider by frame.
            adjudstOffset = 0;
            foreach (double curPos in positionList)
            {
                if (curPos - positionList[0] > 5.0)
                {
                    break;
                }
                adjudstOffset++;
            }

            // Half of the interval width adjacent to the slider position.
            if (positionList.Count > 1)
            {
                halfWidth = (positionList[1] - positionList[0]) / 2;
            }
        }

        /// <summary>
        /// DragEvent processing.
        /// </summary>
        /// <param name="sender">The thumb.</param>
        /// <param name="e">The information about thumb drag.</param>
        private void ThumbDrag(object sender, DragDeltaEventArgs e)
        {
            Thumb sldr = sender as Thumb;

            if (!isSlideInitCondition(sldr))
            {
                return;
            }

            SliderType type = getSliderType(sldr);
            if (type == SliderType.Start)
            {
                DisplayStartSliderOnFrontmost();
            }
            else
            {
                DisplayEndSliderOnFrontmost();
            }
            int index = (type == SliderType.Start) ? startValue : endValue;

            // Current slider position (count).
            double tick = positionList[index];
            // The next slider position (count).
            double tmpCurPos = Canvas.GetLeft(sldr) + e.HorizontalChange;

            // Which side direction relative to the next slider position (left side or right side) the slider will be moving to?
            if (tick - tmpCurPos < 0.0)
            {
                if (type == SliderType.Start)
                {
                    MoveSliderPosition = new MoveSliderPositionDelegate(this.MoveRightStartSlider);
                }
                else
                {
                    MoveSliderPosition = new MoveSliderPositionDelegate(this.MoveRightEndSlider);
                }
            }
            else
            {
                if (type == SliderType.Start)
                {
                    MoveSliderPosition = new MoveSliderPositionDelegate(this.MoveLeftStartSlider);
                }
                else
                {
                    MoveSliderPosition = new MoveSliderPositionDelegate(this.MoveLeftEndSlider);
                }
            }

            // Should the slider move?
            if (!MoveSliderPosition(tmpCurPos, ref index))
            {
                return;
            }

            // Move thumb.
            Canvas.SetLeft(sldr, positionList[index]);
        }

        /// <summary>
        /// Judging whether or not to move the start slider right, and set the frame count of the start slider right.
        /// </summary>
        /// <param name="curPos">Display area of the cursor displayed in control in dragging.</param>
        /// <param name="index">The frame count of the start slider.</param>
        /// <returns>bool true:The slider can be moved. false:The slider cannot be moved.</returns>
        private bool MoveRightStartSlider(double curPos, ref int index)
        {
            // Start slider cannot be moved any more.
            if (startValue + 1 > endValue)
            {
                return false;
            }

            index = startValue + adjudstOffset;

            // In the case of start < = the end, it is evaluated which is greater whether the following location (where jump) or a cursor location? If the following location is greater, it will be moved.
            if (index <= endValue)
            {
                if (positionList[index] - halfWidth > curPos)
                {
                    return false;
                }
            }
            else
            {
                index = endValue;
            }

            startValue = index;
            return true;
        }

        /// <summary>
        /// Judging whether or not to move the start slider left, and set the frame count of the start slider left.
        /// </summary>
        /// <param name="curPos">Display area of the cursor displayed in control in dragging.</param>
        /// <param name="index">The frame count of the start slider.</param>
        /// <returns>bool true:The slider can be moved. false:The slider cannot be moved.</returns>
        private bool MoveLeftStartSlider(double curPos, ref int index)
        {
            // Start slider cannot be moved any more.
            if (startValue == 0)
            {
                return false;
            }

            index = startValue - adjudstOffset;

            // Evaluate which is less whether the following location (where jump) or a cursor location? when the following location is smaller, move it.
            if (index >= 0)
            {
                if (positionList[index] + halfWidth < curPos)
                {
                    return false;
                }
            }
            else
            {
                index = 0;
            }

            startValue = index;
            return true;
        }

        /// <summary>
        /// Judging whether or not to move the end slider right, and set the frame count of the end slider left.
        /// </summary>
        /// <param name="curPos">Display area of the cursor displayed in control in dragging.</param>
        /// <param name="index">The frame count of the start slider.</param>
        /// <returns>bool true:The slider can be moved. false:The slider cannot be moved.</returns>
        private bool MoveRightEndSlider(double curPos, ref int index)
        {
            // End slider cannot be moved any more.
            if (endValue == timelineMax)
            {
                return false;
            }

            index = endValue + adjudstOffset;

            // In the case of start < = the end, it is evaluated which is greater whether the following location (where jump) or a cursor location? If the following location is greater, it will be moved.
            if (index <= timelineMax)
            {
                if (positionList[index] - halfWidth > curPos)
                {
                    return false;
                }
            }
            else
            {
                index = timelineMax;
            }

            endValue = index;
            return true;
        }

        /// <summary>
        /// Judging whether or not to move the end slider left, and set the frame count of the end slider left.
        /// </summary>
        /// <param name="curPos">Display area of the cursor displayed in control in dragging.</param>
        /// <param name="index">The frame count of the start slider.</param>
        /// <returns>bool true:The slider can be moved. false:The slider cannot be moved.</returns>
        private bool MoveLeftEndSlider(double curPos, ref int index)
        {
            // End slider cannot be moved any more.
            if (endValue - 1 < startValue)
            {
                return false;
            }

            index = endValue - adjudstOffset;

            // Evaluate which is less whether the following location (where jump) or a cursor location? when the following location is smaller, move it.
            if (index >= startValue)
            {
                if (positionList[index] + halfWidth < curPos)
                {
                    return false;
                }
            }
            else
            {
                index = startValue;
            }

            endValue = index;
            return true;
        }

        /// <summary>
        /// Processing that thumb drag completed event.
        /// </summary>
        /// <param name="sender">The thumb.</param>
        /// <param name="e">Empty.</param>
        private void ThumbDragComp(object sender, DragCompletedEventArgs e)
        {
            Thumb sldr = sender as Thumb;

            SliderRangeValueChanged(getSliderType(sldr));
        }

        private void TimelineRangeSlider_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            Thumb sldr = sender as Thumb;
            
            SliderRangeValueChanged(getSliderType(sldr));
        }

        private SliderType getSliderType (Thumb thumb)
        {
            if (thumb.Name == "Control_Start_Slider")
            {
                return SliderType.Start;
            }
            return SliderType.End;
        }

        private void TimelineStartSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            Thumb sldr = sender as Thumb;
            
            if (!isSlideInitCondition(sldr))
            {
                return;
            }
            if (e.Key == Key.Left)
            {
                startValue = (startValue == 0) ? 0 : startValue - 1;
            }
            else if (e.Key == Key.Right)
            {
                startValue = (startValue + 1 > endValue) ? startValue : startValue + 1;
            }

            Canvas.SetLeft(sldr, positionList[startValue]);
        }

        private void TimelineEndSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            Thumb sldr = sender as Thumb;

            if (!isSlideInitCondition(sldr))
            {
                return;
            }

            if (e.Key == Key.Left)
            {
                endValue = (endValue - 1 < startValue) ? endValue : endValue - 1;
            }
            else if (e.Key == Key.Right)
            {
                endValue = (endValue == TimelineMax) ? TimelineMax : endValue + 1;
            }

            Canvas.SetLeft(sldr, positionList[endValue]);
        }

        private bool isSlideInitCondition(object thumb)
        {
            if (thumb == null)
            {
                return false;
            }
            if (TimelineMax < 1)
            {
                return false;
            }
            return true;
        }

        private void MoiveTimeLineRangeControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (positionList == null)
            {
                // Must be changed length once.
                return;
            }
            CreatePositionList();
            Canvas.SetLeft(Control_Start_Slider, positionList[startValue]);
            Canvas.SetLeft(Control_End_Slider, positionList[endValue]);
        }

        public void MoveStartSliderNextFrame()
        {            
            startValue++;
            Canvas.SetLeft(Control_Start_Slider, positionList[startValue]);
            SliderRangeValueChanged(getSliderType(Control_Start_Slider));
            DisplayStartSliderOnFrontmost();
        }

        public void MoveStartSliderPrevFrame()
        {
            startValue--;
            Canvas.SetLeft(Control_Start_Slider, positionList[startValue]);
            SliderRangeValueChanged(getSliderType(Control_Start_Slider));
            DisplayStartSliderOnFrontmost();
        }

        public void MoveEndSliderNextFrame()
        {
            endValue++;
            Canvas.SetLeft(Control_End_Slider, positionList[endValue]);
            SliderRangeValueChanged(getSliderType(Control_End_Slider));
            DisplayEndSliderOnFrontmost();
        }

        public void MoveEndSliderPrevFrame()
        {
            endValue--;
            Canvas.SetLeft(Control_End_Slider, positionList[endValue]);
            SliderRangeValueChanged(getSliderType(Control_End_Slider));
            DisplayEndSliderOnFrontmost();
        }

        public bool CanMoveStartSliderLeft()
        {
            if (TimelineMax < 1)
            {
                return false;
            }
            if (startValue - 1 < 0)
            {
                return false;
            }
            return true;
        }

        public bool CanMoveStartSliderRight()
        {
            if (TimelineMax < 1)
            {
                return false;
            }
            if (startValue + 1 > endValue)
            {
                return false;
            }
            return true;
        }

        public bool CanMoveEndSliderLeft()
        {
            if (TimelineMax < 1)
            {
                return false;
            }
            if (endValue - 1 < startValue)
            {
                return false;
            }

            return true;
        }

        public bool CanMoveEndSliderRight()
        {
            if (TimelineMax < 1)
            {
                return false;
            }
            if (endValue + 1 > TimelineMax)
            {
                return false;
            }

            return true;
        }

        private void DisplayStartSliderOnFrontmost()
        {
            Panel.SetZIndex(Control_Start_Slider, 1);
            Panel.SetZIndex(Control_End_Slider, 0);
        }

        private void DisplayEndSliderOnFrontmost()
        {
            Panel.SetZIndex(Control_Start_Slider, 0);
            Panel.SetZIndex(Control_End_Slider, 1);
        }

        private void TimelineStartSlider_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            DisplayStartSliderOnFrontmost();
        }

        private void TimelineEndSlider_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            DisplayEndSliderOnFrontmost();
        }

    }
}
