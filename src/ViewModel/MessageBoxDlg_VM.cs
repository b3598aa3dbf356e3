/*
 * Describes a message dialog with up to three button slots, an optional checkbox and a zoom
 * factor. The constructor first maps the chosen button set to slot visibility and captions, then
 * marks the default slot from its argument, and stores a fallback result picked by the button set.
 * Each bindable property raises a change notification only when its value really differs, so
 * assigning the same value again is silent. Result has no notification and is not assigned in this
 * class.
 */
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows;
using SyviZa.Tools;
using SyviZa.Model;
using Newtonsoft.Json;
using MVVM;
using System.Windows.Threading;

namespace SyviZa.ViewModel {
    public class MessageBoxDlg_VM: Base_VM {
        /// <summary>
        /// Backing fields for the notifying properties below. The numbered groups all refer to the
        /// same three button slots, 1, 2 and 3.
        /// </summary>
        private string _caption;
        private Icon _icon;
        private string _text;
        private bool _isDefault1;
        private bool _isDefault2;
        private bool _isDefault3;
        private string _captionButton1;
        private string _captionButton2;
        private string _captionButton3;
        private bool _isCheckboxVisible;
        private bool _checked;
        private string _checkboxContent;
        private bool _isVisible1;
        private bool _isVisible2;
        private bool _isVisible3;
        private double _zoom;

        /// <summary>
        /// Records the button set given to the constructor and is set only there.
        /// </summary>
        public MessageBoxDlgButtons MessageBoxDlgButtons { get; private set; }
        /// <summary>
        /// Not assigned in this class, so it holds the enum's zero value until other code sets it.
        /// </summary>
        public MessageBoxDlgResult Result { get; set; }
        public MessageBoxDlgResult DefaultResult { get; private set; }

        /// <summary>
        /// The zoom is applied first. The default slot is 1 and the checkbox is hidden unless the
        /// caller asks otherwise.
        /// </summary>
        public MessageBoxDlg_VM(double zoom, MessageBoxDlgButtons messageBoxDlgButtons, MessageBoxDefaultButton messageBoxDefaultButton = MessageBoxDefaultButton.Button1, bool isCheckboxVisible = false) {
            Zoom = zoom;
            _InitButtons(messageBoxDlgButtons);
            // For Button1, Button2 or Button3 exactly one of the three flags ends up true. Any
            // other value leaves all three false.
            IsDefault1 = messageBoxDefaultButton == MessageBoxDefaultButton.Button1;
            IsDefault2 = messageBoxDefaultButton == MessageBoxDefaultButton.Button2;
            IsDefault3 = messageBoxDefaultButton == MessageBoxDefaultButton.Button3;
            MessageBoxDlgButtons = messageBoxDlgButtons;
            // Example: YesNoCancel gives Cancel and YesNo gives No, whatever slot is marked as
            // default.
            DefaultResult = DetermineDefaultResult(messageBoxDlgButtons);
            IsCheckboxVisible = isCheckboxVisible;
        }

        /// <summary>
        /// Every button set that contains a Cancel button maps to Cancel. The sets without one map
        /// to No, OK or Ignore as listed.
        /// </summary>
        private MessageBoxDlgResult DetermineDefaultResult(MessageBoxDlgButtons messageBoxDlgButtons) {
            switch (messageBoxDlgButtons) {
                case MessageBoxDlgButtons.OKCancel:
                case MessageBoxDlgButtons.YesNoCancel:
                case MessageBoxDlgButtons.RetryCancel:
                case MessageBoxDlgButtons.SaveDiscardCancel:
                    return MessageBoxDlgResult.Cancel;

                case MessageBoxDlgButtons.YesNo:
                    return MessageBoxDlgResult.No;

                case MessageBoxDlgButtons.OK:
                    return MessageBoxDlgResult.OK;

                case MessageBoxDlgButtons.AbortRetryIgnore:
                    return MessageBoxDlgResult.Ignore;
            }

            // Reached only for button sets that no case above names.
            return MessageBoxDlgResult.None;
        }

        /// <summary>
        /// Two-button sets that contain Cancel use slots 2 and 3 and hide slot 1, so Cancel always
        /// sits in slot 3. YesNo uses slots 1 and 2 and hides slot 3.
        /// </summary>
        private void _InitButtons(MessageBoxDlgButtons messageBoxDlgButtons) {
            switch (messageBoxDlgButtons) {
                case MessageBoxDlgButtons.OKCancel:
                    // The caption of a hidden slot is not touched, so on a new instance it stays
                    // null.
                    IsVisible1 = false;
                    IsVisible2 = true;
                    IsVisible3 = true;

                    CaptionButton2 = "OK";
                    CaptionButton3 = "Cancel";
                    break;

                case MessageBoxDlgButtons.AbortRetryIgnore:
                    IsVisible1 = true;
                    IsVisible2 = true;
                    IsVisible3 = true;

                    CaptionButton1 = "Abort";
                    CaptionButton2 = "Retry";
                    CaptionButton3 = "Ignore";
                    break;

                case MessageBoxDlgButtons.YesNoCancel:
                    IsVisible1 = true;
                    IsVisible2 = true;
                    IsVisible3 = true;

                    CaptionButton1 = "Yes";
                    CaptionButton2 = "No";
                    CaptionButton3 = "Cancel";
                    break;

                case MessageBoxDlgButtons.YesNo:
                    IsVisible1 = true;
                    IsVisible2 = true;
                    IsVisible3 = false;

                    CaptionButton1 = "Yes";
                    CaptionButton2 = "No";
                    break;

                case MessageBoxDlgButtons.RetryCancel:
                    IsVisible1 = false;
                    IsVisible2 = true;
                    IsVisible3 = true;

                    CaptionButton2 = "Retry";
                    CaptionButton3 = "Cancel";
                    break;

                case MessageBoxDlgButtons.SaveDiscardCancel:
                    IsVisible1 = true;
                    IsVisible2 = true;
                    IsVisible3 = true;

                    CaptionButton1 = "Save";
                    CaptionButton2 = "Discard";
                    CaptionButton3 = "Cancel";
                    break;

                // Covers OK and any unlisted value: a single OK button in slot 1.
                default:
                    IsVisible1 = true;
                    IsVisible2 = false;
                    IsVisible3 = false;

                    CaptionButton1 = "OK";
                    break;
            }
        }

