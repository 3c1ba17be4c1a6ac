/*
 * A text box for numbers that turns its two flags into a negated regex character class and stores
 * it in the inherited InvalidPattern. The pattern is rebuilt whenever either flag changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.Common.Control
{
  public class NumericTextBox : InputLimitationTextBox
  {
    private bool isOnlyInteger;
    private bool isOnlyPlus;

    /// <summary>
    /// IsOnlyInteger
    /// </summary>
    public bool IsOnlyInteger
    {
      get { return this.isOnlyInteger; }
      set
      {
        this.isOnlyInteger = value;
        this.SetInvalidPattern();
      }
    }

    /// <summary>
    /// constructor
    /// </summary>
    public NumericTextBox()
    {
      this.SetInvalidPattern();
    }

    public bool IsOnlyPlus
    {
      get { return this.isOnlyPlus; }
      set
      {
        this.isOnlyPlus = value;
        this.SetInvalidPattern();
      }
    }

    /// <summary>
    /// SetInvalidPattern
    /// </summary>
    private void SetInvalidPattern()
    {
      // With both flags false the result is "[^0-9-.]". IsOnlyPlus drops the minus and
      // IsOnlyInteger drops the dot, so with both true the result is "[^0-9]".
      this.InvalidPattern = "[^0-9";
      if (false == this.IsOnlyPlus)
      {
        this.InvalidPattern += "-";
      }
      if (false == this.IsOnlyInteger)
      {
        this.InvalidPattern += ".";
      }
      this.InvalidPattern += "]";
    }
  }
}
