/*
 * Drives the VariableEditor dialog the way a user does: it is opened modelessly on a caller's
 * variable table, rows are added through its Add button and grid editors, and OK is pressed. The
 * tests check that confirming writes new rows into the caller's dictionary after the existing
 * ones, and that a duplicate name refuses the confirm and leaves the table as it was.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SourceGrid;
using Xunit;

namespace OBDAFEN.MitsubishiPlc.Tests
{
    public class EditorTests
    {
        private static VariableEditor Open(Dictionary<string, Variable> vars)
        {
            // The editor gets the caller's dictionary itself and is shown modelessly so the test
            // keeps running; pumping lets it lay out its grid.
            var editor = new VariableEditor(McFrame.MC1E, vars);
            editor.Show();
            Harness.Pump(100);
            return editor;
        }

        /// <summary>
        /// Adds a row and fills it as a user does: device and type picked from their drop-downs,
        /// the other cells typed.
        /// </summary>
        private static void AddRow(VariableEditor editor, string device, int address, string name, string type, int size)
        {
            Harness.Get<Button>(editor, "addButton").PerformClick();
            Grid grid = Harness.Get<Grid>(editor, "grid");
            // Add appends the new row last, so its index is RowsCount minus one.
            int row = grid.RowsCount - 1;
            grid.Selection.Focus(new Position(row, 0), true);
            // Focusing column 0 opens the device drop-down, and picking its item sets the device
            // rather than assigning the cell value directly.
            Harness.Get<SourceGrid.Cells.Editors.ComboBox>(editor, "deviceEditor").Control.SelectedItem = device;
            grid[row, 1].Value = address;
            grid[row, 2].Value = name;
            grid.Selection.Focus(new Position(row, 3), true);
            Harness.Get<SourceGrid.Cells.Editors.ComboBox>(editor, "typeEditor").Control.SelectedItem = type;
            // Column 6 is the size; columns 4 and 5 keep whatever the editor gives a new row.
            grid[row, 6].Value = size;
            // Focusing column 2 moves off the type cell, so the type pick is left through a focus
            // change, as the device pick was when column 3 was focused.
            grid.Selection.Focus(new Position(row, 2), true);
        }

        [Fact]
        public void AddedVariableIsStoredOnConfirm()
        {
            // The existing bit variable has BitAddr 3, so the test can show that confirming leaves
            // it alone.
            var vars = new Dictionary<string, Variable> { { "old", new Variable("M,5,old,Bit,NONE,3,1") } };
            VariableEditor editor = Open(vars);
            AddRow(editor, "D", 100, "speed", "Int16", 2);
            Harness.Get<Button>(editor, "okButton").PerformClick();

            Assert.Equal(DialogResult.OK, editor.DialogResult);
            Assert.Equal(new[] { "old", "speed" }, vars.Keys.ToArray());
            Variable speed = vars["speed"];
            Assert.Equal("D", speed.Device);
            Assert.Equal(100, speed.StartAddr);
            Assert.Equal(Variable.DataType.Int16, speed.Type);
            Assert.Equal(0, speed.BitAddr);
            Assert.Equal(2, speed.Size);
            // New rows follow the existing ones: speed gets sequence 2 after old's 1, and an Int16
            // gets bit address 0.
            Assert.Equal(2, speed.sequence);
            Assert.Equal(3, vars["old"].BitAddr);
            Assert.Equal(1, vars["old"].sequence);
        }

        [Fact]
        public void DuplicateNameKeepsDialogOpen()
        {
            var vars = new Dictionary<string, Variable> { { "old", new Variable("M,5,old,Bit,NONE,3,1") } };
            VariableEditor editor = Open(vars);
            AddRow(editor, "D", 100, "speed", "Int16", 1);
            AddRow(editor, "D", 102, "speed", "Int16", 1);

            // The duplicate-name message box is modal; a timer on the UI thread closes it.
            var timer = new Timer { Interval = 200 };
            // PerformClick blocks in the message box's modal loop; the timer ticks inside that
            // loop and closes each modal form other than the editor.
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (form != editor && form.Modal)
                        form.Close();
            };
            timer.Start();
            Harness.Get<Button>(editor, "okButton").PerformClick();
            timer.Stop();

            Assert.NotEqual(DialogResult.OK, editor.DialogResult);
            Assert.True(editor.Visible);
            // The refused confirm leaves the caller's table as it was.
            Assert.Equal(new[] { "old" }, vars.Keys.ToArray());
            editor.Close();
        }
    }
}
