/*
 * A WPF user control edits a date and time as separate numeric text boxes for year, month, day,
 * hour, minute and seconds, stepped by repeat buttons or the Up and Down keys. Every change passes
 * through the three Format*ToString helpers, which wrap or clamp the edited field, pad it to two
 * digits and pull the day back into the month's range. The two mode flags decide which boxes are
 * shown, which box takes focus by default, and the layout of Text. Key filtering blocks anything
 * but digits and editing keys, and a lost-focus pass rewrites typed text into normalized form.
 */
using System;

using System.Windows;

using System.Windows.Controls;

using System.Windows.Input;

namespace Selnevel.Common.Control

{

  public partial class DateTimeEditSpinControl : UserControl

  {

    /// <summary>
    /// Instance field set once when the control is built, so it holds the current year as text at
    /// construction; it is the initial year and the fallback when the year box is reset.
    /// </summary>
    private readonly string IDS_YEAR_DEFVAL = DateTime.Now.Year.ToString();
    
    private const string DATE_TIME_FORMAT_WITH_YEAR = "{0}/{1}/{2} {3}:{4}:{5}";
    
    private const string DATE_TIME_FORMAT = "{0}/{1} {2}:{3}:{4}";
    
    private const string DATE_TIME_FORMAT_ONLY_HOUR_MINUTE = "{0}:{1}";
    
    /// <summary>
    /// These three values are not read by any method below; stepping is done with ++ and -- inside
    /// the handlers.
    /// </summary>
    private const int SPIN_UP = -1;
    
    private const int SPIN_DOWN = 1;
    
    private const int SPIN_RESET = 0;
    
    /// <summary>
    /// Years are clamped to 2000–9999 and do not wrap; FormatYearToString also maps a one- or
    /// two-digit entry into this range.
    /// </summary>
    private const int MAX_YEAR = 9999;
    
    private const int MIN_YEAR = 2000;
    
    private const int MAX_MONTH = 12;
    
    private const int MAX_DAY_31 = 31;


    private const int MAX_DAY_30 = 30;
    
    private const int MAX_DAY_FEBRUARY = 28;
    
    private const int MAX_DAY_FEBRUARY_LEAP_YEAR = 29;
    
    /// <summary>
    /// Hours run 0 to MAX_HOUR - 1 and minutes and seconds 0 to MAX_MINSEC - 1, wrapping at both
    /// ends.
    /// </summary>
    private const int MAX_HOUR = 24;
    
    private const int MAX_MINSEC = 60;
    
    private const int ZERO = 0;
    
    private const int ONE = 1;
    
    /// <summary>
    /// Reset text for hour, minute and seconds; month and day use IDS_DATE_MINVAL because they have
    /// no zero.
    /// </summary>
    private const string IDS_MINVAL = "00";
    
    private const string IDS_DATE_MINVAL = "01";
    
    /// <summary>
    /// isShowYear takes precedence over isOnlyHourMinute in Text, SetControlStatus and SetFocus, so
    /// setting both behaves as year mode.
    /// </summary>
    private bool isShowYear;
    
    private bool isOnlyHourMinute;



    /// <summary>
    /// The field properties pass raw text through without validation or padding; only the spin, key
    /// and lost-focus paths normalize it.
    /// </summary>
    public string Year { get { return this.Control_TextBox_Year.Text; } set { this.Control_TextBox_Year.Text = value; } }

    public string Month { get { return this.Control_TextBox_Month.Text; } set { this.Control_TextBox_Month.Text = value; } }

    public string Day { get { return this.Control_TextBox_Day.Text; } set { this.Control_TextBox_Day.Text = value; } }

    public string Hour { get { return this.Control_TextBox_Hour.Text; } set { this.Control_TextBox_Hour.Text = value; } }

    public string Minute { get { return this.Control_TextBox_Minute.Text; } set { this.Control_TextBox_Minute.Text = value; } }

    public string Seconds { get { return this.Control_TextBox_Seconds.Text; } set { this.Control_TextBox_Seconds.Text = value; } }

