/*
 * Shows the camera's SD card state in a set of labels and hides itself when its close button is
 * pressed. Initialize first resets every value label to "-". It then reads the card information
 * from the application's camera communicator and fills in mount status, capacity and six
 * per-purpose save states. Capacity and save states are filled only when the card is mounted.
 * Initialize returns false when no information comes back or any exception occurs.
 */
namespace Selnevel.RecordedVideoUtility.Control {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Selnevel.Common.NetWork.CardCtrl;

    /// <summary>
    /// SDカード状態を表示するユーザーコントロールクラスです。
    /// </summary>
    public partial class SDCardStatusControl : UserControl {
        /// <summary>
        /// SDカード状態表示コントロールエリア非表示メソッドの参照です。
        /// </summary>
        public delegate void ClosedDelegate();
        /// <summary>
        /// SDカード状態表示コントロールエリア非表示イベントです。
        /// </summary>
        public event ClosedDelegate Closed;

        /// <summary>
        /// SDカード状態表示ユーザーコントロールの新規インスタンスを生成します。<br />
        /// </summary>
        public SDCardStatusControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// 初期化処理を実行します。
        /// </summary>
        /// <returns>true:成功/false:失敗</returns>
        public Boolean Initialize() {
            // Resetting first keeps values from an earlier call from staying on screen when this
            // call fails or the card is not mounted.
            this.Control_Label_MountValue.Content = "-";
            this.Control_Label_CapacityValue.Content = "-";
            this.Control_Label_SDEventEnableValue.Content = "-";
            this.Control_Label_SDManualEnableValue.Content = "-";
            this.Control_Label_SDRecStreamEnableValue.Content = "-";
            this.Control_Label_SDTimerEnableValue.Content = "-";
            this.Control_Label_SDUplaodEnableValue.Content = "-";
            this.Control_Label_SDONVIFEnableValue.Content = "-";

            try {
                // Any exception from the communicator or from the code below lands in the catch
                // and gives false.
                SDCardInformation cardInformation = ((App)Application.Current).CameraCommunicator.GetSDCardInformation();
                // A null result is a failure; the labels keep their "-" placeholders.
                if (cardInformation == null) {
                    return false;
                }

                // SDCARDマウント状態
                switch (cardInformation.Status) {
                    case SDCardInformation.StatusList.Mount:
                        this.Control_Label_MountValue.Content = (string)Application.Current.FindResource("Content_SDCardStatusControlLabelMountValue_SDMounted");
                        break;

                    case SDCardInformation.StatusList.Unmount:
                        this.Control_Label_MountValue.Content = (string)Application.Current.FindResource("Content_SDCardStatusControlLabelMountValue_SDNotMounted");
                        break;

                    case SDCardInformation.StatusList.NotInsert:
                        this.Control_Label_MountValue.Content = (string)Application.Current.FindResource("Content_SDCardStatusControlLabelMountValue_SDNoInsert");
                        break;

                    // Any other status leaves the mount label at "-".
                    default:
                        break;
                }

                // When the card is not mounted, capacity and save states stay "-". Used and
                // Capacity are each divided by 1024 before formatting.
                if (cardInformation.Status == SDCardInformation.StatusList.Mount) {
                    // SDカード容量
                    this.Control_Label_CapacityValue.Content = string.Format((string)Application.Current.FindResource("Content_SDCardStatusControlLabelCapacityValue_Format"), (cardInformation.Used / 1024).ToString(), (cardInformation.Capacity / 1024).ToString());

                    // An OperatingState of None marks all six save states as disabled without
                    // reading UsingStates.
                    if (cardInformation.OperatingState != SDCardInformation.OperatingStateList.None) {
                        // SD保存有効無効
                        this.Control_Label_SDEventEnableValue.Content = (cardInformation.UsingStates[2] == SDCardInformation.UsingStateList.PreservationPossible ? (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") : (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable"));
                        // UsingStates is read by position: 0 record stream, 1 upload, 2 event, 3
                        // timer, 4 manual, 5 ONVIF. An array shorter than six entries throws,
                        // which the catch turns into false with some labels already filled.
                        this.Control_Label_SDManualEnableValue.Content = (cardInformation.UsingStates[4] == SDCardInformation.UsingStateList.PreservationPossible ? (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") : (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable"));
                        this.Control_Label_SDRecStreamEnableValue.Content = (cardInformation.UsingStates[0] == SDCardInformation.UsingStateList.PreservationPossible ? (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") : (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable"));
                        this.Control_Label_SDTimerEnableValue.Content = (cardInformation.UsingStates[3] == SDCardInformation.UsingStateList.PreservationPossible ? (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") : (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable"));
                        this.Control_Label_SDUplaodEnableValue.Content = (cardInformation.UsingStates[1] == SDCardInformation.UsingStateList.PreservationPossible ? (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") : (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable"));
                        this.Control_Label_SDONVIFEnableValue.Content = (cardInformation.UsingStates[5] == SDCardInformation.UsingStateList.PreservationPossible ? (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") : (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable"));
                    } else {
                        // 未サポートの場合は、無効を表示する
                        this.Control_Label_SDEventEnableValue.Content = this.Control_Label_SDManualEnableValue.Content = this.Control_Label_SDRecStreamEnableValue.Content = this.Control_Label_SDTimerEnableValue.Content = this.Control_Label_SDUplaodEnableValue.Content = this.Control_Label_SDONVIFEnableValue.Content = (string)Application.Current.FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                    }
                }
            } catch {
                // Labels set before the failure keep their new text.
                return false;
            }

            // Reached for every non-null result, including unmounted or missing cards.
            return true;
        }

        /// <summary>
        /// "閉じる"ボタンが押された時に実行される関数です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e) {
            // 子画面の非表示
            this.Visibility = Visibility.Hidden;
            // Raised after the control is already hidden. With no subscriber, only the hiding
            // takes place.
            if (this.Closed != null) {
                this.Closed();
            }
        }
    }
}
