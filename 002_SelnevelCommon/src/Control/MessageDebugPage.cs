/*
 * A debug page that lists message texts and sample status texts, so that each message can be
 * previewed through a caller-supplied ShowMessage callback. The constructor builds the whole
 * control tree in code, fills both lists, and records for each message whether it takes a status
 * detail, meaning it contains the {1} placeholder. Selecting a message enables the status list
 * only for such messages. The button formats the chosen status text with sample arguments and
 * passes the message's one-based code to ShowMessage, together with the stored MessageBoxEx.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
  public class MessageDebugPage : Page
  {
    /// <summary>
    /// The callback gets the MessageBoxEx handed to the constructor, the one-based position of the
    /// selected message, and an empty string when no status detail applies.
    /// </summary>
    public delegate MessageBoxResult ShowMessageDelegate(MessageBoxEx msgBoxEx, int msgCode, string statusMessage);
    /// <summary>
    /// When this is left null, a click on the button does nothing.
    /// </summary>
    public ShowMessageDelegate ShowMessage;

    private MessageBoxEx msgBoxEx;
    /// <summary>
    /// Holds one flag per message, in list order. It stays null when the message list is null or
    /// empty, and both handlers check for that before indexing.
    /// </summary>
    private bool[] isWithStatusMessage;

    private StackPanel Control_StackPanel_MessageDebug;

    private StackPanel Control_StackPanel_Message;
    private Label Control_Label_Message;
    private ListBox Control_ListBox_Message;

    private StackPanel Control_StackPanel_StatusMessage;
    private Label Control_Label_StatusMessage;
    private ListBox Control_ListBox_StatusMessage;

    private Button Control_Button_ShowMessage;

    public MessageDebugPage(MessageBoxEx messageBoxEx, string[] messageList, string[] statusMessageList)
    {
      this.Initialized += new EventHandler(this.MessageDebugPage_Initialized);

      this.Control_StackPanel_MessageDebug = new StackPanel();

      this.Control_StackPanel_Message = new StackPanel();
      this.Control_Label_Message = new Label() { Content = "message :" };
      this.Control_ListBox_Message = new ListBox()
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Height = 300.0D
      };

      this.Control_StackPanel_StatusMessage = new StackPanel()
      {
        Margin = new Thickness(0.0D, 20.0D, 0.0D, 0.0D)
      };
      this.Control_Label_StatusMessage = new Label() { Content = "status message :" };
      this.Control_ListBox_StatusMessage = new ListBox()
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Height = 300.0D
      };

      this.Control_Button_ShowMessage = new Button()
      {
        Content = "show message",
        Margin = new Thickness(0.0D, 20.0D, 0.0D, 0.0D),
        HorizontalAlignment = HorizontalAlignment.Left,
        Width = 150.0D,
        IsDefault = true
      };
      
      this.Control_ListBox_Message.SelectionChanged += new SelectionChangedEventHandler(this.Control_ListBox_Message_SelectionChanged);
      this.Control_Button_ShowMessage.Click += new RoutedEventHandler(this.Control_Button_ShowMessage_Click);

      this.Control_StackPanel_Message.Children.Add(this.Control_Label_Message);
      this.Control_StackPanel_Message.Children.Add(this.Control_ListBox_Message);

      this.Control_StackPanel_StatusMessage.Children.Add(this.Control_Label_StatusMessage);
      this.Control_StackPanel_StatusMessage.Children.Add(this.Control_ListBox_StatusMessage);

      this.Control_StackPanel_MessageDebug.Children.Add(this.Control_StackPanel_Message);
      this.Control_StackPanel_MessageDebug.Children.Add(this.Control_StackPanel_StatusMessage);
      this.Control_StackPanel_MessageDebug.Children.Add(this.Control_Button_ShowMessage);

      this.Content = this.Control_StackPanel_MessageDebug;

      this.msgBoxEx = messageBoxEx;
      if (messageList != null && messageList.Length > 0)
      {
        this.isWithStatusMessage = new bool[messageList.Length];
        for (int ii = 0; ii < messageList.Length; ii++)
        {
          this.Control_ListBox_Message.Items.Add(messageList[ii]);
          // A message needs a status detail only if it contains the {1} placeholder. For example,
          // "Failed {0}: {1}" sets the flag and "Done {0}" does not.
          this.isWithStatusMessage[ii] = messageList[ii].IndexOf("{1}") > -1;
        }
        if (statusMessageList != null && statusMessageList.Length > 0)
        {
          foreach(string statusMessageItem in statusMessageList)
          {
            this.Control_ListBox_StatusMessage.Items.Add(statusMessageItem);
          }
          this.Control_ListBox_StatusMessage.SelectedIndex = 0;
        }
        // The first message is selected last so that its SelectionChanged handler already finds
        // the flags filled and sets the status list's enabled state for that message.
        this.Control_ListBox_Message.SelectedIndex = 0;
      }
    }
    private void MessageDebugPage_Initialized(object sender, EventArgs e)
    {
      LoadCRuntimeDLL.LoadDLL();
    }

    private void Control_ListBox_Message_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.Control_ListBox_Message.SelectedIndex > -1 && this.isWithStatusMessage != null)
      {
        this.Control_ListBox_StatusMessage.IsEnabled = this.isWithStatusMessage[Control_ListBox_Message.SelectedIndex];
      }
    }

    private void Control_Button_ShowMessage_Click(object sender, RoutedEventArgs e)
    {
      if (this.Control_ListBox_Message.SelectedIndex > -1 && this.isWithStatusMessage != null)
      {
        string statusMessageString = string.Empty;
        if (this.isWithStatusMessage[this.Control_ListBox_Message.SelectedIndex]
         && this.Control_ListBox_StatusMessage.SelectedIndex > -1)
        {
          // Status texts are formatted with the sample values 0 to 4, so "code {0}" shows as "code
          // 0". A placeholder above {4} makes string.Format throw a FormatException.
          statusMessageString = string.Format((string)this.Control_ListBox_StatusMessage.SelectedItem, 0, 1, 2, 3, 4);
        }
        if (this.ShowMessage != null)
        {
          // Message codes are one-based: the first entry in the list is sent as code 1.
          this.ShowMessage(this.msgBoxEx, this.Control_ListBox_Message.SelectedIndex + 1, statusMessageString);
        }
      }
    }
  }
}