    /// <summary>
    /// Concatenates the visible fields' raw text in the current mode's layout, e.g. "2024/03/05
    /// 09:07:00" with the year shown.
    /// </summary>
    public string Text
    {
      get
      {
        if (this.isShowYear)
        {
          return string.Format(DATE_TIME_FORMAT_WITH_YEAR,this.Control_TextBox_Year.Text,this.Control_TextBox_Month.Text,this.Control_TextBox_Day.Text,this.Control_TextBox_Hour.Text,this.Control_TextBox_Minute.Text,this.Control_TextBox_Seconds.Text);
        }
        else if (this.isOnlyHourMinute)
        {
          return string.Format(DATE_TIME_FORMAT_ONLY_HOUR_MINUTE, this.Control_TextBox_Hour.Text, this.Control_TextBox_Minute.Text);
        }
        else
        {
          return string.Format(DATE_TIME_FORMAT, this.Control_TextBox_Month.Text, this.Control_TextBox_Day.Text, this.Control_TextBox_Hour.Text, this.Control_TextBox_Minute.Text, this.Control_TextBox_Seconds.Text);
        }
      }
    }

    /// <summary>
    /// Reads all six boxes whatever the mode, so a hidden year still contributes its default
    /// current year. Text that doesn't parse throws FormatException from Convert.ToInt32, and an
    /// impossible combination throws from the DateTime constructor.
    /// </summary>
    public DateTime DateTime{ get{ return new DateTime(Convert.ToInt32(this.Year), Convert.ToInt32(this.Month), Convert.ToInt32(this.Day), Convert.ToInt32(this.Hour), Convert.ToInt32(this.Minute), Convert.ToInt32(this.Seconds)); } }

    public bool IsShowYear
    {
      get
      {
        return this.isShowYear;
      }
      set
      {
        this.isShowYear = value;

        this.SetControlStatus();
      }
    }

    public bool IsOnlyHourMinute
    {
      get
      {
        return this.isOnlyHourMinute;
      }
      set
      {
        this.isOnlyHourMinute = value;

        this.SetControlStatus();
      }
    }

    #region SetControlStatus

    /// <summary>
    /// Recomputed from both flags each time, so the order in which IsShowYear and IsOnlyHourMinute
    /// are set does not matter. Hour, minute and the first colon are not touched here.
    /// </summary>
    private void SetControlStatus()
    {
      if(this.isShowYear)
      {
        this.Control_TextBox_Year.Visibility = this.Control_TextBox_Slash1.Visibility = this.Control_TextBox_Month.Visibility = this.Control_TextBox_Slash2.Visibility = this.Control_TextBox_Day.Visibility = this.Control_TextBox_Colon2.Visibility = this.Control_TextBox_Seconds.Visibility = Visibility.Visible;
      }
      else if (this.isOnlyHourMinute)
      {
        this.Control_TextBox_Year.Visibility = this.Control_TextBox_Slash1.Visibility = this.Control_TextBox_Month.Visibility = this.Control_TextBox_Slash2.Visibility = this.Control_TextBox_Day.Visibility = this.Control_TextBox_Colon2.Visibility = this.Control_TextBox_Seconds.Visibility = Visibility.Collapsed;
      }
      else
      {
        // The default mode hides only the year and its slash, giving month/day plus full time.
        this.Control_TextBox_Year.Visibility = this.Control_TextBox_Slash1.Visibility = Visibility.Collapsed;
        this.Control_TextBox_Month.Visibility = this.Control_TextBox_Slash2.Visibility = this.Control_TextBox_Day.Visibility = this.Control_TextBox_Colon2.Visibility = this.Control_TextBox_Seconds.Visibility = Visibility.Visible;
      }
    }

    #endregion

    public event TextChangedEventHandler TextChanged;
    
    public DateTimeEditSpinControl()
    {
      // The text boxes exist only after InitializeComponent, so the year default must be written
      // afterwards.
      InitializeComponent();

      this.Control_TextBox_Year.Text = this.IDS_YEAR_DEFVAL;
    }
    
