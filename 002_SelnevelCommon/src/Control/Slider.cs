/*
 * A slider that jumps straight to the point clicked on its track. Starting a thumb drag sets a
 * flag, and the next left-button release then only clears that flag without moving the value, so
 * only plain clicks reposition the slider.
 */
namespace Selnevel.Common.Control
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// Slider Control
  /// </summary>
  public class Slider : System.Windows.Controls.Slider
  {
    #region constant variable

    /// <summary>
    /// thumb size of polygon
    /// </summary>
    public const double SLIDER_THUMB_SIZE = 11;

    #endregion constant varible

    #region property

    /// <summary>
    /// isThumbDragging field
    /// </summary>
    private bool isThumbDragging;

    /// <summary>
    /// IsThumbDragging property
    /// </summary>
    public bool IsThumbDragging
    {
      get { return this.isThumbDragging; }
      set { this.isThumbDragging = value; }
    }

    #endregion property


    #region method

    /// <summary>
    /// OnPreviewMouseLeftButtonUp override
    /// </summary>
    /// <param name="e">MouseButtonEventArgs</param>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      if (this.isThumbDragging)
      {
        this.isThumbDragging = false;
        return;
      }
     
      double factor;
      double valueDiff;
      if (Orientation == Orientation.Horizontal)
      {
        // The usable track is the control's length minus the 11-unit thumb, and 5.5 is half the
        // thumb, so the click is measured from the thumb's centre at the track start. For example,
        // Minimum 0, Maximum 100 and ActualWidth 211 give a factor of 0.5, and X 105.5 then gives
        // 50.
        factor = Math.Abs(Maximum - Minimum) / (ActualWidth - Selnevel.Common.Control.Slider.SLIDER_THUMB_SIZE);
        Point position = e.GetPosition(this);
        valueDiff = factor * (position.X - 5.5);
        if (IsDirectionReversed)
        {
          this.Value = this.Maximum - valueDiff;
        }
        else
        {
          this.Value = this.Minimum + valueDiff;
        }
      }
      else
      {
        // Vertically, the top end maps to Maximum unless the direction is reversed, which is why
        // the two horizontal formulas are swapped here.
        factor = Math.Abs(Maximum - Minimum) / (ActualHeight - Selnevel.Common.Control.Slider.SLIDER_THUMB_SIZE);
        Point position = e.GetPosition(this);
        valueDiff = factor * (position.Y - 5.5);
        if (IsDirectionReversed)
        {
          this.Value = this.Minimum + valueDiff;
        }
        else
        {
          this.Value = this.Maximum - valueDiff;
        }
      }
    }

    /// <summary>
    ///  OnThumbDragStarted override
    /// </summary>
    /// <param name="e">DragStartedEventArgs</param>
    protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
    {
      this.isThumbDragging = true;
    }

    #endregion method
  }
}
