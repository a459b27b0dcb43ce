/*
 * Shows a zoomed copy of an instrument's face and relays user input to it through a
 * Nor150Communication object. The constructor scales every element from the main window's layout
 * defaults and sets up two timers without starting them. Start must run before any tick or input
 * handler, because those dereference the communication object. While connected, one timer polls
 * the screen image and LED status every 100 ms, and a second timer blinks the LED in the trigger
 * states. The text output is copied in from the main window on Start and back out on Stop, and
 * Escape hands the position and control back to the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace QuaraTor
{
    /// <summary>
    /// Interaktionslogik für TransparentNor150Window.xaml
    /// </summary>
    public partial class TransparentNor150Window : Window
    {
        /// <summary>
        /// Set by a mouse-down on the top area and cleared on release; MouseMove moves the window
        /// only while it is true.
        /// </summary>
        private bool drag;
        /// <summary>
        /// Cursor position inside the window at the moment the drag began, kept as the grab offset;
        /// for example, grabbing at (30,10) and moving the cursor to screen point (500,300) puts
        /// the window at Left 470, Top 290.
        /// </summary>
        private Point start_point = new Point(0, 0);

        /// <summary>
        /// Supplies the start position, the unscaled layout defaults and the text output, and
        /// receives the final position and text back when Escape is pressed.
        /// </summary>
        private MainWindow _mainWindow;

        /// <summary>
        /// Null until the bottom background is clicked; each click replaces it with a new keyboard
        /// window, and Escape closes the window it holds at that moment.
        /// </summary>
        private KeyboardWindow _KeyboardWindow;

        /// <summary>
        /// Stays null until Start assigns it; the timer tick, mouse handlers, key handlers and Stop
        /// all dereference it, so Start has to be called first.
        /// </summary>
        private Nor150Communication _Nor150 = null;

        /// <summary>
        /// Polling timer; Start starts it only for a connected instrument, and Stop and
        /// ConnectionLost stop it.
        /// </summary>
        private DispatcherTimer _getNor150ScreenTimer = new DispatcherTimer();
        /// <summary>
        /// Blink timer; it is started only by SetLED for the two trigger states and stopped for
        /// every other state.
        /// </summary>
        private DispatcherTimer _ledTimer = new DispatcherTimer();

        /// <summary>
        /// Unscaled size of the screen area, multiplied by the zoom factor in SetView; at zoom 1.5
        /// it becomes 408 x 720.
        /// </summary>
        private static System.Windows.Size ScreenDefaultSize = new Size(272, 480);

        /// <summary>
        /// Fixed at construction; it scales every size in SetView and ZoomKeyboard and converts
        /// clicks back to unscaled coordinates.
        /// </summary>
        private double _ZoomFactor;
        /// <summary>
        /// Last status applied by SetLED; the poll tick compares against it to skip unchanged
        /// states, and the blink tick reads it to choose the colour to toggle.
        /// </summary>
        private Nor150Communication.LedStatus _LED;

        /// <summary>
        /// Manual SizeToContent stops the content from sizing the window, so the explicit Height
        /// and Width set in SetView take effect.
        /// </summary>
        public TransparentNor150Window(MainWindow mainWindow, double Zoom)
        {
            InitializeComponent();
            SizeToContent = SizeToContent.Manual;

            _mainWindow = mainWindow;
            _ZoomFactor = Zoom;

            _KeyboardWindow = null;

            // The window opens exactly where the main window currently is.
            Left = _mainWindow.Left;
            Top = _mainWindow.Top;

            SetView(_ZoomFactor);
            // The LED starts black; because the blink timer is not running yet, the Stop call
            // inside SetLED changes nothing here.
            SetLED(Nor150Communication.LedStatus.LED_OFF);

            // Both timers are only wired and given intervals here; they start later, from Start
            // and from SetLED.
            _getNor150ScreenTimer.Tick += new EventHandler(getNor150ScreenTimer_Tick);
            _getNor150ScreenTimer.Interval = new TimeSpan(0, 0, 0, 0, 100); // Alle 100ms
            _ledTimer.Tick += new EventHandler(ledTimer_Tick);
            _ledTimer.Interval = new TimeSpan(0, 0, 0, 0, 500); // Alle 500ms
        }

        /// <summary>
        /// Copies the main window's text so that earlier messages stay visible, then stores the
        /// communication object that every handler uses.
        /// </summary>
        public void Start(Nor150Communication Nor150)
        {
            Nor150TextOutput.Text = _mainWindow.Nor150TextOutput.Text;

            _Nor150 = Nor150;

            // When connected, the live screen image replaces the text view and polling begins;
            // otherwise only the text is shown and nothing in this window polls or reconnects.
            if (_Nor150.IsConnected)
            {
                Nor150TextOutput.Visibility = Visibility.Hidden;
                Nor150Screen.Visibility = Visibility.Visible;
                _getNor150ScreenTimer.Start();
            }
            else
            {
                Nor150TextOutput.Visibility = Visibility.Visible;
                Nor150Screen.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Timers are stopped only while the connection is up; after ConnectionLost the polling
        /// timer is already stopped, and SetLED(LED_OFF) has stopped the blink timer.
        /// </summary>
        public void Stop()
        {
            if (_Nor150.IsConnected)
            {
                _getNor150ScreenTimer.Stop();
                _ledTimer.Stop();
            }
            // Copies the text back so that messages written here, such as the connection-lost
            // notice, remain in the main window.
            _mainWindow.Nor150TextOutput.Text = Nor150TextOutput.Text;
        }

        /// <summary>
        /// Stores the status and shows exactly one of the four LED images: blue for ready and
        /// trigger-wait, green for running and trigger-active, red for idle, booting and overload,
        /// and black for off and any unlisted value.
        /// </summary>
        private void SetLED(Nor150Communication.LedStatus LED)
        {
            _LED = LED;

            switch (LED)
            {
                case Nor150Communication.LedStatus.LED_READY:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Visible;

                    _ledTimer.Stop();
                    break;

                // The trigger states start with the colour visible, and ledTimer_Tick then
                // alternates it with black.
                case Nor150Communication.LedStatus.LED_TRIGGER_WAIT:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Visible;

                    _ledTimer.Start();
                    break;

                case Nor150Communication.LedStatus.LED_RUNNING:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Visible;
                    LedBlue.Visibility = Visibility.Hidden;

                    // The steady states stop the blink timer, so a previous blink cannot keep
                    // toggling images over the new colour.
                    _ledTimer.Stop();
                    break;

                case Nor150Communication.LedStatus.LED_TRIGGER_ACTIVE:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Visible;
                    LedBlue.Visibility = Visibility.Hidden;

                    _ledTimer.Start();
                    break;

                case Nor150Communication.LedStatus.LED_IDLE:
                case Nor150Communication.LedStatus.LED_BOOTING:
                case Nor150Communication.LedStatus.LED_OVERLOAD:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Visible;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Hidden;

                    _ledTimer.Stop();
                    break;

                case Nor150Communication.LedStatus.LED_OFF:
                default:
                    LedBlack.Visibility = Visibility.Visible;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Hidden;

                    _ledTimer.Stop();
                    break;
            }
        }

        /// <summary>
        /// Scrolls after appending so the newest message stays in view.
        /// </summary>
        private void Output(string message)
        {
            Nor150TextOutput.AppendText(message);
            Nor150TextOutput.ScrollToEnd();
        }

        /// <summary>
        /// Polling stops before the disconnect, so no further tick reaches the disconnected object.
        /// The LED is then forced off, which also stops blinking, and the view switches back to
        /// text.
        /// </summary>
        private void ConnectionLost()
        {
            _getNor150ScreenTimer.Stop();
            _Nor150.Disconnect();
            Output("\nConnection lost!\nPlease connect Instrument...");
            SetLED(Nor150Communication.LedStatus.LED_OFF);
            Nor150Screen.Visibility = Visibility.Hidden;
            Nor150TextOutput.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Scales each element's size, margin and font as the zoom factor times the unscaled value
        /// from the main window or this class; all values are read from _ZoomFactor.
        /// </summary>
        private void SetView(double zoom)
        {
            Nor150TopBackground.Visibility = Visibility.Visible;
            Nor150BottumBackground.Visibility = Visibility.Visible;

            // The client grid cell is the main window's cell size times the zoom factor.
            ClientAreaColumnDefinition.Width = new GridLength(_ZoomFactor * _mainWindow.ClientGridCellSize.Width);
            ClientAreaRowDefinition.Height = new GridLength(_ZoomFactor * _mainWindow.ClientGridCellSize.Height);

            Nor150TopBackground.Width = _ZoomFactor * MainWindow.BackgroundWidth;

            // The LED grid sits in column 0 and is placed by its margin; setting the width equal
            // to the height keeps it square at any zoom.
            LedGrid.SetValue(Grid.ColumnProperty, 0);
            LedGrid.Margin = new Thickness(_ZoomFactor * _mainWindow.LedPosition.X, _ZoomFactor * _mainWindow.LedPosition.Y, 0, 0);
            LedGrid.Height = _ZoomFactor * _mainWindow.LedHeight;
            LedGrid.Width = LedGrid.Height;

            // The text output and the screen image share the same scaled size and offset, so
            // switching between them does not shift the layout.
            ScreenGrid.Margin = new Thickness(_ZoomFactor * _mainWindow.ScreenPosition.X, _ZoomFactor * _mainWindow.ScreenPosition.Y, 0, 0);
            Nor150TextOutput.Width = _ZoomFactor * ScreenDefaultSize.Width;
            Nor150TextOutput.Height = _ZoomFactor * ScreenDefaultSize.Height;
            Nor150TextOutput.FontSize = _ZoomFactor * _mainWindow.ScreenDefaultFontSize;
            Nor150Screen.Width = Nor150TextOutput.Width;
            Nor150Screen.Height = Nor150TextOutput.Height;

            // The keyboard grid goes in row 1, aligned to the top, directly below the screen area.
            KeyboardGrid.SetValue(Grid.ColumnProperty, 0);
            KeyboardGrid.SetValue(Grid.RowProperty, 1);
            KeyboardGrid.VerticalAlignment = VerticalAlignment.Top;
            KeyboardGrid.Height = _ZoomFactor * _mainWindow.KeyboardHeight;

            Nor150BottumBackground.Width = _ZoomFactor * MainWindow.BackgroundWidth;

            // Button offsets are 50 and 3 unscaled units, multiplied by the zoom factor like
            // everything else.
            ButtonsGrid.Margin = new Thickness(_ZoomFactor * 50, _ZoomFactor * 3, 0, 0);
            ZoomKeyboard(_ZoomFactor);

            // Both dimensions start from an unscaled height of 668 + 2 * 167 = 1002. MaxHeight is
            // fixed at 3006 whatever the zoom, while Height scales; at zoom 1.5 the window is 1503
            // high and 585 wide.
            this.MaxHeight = 3 * (668 + 2 * 167);
            this.Height = _ZoomFactor * (668 + 2 * 167);
            this.Width = _ZoomFactor * 390;
        }

        /// <summary>
        /// Each button's width, height and font size is the zoom factor times the main window's
        /// default. Margins scale only the Left and Top of the default, and Right and Bottom are
        /// always 0. The table, function and info buttons use only Left, calibration and cancel use
        /// only Top, and the rest use both.
        /// </summary>
        private void ZoomKeyboard(double zoomFactor)
        {
            buttonView.Width = zoomFactor * _mainWindow.buttonViewDefaultWidth;
            buttonView.Height = zoomFactor * _mainWindow.buttonViewDefaultHeight;
            buttonView.FontSize = zoomFactor * _mainWindow.buttonViewDefaultFontSize;
            buttonTable.Width = zoomFactor * _mainWindow.buttonTableDefaultWidth;
            buttonTable.Height = zoomFactor * _mainWindow.buttonTableDefaultHeight;
            buttonTable.Margin = new Thickness(zoomFactor * _mainWindow.buttonTableDefaultMargin.Left, 0, 0, 0);
            buttonTable.FontSize = zoomFactor * _mainWindow.buttonTableDefaultFontSize;
            buttonFunction.Width = zoomFactor * _mainWindow.buttonFunctionDefaultWidth;
            buttonFunction.Height = zoomFactor * _mainWindow.buttonFunctionDefaultHeight;
            buttonFunction.Margin = new Thickness(zoomFactor * _mainWindow.buttonFunctionDefaultMargin.Left, 0, 0, 0);
            buttonFunction.FontSize = zoomFactor * _mainWindow.buttonFunctionDefaultFontSize;
            buttonInfo.Width = zoomFactor * _mainWindow.buttonInfoDefaultWidth;
            buttonInfo.Height = zoomFactor * _mainWindow.buttonInfoDefaultHeight;
            buttonInfo.Margin = new Thickness(zoomFactor * _mainWindow.buttonInfoDefaultMargin.Left, 0, 0, 0);
            buttonInfo.FontSize = zoomFactor * _mainWindow.buttonInfoDefaultFontSize;
            buttonCalibration.Width = zoomFactor * _mainWindow.buttonCalibrationDefaultWidth;
            buttonCalibration.Height = zoomFactor * _mainWindow.buttonCalibrationDefaultHeight;
            buttonCalibration.Margin = new Thickness(0, zoomFactor * _mainWindow.buttonCalibrationDefaultMargin.Top, 0, 0);
            buttonCalibration.FontSize = zoomFactor * _mainWindow.buttonCalibrationDefaultFontSize;
            buttonMemory.Width = zoomFactor * _mainWindow.buttonMemoryDefaultWidth;
            buttonMemory.Height = zoomFactor * _mainWindow.buttonMemoryDefaultHeight;
            buttonMemory.Margin = new Thickness(zoomFactor * _mainWindow.buttonMemoryDefaultMargin.Left, zoomFactor * _mainWindow.buttonMemoryDefaultMargin.Top, 0, 0);
            buttonMemory.FontSize = zoomFactor * _mainWindow.buttonMemoryDefaultFontSize;
            buttonStartStop.Width = zoomFactor * _mainWindow.buttonStartStopDefaultWidth;
            buttonStartStop.Height = zoomFactor * _mainWindow.buttonStartStopDefaultHeight;
            buttonStartStop.Margin = new Thickness(zoomFactor * _mainWindow.buttonStartStopDefaultMargin.Left, zoomFactor * _mainWindow.buttonStartStopDefaultMargin.Top, 0, 0);
            buttonStartStop.FontSize = zoomFactor * _mainWindow.buttonStartStopDefaultFontSize;
            buttonPause.Width = zoomFactor * _mainWindow.buttonPauseDefaultWidth;
            buttonPause.Height = zoomFactor * _mainWindow.buttonPauseDefaultHeight;
            buttonPause.Margin = new Thickness(zoomFactor * _mainWindow.buttonPauseDefaultMargin.Left, zoomFactor * _mainWindow.buttonPauseDefaultMargin.Top, 0, 0);
            buttonPause.FontSize = zoomFactor * _mainWindow.buttonPauseDefaultFontSize;
            buttonCancel.Width = zoomFactor * _mainWindow.buttonCancelDefaultWidth;
            buttonCancel.Height = zoomFactor * _mainWindow.buttonCancelDefaultHeight;
            buttonCancel.Margin = new Thickness(0, zoomFactor * _mainWindow.buttonCancelDefaultMargin.Top, 0, 0);
            buttonCancel.FontSize = zoomFactor * _mainWindow.buttonCancelDefaultFontSize;
            buttonUp.Width = zoomFactor * _mainWindow.buttonUpDefaultWidth;
            buttonUp.Height = zoomFactor * _mainWindow.buttonUpDefaultHeight;
            buttonUp.Margin = new Thickness(zoomFactor * _mainWindow.buttonUpDefaultMargin.Left, zoomFactor * _mainWindow.buttonUpDefaultMargin.Top, 0, 0);
            buttonUp.FontSize = zoomFactor * _mainWindow.buttonUpDefaultFontSize;
            buttonSetup.Width = zoomFactor * _mainWindow.buttonSetupDefaultWidth;
            buttonSetup.Height = zoomFactor * _mainWindow.buttonSetupDefaultHeight;
            buttonSetup.Margin = new Thickness(zoomFactor * _mainWindow.buttonSetupDefaultMargin.Left, zoomFactor * _mainWindow.buttonSetupDefaultMargin.Top, 0, 0);
            buttonSetup.FontSize = zoomFactor * _mainWindow.buttonSetupDefaultFontSize;
            buttonLeft.Width = zoomFactor * _mainWindow.buttonLeftDefaultWidth;
            buttonLeft.Height = zoomFactor * _mainWindow.buttonLeftDefaultHeight;
            buttonLeft.Margin = new Thickness(zoomFactor * _mainWindow.buttonLeftDefaultMargin.Left, zoomFactor * _mainWindow.buttonLeftDefaultMargin.Top, 0, 0);
            buttonLeft.FontSize = zoomFactor * _mainWindow.buttonLeftDefaultFontSize;
            buttonOk.Width = zoomFactor * _mainWindow.buttonOkDefaultWidth;
            buttonOk.Height = zoomFactor * _mainWindow.buttonOkDefaultHeight;
            buttonOk.Margin = new Thickness(zoomFactor * _mainWindow.buttonOkDefaultMargin.Left, zoomFactor * _mainWindow.buttonOkDefaultMargin.Top, 0, 0);
            buttonOk.FontSize = zoomFactor * _mainWindow.buttonOkDefaultFontSize;
            buttonRight.Width = zoomFactor * _mainWindow.buttonRightDefaultWidth;
            buttonRight.Height = zoomFactor * _mainWindow.buttonRightDefaultHeight;
            buttonRight.Margin = new Thickness(zoomFactor * _mainWindow.buttonRightDefaultMargin.Left, zoomFactor * _mainWindow.buttonRightDefaultMargin.Top, 0, 0);
            buttonRight.FontSize = zoomFactor * _mainWindow.buttonRightDefaultFontSize;
            buttonDown.Width = zoomFactor * _mainWindow.buttonDownDefaultWidth;
            buttonDown.Height = zoomFactor * _mainWindow.buttonDownDefaultHeight;
            buttonDown.Margin = new Thickness(zoomFactor * _mainWindow.buttonDownDefaultMargin.Left, zoomFactor * _mainWindow.buttonDownDefaultMargin.Top, 0, 0);
            buttonDown.FontSize = zoomFactor * _mainWindow.buttonDownDefaultFontSize;
        }

        /// <summary>
        /// Fetches the screen into the image, then the LED status. SetLED runs only when the status
        /// changes, so a blinking state is not restarted every 100 ms. Any exception from either
        /// call is treated as a lost connection.
        /// </summary>
        private void getNor150ScreenTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                _Nor150.GetNor150ScreenCommand(Nor150Screen);
                Nor150Communication.LedStatus LED = _Nor150.GetNor150LedCommand();
                if (LED != _LED)
                {
                    SetLED(LED);
                }
            }
            catch
            {
                ConnectionLost();
            }
        }

        /// <summary>
        /// Each 500 ms tick swaps the active colour with black, giving a one-second blink cycle;
        /// states other than the two trigger states are ignored.
        /// </summary>
        private void ledTimer_Tick(object sender, EventArgs e)
        {
            switch (_LED)
            {
                case Nor150Communication.LedStatus.LED_TRIGGER_WAIT:
                    if (LedBlue.Visibility == Visibility.Visible)
                    {
                        LedBlack.Visibility = Visibility.Visible;
                        LedBlue.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        LedBlue.Visibility = Visibility.Visible;
                        LedBlack.Visibility = Visibility.Hidden;
                    }
                    break;

                case Nor150Communication.LedStatus.LED_TRIGGER_ACTIVE:
                    if (LedGreen.Visibility == Visibility.Visible)
                    {
                        LedBlack.Visibility = Visibility.Visible;
                        LedGreen.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        LedGreen.Visibility = Visibility.Visible;
                        LedBlack.Visibility = Visibility.Hidden;
                    }
                    break;
            }
        }

        /// <summary>
        /// The click position relative to the screen image is divided by the zoom factor and
        /// truncated to unscaled instrument coordinates; at zoom 2, a click at (101,51) is sent as
        /// (50,25).
        /// </summary>
        private void Nor150Screen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(Nor150Screen);
            _Nor150.SendMouseDownCommand((int)(pt.X / _ZoomFactor), (int)(pt.Y / _ZoomFactor));
        }

        /// <summary>
        /// Release is sent separately from press, so the instrument receives both halves of the
        /// touch.
        /// </summary>
        private void Nor150Screen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(Nor150Screen);
            _Nor150.SendMouseUpCommand((int)(pt.X / _ZoomFactor), (int)(pt.Y / _ZoomFactor));
        }

        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving at this element even
        /// when a fast drag moves the cursor off it.
        /// </summary>
        private void Nor150Top_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            drag = true;
            start_point = e.GetPosition(this);

            (sender as UIElement).CaptureMouse();
        }
                
        private void Nor150Top_MouseMove(object sender, MouseEventArgs e)
        {
            if (drag)
            {
                // Window position equals the cursor's screen position minus the grab offset
                // recorded at mouse-down.
                var cursorOnScreen = this.PointToScreen(e.GetPosition(this));
                Point newpoint = new Point(cursorOnScreen.X - start_point.X, cursorOnScreen.Y - start_point.Y);
                Left = newpoint.X;
                Top = newpoint.Y;
            }
        }

        /// <summary>
        /// Ends the drag and releases the capture taken at mouse-down.
        /// </summary>
        private void Nor150Top_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            drag = false;
            (sender as UIElement).ReleaseMouseCapture();
        }

        /// <summary>
        /// Sets a fixed height of 722, whatever the zoom, then opens a keyboard window tied to this
        /// one. The new window is centred horizontally on the click, with its top edge at the
        /// click. DragMove runs while the left button is still down, so the same press drags the
        /// new window.
        /// </summary>
        private void Nor150BottumBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Height = 722;

            KeyboardWindow virtualKeyboardWindow = new KeyboardWindow(this);
            _KeyboardWindow = virtualKeyboardWindow;

            var clickOnScreen = this.PointToScreen(e.GetPosition(this));
            virtualKeyboardWindow.Left = clickOnScreen.X - virtualKeyboardWindow.Width / 2;
            virtualKeyboardWindow.Top = clickOnScreen.Y;
            virtualKeyboardWindow.Show();
            virtualKeyboardWindow.DragMove();
        }

        /// <summary>
        /// Each button pair sends key-down on press and key-up on release for one fixed key; the
        /// Preview (tunnelling) events reach these handlers before the button's own click handling.
        /// </summary>
        public void buttonVIEW_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.VIEW);
        }

        public void buttonVIEW_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.VIEW);
        }

        public void buttonTable_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.TBL);
        }

        public void buttonTable_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.TBL);
        }

        public void buttonFunction_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.FUNC);
        }

        public void buttonFunction_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.FUNC);
        }

        public void buttonInfo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.INFO);
        }

        public void buttonInfo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.INFO);
        }

        public void buttonCAL_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.CAL);
        }

        public void buttonCAL_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.CAL);
        }

        public void buttonMEM_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.MEM);
        }

        public void buttonMEM_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.MEM);
        }

        public void buttonSetup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.SETUP);
        }

        public void buttonSetup_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.SETUP);
        }

        public void buttonStartStop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.START_STOP);
        }

        public void buttonStartStop_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.START_STOP);
        }

        public void buttonPause_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.PAUSE_CONTINUE);
        }

        public void buttonPause_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.PAUSE_CONTINUE);
        }
        public void buttonOK_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.OK);
        }

        public void buttonOK_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.OK);
        }

        public void buttonCancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.CANCEL);
        }

        public void buttonCancel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.CANCEL);
        }

        public void buttonUp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.UP);
        }

        public void buttonUp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.UP);
        }

        public void buttonDown_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.DOWN);
        }

        public void buttonDown_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.DOWN);
        }

        public void buttonLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.LEFT);
        }

        public void buttonLeft_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.LEFT);
        }

        public void buttonRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.RIGHT);
        }

        public void buttonRight_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.RIGHT);
        }

        /// <summary>
        /// Escape first calls Stop, which stops polling and returns the text. It then closes the
        /// keyboard window and moves the main window here, clamping a negative Top to 0 but copying
        /// Left unchanged. Finally it restarts the main window and closes this one.
        /// </summary>
        public void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Stop();
                if (_KeyboardWindow != null)
                    _KeyboardWindow.Close();
                if (Top < 0)
                {
                    _mainWindow.Top = 0;
                }
                else
                {
                    _mainWindow.Top = Top;
                }
                _mainWindow.Left = Left;
                _mainWindow.Start();
                Close();
            }
        }
    }
}