    #region Control_TextBox_TextChanged
    
    /// <summary>
    /// Forwards the received args unchanged, replacing the sender with this control so subscribers
    /// see the whole editor rather than an inner box.
    /// </summary>
    private void Control_TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (this.TextChanged != null)
      {
        this.TextChanged(this, e);
      }
    }

    #endregion
    
    #region Control_RepeatButton_Up_Click
    
    private void Control_RepeatButton_Up_Click(object sender, RoutedEventArgs e)
    {
      // Without a focused box, IsFocused tests below would all fail and the year box would be
      // stepped even when hidden; SetFocus picks the first visible field instead.
      this.SetFocus();
      // CheckValues looks at all six boxes, hidden ones included, so one bad field anywhere turns
      // the click into a reset of the focused field rather than a step.
      if(CheckValues() == false)
      {
        if (Control_TextBox_Seconds.IsFocused)
        {
          Control_TextBox_Seconds.Text = IDS_MINVAL;
        }
        else if (Control_TextBox_Minute.IsFocused)
        {
          Control_TextBox_Minute.Text = IDS_MINVAL;
        }
        else if (Control_TextBox_Hour.IsFocused)
        {
          Control_TextBox_Hour.Text = IDS_MINVAL;
        }
        else if(Control_TextBox_Day.IsFocused)
        {
          Control_TextBox_Day.Text = IDS_DATE_MINVAL;
        }
        else if(Control_TextBox_Month.IsFocused)
        {
          Control_TextBox_Month.Text = IDS_DATE_MINVAL;
        }
        else
        {
          // Reached when the year box has focus or none of the others do.
          Control_TextBox_Year.Text = IDS_YEAR_DEFVAL;
        }
      }
      else
      {
        int sum;

   
        if (Control_TextBox_Seconds.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Seconds.Text, out sum))
          {
            // Example: "59" becomes 60, which FormatTimeToString wraps to "00".
            this.Control_TextBox_Seconds.Text = FormatTimeToString(++sum, false);
          }
          Control_TextBox_Seconds.SelectAll();
        }
        else if (Control_TextBox_Minute.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Minute.Text, out sum))
          {
            this.Control_TextBox_Minute.Text = FormatTimeToString(++sum, false);
          }
          Control_TextBox_Minute.SelectAll();
        }
        else if (Control_TextBox_Hour.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Hour.Text, out sum))
          {
            this.Control_TextBox_Hour.Text = FormatTimeToString(++sum, true);
          }
          Control_TextBox_Hour.SelectAll();
        }
        else if (Control_TextBox_Day.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Day.Text, out sum))
          {
            // Example: month "04", day "30" becomes 31, which exceeds 30 and wraps to "01".
            this.Control_TextBox_Day.Text = FormatDateToString(++sum, false);
          }
          Control_TextBox_Day.SelectAll();
        }
        else if (Control_TextBox_Month.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Month.Text, out sum))
          {
            // Stepping the month also pulls the day down if the new month is shorter, e.g. "01/31"
            // up gives "02/29" or "02/28".
            this.Control_TextBox_Month.Text = FormatDateToString(++sum, true);
          }
          Control_TextBox_Month.SelectAll();
        }
        else
        {
          if (Int32.TryParse(Control_TextBox_Year.Text, out sum))
          {
            // The year clamps rather than wraps: 9999 up stays 9999.
            this.Control_TextBox_Year.Text = FormatYearToString(++sum);
          }
          Control_TextBox_Year.SelectAll();
        }
      }
    }

    #endregion
    
    #region Control_RepeatButton_Down_Click
    
    private void Control_RepeatButton_Down_Click(object sender, RoutedEventArgs e)
    {
      this.SetFocus();
      if(CheckValues() == false)
      {
        if (Control_TextBox_Seconds.IsFocused)
        {
          Control_TextBox_Seconds.Text = IDS_MINVAL;
        }
        else if (Control_TextBox_Minute.IsFocused)
        {
          Control_TextBox_Minute.Text = IDS_MINVAL;
        }
        else if (Control_TextBox_Hour.IsFocused)
        {
          Control_TextBox_Hour.Text = IDS_MINVAL;
        }
        else if (Control_TextBox_Day.IsFocused)
        {
          Control_TextBox_Day.Text = IDS_DATE_MINVAL;
        }
        else if (Control_TextBox_Month.IsFocused)
        {
          Control_TextBox_Month.Text = IDS_DATE_MINVAL;
        }
        else
        {
          Control_TextBox_Year.Text = IDS_YEAR_DEFVAL;
        }
      }
      else
      {
        int sum;

        if (Control_TextBox_Seconds.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Seconds.Text, out sum))
          {
            // Example: "00" becomes -1, which wraps to "59".
            this.Control_TextBox_Seconds.Text = FormatTimeToString(--sum, false);
          }
          Control_TextBox_Seconds.SelectAll();
        }
        else if (Control_TextBox_Minute.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Minute.Text, out sum))
          {
            this.Control_TextBox_Minute.Text = FormatTimeToString(--sum, false);
          }
          Control_TextBox_Minute.SelectAll();
        }
        else if (Control_TextBox_Hour.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Hour.Text, out sum))
          {
            this.Control_TextBox_Hour.Text = FormatTimeToString(--sum, true);
          }
          Control_TextBox_Hour.SelectAll();
        }
        else if (Control_TextBox_Day.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Day.Text, out sum))
          {
            this.Control_TextBox_Day.Text = FormatDateToString(--sum, false);
          }
          Control_TextBox_Day.SelectAll();
        }
        else if (Control_TextBox_Month.IsFocused)
        {
          if (Int32.TryParse(Control_TextBox_Month.Text, out sum))
          {
            this.Control_TextBox_Month.Text = FormatDateToString(--sum, true);
          }
          Control_TextBox_Month.SelectAll();
        }
        else
        {
          if (Int32.TryParse(Control_TextBox_Year.Text, out sum))
          {
            // Example: 2000 down gives 1999, which is clamped back to 2000.
            this.Control_TextBox_Year.Text = FormatYearToString(--sum);
          }
          Control_TextBox_Year.SelectAll();
        }

      }
    }

    #endregion
    
    #region CheckValues

    /// <summary>
    /// Returns true only if every box is non-empty and all its characters are numeric, as judged by
    /// IsNumber.
    /// </summary>
    private bool CheckValues()
    {
      if (IsNumber(this.Control_TextBox_Year.Text) && IsNumber(this.Control_TextBox_Month.Text) && IsNumber(this.Control_TextBox_Day.Text) && IsNumber(this.Control_TextBox_Hour.Text) && IsNumber(this.Control_TextBox_Minute.Text) && IsNumber(this.Control_TextBox_Seconds.Text))
      {
        return true;
      }
      return false;
    }

    #endregion

    #region SetFocus

    private void SetFocus()
    {
      // Only acts when none of the six boxes has focus, so a user's chosen field is kept.
      if (this.Control_TextBox_Year.IsFocused == false && this.Control_TextBox_Month.IsFocused == false && this.Control_TextBox_Day.IsFocused == false && this.Control_TextBox_Hour.IsFocused == false && this.Control_TextBox_Minute.IsFocused == false && this.Control_TextBox_Seconds.IsFocused == false)
      {
        if (this.isShowYear)
        {
          this.Control_TextBox_Year.Focus();
        }
        else if (this.isOnlyHourMinute)
        {
          this.Control_TextBox_Hour.Focus();
        }
        else
        {
          this.Control_TextBox_Month.Focus();
        } 
      }
    }

    #endregion

    #region FormatTimeToString

    private string FormatTimeToString(int value, bool isHour)
    {
      // Trace for hours: 24 becomes 0 and -1 becomes 23; a value already in 0–23 is then untouched
      // by the minute/second checks below, which only matter when isHour is false.
      if (isHour && value > MAX_HOUR - 1)
      {
        value = 0;
      }
      if (isHour && value < 0)
      {
        value = MAX_HOUR - 1;
      }
      else if (value > MAX_MINSEC - 1)
      {
        value = 0;
      }
      if (value < 0)
      {
        value = MAX_MINSEC - 1;
      }
      // Pads single digits with a leading zero, e.g. 7 gives "07".
      if (value < 10)
      {
        return ZERO.ToString() + value.ToString();

      }
      return value.ToString();

    }

    #endregion

    #region FormatDateToString

    private string FormatDateToString(int value, bool isMonth)
    {
      // February defaults to 29 days; it drops to 28 only when the year is shown, parses and is
      // not a leap year, so with the year hidden February 29 is always allowed.
      int maxValue = MAX_DAY_FEBRUARY_LEAP_YEAR;

      if (isShowYear)
      {
        int yearvalue = 0;
        if (Int32.TryParse(Control_TextBox_Year.Text, out yearvalue))
        {
          if (!DateTime.IsLeapYear(yearvalue))
          {
            maxValue = MAX_DAY_FEBRUARY;
          }
        }
      }

      // Month branch: wraps 12 up to 1 and 1 down to 12, then trims the day box to the new month's
      // length; a day box that doesn't parse is set to "01".
      if (isMonth)
      {
        if (value > MAX_MONTH)
        {
          value = 1;
        }
        if (value < 1)
        {
          value = MAX_MONTH;
        }

        int dayvalue = 0;
        if (Int32.TryParse(Control_TextBox_Day.Text, out dayvalue))
        {
          if (value == 2)
          {
            if (dayvalue > maxValue)
            {
              Control_TextBox_Day.Text = maxValue.ToString();
            }
          }
          else if (value == 4 || value == 6 || value == 9 || value == 11)
          {
            if (dayvalue > MAX_DAY_30)
            {
              Control_TextBox_Day.Text = MAX_DAY_30.ToString();
            }
          }
          else
          {
            if (dayvalue > MAX_DAY_31)
            {
              Control_TextBox_Day.Text = MAX_DAY_31.ToString();
            }
          }
        }
        else
        {
          Control_TextBox_Day.Text = IDS_DATE_MINVAL;
        }
      }
      else
      {
        int currentValue = 0;
        // The month is compared as text, so only the zero-padded forms "02", "04", "06", "09" and
        // "11" match; any other text, padded or not, gets 31 days.
        if (Control_TextBox_Month.Text == "02")
        {
          currentValue = maxValue;
        }
        else if (Control_TextBox_Month.Text == "04" || Control_TextBox_Month.Text == "06" || Control_TextBox_Month.Text == "09" || Control_TextBox_Month.Text == "11")
        {
          currentValue = MAX_DAY_30;
        }
        else
        {
          currentValue = MAX_DAY_31;
        }

        // Day wraps within the month: for "02" in a leap year, 29 up gives 1 and 1 down gives 29.
        if (value > currentValue)
        {
          value = 1;
        }
        if (value < 1)
        {
          value = currentValue;
        }
      }

      if (value < 10)
      {
        return ZERO.ToString() + value.ToString();
      }
      return value.ToString();
    }

    #endregion

    #region FormatYearToString

    private string FormatYearToString(int value)
    {
      int monthValue = 0;
      int dayValue = 0;
      int maxDay = MAX_DAY_FEBRUARY_LEAP_YEAR;

      // A one- or two-digit entry is read as 2000-based, e.g. typed "24" becomes 2024; 99 stepped
      // up to 100 is outside this range and is clamped to 2000.
      if (value >= 0 && value < 100)
      {
        value = value + MIN_YEAR;
      }

      if (value < MIN_YEAR)
      {
        value = MIN_YEAR;
      }

      if (value > MAX_YEAR)
      {
        value = MAX_YEAR;
      }

      // The leap test uses the new year, so 2024 down to 2023 with "02/29" trims the day to "28".
      if (!DateTime.IsLeapYear(value))
      {
        maxDay = MAX_DAY_FEBRUARY;
      }

      // If the month box doesn't parse the day is left alone; if the month parses but the day
      // doesn't, the day is set to "01".
      if (Int32.TryParse(Control_TextBox_Month.Text, out monthValue))
      {
        if (Int32.TryParse(Control_TextBox_Day.Text, out dayValue))
        {
          if (monthValue == 2)
          {
            if (dayValue > maxDay)
            {
              Control_TextBox_Day.Text = maxDay.ToString();
            }
          }
          else if (monthValue == 4 || monthValue == 6 || monthValue == 9 || monthValue == 11)
          {
            if (dayValue > MAX_DAY_30)
            {
              Control_TextBox_Day.Text = MAX_DAY_30.ToString();
            }
          }
          else
          {
            if (dayValue > MAX_DAY_31)
            {
              Control_TextBox_Day.Text = MAX_DAY_31.ToString();
            }
          }
        }
        else
        {
          Control_TextBox_Day.Text = IDS_DATE_MINVAL;
        }
      }


      // No padding is needed because the clamped value always has four digits.
      return value.ToString();
    }

    #endregion

    #region OnGotKeyboardFocus

    /// <summary>
    /// Selecting the whole field on focus lets the next digit typed replace the value.
    /// </summary>
    private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      (sender as TextBox).SelectAll();
    }

    #endregion

    #region TimePreviewKeyDown

    private void TimePreviewKeyDown(object sender, KeyEventArgs e)
    {
      TextBox tb;
      // While an IME is active the real key arrives as ImeProcessedKey, so it is unwrapped before
      // the switch.
      Key key = (e.Key == Key.ImeProcessed) ? e.ImeProcessedKey : e.Key;

      switch (key)
      {
        case Key.Up:
        case Key.Down:
          // The step is applied first; the synthetic LostFocus that follows lets LostFocus
          // handlers run while the box keeps real focus.
          this.OnUpDownKeyPressed(sender, key);
          tb = sender as TextBox;
          if (tb != null)
          {
            tb.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
            tb.SelectAll();
            e.Handled = true;
          }
          break;
        // Enter does no step and only raises the synthetic LostFocus on the box.
        case Key.Return:
          tb = sender as TextBox;
          if (tb != null)
          {
            tb.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
            tb.SelectAll();
            e.Handled = true;
          }
          break;
        case Key.Back:
        case Key.Tab:
        case Key.Escape:
        case Key.End:
        case Key.Home:
        case Key.Left:
        case Key.Right:
        case Key.Insert:
        case Key.Delete:
        case Key.LeftShift:
        case Key.RightShift:
          break; // Those are allowed
        default:
          // Digit keys with Shift held are blocked too, since on many layouts they produce symbols
          // rather than digits.
          bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
          if (!IsNumberKey(key) || (isShiftDown && IsNumberKey(key)))
          {
            e.Handled = true;
          }
          break;
      }
    }

    #endregion

    #region OnUpDownKeyPressed

    /// <summary>
    /// Shares the Format*ToString helpers with the buttons, but chooses the field from the sender
    /// box, not from focus. Minute and seconds both fall to the final branch.
    /// </summary>
    private void OnUpDownKeyPressed(object sender, Key key)
    {
      TextBox tb = sender as TextBox;
      if (tb != null)
      {
        int curValue = 0;
        // IsNumber accepts any Unicode numeric character, and FormKC normalization turns
        // full-width digits into ASCII ones so that TryParse can read IME input such as "１２".
        if (IsNumber(tb.Text) && Int32.TryParse(tb.Text.Normalize(System.Text.NormalizationForm.FormKC), out curValue))
        {
          if (key == Key.Up)
          {
            if (tb.Equals(Control_TextBox_Year))
            {
              tb.Text = this.FormatYearToString(++curValue);
            }
            else if (tb.Equals(Control_TextBox_Month))
            {
              tb.Text = this.FormatDateToString(++curValue, true);
            }
            else if (tb.Equals(Control_TextBox_Day))
            {
              tb.Text = this.FormatDateToString(++curValue, false);
            }
            else if (tb.Equals(Control_TextBox_Hour))
            {
              tb.Text = this.FormatTimeToString(++curValue, true);
            }
            else
            {
              tb.Text = this.FormatTimeToString(++curValue, false);
            }
          }
          else if (key == Key.Down)
          {
            if (tb.Equals(Control_TextBox_Year))
            {
              tb.Text = this.FormatYearToString(--curValue);
            }
            else if (tb.Equals(Control_TextBox_Month))
            {
              tb.Text = this.FormatDateToString(--curValue, true);
            }
            else if (tb.Equals(Control_TextBox_Day))
            {
              tb.Text = this.FormatDateToString(--curValue, false);
            }
            else if (tb.Equals(Control_TextBox_Hour))
            {
              tb.Text = this.FormatTimeToString(--curValue, true);
            }
            else
            {
              tb.Text = this.FormatTimeToString(--curValue, false);
            }
          }
        }
        else
        {
          // Every box, year, month and day included, gets "00" here when its text is not a number.
          tb.Text = IDS_MINVAL;
        }
      }
    }

    #endregion
    
    #region TimeLostFocus

    /// <summary>
    /// Runs the same formatters with no step, so typed text is wrapped or clamped and padded, e.g.
    /// hour "7" gives "07" and minute "75" wraps to "00".
    /// </summary>
    private void TimeLostFocus(object sender, RoutedEventArgs e)
    {
      TextBox tb = sender as TextBox;
      if (tb != null)
      {
        int curValue = 0;
        if (IsNumber(tb.Text) && Int32.TryParse(tb.Text.Normalize(System.Text.NormalizationForm.FormKC), out curValue))
        {
          if (tb.Equals(Control_TextBox_Year))
          {
            tb.Text = this.FormatYearToString(curValue);
          }
          else if (tb.Equals(Control_TextBox_Month))
          {
            tb.Text = this.FormatDateToString(curValue, true);
          }
          else if (tb.Equals(Control_TextBox_Day))
          {
            tb.Text = this.FormatDateToString(curValue, false);
          }
          else if (tb.Equals(Control_TextBox_Hour))
          {
            tb.Text = this.FormatTimeToString(curValue, true);
          }
          else
          {
            tb.Text = this.FormatTimeToString(curValue, false);
          }
        }
        else
        {
          // A field that isn't numeric falls back to the current year, "01" for month or day, or
          // "00" for time parts.
          if (tb.Equals(Control_TextBox_Year))
          {
            tb.Text = IDS_YEAR_DEFVAL;
          }
          else if (tb.Equals(Control_TextBox_Month) || tb.Equals(Control_TextBox_Day))
          {
            tb.Text = IDS_DATE_MINVAL;
          }
          else
          {
            tb.Text = IDS_MINVAL;
          }
        }
      }
    }

    #endregion

    #region IsNumberKey
    
    /// <summary>
    /// Accepts D0–D9 and the span from Sleep through NumPad9 in the Key enumeration, which covers
    /// the keypad digits; anything below D0 or above NumPad9 is rejected.
    /// </summary>
    public static bool IsNumberKey(Key key)
    {
      int keyVal = (int)key;
      if (keyVal < (int)Key.D0 || (keyVal > (int)Key.D9 && keyVal < (int)Key.Sleep) || keyVal > (int)Key.NumPad9)
      {
        return false;
      }
      return true;
    }

    #endregion

    #region IsNumber

    /// <summary>
    /// Null or empty gives false; otherwise every character must satisfy Char.IsNumber, which
    /// includes full-width and other Unicode numeric characters, so callers still parse after
    /// normalizing.
    /// </summary>
    public static bool IsNumber(string strNum)
    {
      if (!string.IsNullOrEmpty(strNum))
      {
        for (int i = 0; i < strNum.Length; i++)
        {
          if (!Char.IsNumber(strNum, i))
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }

    #endregion

  }

}
