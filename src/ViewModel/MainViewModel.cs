/*
 * Main window view model that owns three child pane slots and swaps them in response to messenger
 * messages. Child view models get the shared serial port, patient data and unit services when they
 * are created. The connect and disconnect commands call the serial port service and fill or empty
 * the panes from its callback. The patient details pane can only be toggled once a connection has
 * succeeded. The PDF export asks the patient data service for the current patient and, in its
 * callback, draws a two-page report with tables and off-screen rendered charts, then saves it to
 * the selected directory. Status and errors are reported through the snackbar queue.
 */
using System;
using System.Linq;
using System.IO.Ports;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MaterialDesignThemes.Wpf;
using System.Reflection;
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using XFontStyle = PdfSharp.Drawing.XFontStyleEx;
using GalaSoft.MvvmLight.Threading;
using CoCheckApp.Model;

namespace CoCheckApp.ViewModel
{
    public class MainViewModel: ViewModelBase
    {
        /// <summary>
        /// Injected once in the constructor and passed unchanged to every child view model that
        /// needs them, so all panes share the same service instances.
        /// </summary>
        private readonly ISerialPortService _serialPortService;
        private readonly IPatientDataService _patientDataService;
        private readonly IUnitService _unitService;

        private SerialPort _serialPort;


        /// <summary>
        /// The <see cref="WelcomeTitle" /> property's name.
        /// </summary>
        public const string WelcomeTitlePropertyName = "WelcomeTitle";

        private string _welcomeTitle = string.Empty;
        private string _message = string.Empty;
        private bool _isShowPatientEnabled = false;

        /// <summary>
        /// Slots for the child panes bound by the window. Each slot is replaced only after the old
        /// view model's Cleanup has run, so a replaced pane stops receiving messenger messages.
        /// </summary>
        private ViewModelBase _mainWindowVM;
        private ViewModelBase _mainWindow2VM;
        private ViewModelBase _mainWindow3VM;

        /// <summary>
        /// Computed once at construction by appending the executing assembly's version to a fixed
        /// product label.
        /// </summary>
        private string _mainTitle = "Northwind Medical RP Check Pro - Version: " + Assembly.GetExecutingAssembly().GetName().Version;


        /// <summary>
        /// Defaults to the current user's desktop. It changes only when the folder dialog returns
        /// OK, and it is the folder the PDF export writes into.
        /// </summary>
        private string _selectedSaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        /// <summary>
        /// Each snackbar message stays visible for 2000 ms before the next one in the queue is
        /// shown.
        /// </summary>
        private SnackbarMessageQueue _snackbarMessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(2000));

        public string MainTitle
        {
            get
            {
                return _mainTitle;
            }

            set
            {

                Set(ref _mainTitle, value);
            }
        }

        /// <summary>
        /// Sets and gets the WelcomeTitle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string WelcomeTitle
        {
            get
            {
                return _welcomeTitle;
            }

            set
            {

                // Uses the overload that takes an explicit property name, so the PropertyChanged
                // notification carries the WelcomeTitlePropertyName constant. The other properties
                // rely on the caller's member name instead.
                Set(WelcomeTitlePropertyName, ref _welcomeTitle, value);
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                Set( ref _message, value);
            }
        }

        public string SelectedSaveDirectory
        {
            get
            {
                return _selectedSaveDirectory;
            }

            set
            {
                Set(ref _selectedSaveDirectory, value);
            }
        }

        /// <summary>
        /// Set to true only after a successful connect and back to false after a successful
        /// disconnect, so the button bound to it works only while a port is connected.
        /// </summary>
        public bool IsShowPatientEnabled {
            get
            {
                return _isShowPatientEnabled;
            }
            set
            {
                Set(ref _isShowPatientEnabled, value);
            }
        }

        /// <summary>
        /// Holds the patient details pane. It is set on connect, toggled by ShowPatientDetails, and
        /// cleared by messenger Id 3 and on disconnect.
        /// </summary>
        public ViewModelBase MainWindowVM
        {
            get
            {
                return _mainWindowVM;
            }
            set
            {
                Set(ref _mainWindowVM, value);
            }
        }



        /// <summary>
        /// Holds the pane chosen by the ExistingTestCheck and USBControl navigation messages.
        /// </summary>
        public ViewModelBase MainWindow2VM
        {
            get
            {
                return _mainWindow2VM;
            }
            set
            {
                Set(ref _mainWindow2VM, value);
            }
        }

        /// <summary>
        /// Holds the test, results or full results pane chosen by navigation, and is closed by
        /// messenger Id 6.
        /// </summary>
        public ViewModelBase MainWindow3VM
        {
            get
            {
                return _mainWindow3VM;
            }
            set
            {
                Set(ref _mainWindow3VM, value);
            }
        }

