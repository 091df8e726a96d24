/*
 * Drives a seat-booking page: a site map of building outlines leads to floor plans, where each
 * seat is drawn as a colored square by how its bookings meet a chosen date range, and the user
 * picks up to three seats to submit. Seat entries come either from a built-in JSON list or from a
 * web download, and land in _bookingList, which DrawBooking reads after each floor or date change.
 * _currentCanvas names the canvas, map or floor, that DrawDaigram, the ImageOpened sizing and the
 * zoom methods act on, so the Show methods set it before they load an image or resize. Picks are
 * kept in _myBooking, shown in a three-row table and as check boxes over the seats, and sent as
 * form-encoded JSON through a chain of asynchronous request callbacks that finish on the UI
 * thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace BelteVia
{
    public partial class MainPage : UserControl
    {
        #region private variables

        /// <summary>
        /// Fill for a building outline while the pointer is over it; MouseLeavePolygon puts back
        /// _polygonColor, whatever fill the outline had before.
        /// </summary>
        private Color _polygonHightColor = Color.FromArgb(255, 0, 255, 0); //lime
        private Color _polygonColor = Color.FromArgb(255, 0, 0, 255); //blue

        /// <summary>
        /// Seat fills chosen in DrawBooking: lime for free and red for taken over the whole range;
        /// _silver is the seat border and _aliceBlue the resting background of the table's cancel
        /// labels.
        /// </summary>
        private Color _lime = Color.FromArgb(255, 0, 255, 0); //lime
        private Color _red = Color.FromArgb(255, 255, 0, 0); //red
        private Color _silver = Color.FromArgb(255, 192, 192, 192); //Sliver
        private Color _aliceBlue = Color.FromArgb(255, 240, 248, 255);

        /// <summary>
        /// Set by ShowFloorCanvas from the clicked outline's Tag; together with _currentFloor, the
        /// floor combo index, it picks the floor image and the seats that DrawBooking draws.
        /// </summary>
        private string _currentBuilding = "";
        private int _currentFloor = 0;

        /// <summary>
        /// The image being loaded and the brush that paints it as the canvas background;
        /// DrawDaigram keeps the brush and swaps only the image.
        /// </summary>
        private BitmapImage _daigram = null;
        private ImageBrush _daigramBrush = null;

        /// <summary>
        /// Either cvMap or cvFloor; the diagram, the ImageOpened sizing and every zoom step act on
        /// this canvas, so ShowMapCanvas and ShowFloorCanvas set it first.
        /// </summary>
        private Canvas _currentCanvas = null;

        /// <summary>
        /// Created on the first non-demo load and then reused, so its completion handler is
        /// attached only once.
        /// </summary>
        private WebClient _downloader = null;
        private Uri _serviceUri = null;

        /// <summary>
        /// Every seat entry from the data source; a seat code can appear in several entries, one
        /// per existing booking. DrawBooking draws from it and CancelBooking clears Selected on it.
        /// </summary>
        private List<SeatBooking> _bookingList = new List<SeatBooking>();

        /// <summary>
        /// Rebuilt by each DrawBooking: codes of seats free for the chosen range, and codes taken
        /// for all of it. Partly free seats go in neither list. A code can land in both, which
        /// CleanAvailableSeat settles as taken.
        /// </summary>
        private List<string> _availableSeat = new List<string>();
        private List<string> _unavailableSeat = new List<string>();
        /// <summary>
        /// The user's own picks, at most three as CanAddNewBooking enforces; RefreshMyBooking shows
        /// them in the table and SubmitBooking sends them.
        /// </summary>
        private List<SeatBooking> _myBooking = new List<SeatBooking>();

        /// <summary>
        /// Canvas size at 100% zoom, saved when an image opens; the zoom methods scale the parent
        /// canvas from these values.
        /// </summary>
        private double _daigramOriginalWidth = 0;
        private double _daigramOriginalHeight = 0;

        #endregion pravite variables

        public MainPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Loads seat data, sets the date pickers, wires the map outlines and shows the map. In
        /// demo mode _bookingList is filled at once; otherwise it fills when the download
        /// completes.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            _currentCanvas = cvMap;
            GetSeatData();

            //Setup Date
            DateTime now = DateTime.Now.Date;
            // DisplayDateStart keeps days before today out of both calendars; the default range
            // runs from today to a week later.
            dpBegin.DisplayDateStart = now;
            dpBegin.SelectedDate = now;
            dpEnd.DisplayDateStart = now;
            dpEnd.SelectedDate = now.AddDays(7);

            //Setup polygon event
            foreach (UIElement polygon in cvMap.Children)
            {
                Polygon p = polygon as Polygon;
                if (polygon != null)
                {
                    // Handlers go on every child; each handler casts its sender to Polygon and
                    // returns on anything else.
                    polygon.MouseEnter += new MouseEventHandler(MouseEnterPolygon);
                    polygon.MouseLeave += new MouseEventHandler(MouseLeavePolygon);
                    polygon.MouseLeftButtonUp += new MouseButtonEventHandler(ClickPolygon);
                }
            }

            ShowMapCanvas();
        }
        #region bottom event and methods on control bar, include event: comboFloor, btnLarger, btnBackToMap

        // Change Fllor combo
        private void cmbFloor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives -1, as when ShowFloorCanvas empties the combo; there is no
            // floor to show then.
            if (cmbFloor.SelectedIndex < 0)
                return;
            _currentFloor = cmbFloor.SelectedIndex;
            ShowFloorDetail(_currentBuilding, _currentFloor);
        }

        //btnSmaller
        private void btnSmaller_Click(object sender, RoutedEventArgs e)
        {
            // Each button step is 10 percentage points of zoom, checked against the 70 to 200
            // percent range in ResizeCanvas(int).
            ResizeCanvas(-10);
        }

        //btnLarger
        private void btnLarger_Click(object sender, RoutedEventArgs e)
        {
            ResizeCanvas(+10);
        }
        // Button Back
        private void btnBackToMap_Click(object sender, RoutedEventArgs e)
        {
            ShowMapCanvas();
        }

        #endregion bottom event and methodson control bar

        #region Canvas Map event and methods

        //Polygon MouseEnter event
        private void MouseEnterPolygon(object sender, MouseEventArgs e)
        {
            Polygon p = sender as Polygon;
            if (p == null)
                return;
            p.SetValue(Shape.FillProperty, new SolidColorBrush(_polygonHightColor));
        }

        private void MouseLeavePolygon(object sender, MouseEventArgs e)
        {
            Polygon p = sender as Polygon;
            if (p == null)
                return;
            p.SetValue(Shape.FillProperty, new SolidColorBrush(_polygonColor));
        }

        #endregion end Canvas Map event and methods

        #region Floor event

        #region Search bar event
        // release data
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            SubmitBooking();
        }

        private void dpEnd_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any date change redraws the current floor, so seat colors and check boxes follow the
            // new range.
            DrawBooking(dpBegin.SelectedDate, dpEnd.SelectedDate, _currentFloor);
        }

        private void dpBegin_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the end lies before the new begin, the end moves to a week after the begin, e.g.
            // begin day 10 with end day 5 gives end day 17; that change also raises
            // dpEnd_SelectedDateChanged and draws again. A comparison with an empty picker is
            // false, so nothing moves then.
            if (dpEnd.SelectedDate < dpBegin.SelectedDate)
                dpEnd.SelectedDate = Convert.ToDateTime(dpBegin.SelectedDate).AddDays(7);
            DrawBooking(dpBegin.SelectedDate, dpEnd.SelectedDate, _currentFloor);
        }

        #endregion Search bar event

        private void ClickPolygon(object sender, MouseButtonEventArgs e)
        {
            Polygon p = sender as Polygon;
            if (p == null)
                return;
            // Tag holds the building code used in the floor label and image file names; every
            // building opens at floor index 0.
            string building = p.Tag.ToString();
            ShowFloorCanvas(building, 0);
        }

        #endregion Floor event

        #region canvas function and method

        /// <summary>
        /// Switches to the site map: hides the floor view, search bar and booking table, disables
        /// Back, points _currentCanvas at cvMap, resets zoom to 100% and loads the site image.
        /// </summary>
        private void ShowMapCanvas()
        {
            //Hide cvesponde Control
            svFloor.Visibility = Visibility.Collapsed;
            gdSearchBar.Visibility = Visibility.Collapsed;
            spBookingTable.Visibility = Visibility.Collapsed;

            //Active button map
            svMap.Visibility = Visibility.Visible;
            cvResizeMap.Visibility = Visibility.Visible;
            cvMap.Visibility = Visibility.Visible;

            btnBackToMap.IsEnabled = false;

            labCoordinate.Visibility = Visibility.Collapsed;
            _currentCanvas = cvMap;

            // Opacity 0 hides the floor label and combo while they keep their place in the layout.
            labFloor.Opacity = 0;
            cmbFloor.Opacity = 0;

            // This reset scales the parent by the baseline of the last opened image until the new
            // image's ImageOpened replaces it; on first load that baseline is still 0.
            ResizeCanvas(1d);
            DrawDaigram("Images/Garberio.png");
        }

        private void ShowFloorCanvas(string building, int floor)
        {
            // Only "ARHK" refills the floor combo; setting its index to 0 raises
            // cmbFloor_SelectionChanged, which loads the floor image and draws the seats through
            // ShowFloorDetail.
            _currentBuilding = building;
            _currentCanvas = cvFloor;

            //Show cvesponde Control
            labFloor.Opacity = 1;
            cmbFloor.Opacity = 1;

            ResizeCanvas(1d);
            labFloor.Content = String.Format("Building: {0}  Floor: ", _currentBuilding);
            labCoordinate.Visibility = Visibility.Visible;
            if (building == "ARHK")
            {
                cmbFloor.Items.Clear();
                cmbFloor.Items.Add("Ground Floor");
                cmbFloor.Items.Add("2nd Floor");
                cmbFloor.Items.Add("3rd Floor");
                cmbFloor.Items.Add("4th Floor");
                cmbFloor.Items.Add("5th Floor");
                cmbFloor.Items.Add("6th Floor");
                cmbFloor.SelectedIndex = 0;
            }

            //Active button map
            svMap.Visibility = Visibility.Collapsed;
            gdSearchBar.Visibility = Visibility.Visible;
            svFloor.Visibility = Visibility.Visible;
            cvResizeFloor.Visibility = Visibility.Visible;
            cvFloor.Visibility = Visibility.Visible;

            btnBackToMap.IsEnabled = true;

            spBookingTable.Visibility = Visibility.Visible;
        }

        private void ShowFloorDetail(string building, int floor)
        {
            _currentBuilding = building;
            // Image path comes from building and floor index, e.g. building ARHK and floor 2 give
            // Images/ARHK_2.png; the seats for the same floor are then drawn over it.
            string imagePath = String.Format("Images/{0}_{1}.png", building, floor);
            DrawDaigram(imagePath);
            DrawBooking(dpBegin.SelectedDate, dpEnd.SelectedDate, floor);
        }

        private void DrawDaigram(string imagePath)
        {
            // The brush is created once and kept; only its ImageSource changes.
            if (_daigramBrush == null)
            {
                _daigramBrush = new ImageBrush();
            }
            if (_daigram != null)
            {
                // Unhooks the old image first, so a late ImageOpened from it cannot resize the
                // canvas for the new one.
                _daigram.ImageOpened -= new EventHandler<RoutedEventArgs>(FloorDaigram_ImageOpened);
                _daigramBrush.ImageSource = null;
                _daigram = null;
            }
            _daigram = new BitmapImage(new Uri(imagePath, UriKind.Relative));
            _daigramBrush.ImageSource = _daigram;
            // The pixel size is only known once the image has opened, so sizing waits for
            // FloorDaigram_ImageOpened.
            _daigram.ImageOpened += new EventHandler<RoutedEventArgs>(FloorDaigram_ImageOpened);
            _currentCanvas.Background = _daigramBrush;
        }

        private void FloorDaigram_ImageOpened(object sender, RoutedEventArgs e)
        {
            // Sizes the canvas to the image in pixels, then makes the parent match it. The
            // sizes saved in the last two lines are the 100% baseline for ResizeCanvas.
            _currentCanvas.Height = _daigram.PixelHeight;
            _currentCanvas.Width = _daigram.PixelWidth;
            Canvas cv = _currentCanvas.Parent as Canvas;
            cv.Height = _currentCanvas.Height;
            cv.Width = _currentCanvas.Width;

            _daigramOriginalHeight = cv.Height;
            _daigramOriginalWidth = cv.Width;
        }

        /// <summary>
        /// Draw seat in each floor.
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="floor"></param>
        private void DrawBooking(DateTime? beginDate, DateTime? endDate, int floor)
        {
            // Clears seats, check boxes and both status lists, then walks the entries ordered by
            // the Begin text, not a parsed date, so entries with no Begin sort first. Only entries
            // on the given floor are drawn, and once a seat code is taken for the whole range its
            // later entries are skipped.
            cvFloor.Children.Clear();
            _availableSeat.Clear();
            _unavailableSeat.Clear();

            foreach (SeatBooking booking in _bookingList.OrderBy(booking => booking.Begin))
            {
                //Access to the CanBeUseSeat field
                if (_unavailableSeat.Contains(booking.SeatCode))
                    continue;
                //Draw the Seats in the floor
                if (booking.Floor != floor)
                {
                    continue;
                }
                //Draw new Seat
                Rectangle rect = new Rectangle();
                rect.Tag = booking;
                // A 22-pixel square placed by its Margin from the canvas's top-left corner.
                rect.Height = 22d;
                rect.Width = 22d;
                rect.HorizontalAlignment = HorizontalAlignment.Left;
                rect.VerticalAlignment = VerticalAlignment.Top;
                SolidColorBrush sliverBrush = new SolidColorBrush(_silver);
                rect.StrokeThickness = 1;
                rect.Stroke = sliverBrush;
                rect.Cursor = Cursors.Hand;
                rect.Opacity = 0.8;
                if (!String.IsNullOrWhiteSpace(booking.Coordinate))
                {
                    // Get the Coordinate from booking object, x, y  e.g. 100, 100
                    string[] coordinate = booking.Coordinate.Split(new char[] { ',' });
                    // e.g. "30,60" gives a left margin of 30 and a top margin of 60; without a
                    // Coordinate the square stays at the corner.
                    rect.Margin = new Thickness(Convert.ToDouble(coordinate[0]), Convert.ToDouble(coordinate[1]), 0, 0);
                }
                // An empty Begin or End stays null; other text is parsed by DateTime.Parse in the
                // current culture.
                DateTime? beginBooking = null;
                if (!string.IsNullOrWhiteSpace(booking.Begin))
                    beginBooking = DateTime.Parse(booking.Begin);
                DateTime? endBooking = null;
                if (!string.IsNullOrWhiteSpace(booking.End))
                    endBooking = DateTime.Parse(booking.End);

                SolidColorBrush brush = new SolidColorBrush();
                rect.Fill = brush;
                string tooltip = "";

                // Comparisons with a null side are false, so an entry with only one of Begin and
                // End falls through to the later tests. Example for a range from day 5 to day 12:
                // a booking from day 13 is lime, from day 1 to day 20 red, from day 1 to day 8
                // yellow.
                if ((!beginBooking.HasValue && !endBooking.HasValue)
                    || (beginBooking > endDate) || (endBooking < beginDate))
                { // Available: start and end empty, never booking, set green
                    brush.Color = _lime;
                    tooltip = "Available";
                    _availableSeat.Add(booking.SeatCode);
                }
                else if ((beginBooking <= beginDate) && (endBooking >= endDate))
                { //Unavailable: the new booking duration is same with exited booking, set red
                    brush.Color = _red;
                    tooltip = string.Format("Booked, {0} ~ {1}.",booking.Begin, booking.End);
                    _unavailableSeat.Add(booking.SeatCode);
                }
                else
                { //Partial available: the new booking duration partial overlap with exited booking, set yellow
                    brush.Color = Colors.Yellow;
                    //Get available time limit
                    if (beginBooking <= beginDate && beginDate <= endBooking)
                        tooltip = "after " + booking.End;
                    else
                        tooltip = "before " + booking.Begin;
                    tooltip = "Partial available, " + tooltip;
                }
                ToolTipService.SetToolTip(rect, tooltip);
                rect.MouseLeftButtonUp += new MouseButtonEventHandler(rect_MouseLeftButtonUp);
                cvFloor.Children.Add(rect);
                // Picks survive the redraw through Selected; their check box comes back only while
                // the seat is still in the available list.
                if (booking.Selected)
                {
                    AddSeatBookingCheckBox(rect, booking);
                }
            }
        }

        // Click event on the seat
        private void rect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on a seat not free for the whole range, red or yellow, only shows who booked
            // it; a picked seat is unpicked; any other seat is picked if the count and overlap
            // checks pass.
            Rectangle rect = sender as Rectangle;
            if (rect == null)
                return;
            SeatBooking booking = rect.Tag as SeatBooking;
            if (booking == null)
                return;

            // Drops codes that are also in the taken list before the membership test.
            CleanAvailableSeat();
            if (!_availableSeat.Contains(booking.SeatCode))
            { //Booked, show a message
                MessageBox.Show(string.Format("Booked by {0} for {1} ~ {2}.", booking.Employee, booking.Begin, booking.End));
            }
            else if (booking.Selected)
            { //Cancel booking, Delete the CheckBox and modify the seat status.
                CancelBooking(booking.SeatCode);
                booking.Selected = false;
            }
            else if (CanAddNewBooking(booking, dpBegin.SelectedDate, dpEnd.SelectedDate))
            {
                //new booking
                AddSeatBookingCheckBox(rect, booking);
                AddNewBooking(booking, dpBegin.SelectedDate, dpEnd.SelectedDate);
                // Selected is set on the seat entry behind the square, so the next DrawBooking
                // restores its check box.
                booking.Selected = true;
            }
        }

        /// <summary>
        /// The box sits 7 pixels right of and below the square's corner and copies its tooltip; its
        /// Tag holds the seat code that CancelBooking and cb_UnChecked match.
        /// </summary>
        private void AddSeatBookingCheckBox(Rectangle rect, SeatBooking booking)
        {
            CleanAvailableSeat();
            if (!_availableSeat.Contains(booking.SeatCode))
                return;
            //Draw new CheckBox
            CheckBox cb = new CheckBox();
            cb.Tag = booking.SeatCode;
            cb.IsChecked = true;
            cb.Margin = new Thickness(rect.Margin.Left + 7, rect.Margin.Top + 7, 0, 0);
            cb.Unchecked += new RoutedEventHandler(cb_UnChecked);
            ToolTipService.SetToolTip(cb, ToolTipService.GetToolTip(rect));
            cvFloor.Children.Add(cb);
        }

        private bool IsOverlapBooking(DateTime begin, DateTime end)
        {
            // Tests the range against each of the user's picks, whatever the seat. Ends count as
            // inside, so a pick from day 1 to day 10 and a new one from day 10 to day 15 overlap.
            // Dates are read back from the short date strings AddNewBooking wrote.
            if (_myBooking.Count == 0)
                return false;
            foreach (SeatBooking booking in _myBooking)
            {
                DateTime existedBegin = Convert.ToDateTime(booking.Begin);
                DateTime existedEnd = Convert.ToDateTime(booking.End);
                if (existedBegin <= end && begin <= existedEnd)
                    return true;
            }
            return false;
        }

        //CheckBox Un-Checked event
        private void cb_UnChecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;
            // Unchecking a box cancels that seat's pick and removes the box.
            CancelBooking(cb.Tag.ToString());
        }

        private void ResizeCanvas(int addedPercentage)
        {
            // Turns the current scale into a whole percentage and adds the step, e.g. scale 1.1
            // with step -10 gives 100. Results from 70 to 200 are applied; outside that only a
            // message shows. A canvas without a ScaleTransform starts from a new one at scale 1.
            if (_currentCanvas == null)
                return;
            ScaleTransform scaleTransform = _currentCanvas.RenderTransform as ScaleTransform;
            if (scaleTransform == null)
                scaleTransform = new ScaleTransform();
            int newSize = Convert.ToInt32(scaleTransform.ScaleX * 100d) + addedPercentage;
            if (newSize <= 69)//Mix size limit 70% size
                MessageBox.Show("It's mix size.");
            else if (newSize >= 201)//Max size limit 200% size
                MessageBox.Show("It's max size.");
            else
                ResizeCanvas(scaleTransform, newSize);
        }

        private void ResizeCanvas(ScaleTransform scale, int newSize)
        {
            // e.g. 110 gives 1.1. RenderTransform does not change layout size, so the parent
            // canvas is resized from the 100% baseline to make the scroll area match the drawn
            // size.
            double calculatedScale = Math.Round(newSize / 100d, 2);
            scale.ScaleX = calculatedScale;
            scale.ScaleY = calculatedScale;
            _currentCanvas.RenderTransform = scale;
            
            Canvas cv = _currentCanvas.Parent as Canvas;
            if (cv != null)
            {
                cv.Height = _daigramOriginalHeight * calculatedScale;
                cv.Width = _daigramOriginalWidth * calculatedScale;
            }
            
            labSize.Content = String.Format(" {0}%", newSize);
        }

        private void ResizeCanvas(double size)
        {
            // Sets an absolute zoom, 1 meaning 100%, with no range check.
            if (_currentCanvas == null)
                return;
            ScaleTransform st = _currentCanvas.RenderTransform as ScaleTransform;
            if (st == null)
                st = new ScaleTransform();
            ResizeCanvas(st, Convert.ToInt32(100d * size));
        }

        #endregion Canvas function and method

        #region Get Data

        private void GetSeatData()
        {
            // With App.ShowDemo the built-in JSON is read at once; otherwise a download starts and
            // _bookingList is replaced in downloader_OpenReadCompleted.
            App app = Application.Current as App;
            //The demo data.
            string demoData = "[{\"SeatCode\":\"arhk_0_011\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"92,73\", " +
                " \"Employee\":\"jane.doe@company.example\"},\r\n" +
                "{\"SeatCode\":\"arhk_0_021\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"92,106\", \"Begin\":\"\",\"End\":\"\", " +
                " \"Employee\":\"jane.doe@company.example\"},\r\n" +
                "{\"SeatCode\":\"arhk_0_001\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"130,73\", \"Begin\":\"2013/9/11\",\"End\":\"2013/12/11\", " +
                " \"Employee\":\"jane.doe@company.example\"},\r\n" +
                "{\"SeatCode\":\"arhk_0_002\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"130,106\", \"Begin\":\"\",\"End\":\"\", " +
                " \"Employee\":\"jane.doe@company.example\"},\r\n" +
                "{\"SeatCode\":\"arhk_0_003\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"92,152\", " +
                "\"Begin\":\"2013/11/11\",\"End\":\"2013/12/21\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_0_004\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"122,152\", " +
                "\"Begin\":\"2013/4/11\",\"End\":\"2013/10/11\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_0_005\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"12,125\", " +
                "\"Begin\":\"2013/11/11\",\"End\":\"2014/2/11\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_0_006\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"40,125\", " +
                "\"Begin\":\"2013/3/11\",\"End\":\"2013/12/19\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_0_007\", \"Building\":\"arhk\", \"Floor\":0, \"Coordinate\":\"12,152\", " +
                "\"Begin\":\"2013/11/11\",\"End\":\"2013/11/30\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_001\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"95,100\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/12/25\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_002\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"120,100\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/10/25\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_003\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"95,127\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/11/25\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_004\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"120,127\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/12/2\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_005\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"95,149\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/10/5\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_006\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"120,149\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/11/15\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_007\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"95,175\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/12/20\", " +
                " \"Employee\":\"jane.doe@company.example\" },\r\n" +
                "{\"SeatCode\":\"arhk_1_008\", \"Building\":\"arhk\", \"Floor\":1, \"Coordinate\":\"120,175\", " +
                "\"Begin\":\"2013/8/1\",\"End\":\"2013/11/20\", " +
                " \"Employee\":\"jane.doe@company.example\" }\r\n]";

            if (app.ShowDemo)
            {
                // The text is written into a memory stream and the position rewound so the
                // serializer reads from the start; the using block disposes the writer only after
                // reading.
                MemoryStream ms = new MemoryStream();
                using (StreamWriter sw = new StreamWriter(ms))
                {
                    sw.Write(demoData);
                    sw.Flush();
                    ms.Position = 0;
                    _bookingList = LoadSeatBookingFromStream(ms);
                }
            }
            else
            {
                if (_downloader == null)
                {
                    _downloader = new WebClient();
                    _serviceUri = new Uri(app.SeatDataURL);
                    _downloader.OpenReadCompleted += new OpenReadCompletedEventHandler(downloader_OpenReadCompleted);
                }
                _downloader.OpenReadAsync(_serviceUri);
            }
        }

        private void downloader_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // The list is emptied first, so a failed download leaves no seats and shows the error
            // text.
            _bookingList.Clear();
            if (e.Error == null)
            {
                _bookingList = LoadSeatBookingFromStream(e.Result);
                e.Result.Close();
            }
            else
            {
                MessageBox.Show(e.Error.ToString());
            }
        }

        private List<SeatBooking> LoadSeatBookingFromStream(Stream stream)
        {
            // Expects a JSON array of SeatBooking objects.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<SeatBooking>));
            return jsonSerializer.ReadObject(stream) as List<SeatBooking>;
        }
        #endregion

        #region Submit

        // Declare the event.
        public event EventHandler SubmitCompleted; // the 'event' keyword

        /// <summary>
        /// Holds the server's reply text, set on the UI thread in ResponseReady and shown by
        /// handleResponse.
        /// </summary>
        private string _responseText;

        public string ResponseText
        {
            get { return _responseText; }
        }

        /// <summary>
        /// Form body built by BeginSubmit and written to the request by SubmitReady.
        /// </summary>
        private string _newBooking = null;

        /// <summary>
        /// Submits the HTTP request and parameters
        /// </summary>
        protected void BeginSubmit( Dictionary<string, string> content ) 
        {
            // build the request body
            StringBuilder sb = new StringBuilder();
            foreach (string key in content.Keys) 
            {
                // Values are URL-encoded, as the form content type asks, so "+", "&" or "=" in the
                // JSON in "newbooking" reach the server unchanged.
                sb.Append(string.Format("{0}={1}&", key, HttpUtility.UrlEncode(content[key])));
            }
            // remove trailing ampersand
            sb.Remove(sb.Length - 1, 1);

            // e.g. one entry newbooking with value V gives "newbooking=" followed by encoded V;
            // removing the trailing ampersand needs at least one entry.
            _newBooking = sb.ToString();

            App app = Application.Current as App;

            // App.SubmitUrl must be absolute. The request stream is asked for asynchronously and
            // SubmitReady continues.
            var request = (HttpWebRequest)WebRequest.Create(new Uri(app.SubmitUrl, UriKind.Absolute));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            request.BeginGetRequestStream(new AsyncCallback(SubmitReady), request);
        }

        /// <summary>
        /// occurs when asynchronous writing is ready for the request
        /// </summary>
        protected void SubmitReady(IAsyncResult asyncResult) 
        {
            var request = asyncResult.AsyncState as HttpWebRequest;

            // The callback runs off the UI thread; the write and the next request step are handed
            // to the UI thread through the Dispatcher.
            var stream = request.EndGetRequestStream(asyncResult);

            //Write request to UI thread
            this.Dispatcher.BeginInvoke(() => 
            {
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(_newBooking);
                writer.Flush();
                writer.Close();

                // ResponseReady continues once the server answers.
                request.BeginGetResponse(new AsyncCallback(ResponseReady), request);
            });
        }

        /// <summary>
        /// occurs when server response is available
        /// </summary>
        protected void ResponseReady(IAsyncResult asyncResult) 
        {
            var request = asyncResult.AsyncState as HttpWebRequest;
                
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.EndGetResponse(asyncResult);
            }
            catch (WebException ex)
            {
                // An error status or an unreachable server ends here. The message is shown on the
                // UI thread; the picks stay and the page is not submitted.
                this.Dispatcher.BeginInvoke(() => MessageBox.Show(ex.Message));
                return;
            }

            //Write response to UI thread
            this.Dispatcher.BeginInvoke(() => 
            {
                // Reading the reply, raising SubmitCompleted and submitting the hosting HTML page
                // happen on the UI thread, in that order.
                var stream = response.GetResponseStream();
                var reader = new StreamReader(stream);

                _responseText = reader.ReadToEnd();
                reader.Close();
                response.Close();
                // Raise the event by using the () operator.
                SubmitCompleted(this, new EventArgs());

                // Submits the hosting page's form, after handleResponse has returned.
                HtmlPage.Document.Submit();
            });
        }


        private void ShowCurrentPage(object sender, EventArgs e)
        {
            // Redraws the current building and floor; its signature matches EventHandler.
            ShowFloorDetail(_currentBuilding, _currentFloor);
        }

        /// <summary>
        /// Submit new booking
        /// </summary>
        public void SubmitBooking()
        {
            // handleResponse is attached only while the event has no handler, so repeated submits
            // do not add it twice.
            if (SubmitCompleted == null)
            {
                SubmitCompleted += new EventHandler(handleResponse);
            }

            var ms = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(List<SeatBooking>));
            // _myBooking is written as a JSON array, decoded as UTF-8 text and sent as the
            // newbooking form field.
            ser.WriteObject(ms, _myBooking);
            byte[] json = ms.ToArray();
            string jsonCode = Encoding.UTF8.GetString(json, 0, json.Count());

            var newContent = new Dictionary<string, string>();
            newContent.Add("newbooking", jsonCode);

            BeginSubmit(newContent);
        }
        public void handleResponse(object sender, EventArgs args)
        {
            MessageBox.Show(ResponseText);
        }

        #endregion Submit

        private void cvFloor_MouseMove(object sender, MouseEventArgs e)
        {
            // GetPosition relative to cvFloor takes its zoom into account, so the shown X and Y
            // are unscaled canvas values in the same form as a seat's Coordinate.
            Point currentPoint = e.GetPosition(cvFloor);
            labCoordinate.Content = String.Format("X:{0}, Y:{1}",Convert.ToInt32(currentPoint.X), Convert.ToInt32(currentPoint.Y));
        }

        #region my booking table events
        private void griCancelMouseEnter(object sender, MouseEventArgs e)
        {
            Label label = sender as Label;
            // Cancel labels react only in rows whose Tag holds a booking, that is rows filled by
            // FillBookingRow.
            if (label == null || label.Parent as StackPanel == null || ((StackPanel)label.Parent).Tag == null)
                return;
            label.Background = new SolidColorBrush(Colors.Yellow);
        }

        private void griCancelMouseLeave(object sender, MouseEventArgs e)
        {
            Label label = sender as Label;
            if (label == null)
                return;
            label.Background = new SolidColorBrush(_aliceBlue);
        }

        private void griCancelMouseDown(object sender, MouseButtonEventArgs e)
        {
            Label label = sender as Label;
            if (label == null || label.Parent as StackPanel == null || ((StackPanel)label.Parent).Tag == null)
                return;
            label.Background = new SolidColorBrush(Colors.Red);
        }

        private void griCancelMouseUp(object sender, MouseButtonEventArgs e)
        {
            Label label = sender as Label;
            if (label == null || label.Parent as StackPanel == null || ((StackPanel)label.Parent).Tag == null)
                return;
            // Unselected the seat from data
            StackPanel row = label.Parent as StackPanel;
            SeatBooking booking = row.Tag as SeatBooking;
            CancelBooking(booking.SeatCode);
            label.Background = new SolidColorBrush(_aliceBlue);
        }

        private void CancelBooking(string seatCode)
        {
            //Delete selected booking in the List
            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            // Every entry with the seat code is removed.
            for (int j = _myBooking.Count - 1; j > -1; j--)
            {
                if (_myBooking[j].SeatCode == seatCode)
                    _myBooking.RemoveAt(j);
            }

            //Delete the CheckBox and modify the seat status.
            foreach (UIElement ui in cvFloor.Children)
            {
                CheckBox cb = ui as CheckBox;
                if (cb != null && cb.Tag.ToString().Equals(seatCode))
                {
                    cvFloor.Children.Remove(ui);
                    break;
                }
            }
            foreach (SeatBooking booking in _bookingList)
            {
                if (booking.SeatCode == seatCode)
                {
                    booking.Selected = false;
                    break;
                }
            }
            RefreshMyBooking();
        }

        private bool CanAddNewBooking(SeatBooking booking, DateTime? newBegin, DateTime? newEnd)
        {
            // A cleared date picker gives no date. The checks below and AddNewBooking need both.
            if (!newBegin.HasValue || !newEnd.HasValue)
            {
                MessageBox.Show("Please choose starting date and end date.");
                return false;
            }
            //Check booking count
            if (_myBooking.Count == 3)
            {
                MessageBox.Show("A user cannot book seats more than 3.");
                return false;
            } //Check overlap
            else if (IsOverlapBooking(newBegin.Value, newEnd.Value))
            {
                MessageBox.Show("Cannot make overlap booking. Please check starting date and end date.");
                return false;
            }
            return true;
        }

        private void AddNewBooking(SeatBooking booking, DateTime? newBegin, DateTime? newEnd)
        {
            App app = Application.Current as App;
            // Copies the seat's building, floor, code and position, takes the chosen dates as
            // short date strings and App.UserName; the seat entry itself is not changed here.
            SeatBooking sb = new SeatBooking()
            {
                Begin = newBegin.Value.ToShortDateString(),
                Building = booking.Building,
                Coordinate = booking.Coordinate,
                End = newEnd.Value.ToShortDateString(),
                Floor = booking.Floor,
                SeatCode = booking.SeatCode,
                Selected=true,
                Employee = app.UserName
            };
            _myBooking.Add(sb);
            RefreshMyBooking();
        }

        private void RefreshMyBooking()
        {
            // Empties all three rows, then fills one row per pick in list order, so after a cancel
            // the later picks move up.
            ClearBookingRow(spRow0);
            ClearBookingRow(spRow1);
            ClearBookingRow(spRow2);
            if (_myBooking.Count > 0)
                FillBookingRow(spRow0, _myBooking[0]);
            if (_myBooking.Count > 1)
                FillBookingRow(spRow1, _myBooking[1]);
            if (_myBooking.Count > 2)
                FillBookingRow(spRow2, _myBooking[2]);
        }

        private void FillBookingRow(StackPanel row, SeatBooking booking)
        {
            row.Tag = booking;
            SetBookingRowItem(row, 0, booking.SeatCode);
            // Floor is shown one-based: floor index 0 appears as floor 1.
            SetBookingRowItem(row, 1, string.Format("Building: {0}, floor {1}.",
                booking.Building, (booking.Floor + 1).ToString()));
            SetBookingRowItem(row, 2, booking.Begin);
            SetBookingRowItem(row, 3, booking.End);
        }

        private void SetBookingRowItem(StackPanel row, int index, string content)
        {
            // Children 0 to 3 of a row must be Labels: code, location, begin and end.
            Label label = row.Children[index] as Label;
            label.Content = content;
        }

        private void ClearBookingRow(StackPanel row)
        {
            // Clearing the Tag turns off the cancel label handlers for this row.
            row.Tag = null;
            for (int i = 0; i < 4; i++)
            {
                Label label = row.Children[i] as Label;
                label.Content = string.Empty;
            }
        }
        #endregion

        private void CleanAvailableSeat()
        {
            // A seat code in both lists counts as taken.
            _availableSeat.RemoveAll(s => _unavailableSeat.Contains(s));
        }
        private string SetSeatToAndTooltip(SolidColorBrush brush)
        { //color gray and return tooltip text
            // Sets the brush to _red and returns null.
            brush.Color = _red;
            return null;
        }
    }
}
