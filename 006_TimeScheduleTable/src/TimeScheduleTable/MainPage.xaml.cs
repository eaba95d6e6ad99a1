/*
 * Shows a week-by-hour grid in which a user turns hour cells on and off, keeps the choices in a
 * 7×24 table, and exposes the table to page script for loading and saving as XML. The constructor
 * builds the labels and one rectangle per grid cell. Each interior rectangle's Tag (0 or 1)
 * mirrors the matching table entry, and the click and drag handlers flip both together. Script can
 * call Get to load an Enabled flag and hours, Set to write the selected hours into XMLData,
 * SetAlways to lock or unlock editing, and TimeCheck to test whether any hour applies. The
 * _isAlways flag controls editing and decides whether selected cells are drawn cyan (editable) or
 * gray (locked).
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Xml;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Browser;


namespace TimeScheduleTable
{
    [ScriptableType]
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Selected hours indexed [day, hour]. Day 0 is the Sunday row (grid row 1) and hour 0 is
        /// grid column 1, so the cell at grid row r, column c maps to [r - 1, c - 1]. Entries are 1
        /// for selected and 0 otherwise, except after Get, which stores whatever integer the XML
        /// holds.
        /// </summary>
        int[,] _scheduleTable = new int[7, 24];
        /// <summary>
        /// When true the grid is locked: mouse-down toggles are ignored and selected cells show
        /// gray. It starts true, so editing stays off until SetAlways(false) or Get with Enabled
        /// true.
        /// </summary>
        bool _isAlways = true;
        /// <summary>
        /// Drag state. A mouse-down toggle sets it, so each cell the pointer then enters is toggled
        /// too. Button-up or the pointer leaving the control clears it.
        /// </summary>
        bool _isEnter = false;
        /// <summary>
        /// Holds the output of Set and stays empty until Set runs.
        /// </summary>
        string _xmldata = "";

        /// <summary>
        /// Setting this only replaces the stored string; it does not change the grid or
        /// _scheduleTable.
        /// </summary>
        public string XMLData
        {
            get
            {
                return _xmldata;
            }
            set
            {
                _xmldata = value;
            }
        }

        public MainPage()
        {
            InitializeComponent();
            // Marking right-button presses as handled keeps Silverlight's built-in right-click
            // menu from opening over the grid.
            this.MouseRightButtonDown += (sender, e) => e.Handled = true;         

            // Lets page JavaScript reach the scriptable members below under this name.
            HtmlPage.RegisterScriptableObject("TimeScheduleTableControl", this);
            ClearBtn.Content = TimeScheduleTable.Resources.Strings.CLEAR;

            // Visits every grid cell. Column 0 gets a day label (rows 1–7, Sunday first), row 0
            // gets an hour label (columns 1–24 show 00–23), and every cell gets a rectangle. Cell
            // (0, 0) receives two empty labels. The handlers index _scheduleTable with row - 1 and
            // column - 1, so the grid defined in markup must not exceed 8 rows and 25 columns.
            for (int y = 0; y < grid1.RowDefinitions.Count; y++)
            {
                for (int x = 0; x < grid1.ColumnDefinitions.Count; x++)
                {
                    if (x == 0)
                    {
                        TextBlock label = new TextBlock();
                        switch (y)
                        {
                            case 0:
                                break;
                            case 1:
                                label.Text = TimeScheduleTable.Resources.Strings.SUNDAY;
                                break;
                            case 2:
                                label.Text = TimeScheduleTable.Resources.Strings.MONDAY;
                                break;
                            case 3:
                                label.Text = TimeScheduleTable.Resources.Strings.TUESDAY;
                                break;
                            case 4:
                                label.Text = TimeScheduleTable.Resources.Strings.WEDNESDAY;
                                break;
                            case 5:
                                label.Text = TimeScheduleTable.Resources.Strings.THURSDAY;
                                break;
                            case 6:
                                label.Text = TimeScheduleTable.Resources.Strings.FRIDAY;
                                break;
                            case 7:
                                label.Text = TimeScheduleTable.Resources.Strings.SATURDAY;
                                break;
                            default:
                                break;
                        }

                        label.TextAlignment = TextAlignment.Left;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        grid1.Children.Add(label);
                        label.Foreground = new SolidColorBrush(Colors.White);
                        label.SetValue(Grid.RowProperty, y);
                        label.SetValue(Grid.ColumnProperty, x);
                    }

                    if (y == 0)
                    {
                        TextBlock label = new TextBlock();
                        switch (x)
                        {
                            case 0:
                                break;
                            case 1:
                                label.Text = "00";
                                break;
                            case 2:
                                label.Text = "01";
                                break;
                            case 3:
                                label.Text = "02";
                                break;
                            case 4:
                                label.Text = "03";
                                break;
                            case 5:
                                label.Text = "04";
                                break;
                            case 6:
                                label.Text = "05";
                                break;
                            case 7:
                                label.Text = "06";
                                break;
                            case 8:
                                label.Text = "07";
                                break;
                            case 9:
                                label.Text = "08";
                                break;
                            case 10:
                                label.Text = "09";
                                break;
                            case 11:
                                label.Text = "10";
                                break;
                            case 12:
                                label.Text = "11";
                                break;
                            case 13:
                                label.Text = "12";
                                break;
                            case 14:
                                label.Text = "13";
                                break;
                            case 15:
                                label.Text = "14";
                                break;
                            case 16:
                                label.Text = "15";
                                break;
                            case 17:
                                label.Text = "16";
                                break;
                            case 18:
                                label.Text = "17";
                                break;
                            case 19:
                                label.Text = "18";
                                break;
                            case 20:
                                label.Text = "19";
                                break;
                            case 21:
                                label.Text = "20";
                                break;
                            case 22:
                                label.Text = "21";
                                break;
                            case 23:
                                label.Text = "22";
                                break;
                            case 24:
                                label.Text = "23";
                                break;

                        }
                        label.TextAlignment = TextAlignment.Left;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        grid1.Children.Add(label);
                        label.Foreground = new SolidColorBrush(Colors.White);
                        label.SetValue(Grid.RowProperty, y);
                        label.SetValue(Grid.ColumnProperty, x);
                    }
                    // The rectangle is added after the labels, so it sits above them. Header
                    // rectangles keep a transparent fill so the label text shows through.
                    Rectangle rect = new Rectangle();
                    grid1.Children.Add(rect);
                    rect.SetValue(Grid.RowProperty, y);
                    rect.SetValue(Grid.ColumnProperty, x);

                    rect.Stroke = new SolidColorBrush(Colors.Gray);
                    rect.StrokeThickness = 0.5;
                    rect.Fill = new SolidColorBrush(Colors.Transparent);
                    // Tag holds the cell's on/off state as a boxed int. Every handler casts it
                    // back with (int), so it must stay an int.
                    rect.Tag = 0;

                    // Only interior cells are white, clickable and draggable. Header rectangles
                    // get no handlers and keep Tag 0, so SetAlways never recolors them.
                    if (y != 0 && x != 0)
                    {
                        rect.Fill = new SolidColorBrush(Colors.White);
                        rect.Cursor = Cursors.Hand;
                        rect.MouseLeftButtonDown += new MouseButtonEventHandler(rect_MouseLeftButtonDown);
                        rect.MouseEnter += new MouseEventHandler(rect_MouseEnter);
                    }

                }
            }
        }

        /// <summary>
        /// Ends a drag when the pointer leaves the control, so coming back in does not resume
        /// toggling without a new press.
        /// </summary>
        private void MainPage_MouseLeave(object sender, MouseEventArgs e)
        {
            _isEnter = false;
        }

        /// <summary>
        /// Ends a drag when the button is released over a cell.
        /// </summary>
        private void rect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isEnter = false;

        }

        /// <summary>
        /// Continues a drag. Each cell entered while _isEnter is set flips to the opposite of its
        /// own state, not to the state of the first cell. For example, starting on an empty cell
        /// and dragging across a selected one deselects it.
        /// </summary>
        private void rect_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_isEnter)
            {
                Rectangle rect = sender as Rectangle;
                int row = (int)rect.GetValue(Grid.RowProperty) - 1;
                int col = (int)rect.GetValue(Grid.ColumnProperty) - 1;

                if ((int)rect.Tag == 0)
                {
                    rect.Tag = 1;
                    rect.Stroke = new SolidColorBrush(Colors.Gray);
                    rect.Fill = new SolidColorBrush(Colors.Cyan);
                }
                else
                {
                    rect.Tag = 0;
                    rect.Stroke = new SolidColorBrush(Colors.Gray);
                    rect.Fill = new SolidColorBrush(Colors.White);
                }

                // Keeps the table entry in step with the cell's new Tag.
                _scheduleTable[row, col] = (int)rect.Tag;
            }
        }

        /// <summary>
        /// Starts a click or drag only when editing is unlocked. It toggles this cell between white
        /// (0) and cyan (1) and writes the new state into _scheduleTable. It then sets _isEnter so
        /// rect_MouseEnter keeps toggling cells until button-up.
        /// </summary>
        private void rect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isAlways) return;

            Rectangle rect = sender as Rectangle;
            int row = (int)rect.GetValue(Grid.RowProperty) - 1;
            int col = (int)rect.GetValue(Grid.ColumnProperty) - 1;

            if ((int)rect.Tag == 0)
            {
                rect.Tag = 1;
                rect.Stroke = new SolidColorBrush(Colors.Gray);
                rect.Fill = new SolidColorBrush(Colors.Cyan);
            }
            else
            {
                rect.Tag = 0;
                rect.Stroke = new SolidColorBrush(Colors.Gray);
                rect.Fill = new SolidColorBrush(Colors.White);
            }

            _scheduleTable[row, col] = (int)rect.Tag;
            _isEnter = true;
        }

        /// <summary>
        /// Writes the selected hours as a run of Day elements with no enclosing root, leaving out
        /// unselected hours and empty days. For example, if only Sunday 09 and Monday 00 are
        /// selected, the result is
        /// &lt;Day0&gt;&lt;H9&gt;1&lt;/H9&gt;&lt;/Day0&gt;&lt;Day1&gt;&lt;H0&gt;1&lt;/H0&gt;&lt;/Day1&gt;.
        /// The string goes to _xmldata for script to read through XMLData, and the lock flag is not
        /// included.
        /// </summary>
        [ScriptableMember]
        public void Set()
        {
            StringBuilder xmlbuilder = new StringBuilder();

            for (int i = 0; i < 7; i++)
            {
                Boolean exist = false;
                xmlbuilder.Append("<Day" + i + ">");
                for (int j = 0; j < 24; j++)
                {
                    if (_scheduleTable[i, j] == 1)
                    {   
                        exist = true;
                        xmlbuilder.Append("<H" + j + ">");
                        xmlbuilder.Append("1");
                        xmlbuilder.Append("</H" + j + ">");
                    }
                }
                // For a day with no selected hours, the opening tag just appended is removed
                // instead of closed. That tag text cannot match anywhere else in the builder,
                // because closing tags carry a slash.
                if (!exist)
                {
                    xmlbuilder.Replace("<Day" + i + ">", "");
                }
                else
                {
                    xmlbuilder.Append("</Day" + i + ">");
                }
            }

            _xmldata = xmlbuilder.ToString();
        }

        /// <summary>
        /// Loads a schedule from XML. The reader only moves forward, so Schedule, Enabled,
        /// Day0–Day6 and H0–H23 inside each day must appear in that order. If one is missing,
        /// ReadToFollowing stops at the end of the input and the next content read throws.
        /// </summary>
        [ScriptableMember]
        public void Get(string xmldata)
        {
            bool isAlways;
            using (XmlReader reader = XmlReader.Create(new StringReader(xmldata)))
            {
                reader.ReadToFollowing("Schedule");
                reader.ReadToFollowing("Enabled");
                // Enabled true maps to isAlways false, and false maps to true. The flag is applied
                // only after the grid has been repainted.
                if (reader.ReadElementContentAsBoolean())
                    isAlways = false;
                else
                    isAlways = true;
                for (int i = 0; i < 7; i++)
                {
                    reader.ReadToFollowing("Day" + i);
                    for (int j = 0; j < 24; j++)
                    {
                        reader.ReadToFollowing("H" + j);
                        _scheduleTable[i, j] = reader.ReadElementContentAsInt();
                    }
                }
            }

            Debug.WriteLine("23");
            // Paints the cells whose loaded entry is 1 as selected. Cells loaded as 0 are not
            // touched, so they keep any Tag and fill from earlier edits even though _scheduleTable
            // now holds 0 for them.
            for (int k = 0; k < this.grid1.Children.Count; k++)
            { 
                if (this.grid1.Children.ElementAt(k) is Rectangle)
                {
                    Rectangle rect = (Rectangle)this.grid1.Children.ElementAt(k);

                    if ((int)rect.GetValue(Grid.RowProperty) != 0 && (int)rect.GetValue(Grid.ColumnProperty) != 0)
                    {
                        if (_scheduleTable[(int)rect.GetValue(Grid.RowProperty) - 1, (int)rect.GetValue(Grid.ColumnProperty) - 1] == 1)
                        {
                            rect.Tag = 1;
                            rect.Stroke = new SolidColorBrush(Colors.Gray);
                            rect.Fill = new SolidColorBrush(Colors.Cyan);
                        }
                    }
                }                
            }
            // Runs last so the selected cells take gray or cyan according to the loaded flag.
            SetAlways(isAlways);
        }

        /// <summary>
        /// Locks (true) or unlocks (false) editing and recolors every rectangle with Tag 1: gray
        /// while locked, cyan while editable. Cells with Tag 0 are not repainted, and the table is
        /// left unchanged.
        /// </summary>
        [ScriptableMember]
        public void SetAlways(bool value)
        {
            _isAlways = value;

            for (int k = 0; k < this.grid1.Children.Count; k++)
            {
                if (this.grid1.Children.ElementAt(k) is Rectangle)
                {
                    Rectangle rect = (Rectangle)this.grid1.Children.ElementAt(k);

                    if (value)
                    {
                        if ((int)rect.Tag == 1)
                        {
                            rect.Stroke = new SolidColorBrush(Colors.Gray);
                            rect.Fill = new SolidColorBrush(Colors.Gray);
                        }

                    }
                    else
                    {
                        if ((int)rect.Tag == 1)
                        {
                            rect.Stroke = new SolidColorBrush(Colors.Gray);
                            rect.Fill = new SolidColorBrush(Colors.Cyan);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns 1 when locked, whatever the table holds. Otherwise it sums all 168 entries and
        /// returns 1 if the sum is non-zero and 0 if it is zero. For example, unlocked with Monday
        /// 08 and 09 selected, the sum is 2 and the result is 1.
        /// </summary>
        [ScriptableMember]
        public int  TimeCheck()
        {
            if (_isAlways) return 1;

            int count = 0;

            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 24; j++)
                {
                    count += _scheduleTable[i, j];
                }
            }

            if (count == 0)
            {
                return 0;
            }
            else
            { 
                return 1; 
            }         
        }

        /// <summary>
        /// Resets every interior cell to white with Tag 0 and zeroes the whole table. It runs
        /// whether or not editing is locked, and _xmldata keeps its last value until Set runs
        /// again.
        /// </summary>
        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            for (int k = 0; k < this.grid1.Children.Count; k++)
            {
                if (this.grid1.Children.ElementAt(k) is Rectangle)
                {
                    Rectangle rect = (Rectangle)this.grid1.Children.ElementAt(k);

                    if ((int)rect.GetValue(Grid.RowProperty) != 0 && (int)rect.GetValue(Grid.ColumnProperty) != 0)
                    {
                        rect.Tag = 0;
                        rect.Stroke = new SolidColorBrush(Colors.Gray);
                        rect.Fill = new SolidColorBrush(Colors.White);
                    }
                }
            }

            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 24; j++)
                {
                    _scheduleTable[i, j] = 0;
                }
            }
        }
    }

}
