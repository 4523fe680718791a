/*
 * Shows a modal grid dialog for editing a caller-supplied dictionary of PLC variables. The
 * constructor keeps the caller's dictionary and sets up cell editors that every row shares. On
 * Load it builds the header row once and adds one row per variable, with columns for device,
 * address, name, type, string format, bit and size. The Add and Delete buttons change rows, and a
 * grid controller resets and locks the dependent columns whenever a row's type changes. OK checks
 * every row and rewrites the caller's dictionary only if all rows pass, while Cancel leaves it
 * untouched; Modified is kept as a trailing "*" in the window title.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Editors;
using DevAge.Drawing;
using Mc1EProtocol;
using Mc3EProtocol;
using ComboBox = SourceGrid.Cells.Editors.ComboBox;

namespace OBDAFEN.MitsubishiPlc
{
    public class VariableEditor : Form
    {
        string[] deviceItems = new string[]{"W", "M", "SB", "SM", "X", "Y", "TN"};

        /// <summary>
        /// One editor instance serves every device cell, so any change to its settings applies to
        /// all rows at once.
        /// </summary>
        ComboBox deviceEditor = new ComboBox(typeof(string));

        ComboBox typeEditor = new ComboBox(typeof(string));

        ComboBox bitEditor = new ComboBox(typeof(string));

        /// <summary>
        /// Shared editor for all address cells: limited to 0–65535 by its range and by the
        /// keystroke filter in addressEditor_KeyPress.
        /// </summary>
        TextBoxNumeric addressEditor = new TextBoxNumeric(typeof(int));

        ComboBox stringFormatEditor = new ComboBox(typeof(string));

        /// <summary>
        /// Replaced in the constructor by the caller's own dictionary; okButton_Click refills that
        /// same object.
        /// </summary>
        Dictionary<string, Variable> variables = new Dictionary<string, Variable>();

        McFrame mcFrame;

        private System.ComponentModel.IContainer components = null;

        private Grid grid;

        private System.Windows.Forms.SplitContainer splitContainer;

        private System.Windows.Forms.Button deleteButton;

        private System.Windows.Forms.Button addButton;

        private System.Windows.Forms.Button okButton;

        private System.Windows.Forms.Button cancelButton;


        public VariableEditor(McFrame frameType, Dictionary<string, Variable> vars)
        {
            InitializeComponent();

            // Must follow InitializeComponent, because Modified reads and rewrites Text; setting
            // false strips a trailing "*" if there is one.
            Modified = false;

            // Keeps a reference, not a copy, so a confirmed edit is visible to the caller through
            // its own dictionary.
            variables = vars;
            mcFrame = frameType;

            addressEditor.MinimumValue = 0;
            addressEditor.MaximumValue = 65535;
            addressEditor.KeyPress += new KeyPressEventHandler(addressEditor_KeyPress);

            // The default frame value lists the device names from MelsecDeviceAccessor.DeviceCode,
            // and any other frame value lists those from MelsecMcClient.DeviceCode.
            var deviceCodes = Enum.GetNames(typeof(MelsecDeviceAccessor.DeviceCode));
            if (frameType != default(McFrame))
                deviceCodes = Enum.GetNames(typeof(MelsecMcClient.DeviceCode));
            // "X" is removed from whichever list was chosen, so it cannot be picked for a row.
            deviceEditor.StandardValues = deviceCodes.Where(x => x != "X").ToArray();
            deviceEditor.EditableMode = EditableMode.Focus | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.F2Key;
            // DropDownList lets the user choose only listed values, not type free text.
            deviceEditor.Control.DropDownStyle = ComboBoxStyle.DropDownList;

            var dataTypeItems = Enum.GetNames(typeof(Variable.DataType));
            typeEditor.StandardValues = dataTypeItems;
            typeEditor.EditableMode = EditableMode.Focus | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.F2Key;
            typeEditor.Control.DropDownStyle = ComboBoxStyle.DropDownList;

            var strfmtItems = Enum.GetNames(typeof(Variable.StringFormat));
            stringFormatEditor.StandardValues = strfmtItems;
            stringFormatEditor.EditableMode = EditableMode.Focus | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.F2Key;
            stringFormatEditor.Control.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        private void VariableEditor_Load(object sender, System.EventArgs e)
        {
            // RebuildGrid must run first so the header sits in row 0 and variable rows start at
            // row 1, which okButton_Click relies on.
            RebuildGrid();
            foreach(var kv in variables)
            {
                // Each variable is appended at the end, so rows follow the dictionary's
                // enumeration order.
                int row = grid.RowsCount;
                grid.Rows.Insert(row);

                var v = kv.Value;

                grid[row, 0] = new Cell(v.Device, deviceEditor);
                grid[row, 1] = new Cell(v.StartAddr, addressEditor);
                grid[row, 2] = new Cell(v.Name, typeof(string));
                grid[row, 3] = new Cell(v.Type, typeEditor);
                grid[row, 4] = new Cell(v.StringType, stringFormatEditor);
                grid[row, 5] = new Cell(v.BitAddr, bitEditor);
                grid[row, 6] = new Cell(v.Size, typeof(int));
            }
            // 열 간격 자동 정렬
            for (int i = 0; i < 7; i++)
            {
                // Every one of the seven columns may auto-size and stretch, and StretchToFit below
                // then fills the grid width.
                grid.Columns[i].AutoSizeMode = SourceGrid.AutoSizeMode.EnableAutoSize | SourceGrid.AutoSizeMode.EnableStretch | SourceGrid.AutoSizeMode.EnableAutoSizeView;
            }
            grid.MinimumWidth = 50;
            grid.AutoSizeCells();
            grid.AutoStretchColumnsToFitWidth = true;
            grid.Columns.StretchToFit();
        }

        void RebuildGrid()
        {
            // Once any row exists, the header and controller are already in place; returning here
            // stops them being added twice.
            if (grid.RowsCount > 0)
                return;

            //BUILD THE GRID//
            grid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            grid.ColumnsCount = 7;
            // The single fixed row is the header, which stays in place while the data rows scroll.
            grid.FixedRows=1;

            //#Header Cells
            //Background for the Column Header cells
            RectangleBorder b = new RectangleBorder(new BorderLine(Color.DarkGreen), new BorderLine(Color.DarkGreen));
            DevAge.Drawing.VisualElements.ColumnHeader back = new DevAge.Drawing.VisualElements.ColumnHeader();
            back.Border = b;
            back.BackColor = Color.ForestGreen;
            back.BackgroundColorStyle = BackgroundColorStyle.Linear;

            //Add a row in the fixed header
            SourceGrid.Cells.ColumnHeader cID;
            grid.Rows.Insert(0);
            //Creating the columns header cells

            SourceGrid.Cells.Views.ColumnHeader columnHeadFont = new SourceGrid.Cells.Views.ColumnHeader();
            columnHeadFont.Font = new Font(grid.Font, System.Drawing.FontStyle.Regular);
            columnHeadFont.Background = back;
            columnHeadFont.ForeColor = Color.White;

            cID = new SourceGrid.Cells.ColumnHeader("Device");
            cID.AutomaticSortEnabled = false;
            grid[0, 0] = cID;
            grid[0, 0].View = columnHeadFont;

            cID = new SourceGrid.Cells.ColumnHeader("Addr");
            cID.AutomaticSortEnabled = false;
            grid[0, 1] = cID;
            grid[0, 1].View = columnHeadFont;

            cID = new SourceGrid.Cells.ColumnHeader("명칭");
            cID.AutomaticSortEnabled = false;
            grid[0, 2] = cID;
            grid[0, 2].View = columnHeadFont;
            grid.Columns[2].Width = 80;

            cID = new SourceGrid.Cells.ColumnHeader("유형");
            cID.AutomaticSortEnabled = false;
            grid[0, 3] = cID;
            grid[0, 3].View = columnHeadFont;

            cID = new SourceGrid.Cells.ColumnHeader("문자열형식");
            cID.AutomaticSortEnabled = false;
            grid[0, 4] = cID;
            grid[0, 4].View = columnHeadFont;

            cID = new SourceGrid.Cells.ColumnHeader("비트드");
            cID.AutomaticSortEnabled = false;
            grid[0, 5] = cID;
            grid[0, 5].View = columnHeadFont;
            // The view object is shared by all header cells, so this alignment applies to every
            // header, not only this column.
            grid[0, 5].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;

            cID = new SourceGrid.Cells.ColumnHeader("사이즈");
            cID.AutomaticSortEnabled = false;
            grid[0, 6] = cID;
            grid[0, 6].View = columnHeadFont;

            typeEditor.EditableMode = EditableMode.Focus | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.F2Key;
            typeEditor.Control.DropDownStyle = ComboBoxStyle.DropDownList;            

            // The blank entry means no bit is chosen; okButton_Click turns it into "0".
            bitEditor.StandardValues = new string[]{"", "0", "1", "2", "3", "4", "5", "6", "7"};
            bitEditor.EditableMode = EditableMode.Focus | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.F2Key;
            bitEditor.Control.DropDownStyle = ComboBoxStyle.DropDownList;

            // The controller is given this form so it can reach the grid cells of the row being
            // edited.
            ValueChangedEvent ctrl = new ValueChangedEvent(this);
            grid.Controller.AddController(ctrl);
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// The flag is stored only in the title. For example, setting true on "변수 추가" gives "변수
        /// 추가*", setting true again changes nothing, and setting false removes the last character.
        /// </summary>
        public bool Modified
        {
            get { return Text.EndsWith("*"); }
            set { if ((Text.EndsWith("*") == false) && (value == true)) Text += "*"; if (Text.EndsWith("*") && (value == false)) Text = Text.Remove(Text.Length - 1); }
        }

        public Dictionary<string, Variable> Variables
        {
            get { return variables; }
        }


        private void addButton_Click(object sender, System.EventArgs e)
        {
            int row = grid.RowsCount;
            grid.Rows.Insert(row);
            // Cells start as empty strings rather than null, so a new row passes the null check on
            // OK; if its name stays empty, the row is skipped.
            grid[row, 0] = new Cell("", deviceEditor);
            grid[row, 1] = new Cell("", addressEditor);
            grid[row, 2] = new Cell("", typeof(string));
            grid[row, 3] = new Cell("", typeEditor);
            grid[row, 4] = new Cell("", stringFormatEditor);
            grid[row, 5] = new Cell("", bitEditor);
            grid[row, 6] = new Cell("", typeof(int));

            grid.Selection.FocusRow(row);
        }

        private void deleteButton_Click(object sender, System.EventArgs e)
        {
            // The rows are captured as RowInfo objects before removal, because each removal shifts
            // the indexes of the rows below it.
            int[] indexes = grid.Selection.GetSelectionRegion().GetRowsIndex();
            RowInfo[] rows = new RowInfo[indexes.Length];

            if (rows.Length == 0)
                return;

            for (int i = 0; i < rows.Length; i++)
                rows[i] = grid.Rows[indexes[i]];

            // This is the row above the first selected row. For example, if rows 3 and 4 are
            // deleted, focus moves to row 2; if row 1 is deleted, this gives 0 and focus falls
            // back to row 1.
            int referenceRow = rows[0].Index - 1;

            foreach (RowInfo r in rows)
                grid.Rows.Remove(r.Index);

            // Focus moves only when at least one data row remains below the header.
            if (grid.RowsCount > 1)
            {
                if (referenceRow > grid.RowsCount - 1 || referenceRow < 1)
                    grid.Selection.FocusRow(1);
                else
                    grid.Selection.FocusRow(referenceRow);
            }

            Modified = true;
        }

        void ClearRows()
        {
            // Row 1 is removed again and again, since each removal pulls the next row up; the
            // header in row 0 stays. With only the header present, the method returns without
            // setting Modified.
            int rows = grid.RowsCount;
            if (rows == 1)
                return;

            for (int i = 1; i < rows; i++)
            {
                grid.Rows.Remove(1);
            }

            Modified = true;
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Rows are gathered apart first, so a refused confirm leaves the caller's dictionary
            // as it was.
            var confirmed = new Dictionary<string, Variable>();
            // Starts at 1 to skip the header row.
            int i = 1;
            while(i < grid.RowsCount)
            {
                // Only null counts as missing for device, address and name; empty strings pass
                // here.
                if(grid[i, 0].Value == null ||
                    grid[i, 1].Value == null ||
                    grid[i, 2].Value == null)
                {
                    // Returning here abandons the whole confirm, leaving the caller's dictionary
                    // unchanged and the dialog open.
                    MessageBox.Show("다른 값들이 있는 변수인 경우에도 필요 항목을 입력하셔야 합니다.");
                    return;
                }

                var device = (grid[i, 0].Value == null) ? "" : grid[i, 0].Value.ToString();
                var addr = (grid[i, 1].Value == null) ? "" : grid[i, 1].Value.ToString();
                var name = (grid[i, 2].Value == null) ? "" : grid[i, 2].Value.ToString();
                var type = (grid[i, 3].Value == null) ? "" : grid[i, 3].Value.ToString();
                var strType = (grid[i, 4].Value == null) ? "" : grid[i, 4].Value.ToString();
                // A blank bit means no bit is selected; it and a missing bit or size become "0",
                // while other missing fields become "".
                var bit = (grid[i, 5].Value == null || grid[i, 5].Value.ToString() == "") ? "0" : grid[i, 5].Value.ToString();
                var size = (grid[i, 6].Value == null) ? "0" : grid[i, 6].Value.ToString();
                // A row with an empty name is dropped silently, whatever its other cells hold.
                if (name == "")
                {
                    i++;
                    continue;
                }

                // Names must be unique; the first repeated name stops the confirm with a message.
                if(!confirmed.ContainsKey(name))
                {
                    // Variable is built from one comma-joined line in this field order. For
                    // example, address 10, name Run, type BOOL, a blank format and a blank bit
                    // give "<device>,10,Run,BOOL,,0,0".
                    var variable = new Variable(device + "," + addr + "," + name + "," + type + "," + strType + "," + bit + "," + size);
                    // The sequence is the grid row index, so it follows display order and counts
                    // any skipped blank rows.
                    variable.sequence = i;
                    confirmed.Add(name, variable);
                }
                else
                {
                    MessageBox.Show("변수 이름이 중복되었습니다.\n중복된 이름" + name);
                    return;
                }

                i++;
            }

            // The same object is cleared and refilled, rather than replaced, so the caller's
            // reference sees the result.
            variables.Clear();
            foreach (var kv in confirmed)
                variables.Add(kv.Key, kv.Value);

            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the grid in the upper panel of a horizontal split and the four buttons in the
        /// lower panel, and wires the click and Load handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.grid = new SourceGrid.Grid();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // Grid
            // 
            this.grid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EnableSort = true;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.Name = "Grid";
            this.grid.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.grid.SelectionMode = SourceGrid.GridSelectionMode.Row;
            this.grid.Size = new System.Drawing.Size(711, 310);
            this.grid.TabIndex = 0;
            this.grid.TabStop = true;
            this.grid.ToolTipText = "";
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.AutoScroll = true;
            this.splitContainer.Panel1.AutoScrollMinSize = new System.Drawing.Size(0, 40);
            this.splitContainer.Panel1.Controls.Add(this.grid);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.okButton);
            this.splitContainer.Panel2.Controls.Add(this.cancelButton);
            this.splitContainer.Panel2.Controls.Add(this.addButton);
            this.splitContainer.Panel2.Controls.Add(this.deleteButton);
            this.splitContainer.Size = new System.Drawing.Size(711, 380);
            this.splitContainer.SplitterDistance = 310;
            this.splitContainer.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(337, 17);
            this.okButton.Name = "OKButton";
            this.okButton.Size = new System.Drawing.Size(89, 35);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "확인(&O)";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(446, 17);
            this.cancelButton.Name = "CancelButton";
            this.cancelButton.Size = new System.Drawing.Size(89, 35);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "취소(&C)";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // addButton
            // 
            this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.addButton.Location = new System.Drawing.Point(92, 17);
            this.addButton.Name = "aMenuItem1";
            this.addButton.Size = new System.Drawing.Size(89, 35);
            this.addButton.TabIndex = 3;
            this.addButton.Text = "추가";
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.deleteButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.deleteButton.Location = new System.Drawing.Point(201, 17);
            this.deleteButton.Name = "bMenuItem1";
            this.deleteButton.Size = new System.Drawing.Size(89, 35);
            this.deleteButton.TabIndex = 4;
            this.deleteButton.Text = "삭제";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // VariableEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(711, 380);
            this.ControlBox = false;
            this.Controls.Add(this.splitContainer);
            this.Font = new System.Drawing.Font("굴림체", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.Name = "VariableEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "변수 추가";
            this.Load += new System.EventHandler(this.VariableEditor_Load);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Checks the text as it would be with the key added at the end. For example, "6553" plus
        /// '5' gives 65535 and is accepted, while "6553" plus '6' gives 65536 and is blocked.
        /// Backspace (char 8) is always allowed, and any key not allowed is marked handled so it is
        /// dropped.
        /// </summary>
        private void addressEditor_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            string s = addressEditor.Control.Text;
            bool isNumber = Char.IsNumber(e.KeyChar);
            if (isNumber)
                isNumber = (Convert.ToInt32(s + e.KeyChar.ToString()) <= 65535);

            e.Handled = !((e.KeyChar == (char)8 || isNumber));
        }


        /// <summary>
        /// Sets the format, bit and size cells of a row to the values and edit states that suit the
        /// type chosen in that row.
        /// </summary>
        public class ValueChangedEvent : ControllerBase
        {
            VariableEditor owner;

            public ValueChangedEvent(VariableEditor editor)
            {
                owner = editor;
            }

            public override void OnValueChanged(CellContext sender, EventArgs e)
            {
                base.OnValueChanged(sender, e);
                // Only the type column triggers changes. The values written to columns 4–6 fire
                // this handler again, but those calls do not match and so cannot recurse.
                if (sender.Position.Column == 3)
                {
                    // Comparison is on the upper-cased text, so the case of the type name does not
                    // matter.
                    switch(sender.Value.ToString().ToUpper())
                    {
                        // STRING defaults its format to Unicode, clears and locks the bit, and
                        // leaves the size as it was but editable.
                        case "STRING":
                            owner.grid[sender.Position.Row, 4].Value = "Unicode";
                            owner.grid[sender.Position.Row, 4].Editor.EnableEdit = true;

                            owner.grid[sender.Position.Row, 5].Value = "";
                            owner.grid[sender.Position.Row, 5].Editor.EnableEdit = false;

                            owner.grid[sender.Position.Row, 6].Editor.EnableEdit = true;

                            break;
                        // BOOL clears and locks the format, unlocks the bit, and forces the size
                        // to "0" and locks it.
                        case "BOOL":
                            owner.grid[sender.Position.Row, 4].Value = "";
                            owner.grid[sender.Position.Row, 4].Editor.EnableEdit = false;

                            owner.grid[sender.Position.Row, 5].Value = "";
                            owner.grid[sender.Position.Row, 5].Editor.EnableEdit = true;

                            owner.grid[sender.Position.Row, 6].Value = "0";
                            owner.grid[sender.Position.Row, 6].Editor.EnableEdit = false;

                            break;
                        // Any other type clears and locks both the format and the bit, and resets
                        // the size to "0" while leaving it editable.
                        default:
                            owner.grid[sender.Position.Row, 4].Value = "";
                            owner.grid[sender.Position.Row, 4].Editor.EnableEdit = false;

                            owner.grid[sender.Position.Row, 5].Value = "";
                            owner.grid[sender.Position.Row, 5].Editor.EnableEdit = false;

                            owner.grid[sender.Position.Row, 6].Value = "0";
                            owner.grid[sender.Position.Row, 6].Editor.EnableEdit = true;
                            break;
                    }
                }
                
            }
        }
    }
}
