/*
 * A floating keypad whose keys drive the TransparentNor150Window passed to it. The constructor
 * subscribes the preview mouse down and up events of each of its fifteen keys to the matching
 * handler on that window, and subscribes its own key presses to that window's key handler. Every
 * key therefore does exactly what the same key does in the other window, and the effect of a press
 * lands there. Apart from this wiring, the window's only behaviour is letting the user drag it by
 * its background.
 */
using System.Windows;
using System.Windows.Input;

namespace QuaraTor
{
    /// <summary>
    /// The transparent view's keypad, torn off into a window of its own. Every key and key press
    /// goes to the TransparentNor150Window that made it, so both keypads act alike.
    /// </summary>
    public partial class KeyboardWindow : Window
    {
        /// <summary>
        /// transparentWindow must not be null. Every handler below is an instance method of that
        /// window, so it runs against that window's state. The sender it receives is this keypad's
        /// button, not the other window's button.
        /// </summary>
        public KeyboardWindow(TransparentNor150Window transparentWindow)
        {
            InitializeComponent();

            // Preview (tunnelling) events are used because a Button marks its own
            // MouseLeftButtonDown as handled, so a plain bubbling handler would not see the press.
            // Both the press and the release are forwarded for each key.
            buttonView.PreviewMouseLeftButtonDown += transparentWindow.buttonVIEW_PreviewMouseLeftButtonDown;
            buttonView.PreviewMouseLeftButtonUp += transparentWindow.buttonVIEW_PreviewMouseLeftButtonUp;
            buttonTable.PreviewMouseLeftButtonDown += transparentWindow.buttonTable_PreviewMouseLeftButtonDown;
            buttonTable.PreviewMouseLeftButtonUp += transparentWindow.buttonTable_PreviewMouseLeftButtonUp;
            buttonFunction.PreviewMouseLeftButtonDown += transparentWindow.buttonFunction_PreviewMouseLeftButtonDown;
            buttonFunction.PreviewMouseLeftButtonUp += transparentWindow.buttonFunction_PreviewMouseLeftButtonUp;
            buttonInfo.PreviewMouseLeftButtonDown += transparentWindow.buttonInfo_PreviewMouseLeftButtonDown;
            buttonInfo.PreviewMouseLeftButtonUp += transparentWindow.buttonInfo_PreviewMouseLeftButtonUp;
            // The names do not match one to one here: buttonCalibration maps to the CAL handlers,
            // buttonMemory to the MEM handlers, and, further down, buttonOk to the OK handlers.
            buttonCalibration.PreviewMouseLeftButtonDown += transparentWindow.buttonCAL_PreviewMouseLeftButtonDown;
            buttonCalibration.PreviewMouseLeftButtonUp += transparentWindow.buttonCAL_PreviewMouseLeftButtonUp;
            buttonMemory.PreviewMouseLeftButtonDown += transparentWindow.buttonMEM_PreviewMouseLeftButtonDown;
            buttonMemory.PreviewMouseLeftButtonUp += transparentWindow.buttonMEM_PreviewMouseLeftButtonUp;
            buttonStartStop.PreviewMouseLeftButtonDown += transparentWindow.buttonStartStop_PreviewMouseLeftButtonDown;
            buttonStartStop.PreviewMouseLeftButtonUp += transparentWindow.buttonStartStop_PreviewMouseLeftButtonUp;
            buttonPause.PreviewMouseLeftButtonDown += transparentWindow.buttonPause_PreviewMouseLeftButtonDown;
            buttonPause.PreviewMouseLeftButtonUp += transparentWindow.buttonPause_PreviewMouseLeftButtonUp;
            buttonCancel.PreviewMouseLeftButtonDown += transparentWindow.buttonCancel_PreviewMouseLeftButtonDown;
            buttonCancel.PreviewMouseLeftButtonUp += transparentWindow.buttonCancel_PreviewMouseLeftButtonUp;
            buttonOk.PreviewMouseLeftButtonDown += transparentWindow.buttonOK_PreviewMouseLeftButtonDown;
            buttonOk.PreviewMouseLeftButtonUp += transparentWindow.buttonOK_PreviewMouseLeftButtonUp;
            buttonSetup.PreviewMouseLeftButtonDown += transparentWindow.buttonSetup_PreviewMouseLeftButtonDown;
            buttonSetup.PreviewMouseLeftButtonUp += transparentWindow.buttonSetup_PreviewMouseLeftButtonUp;
            buttonUp.PreviewMouseLeftButtonDown += transparentWindow.buttonUp_PreviewMouseLeftButtonDown;
            buttonUp.PreviewMouseLeftButtonUp += transparentWindow.buttonUp_PreviewMouseLeftButtonUp;
            buttonDown.PreviewMouseLeftButtonDown += transparentWindow.buttonDown_PreviewMouseLeftButtonDown;
            buttonDown.PreviewMouseLeftButtonUp += transparentWindow.buttonDown_PreviewMouseLeftButtonUp;
            buttonLeft.PreviewMouseLeftButtonDown += transparentWindow.buttonLeft_PreviewMouseLeftButtonDown;
            buttonLeft.PreviewMouseLeftButtonUp += transparentWindow.buttonLeft_PreviewMouseLeftButtonUp;
            buttonRight.PreviewMouseLeftButtonDown += transparentWindow.buttonRight_PreviewMouseLeftButtonDown;
            buttonRight.PreviewMouseLeftButtonUp += transparentWindow.buttonRight_PreviewMouseLeftButtonUp;

            // Escape here leaves the transparent view as it does in that window, and closes this
            // one with it.
            PreviewKeyDown += transparentWindow.Window_PreviewKeyDown;
        }

        /// <summary>
        /// DragMove must be called while the left mouse button is down. That condition holds here
        /// because this handler runs on that button's press.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The keys handle their own presses, so only a press on the background drags.
            DragMove();
        }
    }
}
