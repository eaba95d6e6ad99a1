/*
 * Tests the TimeScheduleTable widget's grid of days by hours through the host. Cells are addressed
 * as grid1[row,column], with the row one more than the day and the column one more than the hour,
 * so day 3, hour 0 is grid1[4,1]. A chosen cell shows cyan and an unchosen one white. Schedule
 * builds the XML that the widget loads with Get, and Call wraps it into one quoted command
 * argument. The schedule is read back by calling Set and then getting XMLData, which lists only
 * the chosen hours.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace Tests.TimeScheduleTable
{
    [Collection("Host")]
    public class TimeScheduleTableTests
    {
        /// <summary>
        /// Colors are matched in the printed form of the cell's Fill.
        /// </summary>
        const string Cyan = "Fill=#FF00FFFF";
        const string White = "Fill=#FFFFFFFF";

        static HostSession Start() { return new HostSession("TimeScheduleTable", "http://127.0.0.1/", "culture=en-US"); }

        static string Schedule(bool enabled, int day, params int[] hours)
        {
            // Each of the 7 days gets all 24 hour elements, valued 1 only on the given day at the
            // listed hours and 0 everywhere else. For example, Schedule(true, 3, 0, 23) marks H0
            // and H23 of Day3.
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?>\n<Schedule>\n<Enabled>" + (enabled ? "true" : "false") + "</Enabled>\n");
            for (int d = 0; d < 7; d++)
            {
                sb.Append("<Day" + d + ">\n");
                for (int h = 0; h < 24; h++) sb.Append("<H" + h + ">" + (d == day && hours.Contains(h) ? 1 : 0) + "</H" + h + ">\n");
                sb.Append("</Day" + d + ">\n");
            }
            return sb.Append("</Schedule>").ToString();
        }

        /// <summary>
        /// Quotes are escaped and newlines are written as \n, so the XML stays one quoted argument
        /// on a single command line.
        /// </summary>
        static string Call(string xml) { return "call TimeScheduleTableControl.Get \"" + xml.Replace("\"", "\\\"").Replace("\n", "\\n") + "\""; }

        [Fact]
        public void StartFillsTheGridWithDayAndHourLabels()
        {
            using (HostSession s = Start())
            {
                // The test reaches into the shared RootVisual to count the grid's children and
                // read its TextBlock labels directly.
                Grid grid = (Grid)((FrameworkElement)Application.Current.RootVisual).FindName("grid1");
                Assert.Equal(233, grid.Children.Count);
                string[] labels = grid.Children.OfType<TextBlock>().Select(t => t.Text).ToArray();
                Assert.Contains("Sunday", labels);
                Assert.Contains("Saturday", labels);
                Assert.Contains("23", labels);
                Assert.Contains("Clear", s.Run("show ClearBtn")[0]);
            }
        }

        [Fact]
        public void ClickingACellTogglesItUnlessAlways()
        {
            using (HostSession s = Start())
            {
                // With Always on, as a new widget starts, clicking a cell leaves it white. Only
                // after SetAlways false does a click turn it cyan, and a second click turns it
                // back to white.
                s.Run("click grid1[2,9]");
                Assert.Contains(White, s.Run("show grid1[2,9]")[0]);
                s.Run("call TimeScheduleTableControl.SetAlways false", "click grid1[2,9]");
                Assert.Contains(Cyan, s.Run("show grid1[2,9]")[0]);
                s.Run("click grid1[2,9]");
                Assert.Contains(White, s.Run("show grid1[2,9]")[0]);
            }
        }

        [Fact]
        public void DraggingOverCellsTogglesEachOne()
        {
            using (HostSession s = Start())
            {
                // Pressing and entering toggle cells 1 to 3 of row 1, which are hours 0 to 2 of
                // day 0. The enter after the release toggles nothing, so H3 stays out of the XML.
                s.Run("call TimeScheduleTableControl.SetAlways false", "press grid1[1,1]", "enter grid1[1,2]", "enter grid1[1,3]", "release grid1[1,3]", "enter grid1[1,4]");
                Assert.Equal("<Day0><H0>1</H0><H1>1</H1><H2>1</H2></Day0>", s.Value("call TimeScheduleTableControl.Set", "get TimeScheduleTableControl.XMLData"));
            }
        }

        [Fact]
        public void GetLoadsAScheduleAndSetWritesTheChosenHours()
        {
            using (HostSession s = Start())
            {
                s.Run(Call(Schedule(true, 3, 0, 23)));
                Assert.Contains(Cyan, s.Run("show grid1[4,1]")[0]);
                Assert.Contains(White, s.Run("show grid1[4,2]")[0]);
                Assert.Equal("<Day3><H0>1</H0><H23>1</H23></Day3>", s.Value("call TimeScheduleTableControl.Set", "get TimeScheduleTableControl.XMLData"));
                Assert.Equal("1", s.Value("call TimeScheduleTableControl.TimeCheck"));
            }
        }

        [Fact]
        public void AlwaysGreysTheChosenCellsAndTimeCheckCountsThem()
        {
            using (HostSession s = Start())
            {
                // A fresh widget reports 1 with Always on and no cells chosen. Turning Always off
                // with nothing chosen drops the report to 0.
                Assert.Equal("1", s.Value("call TimeScheduleTableControl.TimeCheck"));
                s.Run("call TimeScheduleTableControl.SetAlways false");
                Assert.Equal("0", s.Value("call TimeScheduleTableControl.TimeCheck"));
                // grid1[7,24] is day 6, hour 23. Turning Always on again greys it, and turning
                // Always off shows it cyan, so the choice is kept in the meantime.
                s.Run("click grid1[7,24]", "call TimeScheduleTableControl.SetAlways true");
                Assert.Contains("Fill=#FF808080", s.Run("show grid1[7,24]")[0]);
                s.Run("call TimeScheduleTableControl.SetAlways false");
                Assert.Contains(Cyan, s.Run("show grid1[7,24]")[0]);
                Assert.Equal("1", s.Value("call TimeScheduleTableControl.TimeCheck"));
            }
        }

        [Fact]
        public void ClearResetsEveryCell()
        {
            using (HostSession s = Start())
            {
                s.Run(Call(Schedule(true, 0, 5, 6)), "click ClearBtn");
                Assert.Contains(White, s.Run("show grid1[1,6]")[0]);
                // After Clear, the read-back schedule is an empty string rather than empty day
                // elements, and TimeCheck finds nothing chosen.
                Assert.Equal("", s.Value("call TimeScheduleTableControl.Set", "get TimeScheduleTableControl.XMLData"));
                Assert.Equal("0", s.Value("call TimeScheduleTableControl.TimeCheck"));
            }
        }
    }
}
