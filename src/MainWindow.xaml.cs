/*
 * Mirrors a networked instrument in a window: it connects to the device through a timed sequence
 * of steps, then keeps polling the device screen and status lamp while it forwards keypad presses,
 * keyboard shortcuts and screen clicks back to it. Connect starts _connectTimer, and
 * connectTimer_Tick moves _connectState through USB detection, address entry, the FtpUpload call,
 * Network.StartQuaraTorServer, _Nor150.Connect and a GetAllowed check. Only a fully successful
 * pass starts _getNor150ScreenTimer. An exception while polling ends in ConnectionLost, which
 * stops polling and shows the text log again so the user can reconnect from the menu. SetView
 * rebuilds the layout from sizes captured in the constructor, scaled by _ZoomFactor and shaped by
 * the skin and split menu checks.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using System.Diagnostics;

namespace QuaraTor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The single communication object used by every handler here. The connect sequence, screen
        /// polling, key and mouse forwarding all go through it, and menuTransparent_Click hands the
        /// same instance to the transparent window.
        /// </summary>
        private Nor150Communication _Nor150;
        /// <summary>
        /// Polling timer. It is started only after the CheckPermission step succeeds, or by Start
        /// when the link is already connected. Stop, ConnectionLost, Window_Closing and the switch
        /// to the transparent window stop it.
        /// </summary>
        private DispatcherTimer _getNor150ScreenTimer = new DispatcherTimer();

        /// <summary>
        /// Steps of the connect sequence, run one per tick of _connectTimer in this order: Start,
        /// CheckUSB, GetIpAddress, FtpUpload, TelnetStartQuaraTorServer, Connect,
        /// CheckPermission.
        /// </summary>
        enum ConnectState
        {
            Start,
            CheckUSB,
            GetIpAddress,
            FtpUpload,
            TelnetStartQuaraTorServer,
            Connect,
            CheckPermission
        }

        /// <summary>
        /// Drives the connect sequence at one step per tick. Most steps stop this timer before
        /// doing their work and restart it only on success, so a failed step leaves the sequence
        /// halted until Connect runs again.
        /// </summary>
        private DispatcherTimer _connectTimer = new DispatcherTimer();
        /// <summary>
        /// Connect sets this to Start before it starts the timer, so every connect attempt begins
        /// at the Start step whatever value is held here.
        /// </summary>
        private ConnectState _connectState = ConnectState.CheckUSB;

        /// <summary>
        /// Blink timer for the status lamp. SetLED runs it only for the two trigger states and
        /// stops it for every other status.
        /// </summary>
        private DispatcherTimer _ledTimer = new DispatcherTimer();

        /// <summary>
        /// This field and the public fields below record the layout as designed in XAML, read once
        /// in the constructor. SetView and ZoomKeyboard always multiply these originals and never
        /// the current sizes, so going from zoom 2 to zoom 3 gives 3 times the design size rather
        /// than 6 times.
        /// </summary>
        public static double BackgroundWidth;
        public Point ScreenPosition;
        public Size ClientGridCellSize;
        public Point LedPosition;
        public double LedHeight;
        public double KeyboardHeight;
        public double buttonViewDefaultWidth;
        public double buttonViewDefaultHeight;
        public Thickness buttonViewDefaultMargin;
        public double buttonViewDefaultFontSize;
        public double buttonTableDefaultWidth;
        public double buttonTableDefaultHeight;
        public Thickness buttonTableDefaultMargin;
        public double buttonTableDefaultFontSize;
        public double buttonFunctionDefaultWidth;
        public double buttonFunctionDefaultHeight;
        public Thickness buttonFunctionDefaultMargin;
        public double buttonFunctionDefaultFontSize;
        public double buttonInfoDefaultWidth;
        public double buttonInfoDefaultHeight;
        public Thickness buttonInfoDefaultMargin;
        public double buttonInfoDefaultFontSize;
        public double buttonCalibrationDefaultWidth;
        public double buttonCalibrationDefaultHeight;
        public Thickness buttonCalibrationDefaultMargin;
        public double buttonCalibrationDefaultFontSize;
        public double buttonMemoryDefaultWidth;
        public double buttonMemoryDefaultHeight;
        public Thickness buttonMemoryDefaultMargin;
        public double buttonMemoryDefaultFontSize;
        public double buttonStartStopDefaultWidth;
        public double buttonStartStopDefaultHeight;
        public Thickness buttonStartStopDefaultMargin;
        public double buttonStartStopDefaultFontSize;
        public double buttonPauseDefaultWidth;
        public double buttonPauseDefaultHeight;
        public Thickness buttonPauseDefaultMargin;
        public double buttonPauseDefaultFontSize;
        public double buttonSetupDefaultWidth;
        public double buttonSetupDefaultHeight;
        public Thickness buttonSetupDefaultMargin;
        public double buttonSetupDefaultFontSize;
        public double buttonCancelDefaultWidth;
        public double buttonCancelDefaultHeight;
        public Thickness buttonCancelDefaultMargin;
        public double buttonCancelDefaultFontSize;
        public double buttonOkDefaultWidth;
        public double buttonOkDefaultHeight;
        public Thickness buttonOkDefaultMargin;
        public double buttonOkDefaultFontSize;
        public double buttonUpDefaultWidth;
        public double buttonUpDefaultHeight;
        public Thickness buttonUpDefaultMargin;
        public double buttonUpDefaultFontSize;
        public double buttonDownDefaultWidth;
        public double buttonDownDefaultHeight;
        public Thickness buttonDownDefaultMargin;
        public double buttonDownDefaultFontSize;
        public double buttonLeftDefaultWidth;
        public double buttonLeftDefaultHeight;
        public Thickness buttonLeftDefaultMargin;
        public double buttonLeftDefaultFontSize;
        public double buttonRightDefaultWidth;
        public double buttonRightDefaultHeight;
        public Thickness buttonRightDefaultMargin;
        public double buttonRightDefaultFontSize;
        public double ScreenDefaultFontSize;

        /// <summary>
        /// Solid window background used by the two no-skin views in place of the skin images.
        /// </summary>
        static Color ValdevelBlue = Color.FromRgb(60, 90, 130);
        /// <summary>
        /// Size of the screen area at zoom 1. SetView multiplies it by _ZoomFactor, so at zoom 3
        /// both the text log and the device screen become 816 by 1440.
        /// </summary>
        static Size ScreenDefaultSize = new Size(272, 480);

        /// <summary>
        /// One of four layouts that GetViewType derives from the two menu checks menuSkin and
        /// menuSplit.
        /// </summary>
        enum ViewType
        {
            Normal,
            Split,
            NoSkin,
            NoSkinWithSplit
        }

        /// <summary>
        /// Status last applied through SetLED. The polling tick compares each new status with it,
        /// and ledTimer_Tick reads it to pick the lamp that blinks.
        /// </summary>
        Nor150Communication.LedStatus _LED;
        /// <summary>
        /// Current zoom, 1, 2 or 3, set only by the zoom menu handlers. It scales every layout size
        /// and also divides mouse positions on the device screen back to device coordinates.
        /// </summary>
        double _ZoomFactor;

        // ******************
        //    C O N S T R U C T O R
        //

        public MainWindow()
        {

            // The named elements read below only exist after InitializeComponent has run, so this
            // call has to come first.
            InitializeComponent();

            // Starting at 1 means the sizes captured next are the unscaled design values that
            // every later zoom multiplies.
            _ZoomFactor = 1;

            // The skin width, screen and lamp positions and client cell size are stored so that
            // all four layouts in SetView can scale them by _ZoomFactor.
            BackgroundWidth = Nor150TopBackground.Width;
            ScreenPosition = new Point(ScreenGrid.Margin.Left, ScreenGrid.Margin.Top);
            // GridLength.Value is read here, so the client cell is stored as a plain width and
            // height in device-independent units.
            ClientGridCellSize = new Size(ClientAreaColumnDefinition.Width.Value, ClientAreaRowDefinition.Height.Value);
            LedPosition = new Point(LedGrid.Margin.Left, LedGrid.Margin.Top);
            LedHeight = LedGrid.Height;

            KeyboardHeight = KeyboardGrid.Height;

            // Width, height, margin and font size are captured for each keypad button so that
            // ZoomKeyboard can rescale every button from its design values.
            buttonViewDefaultWidth = buttonView.Width;
            buttonViewDefaultHeight = buttonView.Height;
            buttonViewDefaultMargin = buttonView.Margin;
            buttonViewDefaultFontSize = buttonView.FontSize;

            buttonTableDefaultWidth = buttonTable.Width;
            buttonTableDefaultHeight = buttonTable.Height;
            buttonTableDefaultMargin = buttonTable.Margin;
            buttonTableDefaultFontSize = buttonTable.FontSize;

            buttonFunctionDefaultWidth = buttonFunction.Width;
            buttonFunctionDefaultHeight = buttonFunction.Height;
            buttonFunctionDefaultMargin = buttonFunction.Margin;
            buttonFunctionDefaultFontSize = buttonFunction.FontSize;

            buttonInfoDefaultWidth = buttonInfo.Width;
            buttonInfoDefaultHeight = buttonInfo.Height;
            buttonInfoDefaultMargin = buttonInfo.Margin;
            buttonInfoDefaultFontSize = buttonInfo.FontSize;

            buttonCalibrationDefaultWidth = buttonCalibration.Width;
            buttonCalibrationDefaultHeight = buttonCalibration.Height;
            buttonCalibrationDefaultMargin = buttonCalibration.Margin;
            buttonCalibrationDefaultFontSize = buttonCalibration.FontSize;

            buttonMemoryDefaultWidth = buttonMemory.Width;
            buttonMemoryDefaultHeight = buttonMemory.Height;
            buttonMemoryDefaultMargin = buttonMemory.Margin;
            buttonMemoryDefaultFontSize = buttonMemory.FontSize;

            buttonStartStopDefaultWidth = buttonStartStop.Width;
            buttonStartStopDefaultHeight = buttonStartStop.Height;
            buttonStartStopDefaultMargin = buttonStartStop.Margin;
            buttonStartStopDefaultFontSize = buttonStartStop.FontSize;

            buttonPauseDefaultWidth = buttonPause.Width;
            buttonPauseDefaultHeight = buttonPause.Height;
            buttonPauseDefaultMargin = buttonPause.Margin;
            buttonPauseDefaultFontSize = buttonPause.FontSize;

            buttonSetupDefaultWidth = buttonSetup.Width;
            buttonSetupDefaultHeight = buttonSetup.Height;
            buttonSetupDefaultMargin = buttonSetup.Margin;
            buttonSetupDefaultFontSize = buttonSetup.FontSize;

            buttonCancelDefaultWidth = buttonCancel.Width;
            buttonCancelDefaultHeight = buttonCancel.Height;
            buttonCancelDefaultMargin = buttonCancel.Margin;
            buttonCancelDefaultFontSize = buttonCancel.FontSize;

            buttonOkDefaultWidth = buttonOk.Width;
            buttonOkDefaultHeight = buttonOk.Height;
            buttonOkDefaultMargin = buttonOk.Margin;
            buttonOkDefaultFontSize = buttonOk.FontSize;

            buttonUpDefaultWidth = buttonUp.Width;
            buttonUpDefaultHeight = buttonUp.Height;
            buttonUpDefaultMargin = buttonUp.Margin;
            buttonUpDefaultFontSize = buttonUp.FontSize;

            buttonDownDefaultWidth = buttonDown.Width;
            buttonDownDefaultHeight = buttonDown.Height;
            buttonDownDefaultMargin = buttonDown.Margin;
            buttonDownDefaultFontSize = buttonDown.FontSize;

            buttonLeftDefaultWidth = buttonLeft.Width;
            buttonLeftDefaultHeight = buttonLeft.Height;
            buttonLeftDefaultMargin = buttonLeft.Margin;
            buttonLeftDefaultFontSize = buttonLeft.FontSize;

            buttonRightDefaultWidth = buttonRight.Width;
            buttonRightDefaultHeight = buttonRight.Height;
            buttonRightDefaultMargin = buttonRight.Margin;
            buttonRightDefaultFontSize = buttonRight.FontSize;

            // The font size of the text log is captured too, so text grows with the zoom like the
            // rest of the layout.
            ScreenDefaultFontSize = Nor150TextOutput.FontSize;

            // Create Nor150 object
            _Nor150 = new Nor150Communication();
            // LED_OFF has no case of its own in SetLED and falls to its default branch, so the
            // window opens with the black lamp showing.
            SetLED(Nor150Communication.LedStatus.LED_OFF);

            // output version number
            Output("\nVersion: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Output("\nCopyright © 2017 Valdevel");

            // setup timer for getting Nor150 screen
            _getNor150ScreenTimer.Tick += new EventHandler(getNor150ScreenTimer_Tick);
            _getNor150ScreenTimer.Interval = new TimeSpan(0, 0, 0, 0, 100); // 10 Hz

            // connect Timer
            _connectTimer.Tick += new EventHandler(connectTimer_Tick);
            // One second passes between connect steps, so a pass with no failures takes several
            // seconds from Start to CheckPermission.
            _connectTimer.Interval = new TimeSpan(0, 0, 0, 1);

            // led Timer
            _ledTimer.Tick += new EventHandler(ledTimer_Tick);
            // Each tick swaps the colored and black lamps, so a blinking lamp is lit for 500 ms
            // and dark for 500 ms.
            _ledTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            // Connecting starts straight from the constructor. The first tick arrives one second
            // later and only prints the USB check message.
            Connect();
        }

        // *********************
        //      S T A R T
        //

        public void Start()
        {
            // Makes the window visible again and then shows either the live device screen or the
            // text log, depending on whether the communication object reports a connection.
            Visibility = Visibility.Visible;

            if (_Nor150.IsConnected)
            {
                Nor150Screen.Visibility = Visibility.Visible;
                Nor150TextOutput.Visibility = Visibility.Hidden;
                // Polling resumes only while connected. When the link is down, the menu entries
                // are reset so the user can start a new connect.
                _getNor150ScreenTimer.Start();

                menuConnect.IsEnabled = false;
                menuDisconnect.IsEnabled = true;
                
            }
            else
            {
                Nor150TextOutput.Visibility = Visibility.Visible;
                Nor150Screen.Visibility = Visibility.Hidden;

                menuConnect.IsEnabled = true;
                menuDisconnect.IsEnabled = false;
                // menuView is enabled only on the disconnected branch. The connected branch leaves
                // it as it was.
                menuView.IsEnabled = true;
            }
        }

        // *********************
        //      S T O P
        //

        public void Stop()
        {
            // Only polling stops here. The connection itself stays open, which lets another window
            // take over the same communication object.
            _getNor150ScreenTimer.Stop();
        }

        // ********************
        //      S E T  L E D
        //

        private void SetLED(Nor150Communication.LedStatus LED)
        {
            // The status is stored before the lamps change, so the next polling tick sees no
            // difference and ledTimer_Tick blinks the lamp chosen here.
            _LED = LED;
            // Exactly one of the four lamp images is left visible. READY and TRIGGER_WAIT show
            // blue, RUNNING and TRIGGER_ACTIVE show green, IDLE, BOOTING and OVERLOAD show red,
            // and any other status, LED_OFF included, shows black.
            switch (LED)
            {

                case Nor150Communication.LedStatus.LED_READY:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Visible;
                    _ledTimer.Stop();
                    break;

                case Nor150Communication.LedStatus.LED_TRIGGER_WAIT:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Visible;
                    // TRIGGER_WAIT shows the same blue lamp as READY but also starts the blink
                    // timer, and that timer is the only visible difference between the two states.
                    _ledTimer.Start();
                    break;

                case Nor150Communication.LedStatus.LED_RUNNING:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Visible;
                    LedBlue.Visibility = Visibility.Hidden;
                    _ledTimer.Stop();
                    break;

                case Nor150Communication.LedStatus.LED_TRIGGER_ACTIVE:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Visible;
                    LedBlue.Visibility = Visibility.Hidden;
                    // TRIGGER_ACTIVE is the green blinking state that ledTimer_Tick handles.
                    _ledTimer.Start();
                    break;

                case Nor150Communication.LedStatus.LED_IDLE:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Visible;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Hidden;
                    _ledTimer.Stop();
                    break;

                case Nor150Communication.LedStatus.LED_BOOTING:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Visible;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Hidden;
                    _ledTimer.Stop();
                    break;

                case Nor150Communication.LedStatus.LED_OVERLOAD:
                    LedBlack.Visibility = Visibility.Hidden;
                    LedRed.Visibility = Visibility.Visible;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Hidden;
                    _ledTimer.Stop();
                    break;

                default:
                    LedBlack.Visibility = Visibility.Visible;
                    LedRed.Visibility = Visibility.Hidden;
                    LedGreen.Visibility = Visibility.Hidden;
                    LedBlue.Visibility = Visibility.Hidden;
                    _ledTimer.Stop();
                    break;
            }
        }

        // ************************
        //      G E T  V I E W
        //

        private ViewType GetViewType()
        {
            // Normal View
            if (menuSkin.IsChecked)
            {
                // Skin checked with split gives Split, and skin checked without split gives
                // Normal. The branch below covers the two no-skin cases.
                if (menuSplit.IsChecked)
                {
                    return ViewType.Split;
                }
                else
                {
                    return ViewType.Normal;
                }
            }
            else
            {
                if (menuSplit.IsChecked)
                {
                    return ViewType.NoSkinWithSplit;
                }
                else
                {
                    return ViewType.NoSkin;
                }
            }
        }

        // **********************
        //      S E T  V I E W
        //

        private void SetView(ViewType type, double zoom)
        {

            // Each case sets every element it touches from scratch, using _ZoomFactor and the
            // captured design values. Callers set _ZoomFactor before calling, so running it twice
            // with the same inputs gives the same layout.
            switch (type)
            {
                // Normal View *************************************************
                case ViewType.Normal:
                    
                    Nor150TopBackground.Visibility = Visibility.Visible;

                    Nor150BottumBackground.Visibility = Visibility.Visible;

                    // A transparent window background lets the skin images show their own outline.
                    MainWindow1.Background = Brushes.Transparent;

                    // At zoom 2 the client cell becomes twice the captured design cell size.
                    ClientAreaColumnDefinition.Width = new GridLength(_ZoomFactor * ClientGridCellSize.Width);
                    ClientAreaRowDefinition.Height = new GridLength(_ZoomFactor * ClientGridCellSize.Height);

                    Nor150TopBackground.Width = _ZoomFactor * BackgroundWidth;

                    LedGrid.SetValue(Grid.ColumnProperty, 0);
                    LedGrid.Margin = new Thickness(_ZoomFactor * LedPosition.X, _ZoomFactor * LedPosition.Y, 0, 0);
                    LedGrid.Height = _ZoomFactor * LedHeight;
                    // Setting the width equal to the height keeps the lamp grid square at every
                    // zoom.
                    LedGrid.Width = LedGrid.Height;

                    ScreenGrid.Margin = new Thickness(_ZoomFactor * ScreenPosition.X, _ZoomFactor * ScreenPosition.Y, 0, 0);
                    Nor150TextOutput.Width = _ZoomFactor * ScreenDefaultSize.Width;
                    Nor150TextOutput.Height = _ZoomFactor * ScreenDefaultSize.Height;
                    Nor150TextOutput.FontSize = _ZoomFactor * ScreenDefaultFontSize;
                    
                    // The device screen takes the size of the text log, so switching between them
                    // never moves the layout, and a click maps to the same device point through
                    // the zoom factor.
                    Nor150Screen.Width = Nor150TextOutput.Width;
                    Nor150Screen.Height = Nor150TextOutput.Height;

                    // In the Normal view the keypad goes in row 1 under the screen, aligned to the
                    // top of its cell.
                    KeyboardGrid.SetValue(Grid.ColumnProperty, 0);
                    KeyboardGrid.SetValue(Grid.RowProperty, 1);
                    KeyboardGrid.VerticalAlignment = VerticalAlignment.Top;
                    KeyboardGrid.Height = _ZoomFactor * KeyboardHeight;

                    Nor150BottumBackground.Width = _ZoomFactor * BackgroundWidth;
                    ButtonsGrid.Margin = new Thickness(_ZoomFactor * 50, _ZoomFactor * 3, 0, 0);

                    // In the skinned views the keypad scales by the full zoom factor.
                    ZoomKeyboard(_ZoomFactor);

                    // Set MainWindow size
                    MainWindow1.Height = _ZoomFactor * 1002 + 58;
                    // The window size is a zoom-scaled base plus a fixed amount. At zoom 2 the
                    // Normal view is 2 × 1002 + 58 = 2062 high and 2 × 390 + 16 = 796 wide.
                    MainWindow1.Width = _ZoomFactor * 390 + 16;
                    break;

                // Split View ***************************************************
                case ViewType.Split:
                    Nor150TopBackground.Visibility = Visibility.Visible;

                    Nor150BottumBackground.Visibility = Visibility.Visible;

                    MainWindow1.Background = Brushes.Transparent;

                    ClientAreaColumnDefinition.Width = new GridLength(_ZoomFactor * ClientGridCellSize.Width);
                    ClientAreaRowDefinition.Height = new GridLength(_ZoomFactor * ClientGridCellSize.Height);

                    Nor150TopBackground.Width = _ZoomFactor * BackgroundWidth;

                    LedGrid.SetValue(Grid.ColumnProperty, 0);
                    LedGrid.Margin = new Thickness(_ZoomFactor * LedPosition.X, _ZoomFactor * LedPosition.Y, 0, 0);
                    LedGrid.Height = _ZoomFactor * LedHeight;
                    LedGrid.Width = LedGrid.Height;

                    ScreenGrid.Margin = new Thickness(_ZoomFactor * ScreenPosition.X, _ZoomFactor * ScreenPosition.Y, 0, 0);
                    Nor150TextOutput.Width = _ZoomFactor * ScreenDefaultSize.Width;
                    Nor150TextOutput.Height = _ZoomFactor * ScreenDefaultSize.Height;
                    Nor150TextOutput.FontSize = _ZoomFactor * ScreenDefaultFontSize;
                    
                    Nor150Screen.Width = Nor150TextOutput.Width;
                    Nor150Screen.Height = Nor150TextOutput.Height;

                    // In the Split view the keypad moves to column 1 of row 0, beside the screen,
                    // aligned to the bottom of its cell. This is why the window becomes wider and
                    // shorter below.
                    KeyboardGrid.SetValue(Grid.ColumnProperty, 1);
                    KeyboardGrid.SetValue(Grid.RowProperty, 0);
                    KeyboardGrid.VerticalAlignment = VerticalAlignment.Bottom;
                    KeyboardGrid.Height = _ZoomFactor * KeyboardHeight;

                    Nor150BottumBackground.Width = _ZoomFactor * BackgroundWidth;
                    ButtonsGrid.Margin = new Thickness(_ZoomFactor * 50, _ZoomFactor * 3, 0, 0);

                    ZoomKeyboard(_ZoomFactor);

                    // Set MainWindow size
                    MainWindow1.Height = _ZoomFactor * 730 + 58;
                    // At zoom 1 the Split window is 730 + 58 = 788 high and 780 + 16 = 796 wide.
                    MainWindow1.Width = _ZoomFactor * 780 + 16;
                    break;

                // NoSkin View **************************************************
                case ViewType.NoSkin:
                    // Without the skin, both background images are hidden and a solid color fills
                    // the window.
                    Nor150TopBackground.Visibility = Visibility.Hidden;

                    Nor150BottumBackground.Visibility = Visibility.Hidden;

                    MainWindow1.Background = new SolidColorBrush(ValdevelBlue);

                    // The no-skin views use a fixed client cell of 284 by 524 at zoom 1 instead of
                    // the captured skin cell, and 568 by 1048 at zoom 2.
                    ClientAreaColumnDefinition.Width = new GridLength(_ZoomFactor * (304 - 20));
                    ClientAreaRowDefinition.Height = new GridLength(_ZoomFactor * 524);

                    LedGrid.SetValue(Grid.ColumnProperty, 0);
                    // Lamp and screen positions are fixed offsets here rather than the captured
                    // skin positions, scaled by the zoom.
                    LedGrid.Margin = new Thickness(_ZoomFactor * 130, _ZoomFactor * 10, 0, 0);
                    LedGrid.Height = _ZoomFactor * LedHeight;
                    LedGrid.Width = LedGrid.Height;

                    ScreenGrid.Margin = new Thickness(_ZoomFactor * 10, _ZoomFactor * 40, 0, 0);
                    Nor150TextOutput.Width = _ZoomFactor * ScreenDefaultSize.Width;
                    Nor150TextOutput.Height = _ZoomFactor * ScreenDefaultSize.Height;
                    Nor150TextOutput.FontSize = _ZoomFactor * ScreenDefaultFontSize;
                    
                    Nor150Screen.Width = Nor150TextOutput.Width;
                    Nor150Screen.Height = Nor150TextOutput.Height;

                    KeyboardGrid.SetValue(Grid.ColumnProperty, 0);
                    KeyboardGrid.SetValue(Grid.RowProperty, 1);
                    KeyboardGrid.VerticalAlignment = VerticalAlignment.Top;
                    KeyboardGrid.Height = _ZoomFactor * KeyboardHeight;

                    ButtonsGrid.Margin = new Thickness(_ZoomFactor * 9, _ZoomFactor * 3, 0, 0);

                    // The keypad is drawn slightly smaller without the skin. At zoom 2 every
                    // button gets 1.9 times its design size.
                    ZoomKeyboard(_ZoomFactor * 0.95);

                    // Set MainWindow size
                    MainWindow1.Height = _ZoomFactor * 772 + 58;
                    // At zoom 3 the no-skin window is 3 × 772 + 58 = 2374 high and 3 × 288 + 16 =
                    // 880 wide.
                    MainWindow1.Width = _ZoomFactor * 288 + 16;
                    break;

                // NoSkin View With Split ***************************************
                case ViewType.NoSkinWithSplit:
                    Nor150TopBackground.Visibility = Visibility.Hidden;

                    Nor150BottumBackground.Visibility = Visibility.Hidden;
                    
                    MainWindow1.Background = new SolidColorBrush(ValdevelBlue);

                    ClientAreaColumnDefinition.Width = new GridLength(_ZoomFactor * (304 - 20));
                    ClientAreaRowDefinition.Height = new GridLength(_ZoomFactor * 524);

                    // In NoSkinWithSplit the lamp moves into column 1 next to the keypad, while
                    // the screen moves up to a 10 by 10 offset.
                    LedGrid.SetValue(Grid.ColumnProperty, 1);
                    LedGrid.Margin = new Thickness(_ZoomFactor * 130, _ZoomFactor * 40, 0, 0);
                    LedGrid.Height = _ZoomFactor * LedHeight;
                    LedGrid.Width = LedGrid.Height;

                    ScreenGrid.Margin = new Thickness(_ZoomFactor * 10, _ZoomFactor * 10, 0, 0);
                    Nor150TextOutput.Width = _ZoomFactor * ScreenDefaultSize.Width;
                    Nor150TextOutput.Height = _ZoomFactor * ScreenDefaultSize.Height;
                    Nor150TextOutput.FontSize = _ZoomFactor * ScreenDefaultFontSize;
                    
                    Nor150Screen.Width = Nor150TextOutput.Width;
                    Nor150Screen.Height = Nor150TextOutput.Height;

                    KeyboardGrid.SetValue(Grid.ColumnProperty, 1);
                    KeyboardGrid.SetValue(Grid.RowProperty, 0);
                    KeyboardGrid.VerticalAlignment = VerticalAlignment.Bottom;
                    KeyboardGrid.Height = _ZoomFactor * KeyboardHeight;

                    ButtonsGrid.Margin = new Thickness(_ZoomFactor * 10, _ZoomFactor * 3, 0, 0);

                    ZoomKeyboard(_ZoomFactor * 0.95);

                    // Set MainWindow size
                    MainWindow1.Height = _ZoomFactor * 498 + 58;
                    // At zoom 1 this view gives a window of 556 by 594.
                    MainWindow1.Width = _ZoomFactor * 578 + 16;
                    break;

                default:
                    break;
            }
        }

        // *****************************
        //      Z O O M  K E Y P A D
        //

        private void ZoomKeyboard(double zoomFactor)
        {
            // Every size is computed from the captured design values, so repeated calls with the
            // same factor give the same result. buttonView's margin is not reassigned here.
            buttonView.Width = zoomFactor * buttonViewDefaultWidth;
            buttonView.Height = zoomFactor * buttonViewDefaultHeight;
            buttonView.FontSize = zoomFactor * buttonViewDefaultFontSize;

            buttonTable.Width = zoomFactor * buttonTableDefaultWidth;
            buttonTable.Height = zoomFactor * buttonTableDefaultHeight;
            // Only the left margin is scaled for the top row of buttons, and the other three sides
            // are set to zero.
            buttonTable.Margin = new Thickness(zoomFactor * buttonTableDefaultMargin.Left, 0, 0, 0);
            buttonTable.FontSize = zoomFactor * buttonTableDefaultFontSize;

            buttonFunction.Width = zoomFactor * buttonFunctionDefaultWidth;
            buttonFunction.Height = zoomFactor * buttonFunctionDefaultHeight;
            buttonFunction.Margin = new Thickness(zoomFactor * buttonFunctionDefaultMargin.Left, 0, 0, 0);
            buttonFunction.FontSize = zoomFactor * buttonFunctionDefaultFontSize;

            buttonInfo.Width = zoomFactor * buttonInfoDefaultWidth;
            buttonInfo.Height = zoomFactor * buttonInfoDefaultHeight;
            buttonInfo.Margin = new Thickness(zoomFactor * buttonInfoDefaultMargin.Left, 0, 0, 0);
            buttonInfo.FontSize = zoomFactor * buttonInfoDefaultFontSize;

            buttonCalibration.Width = zoomFactor * buttonCalibrationDefaultWidth;
            buttonCalibration.Height = zoomFactor * buttonCalibrationDefaultHeight;
            // This button keeps only its top margin, scaled. Its left, right and bottom margins
            // are set to zero.
            buttonCalibration.Margin = new Thickness(0, zoomFactor * buttonCalibrationDefaultMargin.Top, 0, 0);
            buttonCalibration.FontSize = zoomFactor * buttonCalibrationDefaultFontSize;

            buttonMemory.Width = zoomFactor * buttonMemoryDefaultWidth;
            buttonMemory.Height = zoomFactor * buttonMemoryDefaultHeight;
            // These buttons keep both their left and top margins scaled, and their right and
            // bottom margins are zero.
            buttonMemory.Margin = new Thickness(zoomFactor * buttonMemoryDefaultMargin.Left, zoomFactor * buttonMemoryDefaultMargin.Top, 0, 0);
            buttonMemory.FontSize = zoomFactor * buttonMemoryDefaultFontSize;

            buttonStartStop.Width = zoomFactor * buttonStartStopDefaultWidth;
            buttonStartStop.Height = zoomFactor * buttonStartStopDefaultHeight;
            buttonStartStop.Margin = new Thickness(zoomFactor * buttonStartStopDefaultMargin.Left, zoomFactor * buttonStartStopDefaultMargin.Top, 0, 0);
            buttonStartStop.FontSize = zoomFactor * buttonStartStopDefaultFontSize;

            buttonPause.Width = zoomFactor * buttonPauseDefaultWidth;
            buttonPause.Height = zoomFactor * buttonPauseDefaultHeight;
            buttonPause.Margin = new Thickness(zoomFactor * buttonPauseDefaultMargin.Left, zoomFactor * buttonPauseDefaultMargin.Top, 0, 0);
            buttonPause.FontSize = zoomFactor * buttonPauseDefaultFontSize;

            buttonCancel.Width = zoomFactor * buttonCancelDefaultWidth;
            buttonCancel.Height = zoomFactor * buttonCancelDefaultHeight;
            buttonCancel.Margin = new Thickness(0, zoomFactor * buttonCancelDefaultMargin.Top, 0, 0);
            buttonCancel.FontSize = zoomFactor * buttonCancelDefaultFontSize;

            buttonUp.Width = zoomFactor * buttonUpDefaultWidth;
            buttonUp.Height = zoomFactor * buttonUpDefaultHeight;
            buttonUp.Margin = new Thickness(zoomFactor * buttonUpDefaultMargin.Left, zoomFactor * buttonUpDefaultMargin.Top, 0, 0);
            buttonUp.FontSize = zoomFactor * buttonUpDefaultFontSize;

            buttonSetup.Width = zoomFactor * buttonSetupDefaultWidth;
            buttonSetup.Height = zoomFactor * buttonSetupDefaultHeight;
            buttonSetup.Margin = new Thickness(zoomFactor * buttonSetupDefaultMargin.Left, zoomFactor * buttonSetupDefaultMargin.Top, 0, 0);
            buttonSetup.FontSize = zoomFactor * buttonSetupDefaultFontSize;

            buttonLeft.Width = zoomFactor * buttonLeftDefaultWidth;
            buttonLeft.Height = zoomFactor * buttonLeftDefaultHeight;
            buttonLeft.Margin = new Thickness(zoomFactor * buttonLeftDefaultMargin.Left, zoomFactor * buttonLeftDefaultMargin.Top, 0, 0);
            buttonLeft.FontSize = zoomFactor * buttonLeftDefaultFontSize;

            buttonOk.Width = zoomFactor * buttonOkDefaultWidth;
            buttonOk.Height = zoomFactor * buttonOkDefaultHeight;
            buttonOk.Margin = new Thickness(zoomFactor * buttonOkDefaultMargin.Left, zoomFactor * buttonOkDefaultMargin.Top, 0, 0);
            buttonOk.FontSize = zoomFactor * buttonOkDefaultFontSize;

            buttonRight.Width = zoomFactor * buttonRightDefaultWidth;
            buttonRight.Height = zoomFactor * buttonRightDefaultHeight;
            buttonRight.Margin = new Thickness(zoomFactor * buttonRightDefaultMargin.Left, zoomFactor * buttonRightDefaultMargin.Top, 0, 0);
            buttonRight.FontSize = zoomFactor * buttonRightDefaultFontSize;

            buttonDown.Width = zoomFactor * buttonDownDefaultWidth;
            buttonDown.Height = zoomFactor * buttonDownDefaultHeight;
            buttonDown.Margin = new Thickness(zoomFactor * buttonDownDefaultMargin.Left, zoomFactor * buttonDownDefaultMargin.Top, 0, 0);
            buttonDown.FontSize = zoomFactor * buttonDownDefaultFontSize;
        }

        // ******************
        //    O U T P U T
        //

        private void Output(string message)
        {
            // Text is appended with no newline of its own, so callers put "\n" at the start of a
            // message to begin a new line. Results such as "found" or "Ok" then land after the
            // step text on the same line. Scrolling keeps the latest message visible.
            Nor150TextOutput.AppendText(message);
            Nor150TextOutput.ScrollToEnd();
        }

        // ********************
        //      C O N N E C T
        //

        private void Connect()
        {
            // Both menus stay disabled while the sequence runs, which prevents a second run from
            // starting. Every failing step enables them again.
            menuConnect.IsEnabled = false;
            menuView.IsEnabled = false;
            _connectState = ConnectState.Start;
            _connectTimer.Start();
        }

        // ******************************
        //      C O N N E C T I O N  L O S T
        //

        private void ConnectionLost()
        {
            // Polling stops first so that no further tick reaches the disconnected object and
            // calls back into this method.
            _getNor150ScreenTimer.Stop();
            _Nor150.Disconnect();

            Output("\nConnection lost!\nPlease connect Instrument...");

            // LED_OFF shows the black lamp and stops any blinking.
            SetLED(Nor150Communication.LedStatus.LED_OFF);
            Nor150Screen.Visibility = Visibility.Hidden;
            Nor150TextOutput.Visibility = Visibility.Visible;

            menuConnect.IsEnabled = true;
            menuDisconnect.IsEnabled = false;
        }

        //**************************
        //   O P E N   H E L P
        //

        private void OpenHelp()
        {
            try
            {
                // The relative path is resolved against the process's current directory. Any
                // failure to start it, including a missing file, is caught and reported in a
                // message box.
                System.Diagnostics.Process.Start("Help\\Help.pdf");

            }
            catch
            {
                MessageBox.Show(this, "Unable to find the help file!", "Warning!");
            }
        }

        //**************************
        //   C O P Y  S C R E E N  T O  C L I P B O A R D
        //

        private void CopyScreenToClipboard()
        {
            // The capture takes whichever of the two overlapping views is visible, and falls back
            // to the device screen.
            FrameworkElement fe = Nor150Screen;
            if (Nor150TextOutput.Visibility == Visibility.Visible)
            {
                fe = Nor150TextOutput;
            }

            ImageSaver.CopyUIElementToClipboard(fe);
        }

        // *************************
        //   S A V E  S C R E E N  T O  F I L E
        //
        private void SaveScreenToFile()
        {
            // The element is chosen the same way as for the clipboard copy.
            FrameworkElement fe = Nor150Screen;
            if (Nor150TextOutput.Visibility == Visibility.Visible)
            {
                fe = Nor150TextOutput;
            }


            // make directory if needed
            string targetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\QuaraTor\\";
            // Directory.CreateDirectory does nothing if the folder already exists, so saving
            // repeatedly is fine.
            Directory.CreateDirectory(targetDirectory);

            int nextValue = 0;
            try
            {
                // Names are sorted as strings, and Last throws when no file matches. The catch
                // below turns that case into 1.
                string lastFileName = Directory.GetFiles(targetDirectory, "Screen*.bmp")
                                        .OrderBy(f => f)
                                        .Last();
                int lastIndex = lastFileName.LastIndexOf('.');
                // The three characters before the last dot are taken as the number. For
                // "Screen007.bmp" that gives "007", so nextValue becomes 7 and then 8.
                nextValue = Convert.ToInt32(lastFileName.Substring(lastIndex - 3, 3));
                nextValue++;
            }
            catch
            {
                // Reached when the folder has no matching file or the three characters are not a
                // number, so numbering starts again at Screen001.bmp.
                nextValue = 1;
            }
            // D3 pads to three digits, so 8 becomes "Screen008.bmp".
            string filename = "Screen" + nextValue.ToString("D3") + ".bmp";
            ImageSaver.SaveToBmp(fe, targetDirectory + filename);
            MessageBox.Show("Screen was saved as " + targetDirectory + filename);
        }

        // ***************************
        //      T I M E R S
        //

        //    _getNor150ScreenTimer_Tick
        //

        private void getNor150ScreenTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The screen is fetched straight into the Nor150Screen element on each 100 ms
                // tick, and the status lamp is read right after it.
                _Nor150.GetNor150ScreenCommand(Nor150Screen);
                Nor150Communication.LedStatus ledStatus = _Nor150.GetNor150LedCommand();
                // SetLED is called only when the status changes. It resets the lamp images, so
                // calling it on every tick would keep undoing the 500 ms blink.
                if (ledStatus != _LED)
                {
                    SetLED(ledStatus);
                }
            }
            catch
            {
                // Any exception from either call is treated as a lost link.
                ConnectionLost();
            }
        }

        //    _connectTimer_Tick
        //

        private void connectTimer_Tick(object sender, EventArgs e)
        {
            // Every case runs inside one tick. A step advances the sequence by setting the next
            // state and restarting the timer, and a failing step only re-enables the menus.
            switch (_connectState)
            {
                case ConnectState.Start:
                    // Start does not stop the timer. It only prints the message, and the USB check
                    // follows one second later.
                    Output("\nChecking USB connections...");
                    _connectState = ConnectState.CheckUSB;
                    break;

                case ConnectState.CheckUSB:
                    // The timer stops while the USB address is looked up, so no other tick runs
                    // during the call.
                    _connectTimer.Stop();
                    string usbIpAddress = Network.GetUsbIpAddress();
                    if (usbIpAddress != string.Empty)
                    {
                        //try to guess port from last successful connection
                        if (Properties.Settings.Default.LastSuccessfulIpAddress.StartsWith("10.150.150"))
                        {
                            // A stored address with that prefix is reused as it is.
                            _Nor150.IpAddress = IPAddress.Parse(Properties.Settings.Default.LastSuccessfulIpAddress);
                        }
                        else
                        {
                            // guess port from address found
                            string usbNetworkPrefix = usbIpAddress.Substring(0, usbIpAddress.LastIndexOf('.'));
                            _Nor150.IpAddress = IPAddress.Parse(usbNetworkPrefix + ".1");
                        }
                        Output("found");
                    }
                    else
                    {
                        // When nothing is found the address is left unchanged, and the sequence
                        // still moves on to the manual entry step.
                        Output("not found");
                    }
                    _connectState = ConnectState.GetIpAddress;
                    _connectTimer.Start();
                    break;

                case ConnectState.GetIpAddress:
                    _connectTimer.Stop();
                    IpInput ipInput = new IpInput();
                    ipInput.Owner = this;
                    if (_Nor150.IpAddress.ToString() == "0.0.0.0")
                    {
                        ipInput.IpAddressTextBox.Text = Properties.Settings.Default.LastSuccessfulIpAddress;
                    }
                    else
                    {
                        ipInput.IpAddressTextBox.Text = _Nor150.IpAddress.ToString();
                    }
                    // Selecting the whole prefilled text lets the user type over it or confirm it
                    // directly.
                    ipInput.IpAddressTextBox.SelectAll();
                    ipInput.IpAddressTextBox.Focus();
                    // ShowDialog blocks while running a nested message loop. The timer was stopped
                    // above so that no tick can re-enter this step while the dialog is open.
                    ipInput.ShowDialog();
                    // DialogResult is a nullable bool, so a dialog closed without a result counts
                    // as cancel here.
                    if (ipInput.DialogResult == true)
                    {
                        try
                        {
                            // IPAddress.Parse throws on text it cannot parse, which sends control
                            // to the catch below before the state changes.
                            _Nor150.IpAddress = IPAddress.Parse(ipInput.IpAddressTextBox.Text);
                            Output("\nConnecting to " + _Nor150.IpAddress.ToString());
                            Output("\nSending QuaraTor files...");
                            _connectState = ConnectState.FtpUpload;
                            _connectTimer.Start();
                        }
                        catch
                        {
                            _Nor150.IpAddress = new IPAddress(0);
                            Output("\nInvalid ip address! Please retry.\n");
                            Output("\nPlease connect Instrument...");
                            menuConnect.IsEnabled = true;
                            menuView.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // Cancelling leaves the sequence halted. Only the re-enabled Connect menu
                        // starts it again.
                        Output("\nPlease connect Instrument...");
                        menuConnect.IsEnabled = true;
                        menuView.IsEnabled = true;
                    }
                    break;

                case ConnectState.FtpUpload:
                    _connectTimer.Stop();
                    // The result is compared as exact text. Only "Ok" and "File already exists" go
                    // on to the server step.
                    string ftpResult = _Nor150.FtpUpload();
                    if (ftpResult == "Ok")
                    {
                        Output("Ok\nStarting server...");
                    }
                    else if (ftpResult == "File already exists")
                    {
                        Output("file already exists");
                        Output("\nStarting server...");
                    }
                    else if (ftpResult == "Unable to connect")
                    {
                        Output("Error!\nUnable to connect\n");
                        Output("\nPlease connect Instrument...");
                        menuConnect.IsEnabled = true;
                        menuView.IsEnabled = true;
                        // This break leaves the switch without restarting the timer, so the
                        // sequence stays stopped. The same holds for the two failure branches
                        // below.
                        break;
                    }
                    else if (ftpResult == "Could not find file")
                    {
                        Output("Error!\nServer file is missing\n");
                        Output("\nPlease connect Instrument...");
                        menuConnect.IsEnabled = true;
                        menuView.IsEnabled = true;
                        break;
                    }
                    else
                    {
                        // Any result text not recognized above is written to the log exactly as
                        // returned.
                        Output(ftpResult);
                        Output("\nPlease connect Instrument...");
                        menuConnect.IsEnabled = true;
                        menuView.IsEnabled = true;
                        break;
                    }

                    // if "Ok" or "File already exists"
                    Properties.Settings.Default.LastSuccessfulIpAddress = _Nor150.IpAddress.ToString();
                    // The address is saved only after an upload succeeds, so a mistyped address
                    // that fails never replaces the stored one.
                    Properties.Settings.Default.Save();
                    _connectState = ConnectState.TelnetStartQuaraTorServer;
                    _connectTimer.Start();
                    break;

                case ConnectState.TelnetStartQuaraTorServer:
                    _connectTimer.Stop();
                    try
                    {
                        // Any exception from the server start ends the sequence at this step.
                        Network.StartQuaraTorServer(_Nor150.IpAddress.ToString());
                    }
                    catch
                    {
                        Output("Error\nCould not Telnet to Instrument!\n");
                        Output("\nPlease connect Instrument...");
                        menuConnect.IsEnabled = true;
                        menuView.IsEnabled = true;
                        // Return has the same effect as break here, because nothing follows the
                        // switch.
                        return;
                    }
                    Output("Ok\nConnecting...");
                    _connectState = ConnectState.Connect;
                    _connectTimer.Start();
                    break;

                case ConnectState.Connect:
                    _connectTimer.Stop();
                    try
                    {
                        // The same failure handling applies: the timer stays stopped and the menus
                        // are enabled again.
                        _Nor150.Connect();
                    }
                    catch
                    {
                        Output("Error. Unable to connect.\n");
                        Output("\nPlease connect Instrument...");
                        menuConnect.IsEnabled = true;
                        menuView.IsEnabled = true;
                        return;
                    }
                    Output("Ok\n");
                    _connectState = ConnectState.CheckPermission;
                    _connectTimer.Start();
                    break;

                case ConnectState.CheckPermission:
                    _connectTimer.Stop();
                    // The link is already open at this point, so a refusal sends the exit command
                    // before giving up, and the instrument is left without an open session.
                    if (!_Nor150.GetAllowed())
                    {
                        _Nor150.SendExit();
                        Output("Instrument setup is not allowing QuaraTor\n");
                        Output("\nPlease connect Instrument...");
                        menuConnect.IsEnabled = true;
                        menuView.IsEnabled = true;
                        break;
                    }

                    Output("Ready\n");

                    // The live device screen replaces the text log, which stays hidden until
                    // ConnectionLost shows it again.
                    Nor150TextOutput.Visibility = Visibility.Hidden;
                    Nor150Screen.Visibility = Visibility.Visible;

                    // The lamp starts red until the first polling tick reads the device's real
                    // status.
                    SetLED(Nor150Communication.LedStatus.LED_IDLE);

                    menuDisconnect.IsEnabled = true;

                    menuView.IsEnabled = true;

                    // Touch screen to show that PC is connected
                    _Nor150.SendMouseDownCommand(0, 30);
                    // The release is sent at the same coordinates as the press, making a complete
                    // tap at (0, 30).
                    _Nor150.SendMouseUpCommand(0, 30);

                    // Polling starts only after every step has succeeded.
                    _getNor150ScreenTimer.Start();
                    break;
            }
        }

        //    _ledTimer_Tick
        //

        private void ledTimer_Tick(object sender, EventArgs e)
        {
            // Only the two blinking states are handled. Every other status has the timer stopped
            // by SetLED, so a stray tick changes nothing.
            switch (_LED)
            {
                case Nor150Communication.LedStatus.LED_TRIGGER_WAIT:
                    // Each tick swaps the blue and black lamps, whichever of the two is showing.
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

        //
        //   E V E N T  H A N D L E R S

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Polling stops before the exit command is sent, so no tick reaches the device after
            // the session is closed.
            _getNor150ScreenTimer.Stop();
            _Nor150.SendExit();
        }

        private void MainWindow1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking each key as handled stops it from reaching the focused control.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                OpenHelp();
            }
            // The Control bit is tested with a mask, so Ctrl+Shift+C also copies the screen.
            if (e.Key == Key.C
                 && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                CopyScreenToClipboard();
            }
            if (e.Key == Key.S
                && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                SaveScreenToFile();
            }

            // Page keys are sent as an immediate press and release pair, so the device sees one
            // full keystroke.
            if (e.Key == Key.PageUp)
            {
                e.Handled = true;
                _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.PAGEUP);
                _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.PAGEUP);
            }
            if (e.Key == Key.PageDown)
            {
                e.Handled = true;
                _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.PAGEDOWN);
                _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.PAGEDOWN);
            }
           
        }

        private void menuCopyScreen_Click(object sender, RoutedEventArgs e)
        {
            CopyScreenToClipboard();
        }

        private void menuSaveScreen_Click(object sender, RoutedEventArgs e)
        {
            SaveScreenToFile();
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void menuTransparent_Click(object sender, RoutedEventArgs e)
        {
            // Polling stops here because the transparent window is given the same communication
            // object and starts its own polling.
            Stop();

            // Show the transparent window information message
            if (Properties.Settings.Default.ShowTransparentMessage)
            {
                TransparentMessage msg = new TransparentMessage();
                msg.Owner = this;
                msg.ShowDialog();
                // Ticking the checkbox suppresses the message on later switches. The setting is
                // saved right away so it lasts across runs.
                if (msg.checkBox.IsChecked == true)
                {
                    Properties.Settings.Default.ShowTransparentMessage = false;
                    Properties.Settings.Default.Save();
                }
            }

            Hide();
            // This window is hidden, not closed, and is passed to the new window along with the
            // current zoom.
            TransparentNor150Window transparentWindow = new TransparentNor150Window(this, _ZoomFactor);
            transparentWindow.Show();
            transparentWindow.Start(_Nor150);
        }

        private void menuSplit_Click(object sender, RoutedEventArgs e)
        {
            // Both menu checks are read again, so the layout always matches the current state of
            // the skin and split checks together.
            ViewType type = GetViewType();
            SetView(type, _ZoomFactor);
        }

        private void menuSkin_Click(object sender, RoutedEventArgs e)
        {
            ViewType type = GetViewType();
            SetView(type, _ZoomFactor);
        }

        private void menuZoomNormal_Click(object sender, RoutedEventArgs e)
        {
            // The three zoom entries are kept mutually exclusive by hand.
            menuZoomNormal.IsChecked = true;
            menuZoom2.IsChecked = false;
            menuZoom3.IsChecked = false;

            // The layout is rebuilt only when the factor actually changes, so clicking the checked
            // entry again does nothing.
            if (_ZoomFactor != 1)
            {
                _ZoomFactor = 1;
                ViewType type = GetViewType();
                SetView(type, _ZoomFactor);
            }
        }

        private void menuZoom2_Click(object sender, RoutedEventArgs e)
        {
            menuZoomNormal.IsChecked = false;
            menuZoom2.IsChecked = true;
            menuZoom3.IsChecked = false;

            if (_ZoomFactor != 2)
            {
                _ZoomFactor = 2;
                ViewType type = GetViewType();
                SetView(type, _ZoomFactor);
            }
        }

        private void menuZoom3_Click(object sender, RoutedEventArgs e)
        {
            menuZoomNormal.IsChecked = false;
            menuZoom2.IsChecked = false;
            menuZoom3.IsChecked = true;

            if (_ZoomFactor != 3)
            {
                _ZoomFactor = 3;
                ViewType type = GetViewType();
                SetView(type, _ZoomFactor);
            }
        }

        private void menuConnect_Click(object sender, RoutedEventArgs e)
        {
            Connect();
        }

        private void menuDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // The menu entry is disabled first and the exit command is sent while the link is
            // still open. ConnectionLost then disconnects and enables Connect again.
            menuDisconnect.IsEnabled = false;
            _Nor150.SendExit();
            ConnectionLost();
        }

        private void menuViewHelp_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp();
        }

        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            // The About dialog is modal and owned by this window.
            About msg = new About();
            msg.Owner = this;
            msg.ShowDialog();
        }

        /// <summary>
        /// Mouse press and release on each keypad button become separate key-down and key-up
        /// commands, so holding a button holds the device key. Preview events are used so they fire
        /// before the button handles the mouse itself.
        /// </summary>
        private void buttonVIEW_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.VIEW);
        }

        /// <summary>
        /// Each key-up handler mirrors the key-down handler above it, so every press sent to the
        /// device is followed by a matching release.
        /// </summary>
        private void buttonVIEW_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.VIEW);
        }
        private void buttonTable_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.TBL);
        }

        private void buttonTable_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.TBL);
        }

        private void buttonFunction_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.FUNC);
        }

        private void buttonFunction_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.FUNC);
        }

        private void buttonInfo_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.INFO);
        }

        private void buttonInfo_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.INFO);
        }

        private void buttonCAL_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.CAL);
        }

        private void buttonCAL_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.CAL);
        }

        private void buttonMEM_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.MEM);
        }

        private void buttonMEM_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.MEM);
        }

        private void buttonSetup_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.SETUP);
        }

        private void buttonSetup_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.SETUP);
        }

        /// <summary>
        /// START_STOP and PAUSE_CONTINUE follow the same press and release pattern as the other
        /// keys.
        /// </summary>
        private void buttonStartStop_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.START_STOP);
        }

        private void buttonStartStop_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.START_STOP);
        }
        
        private void buttonPause_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.PAUSE_CONTINUE);
        }

        private void buttonPause_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.PAUSE_CONTINUE);
        }

        private void buttonOK_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.OK);
        }

        private void buttonOK_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.OK);
        }

        private void buttonCancel_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.CANCEL);
        }

        private void buttonCancel_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.CANCEL);
        }

        private void buttonUp_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.UP);
        }

        private void buttonUp_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.UP);
        }

        private void buttonDown_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.DOWN);
        }

        private void buttonDown_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.DOWN);
        }

        private void buttonLeft_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.LEFT);
        }

        private void buttonLeft_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.LEFT);
        }

        private void buttonRight_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.RIGHT);
        }

        private void buttonRight_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _Nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.RIGHT);
        }

        private void Nor150Screen_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The position is taken relative to the device screen element, so the window layout
            // and skin offsets do not affect it.
            Point mousePosition = e.GetPosition(Nor150Screen);
            // Dividing by the zoom gives device coordinates, and the cast truncates. A click at
            // (201, 90) at zoom 2 becomes (100, 45).
            _Nor150.SendMouseDownCommand((Int32)(mousePosition.X / _ZoomFactor), (Int32)(mousePosition.Y / _ZoomFactor));
        }

        private void Nor150Screen_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point mousePosition = e.GetPosition(Nor150Screen);
            // Release coordinates are converted the same way, so a press and release at one spot
            // reach the device as the same point.
            _Nor150.SendMouseUpCommand((Int32)(mousePosition.X / _ZoomFactor), (Int32)(mousePosition.Y / _ZoomFactor));
        }

        private void Nor150TopBackground_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove moves the window while the left button is held on the skin image. WPF
            // allows it only during a left-button press, which is why it sits in this handler.
            DragMove();
        }
    }
}