        public SnackbarMessageQueue SnackbarMessageQueue
        {
            get
            {
                return _snackbarMessageQueue;
            }
            set
            {
                Set(ref _snackbarMessageQueue, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(ISerialPortService serialPortService,
           IPatientDataService patientDataService, IUnitService unitService)
        {
            Console.WriteLine("MAIN VIEW MODEL CREATED");

            _serialPortService = serialPortService;                    
            _patientDataService = patientDataService;
            _unitService = unitService;

            // Subscribes to three message types on the default messenger. These registrations stay
            // active until Cleanup unregisters this instance.
            Messenger.Default.Register<NavigateToView>(this, UpdateChildView);
            Messenger.Default.Register<MessageObject>(this, ProcessMessageObject);
            Messenger.Default.Register<SnackbarQueueObject>(this, AddSnackbarMessageToQueue);
  
            // Commands are created after the services are stored, because the handlers use those
            // services.
            ConnectCommand = new RelayCommand(Connect);
            DisconnectCommand = new RelayCommand(Disconnect);
            ExportPDFCommand = new RelayCommand(ExportPDF);
            SelectSaveDirectoryCommand = new RelayCommand(SelectSaveDirectory);
            ShowPatientDetailsCommand = new RelayCommand(ShowPatientDetails);
        }


        /// <summary>
        /// Acts as a toggle. If the pane is open it is cleaned up and removed; otherwise a new
        /// patient details view model is created with false as its first argument. A successful
        /// Connect passes true for that argument.
        /// </summary>
        private void ShowPatientDetails()
        {
            if(null != MainWindowVM)
            {
                MainWindowVM.Cleanup();
                MainWindowVM = null;
            }else
            {
                MainWindowVM = new EnterPatientDetailsViewModel(false, _patientDataService,
           _unitService);
            }
        }

        /// <summary>
        /// Enqueues only the message content, which is then shown for the queue's 2000 ms duration.
        /// </summary>
        private void AddSnackbarMessageToQueue(SnackbarQueueObject msg)
        {
            Console.WriteLine("MAIN VIEW MODEL PROCESSING SNACKBAR MSG");
            SnackbarMessageQueue.Enqueue(msg.Content);
        }

        /// <summary>
        /// Maps the ToView string of a navigation message to a new child view model. MainWindow2VM
        /// is used for the existing-logs choice and USB control, and MainWindow3VM for the test,
        /// results and full results screens.
        /// </summary>
        private void UpdateChildView(NavigateToView msg)
        {
            /// ChildView switcher depending on msg sent via messenger
            Console.WriteLine("MAIN VIEW MODEL PROCESSING MSG: " + msg.Id);

            // Messages with any Id other than 0 are ignored, as are unknown ToView names.
            if (msg.Id == 0)
            {
                switch (msg.ToView)
                {
                    case "ExistingTestCheck":
                        if (null != MainWindow2VM) MainWindow2VM.Cleanup();
                        MainWindow2VM = new DownloadExistingLogsChoiceViewModel();                       
                        break;
                    case "USBControl":
                        if (null != MainWindow2VM) MainWindow2VM.Cleanup();
                        // The payload is turned into the view model's boolean flag with
                        // Convert.ToBoolean, so a payload of true, a nonzero number or the string
                        // "True" all give true.
                        MainWindow2VM = new USBControlViewModel(_serialPortService, _patientDataService,
               _unitService , Convert.ToBoolean(msg.Payload));                        
                        break;
                    case "TestScreen":
                        if (null != MainWindow3VM) MainWindow3VM.Cleanup();
                        MainWindow3VM = new TestScreenViewModel();
                        break;
                    case "ResultsScreen":
                        // A new results pane is built only when the slot is empty or holds a view
                        // model of another type. If a ResultsViewModel is already shown, the
                        // request is forwarded to it instead.
                        if (null == MainWindow3VM || MainWindow3VM.GetType() != typeof(ResultsViewModel))
                        {
                            if (null != MainWindow3VM) MainWindow3VM.Cleanup();                            
                            // The payload must be a boxed int test index. The results pane is
                            // created only if the patient data service reports that test as in
                            // memory.
                            if (_patientDataService.TestInMemory((int)msg.Payload))
                            {
                                MainWindow3VM = new ResultsViewModel((int)msg.Payload,_patientDataService);
                            }
                        }
                        else
                        {
                            // Re-sends the test index as MessageObject Id 7 for the existing
                            // results pane to handle. This view model is registered for
                            // MessageObject as well, so it receives this message too, and
                            // ProcessMessageObject has no branch for Id 7.
                            Messenger.Default.Send<MessageObject>(new MessageObject()
                            {
                                Id = 7,
                                Payload = msg.Payload
                            });
                        }
                        break;
                    case "FullResultsScreen":
                        if (null != MainWindow3VM) MainWindow3VM.Cleanup();
                        MainWindow3VM = new FullResultsViewModel(_patientDataService);
                        break;
                    // Accepted as a navigation target but changes no pane.
                    case "EMCTest":
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles messages by Id. Id 0 saves a test result, Id 3 closes the patient details pane,
        /// and Id 6 closes the third pane. Other Ids are ignored.
        /// </summary>
        private void ProcessMessageObject(MessageObject msg)
        {
            Console.WriteLine("MAIN VIEW MODEL PROCESSING MSG: " + msg.Id);

            // The payload is cast with as, so anything that is not a TestResults reaches
            // SaveTestResults as null.
            if(msg.Id == 0) _patientDataService.SaveTestResults(msg.Payload as TestResults);

            // Unlike Id 6, there is no null check here, so this branch expects the patient details
            // pane to be open.
            if (msg.Id == 3)
            {
                MainWindowVM.Cleanup();
                MainWindowVM = null;
            }

            if (msg.Id == 6)
            {
                if(null != MainWindow3VM)
                { 
                MainWindow3VM.Cleanup();
                MainWindow3VM = null;
                }
            }

        }

        #region ConnectCommand
        public ICommand ConnectCommand
        {
            get;
            set;
        }

        /// <summary>
        /// The result arrives through a callback. A null item means failure and shows the error
        /// text. Otherwise the port name is reported, the patient details pane is opened with true,
        /// and the show-patient button is enabled.
        /// </summary>
        private void Connect()
        {
            _serialPortService.Connect((item, error) =>
            {
                if (item == null){
                    Message = error.Message;
                }                
                else{
                    Message = item.PortName + " connected";
                    MainWindowVM = new EnterPatientDetailsViewModel(true,_patientDataService,
           _unitService );
                    IsShowPatientEnabled = true;
                }
                    
            });
        }
        #endregion

        #region DisconnectCommand
        public ICommand DisconnectCommand
        {
            get;
            set;
        }

        /// <summary>
        /// On success, every pane is cleaned up and cleared and the show-patient button is
        /// disabled, which returns the window to its unconnected state. On failure, only the error
        /// message changes.
        /// </summary>
        private void Disconnect()
        {

            _serialPortService.Disconnect((item, error) =>
            {
                if (item == null)
                {
                    Message = error.Message;
                }              
                else
                {
                    Message = item.PortName + " disconnected";
                    // The panes are cleaned up first, so they stop receiving messages.
                    if (null != MainWindowVM) MainWindowVM.Cleanup();
                    if (null != MainWindow2VM) MainWindow2VM.Cleanup();
                    if (null != MainWindow3VM) MainWindow3VM.Cleanup();
                    MainWindowVM = null;
                    MainWindow2VM = null;
                    MainWindow3VM = null;
                    IsShowPatientEnabled = false;
                }                  

            });
                      
        }
        #endregion

        #region ExportPDFCommand
        public ICommand ExportPDFCommand
        {
            get;
            set;
        }
        /// <summary>
        /// Does no drawing itself. The report is built in ExportPDFCallback once the patient data
        /// service supplies the patient.
        /// </summary>
        private void ExportPDF()
        {
            _patientDataService.GetData(ExportPDFCallback);
        }
        #endregion


        #region SelectSaveDirectoryCommand
        public ICommand SelectSaveDirectoryCommand
        {
            get;
            set;
        }
        /// <summary>
        /// Uses the Windows Forms folder picker. Cancel or close leaves SelectedSaveDirectory as it
        /// was, and the using block disposes the dialog.
        /// </summary>
        private void SelectSaveDirectory()
        {
            using (var fbd = new FolderBrowserDialog())
            {
                DialogResult result = fbd.ShowDialog();
                if (result == DialogResult.OK)
                {
                    SelectedSaveDirectory = fbd.SelectedPath;
                }
            }
            
          
        }
        #endregion

        #region ShowPatientDetailsCommand
        public ICommand ShowPatientDetailsCommand
        {
            get;
            set;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Builds a two-page PDF. The first page shows the title block, a summary table for the
        /// best test and that test's chart. The second page shows the title block, one row per test
        /// and a chart of all tests. Any exception during the build is caught and shown in the
        /// snackbar instead of being thrown.
        /// </summary>
        private void ExportPDFCallback(PatientData patient, Exception ex)
        {
            try
            {

                // The export goes ahead only if the service holds at least one test in memory.
                if (_patientDataService.TestsInMemoryCount() > 0)
                {

                    PdfDocument document = new PdfDocument();

                    PdfPage pdfPage = document.AddPage();

                    int bestTestIndex = 0;

                    // The chart uses the first test flagged best and not deleted, counting deleted
                    // tests in the index. With none, the index ends at Count and the chart is empty.
                    foreach (TestResults result in patient.TestResults)
                    {
                        if (result.IsBestTest && !result.IsDeleted) break;
                        bestTestIndex++;
                    }

                    int findMax = 0;

                    // Charts only the best test found above. An index equal to Count means no test
                    // qualified, and an empty series collection is used.
                    SeriesCollection seriesCollection = bestTestIndex < patient.TestResults.Count ? ChartHelper.GenerateGraph(patient.TestResults[bestTestIndex]) : new SeriesCollection();

                    // Sets the X axis maximum from the sample count. For example, 50 samples give
                    // 2, 80 give 4 and 120 give 6. With no best test the maximum stays at 2.
                    if (bestTestIndex == patient.TestResults.Count || patient.TestResults[bestTestIndex].data.Count <= 50) findMax = 2;
                    else if (patient.TestResults[bestTestIndex].data.Count <= 100) findMax = 4; else findMax = 6;

                    // Animations are disabled so the chart is rendered at its final state when
                    // captured to a bitmap below. The width leaves 5 units of margin against the
                    // page width.
                    CartesianChart chart = new CartesianChart
                    {
                        DisableAnimations = true,
                        Width = pdfPage.Width - 5,
                        Height = 300,
                        Series = seriesCollection,
                        LegendLocation = LegendLocation.Top,
                        AxisX = new AxesCollection { new LiveCharts.Wpf.Axis { Title = LocalizationProvider.GetLocalizedValue<string>("graphTime"), MaxValue = findMax } },
                        AxisY = new AxesCollection { new LiveCharts.Wpf.Axis { Title = LocalizationProvider.GetLocalizedValue<string>("lblGraphTitle") } }

                    };


                    // Puts all tests in one chart. The X axis maximum is then chosen from the
                    // longest series.
                    SeriesCollection seriesCollection1 = ChartHelper.GenerateMultiGraph(patient.TestResults);

                    int longestRunTest = 0;

                    // Keeps the largest Values.Count. For series of 40, 120 and 90 points the
                    // result is 120, which gives a maximum of 6 below.
                    foreach (LineSeries series in seriesCollection1)
                    {
                        if (series.Values.Count > longestRunTest)
                        {
                            longestRunTest = series.Values.Count;
                        }

                    }

                    if (longestRunTest <= 50) findMax = 2;
                    else if (longestRunTest <= 100) findMax = 4;
                    else findMax = 6;

                    CartesianChart chart2 = new CartesianChart
                    {
                        DisableAnimations = true,
                        Width = pdfPage.Width - 5,
                        Height = 300,
                        Series = seriesCollection1,
                        LegendLocation = LegendLocation.Top,
                        AxisX = new AxesCollection { new LiveCharts.Wpf.Axis { Title = LocalizationProvider.GetLocalizedValue<string>("graphTime"), MaxValue = findMax } },
                        AxisY = new AxesCollection { new LiveCharts.Wpf.Axis { Title = LocalizationProvider.GetLocalizedValue<string>("lblGraphTitle") } }
                    };

                    /// Set visual to fit in PDF page


                    /// First graph page

                    Viewbox viewbox = new Viewbox();
                    // The chart is built in code and never shown on screen, so measure, arrange
                    // and update are run by hand before rendering. The bitmap size below is read
                    // from ActualWidth and ActualHeight after this layout pass.
                    viewbox.Child = chart;

                    viewbox.Measure(chart.RenderSize);
                    viewbox.Arrange(new Rect(new System.Windows.Point(0, 0), chart.RenderSize));
                    chart.Update(true, true);
                    viewbox.UpdateLayout();


                    Viewbox viewbox2 = new Viewbox();
                    viewbox2.Child = chart2;

                    viewbox2.Measure(chart2.RenderSize);
                    viewbox2.Arrange(new Rect(new System.Windows.Point(0, 0), chart2.RenderSize));
                    chart2.Update(true, true);
                    viewbox2.UpdateLayout();

                    // Equals 300 / 96. WPF units are 1/96 inch, so a bitmap declared at 300 dpi
                    // needs this many pixels per unit to keep the chart's physical size.
                    double scaleValue = 3.125;

                    PngBitmapEncoder encoder = new PngBitmapEncoder();                    

                    // For a chart 590 units wide and 300 high, the bitmap is 1844 by 938 pixels,
                    // since Convert.ToInt32 rounds 1843.75 up and rounds 937.5 to the even 938.
                    RenderTargetBitmap targetBitmap = new RenderTargetBitmap(System.Convert.ToInt32(chart.ActualWidth * scaleValue), System.Convert.ToInt32(chart.ActualHeight * scaleValue), 300d, 300d, PixelFormats.Pbgra32);

                    targetBitmap.Render(chart);
                    var frame = BitmapFrame.Create(targetBitmap);
                    encoder.Frames.Add(frame);

                    PngBitmapEncoder encoder2 = new PngBitmapEncoder();

                    RenderTargetBitmap targetBitmap2 = new RenderTargetBitmap(System.Convert.ToInt32(chart2.ActualWidth * scaleValue), System.Convert.ToInt32(chart2.ActualHeight * scaleValue), 300d, 300d, PixelFormats.Pbgra32);
                    targetBitmap2.Render(chart2);
                    var frame2 = BitmapFrame.Create(targetBitmap2);
                    encoder2.Frames.Add(frame2);
                    
                    // All first-page drawing goes through this graphics object. The title block
                    // fills y 10 to about 120, and the body starts at y 140.
                    XGraphics gfx = XGraphics.FromPdfPage(pdfPage);
                    XFont font = new XFont("Verdana", 10, XFontStyle.Regular);

                    RenderPDFPageTitle(patient, gfx, pdfPage);

                    gfx.DrawString(String.Format(LocalizationProvider.GetLocalizedValue<string>("graphBestTest"),  patient.ID, patient.FirstName, patient.LastName), font, XBrushes.Black,
                          new XRect(0, 140, pdfPage.Width, 10), XStringFormats.TopCenter);

                    // Summary table of five 15-unit rows starting at y 160. The rows are the
                    // header, the test type row, MRPD, MRR and the quality check.
                    XRect tableRect = new XRect(10, 160, pdfPage.Width - 20, 75);

                    // Six equal columns. For a page 600 wide, the table is 580 wide and each
                    // column about 96.7.
                    Double blockWidth = tableRect.Width / 6;

                    XRect blockRect = new XRect(10, 160, pdfPage.Width - 20, 15);

                    // Fills the whole first column blue, matching the blue header row, so the row
                    // labels are drawn in white on blue.
                    XRect longBlockRect = new XRect(10, 160, blockWidth, 75);
                    XFont strFormat = new XFont("Verdana", 10);
                    XBrush blackBrush = XBrushes.Black;

                    XStringFormat xStringFormat = new XStringFormat();

                    var whiteBrush = XBrushes.White;
                    var blueBrush = new XSolidBrush(XColor.FromArgb(0xFF1E88E5));
                    var goldBrush = new XSolidBrush(XColor.FromKnownColor(XKnownColor.Gold));
                    var limeGreenBrush = new XSolidBrush(XColor.FromKnownColor(XKnownColor.LimeGreen));

                    gfx.DrawRectangle(XPens.Black, tableRect);
                    gfx.DrawRectangle(XPens.Transparent, blueBrush, blockRect);
                    gfx.DrawRectangle(XPens.Transparent, blueBrush, longBlockRect);

                    // Only the first column divider runs the full 75 units. The other dividers
                    // stop at 60, which merges the quality check row into one wide cell after the
                    // label.
                    gfx.DrawLine(XPens.Black, 10 + blockWidth, tableRect.Y, 10 + blockWidth, tableRect.Y + 75);

                    gfx.DrawLine(XPens.Black, 10 + (blockWidth * 2), tableRect.Y, 10 + (blockWidth * 2), tableRect.Y + 60);
                    gfx.DrawLine(XPens.Black, 10 + (blockWidth * 3), tableRect.Y, 10 + (blockWidth * 3), tableRect.Y + 60);
                    gfx.DrawLine(XPens.Black, 10 + (blockWidth * 4), tableRect.Y, 10 + (blockWidth * 4), tableRect.Y + 60);
                    gfx.DrawLine(XPens.Black, 10 + (blockWidth * 5), tableRect.Y, 10 + (blockWidth * 5), tableRect.Y + 60);

                    // Row separators every 15 units split the table into its five rows.
                    gfx.DrawLine(XPens.Black, (tableRect.X), tableRect.Y + 15, (tableRect.X + tableRect.Width), tableRect.Y + 15);
                    gfx.DrawLine(XPens.Black, (tableRect.X), tableRect.Y + 30, (tableRect.X + tableRect.Width), tableRect.Y + 30);
                    gfx.DrawLine(XPens.Black, (tableRect.X), tableRect.Y + 45, (tableRect.X + tableRect.Width), tableRect.Y + 45);
                    gfx.DrawLine(XPens.Black, (tableRect.X), tableRect.Y + 60, (tableRect.X + tableRect.Width), tableRect.Y + 60);



                    // The table uses the test flagged best and not deleted. If several qualify,
                    // the last one wins. With none, the table shows no values.
                    TestResults bestTest = null;

                    foreach (TestResults result in patient.TestResults)
                    {
                        if (result.IsBestTest && !result.IsDeleted)
                        {
                            bestTest = result;
                        }
                    }

             

                    // Every header and value string below is centred in its cell using this
                    // format.
                    xStringFormat.Alignment = XStringAlignment.Center;
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblIndices"), strFormat, whiteBrush, new XRect(10, tableRect.Y + 1, blockWidth, 15), xStringFormat);
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblValue"), strFormat, whiteBrush, new XRect(10 + blockWidth, tableRect.Y, blockWidth, 15), xStringFormat);
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblMinPredicted"), strFormat, whiteBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 1, blockWidth, 15), xStringFormat);
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblPredicted"), strFormat, whiteBrush, new XRect(10 + (blockWidth * 3), tableRect.Y + 1, blockWidth, 15), xStringFormat);
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblMaxPredicted"), strFormat, whiteBrush, new XRect(10 + (blockWidth * 4), tableRect.Y + 1, blockWidth, 15), xStringFormat);
                    gfx.DrawString("% " + LocalizationProvider.GetLocalizedValue<string>("lblPredicted"), strFormat, whiteBrush, new XRect(10 + (blockWidth * 5), tableRect.Y + 1, blockWidth, 15), xStringFormat);



                    // The first data row is labelled by the best test's type. With no best test,
                    // or type UNKNOWN, the label cell stays empty.
                    switch (bestTest?.TestType)
                    {
                        case TestType.MEP:
                            gfx.DrawString("MEP", strFormat, whiteBrush, new XRect(10, tableRect.Y + 16, blockWidth, 15), xStringFormat);
                            break;
                        case TestType.MIP:
                            gfx.DrawString("MIP", strFormat, whiteBrush, new XRect(10, tableRect.Y + 16, blockWidth, 15), xStringFormat);
                            break;

                        case TestType.SNIP:
                            gfx.DrawString("SNIP", strFormat, whiteBrush, new XRect(10, tableRect.Y + 16, blockWidth, 15), xStringFormat);
                            break;

                        case TestType.UNKNOWN:
                            break;

                    }


                    gfx.DrawString("MRPD", strFormat, whiteBrush, new XRect(10, tableRect.Y + 31, blockWidth, 15), xStringFormat);
                    gfx.DrawString("MRR", strFormat, whiteBrush, new XRect(10, tableRect.Y + 46, blockWidth, 15), xStringFormat);
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblQualityCheck"), strFormat, whiteBrush, new XRect(10, tableRect.Y + 61, blockWidth, 15), xStringFormat);

                    // Only the test type row gets measured values, all in the best test's columns:
                    // average pressure, min, predicted, max and % predicted.
                    if (null != bestTest)
                    {
                        gfx.DrawString(bestTest.AveragePressure.ToString("0"), strFormat, blackBrush, new XRect(10 + (blockWidth), tableRect.Y + 16, blockWidth, 15), xStringFormat);
                        gfx.DrawString(bestTest.MRPD.ToString("0"), strFormat, blackBrush, new XRect(10 + (blockWidth), tableRect.Y + 31, blockWidth, 15), xStringFormat);
                        gfx.DrawString(bestTest.MRR.ToString("0.0"), strFormat, blackBrush, new XRect(10 + (blockWidth), tableRect.Y + 46, blockWidth, 15), xStringFormat);

                        // A MinPredicted of exactly 0 is shown as N/A rather than 0. MaxPredicted
                        // below follows the same rule.
                        if (bestTest.MinPredicted == 0)
                        {
                            gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 16, blockWidth, 15), xStringFormat);
                        }
                        else
                        {
                            gfx.DrawString(bestTest.MinPredicted.ToString("0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 16, blockWidth, 15), xStringFormat);
                        }
                        gfx.DrawString(bestTest.Predicted.ToString("0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 3), tableRect.Y + 16, blockWidth, 15), xStringFormat);

                        if (bestTest.MaxPredicted == 0)
                        {
                            gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 4), tableRect.Y + 16, blockWidth, 15), xStringFormat);
                        }
                        else
                        {
                            gfx.DrawString(bestTest.MaxPredicted.ToString("0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 4), tableRect.Y + 16, blockWidth, 15), xStringFormat);
                        }

                        gfx.DrawString(bestTest.PredictedPercentage.ToString("0.0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 5), tableRect.Y + 16, blockWidth, 15), xStringFormat);
                    }

                    // The MRPD and MRR rows have no predicted values, so their four columns after
                    // the value always show N/A.
                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 31, blockWidth, 15), xStringFormat);
                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 3), tableRect.Y + 31, blockWidth, 15), xStringFormat);
                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 4), tableRect.Y + 31, blockWidth, 15), xStringFormat);
                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 5), tableRect.Y + 31, blockWidth, 15), xStringFormat);

                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 46, blockWidth, 15), xStringFormat);
                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 3), tableRect.Y + 46, blockWidth, 15), xStringFormat);
                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 4), tableRect.Y + 46, blockWidth, 15), xStringFormat);
                    gfx.DrawString("N/A", strFormat, blackBrush, new XRect(10 + (blockWidth * 5), tableRect.Y + 46, blockWidth, 15), xStringFormat);

                    // The quality text is shown only when at least three tests are in range. This
                    // count covers every test, including deleted ones; otherwise a dashed
                    // placeholder is drawn.
                    if (patient.TestResults.Where(tr => tr.InRange).Count() >= 3)
                    {
                        gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("graphQualityCheck"), strFormat, blackBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 61, blockWidth, 15), xStringFormat);
                    }
                    else
                    {
                        gfx.DrawString("-------------------------------", strFormat, blackBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 61, blockWidth, 15), xStringFormat);
                    }
                    

                    // The predicted set label comes from the first test in the list, not the best
                    // test.
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("graphPredictedSet") + ": " + patient.TestResults[0].SubTestType, strFormat, blackBrush, new XRect(0, 240, pdfPage.Width, 10), XStringFormats.TopCenter);

                    // The best-test chart is turned into PNG bytes in memory so PdfSharp can load
                    // it as an image.
                    MemoryStream memoryStream = new MemoryStream();
                    encoder.Save(memoryStream);

                    XImage image = XImage.FromStream(memoryStream);

                    // Centred horizontally by splitting the leftover page width equally on both
                    // sides, with its top at y 280.
                    gfx.DrawImage(image, (pdfPage.Width - image.Size.Width) / 2, 280);

                    double temp = 280 + image.Size.Height + 60;

                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblDoctorName") + " " + patient.DoctorName, font, XBrushes.Black,
                       new XRect(25, temp, pdfPage.Width, 10), XStringFormats.TopLeft);

                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("graphSignature") + ": ", font, XBrushes.Black,
                  new XRect(25, temp+25, pdfPage.Width, 10), XStringFormats.TopLeft);

                gfx.DrawLine(XPens.Black, 90, temp + 35, 260, temp + 35);


                    // Starts the second page with a new graphics object and repeats the title
                    // block before the all-tests table.
                    pdfPage = document.AddPage();

                    gfx = XGraphics.FromPdfPage(pdfPage);

                    RenderPDFPageTitle(patient, gfx, pdfPage);

               
                    gfx.DrawString(String.Format(LocalizationProvider.GetLocalizedValue<string>("graphAllTests"),  patient.ID, patient.FirstName, patient.LastName), font, XBrushes.Black,
                        new XRect(0, 140, pdfPage.Width, 10), XStringFormats.TopCenter);


                    // One header row plus one 15-unit row per test. For example, 4 tests give a
                    // height of 75.
                    tableRect = new XRect(10, 160, pdfPage.Width - 20, (patient.TestResults.Count * 15) + 15);

                    // Five columns: test number, pressure value, MRPD, MRR and % predicted.
                    blockWidth = tableRect.Width / 5;
                    blockRect = new XRect(10, 160, tableRect.Width, 15);

                    gfx.DrawRectangle(XPens.Black, tableRect);
                    gfx.DrawRectangle(XPens.Transparent, blueBrush, blockRect);
                  

                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("gfxTestNo") + ".", strFormat, whiteBrush, new XRect(10, tableRect.Y + 1, blockWidth, 15), xStringFormat);

                    // The pressure column header uses the best test's type, as on page one, and
                    // stays blank if no best test exists.
                    switch (bestTest?.TestType)
                    {
                        case TestType.MEP:
                            gfx.DrawString("MEP", strFormat, whiteBrush, new XRect(10 + blockWidth, tableRect.Y, blockWidth, 15), xStringFormat);
                            break;
                        case TestType.MIP:
                            gfx.DrawString("MIP", strFormat, whiteBrush, new XRect(10 + blockWidth, tableRect.Y, blockWidth, 15), xStringFormat);
                            break;

                        case TestType.SNIP:
                            gfx.DrawString("SNIP", strFormat, whiteBrush, new XRect(10 + blockWidth, tableRect.Y, blockWidth, 15), xStringFormat);
                            break;

                        case TestType.UNKNOWN:
                            break;

                    }

                    

                    gfx.DrawString("MRPD", strFormat, whiteBrush, new XRect(10 + (blockWidth * 2), tableRect.Y + 1, blockWidth, 15), xStringFormat);
                    gfx.DrawString("MRR", strFormat, whiteBrush, new XRect(10 + (blockWidth * 3), tableRect.Y + 1, blockWidth, 15), xStringFormat);
                    gfx.DrawString("% " + LocalizationProvider.GetLocalizedValue<string>("lblPredicted"), strFormat, whiteBrush, new XRect(10 + (blockWidth * 4), tableRect.Y + 1, blockWidth, 15), xStringFormat);

                    // tempIndex numbers the rows from 1, so row n's top is at tableRect.Y + 15n.
                    // After the loop, tempY holds the last row's top, which places the chart
                    // below.
                    double tempY = 0;
                    int tempIndex = 1;

                    foreach (TestResults result in patient.TestResults)
                    {
                        // For the third test, tempIndex is 3 and the row top is 160 + 45 = 205.
                        tempY = tableRect.Y + (tempIndex * 15);
                        XRect tempRect = new XRect(10, tempY, blockWidth, 15);

                        gfx.DrawRectangle(XPens.Transparent, blueBrush, tempRect);

                        tempRect = new XRect(10 + blockWidth, tempY, tableRect.Width - blockWidth, 15);

                        // Gold marks the best test, checked before InRange and whether or not the
                        // test is deleted. Lime green marks other in-range tests, and any
                        // remaining row is left unfilled.
                        if (result.IsBestTest) gfx.DrawRectangle(XPens.Transparent, goldBrush, tempRect);
                         else if (result.InRange) gfx.DrawRectangle(XPens.Transparent, limeGreenBrush, tempRect);

                        gfx.DrawLine(XPens.Black, 10 + blockWidth, tempY, 10 + blockWidth, tempY + 15);

                        gfx.DrawLine(XPens.Black, 10 + (blockWidth * 2), tempY, 10 + (blockWidth * 2), tempY + 15);
                        gfx.DrawLine(XPens.Black, 10 + (blockWidth * 3), tempY, 10 + (blockWidth * 3), tempY + 15);
                        gfx.DrawLine(XPens.Black, 10 + (blockWidth * 4), tempY, 10 + (blockWidth * 4), tempY + 15);
                        

                        gfx.DrawLine(XPens.Black, (tableRect.X), tempY, (tableRect.X + tableRect.Width), tempY);

                        // Every test keeps its numbered row, so numbering matches list position
                        // even for deleted tests.
                        gfx.DrawString("Test " + tempIndex, strFormat, whiteBrush, new XRect(10, tempY, blockWidth, 15), xStringFormat);
                       

                        // Deleted tests keep their label and shading but show no values.
                        if (!result.IsDeleted)
                        {
                            gfx.DrawString(result.AveragePressure.ToString("0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 1), tempY, blockWidth, 15), xStringFormat);
                            gfx.DrawString(result.MRPD.ToString("0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 2), tempY, blockWidth, 15), xStringFormat);
                            gfx.DrawString(result.MRR.ToString("0.0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 3), tempY, blockWidth, 15), xStringFormat);
                            gfx.DrawString(result.PredictedPercentage.ToString("0.0"), strFormat, blackBrush, new XRect(10 + (blockWidth * 4), tempY, blockWidth, 15), xStringFormat);
                        }

                        

                        tempIndex++;
                    }

                    MemoryStream memoryStream2 = new MemoryStream();
                    encoder2.Save(memoryStream2);

                    XImage image2 = XImage.FromStream(memoryStream2);

                    // The all-tests chart goes 30 units below the top of the last table row,
                    // centred like the first chart, so longer test lists push it down the page.
                    gfx.DrawImage(image2, (pdfPage.Width - image2.Size.Width) / 2, tempY + 30);
                     temp = tempY + image2.Size.Height + 60;


                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("lblDoctorName") + " " + patient.DoctorName, font, XBrushes.Black,
                     new XRect(25, temp, pdfPage.Width, 10), XStringFormats.TopLeft);
                    gfx.DrawString(LocalizationProvider.GetLocalizedValue<string>("graphSignature") + ": ", font, XBrushes.Black,
                  new XRect(25, temp+25, pdfPage.Width, 10), XStringFormats.TopLeft);

                 
                    gfx.DrawLine(XPens.Black, 90 , temp + 35, 260, temp + 35);

                    // The file name is the patient ID plus the current local time in day,
                    // abbreviated month (culture-dependent), two-digit year and
                    // underscore-separated hours, minutes and seconds. A second export within the
                    // same second gives the same path.
                    string name = SelectedSaveDirectory + "\\" + patient.ID + "_" + DateTime.Now.ToString("ddMMMyy_HH_mm_ss") + ".pdf";
                  

                    // Writes the PDF to disk. The saved path is then reported in the snackbar.
                    document.Save(name);

                    SnackbarMessageQueue.Enqueue(LocalizationProvider.GetLocalizedValue<string>("msgPDFFileSavedAs") + " " + name);
                } else
                {
                    Console.WriteLine("BEEP");
                    // Taken when no tests are in memory. No document is created.
                    SnackbarMessageQueue.Enqueue(LocalizationProvider.GetLocalizedValue<string>("msgCanNotExportNoTestsLoaded"));
                }
            } catch (Exception exc)
            {
                // Catches failures from chart rendering, drawing or saving, and shows the
                // exception text after the localized error prefix.
                SnackbarMessageQueue.Enqueue(LocalizationProvider.GetLocalizedValue<string>("msgErrorExportingFile") + " " + exc.Message.ToString());
            }
           

        }


        /// <summary>
        /// Draws the shared header on any page. It shows the organisation in 16 pt at y 10, then
        /// three 10 pt lines of patient details at y 50, 70 and 90, each centred across the full
        /// page width.
        /// </summary>
        private void RenderPDFPageTitle(PatientData patient, XGraphics gfx, PdfPage pdfPage)
        {
            XFont font = new XFont("Verdana", 16, XFontStyle.Regular);
            XBrush blackBrush = XBrushes.Black;

            gfx.DrawString(String.Format("{0}", patient.Organisation), font, blackBrush,
                      new XRect(0, 10, pdfPage.Width, 10), XStringFormats.TopCenter);

            font = new XFont("Verdana", 10, XFontStyle.Regular);

            gfx.DrawString(String.Format(LocalizationProvider.GetLocalizedValue<string>("graphPatientId") + ": " + patient.ID + "    "
                + LocalizationProvider.GetLocalizedValue<string>("lblFirstName") + " " + patient.FirstName + "    " + LocalizationProvider.GetLocalizedValue<string>("lblLastName") + " " + patient.LastName), font, blackBrush,
                        new XRect(0, 50, pdfPage.Width, 10), XStringFormats.TopCenter);

            gfx.DrawString(String.Format(String.Format("{0} {1}    {2} {3}    {4}: {5}", LocalizationProvider.GetLocalizedValue<string>("lblGender"), patient.Gender, LocalizationProvider.GetLocalizedValue<string>("lblDateOfBirth"), patient.DoB.ToShortDateString(), LocalizationProvider.GetLocalizedValue<string>("graphAge"), patient.Age)), font, blackBrush,
                        new XRect(0, 70, pdfPage.Width, 10), XStringFormats.TopCenter);

            gfx.DrawString(String.Format(String.Format("{0} {1}    {2} {3}    {4} {5}", LocalizationProvider.GetLocalizedValue<string>("lblHeight"), patient.Height, LocalizationProvider.GetLocalizedValue<string>("lblWeight"), patient.Weight, LocalizationProvider.GetLocalizedValue<string>("lblSmokingInfo"), patient.SmokingInfo)), font, blackBrush,
                        new XRect(0, 90, pdfPage.Width, 10), XStringFormats.TopCenter);

            // Prints the time the PDF is generated, using the current culture's default DateTime
            // format, not a time stored with the tests.
            gfx.DrawString(String.Format("Date of Test: {0}", System.DateTime.Now), font, blackBrush,
                     new XRect(0, 110, pdfPage.Width, 10), XStringFormats.TopCenter);
        }

        #endregion

        /// <summary>
        /// base.Cleanup unregisters this instance from the messenger, ending the three
        /// subscriptions made in the constructor. The child panes are not cleaned up here.
        /// </summary>
        public override void Cleanup()
        {
            Console.WriteLine("MAIN VIEW MODEL CLEAN UP");
            base.Cleanup();          
        }

    }
}