        /// <summary>
        /// The string comparison is by value, so a caption with the same text does not notify
        /// again.
        /// </summary>
        public string Caption {
            get { return _caption; }
            set {
                if (_caption!=value) {
                    _caption = value;
                    NotifyPropertyChanged("Caption");
                }
            }
        }

        /// <summary>
        /// Icon does not overload the comparison, so this compares references. An equal but
        /// separate Icon object still triggers a notification.
        /// </summary>
        public Icon Icon {
            get { return _icon; }
            set {
                if (_icon!=value) {
                    _icon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        public string Text {
            get { return _text; }
            set {
                if (_text!=value) {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// IsDefault1 to IsDefault3 are set from the constructor's default-button argument, one
        /// flag per slot.
        /// </summary>
        public bool IsDefault1 {
            get { return _isDefault1; }
            set {
                if (_isDefault1!=value) {
                    _isDefault1 = value;
                    NotifyPropertyChanged("IsDefault1");
                }
            }
        }

        public bool IsDefault2 {
            get { return _isDefault2; }
            set {
                if (_isDefault2!=value) {
                    _isDefault2 = value;
                    NotifyPropertyChanged("IsDefault2");
                }
            }
        }

        public bool IsDefault3 {
            get { return _isDefault3; }
            set {
                if (_isDefault3!=value) {
                    _isDefault3 = value;
                    NotifyPropertyChanged("IsDefault3");
                }
            }
        }

        public string CaptionButton1 {
            get { return _captionButton1; }
            set {
                if (_captionButton1!=value) {
                    _captionButton1 = value;
                    NotifyPropertyChanged("CaptionButton1");
                }
            }
        }

        public string CaptionButton2 {
            get { return _captionButton2; }
            set {
                if (_captionButton2!=value) {
                    _captionButton2 = value;
                    NotifyPropertyChanged("CaptionButton2");
                }
            }
        }

        public string CaptionButton3 {
            get { return _captionButton3; }
            set {
                if (_captionButton3!=value) {
                    _captionButton3 = value;
                    NotifyPropertyChanged("CaptionButton3");
                }
            }
        }

        /// <summary>
        /// Shown only when the constructor is asked for it. Checked then carries the box's state,
        /// and CheckboxContent supplies its label.
        /// </summary>
        public bool IsCheckboxVisible {
            get { return _isCheckboxVisible; }
            set {
                if (_isCheckboxVisible!=value) {
                    _isCheckboxVisible = value;
                    NotifyPropertyChanged("IsCheckboxVisible");
                }
            }
        }

        public bool Checked {
            get { return _checked; }
            set {
                if (_checked!=value) {
                    _checked = value;
                    NotifyPropertyChanged("Checked");
                }
            }
        }

        public string CheckboxContent {
            get { return _checkboxContent; }
            set {
                if (_checkboxContent!=value) {
                    _checkboxContent = value;
                    NotifyPropertyChanged("CheckboxContent");
                }
            }
        }

        /// <summary>
        /// IsVisible1 to IsVisible3 are set by _InitButtons according to the button set.
        /// </summary>
        public bool IsVisible1 {
            get { return _isVisible1; }
            set {
                if (_isVisible1!=value) {
                    _isVisible1 = value;
                    NotifyPropertyChanged("IsVisible1");
                }
            }
        }

        public bool IsVisible2 {
            get { return _isVisible2; }
            set {
                if (_isVisible2!=value) {
                    _isVisible2 = value;
                    NotifyPropertyChanged("IsVisible2");
                }
            }
        }

        public bool IsVisible3 {
            get { return _isVisible3; }
            set {
                if (_isVisible3!=value) {
                    _isVisible3 = value;
                    NotifyPropertyChanged("IsVisible3");
                }
            }
        }

        /// <summary>
        /// Unlike the page view models, the setter is public, so the zoom can change after
        /// construction and still notifies.
        /// </summary>
        public double Zoom {
            get { return _zoom; }
            set {
                if (_zoom!=value) {
                    _zoom = value;
                    NotifyPropertyChanged("Zoom");
                }
            }
        }
    }
}
