// Stand-in for SourceGrid's cell model (cells, views, editors and controllers), which no package
// registry here serves. Only the members that the project calls, written from those callers; the
// Grid in Grid.cs shows and edits these cells on a DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SourceGrid.Cells
{
    /// <summary>
    /// One cell: its value, how it looks, how it is edited and who is told of its events.
    /// </summary>
    public class Cell
    {
        private object _value;
        private Views.Cell _view;
        private readonly List<Controllers.ControllerBase> _controllers = new List<Controllers.ControllerBase>();

        /// <summary>
        /// A cell with a value and no editor.
        /// </summary>
        public Cell(object value)
        {
            _value = value;
            _view = new Views.Cell();
        }

        /// <summary>
        /// A cell with a value and a text editor of its own for that type.
        /// </summary>
        public Cell(object value, Type type)
            : this(value)
        {
            Editor = new Editors.TextBox(type);
        }

        /// <summary>
        /// A cell with a value and a (possibly shared) editor.
        /// </summary>
        public Cell(object value, Editors.EditorBase editor)
            : this(value)
        {
            Editor = editor;
        }

        /// <summary>
        /// The value; the grid shows its text.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (Host != null)
                    Host.Value = DisplayText;
            }
        }

        /// <summary>
        /// How the cell is drawn.
        /// </summary>
        public Views.Cell View
        {
            get { return _view; }
            set
            {
                _view = value;
                if (Host != null && Host.DataGridView != null && Host.RowIndex >= 0)
                    Host.DataGridView.InvalidateCell(Host);
            }
        }

        /// <summary>
        /// The editor, or null when the cell cannot be edited.
        /// </summary>
        public Editors.EditorBase Editor { get; set; }

        /// <summary>
        /// The text that the ToolTipText controller shows.
        /// </summary>
        public string ToolTipText { get; set; }

        /// <summary>
        /// Adds a controller that is told of this cell's events.
        /// </summary>
        public void AddController(Controllers.ControllerBase controller)
        {
            _controllers.Add(controller);
        }

        internal IEnumerable<Controllers.ControllerBase> Controllers
        {
            get { return _controllers; }
        }

        /// <summary>
        /// The grid cell that shows this cell, while it stands in a grid.
        /// </summary>
        internal DataGridViewCell Host { get; set; }

        internal string DisplayText
        {
            get { return _value == null ? "" : Convert.ToString(_value, CultureInfo.CurrentCulture); }
        }
    }

    /// <summary>
    /// A header cell: drawn with a column header view and not editable.
    /// </summary>
    public class ColumnHeader : Cell
    {
        /// <summary>
        /// A header with that caption.
        /// </summary>
        public ColumnHeader(object value)
            : base(value)
        {
            View = new Views.ColumnHeader();
        }

        /// <summary>
        /// Whether a click sorts the column; kept only.
        /// </summary>
        public bool AutomaticSortEnabled { get; set; }
    }
}

namespace SourceGrid.Cells.Views
{
    /// <summary>
    /// How a cell looks. A plain cell is drawn by the grid as it draws any text.
    /// </summary>
    public class Cell
    {
        /// <summary>
        /// The text font; null for the grid's.
        /// </summary>
        public Font Font { get; set; }

        /// <summary>
        /// The text colour.
        /// </summary>
        public Color ForeColor { get; set; } = SystemColors.ControlText;

        /// <summary>
        /// Where the text stands.
        /// </summary>
        public DevAge.Drawing.ContentAlignment TextAlignment { get; set; } = DevAge.Drawing.ContentAlignment.MiddleLeft;
    }

    /// <summary>
    /// How a column header looks: drawn with its font, colour, alignment and background colour.
    /// </summary>
    public class ColumnHeader : Cell
    {
        /// <summary>
        /// The background.
        /// </summary>
        public DevAge.Drawing.VisualElements.ColumnHeader Background { get; set; } = new DevAge.Drawing.VisualElements.ColumnHeader();
    }
}

namespace SourceGrid.Cells.Editors
{
    /// <summary>
    /// Edits cells through a control placed over the cell. One editor may serve many cells.
    /// </summary>
    public abstract class EditorBase
    {
        /// <summary>
        /// An editor for values of that type.
        /// </summary>
        protected EditorBase(Type valueType)
        {
            ValueType = valueType;
            EnableEdit = true;
            EditableMode = EditableMode.Default;
        }

        /// <summary>
        /// The type of the values this editor gives.
        /// </summary>
        public Type ValueType { get; private set; }

        /// <summary>
        /// Whether an edit may start; read when it starts.
        /// </summary>
        public bool EnableEdit { get; set; }

        /// <summary>
        /// What starts an edit.
        /// </summary>
        public EditableMode EditableMode { get; set; }

        internal abstract Control EditControl { get; }

        internal abstract void ShowValue(object value);

        /// <summary>
        /// The edited value; false when the text is not a value of the editor's type.
        /// </summary>
        internal abstract bool TryGetValue(out object value);
    }

    /// <summary>
    /// A text box editor that converts the text to its value type.
    /// </summary>
    public class TextBox : EditorBase
    {
        private readonly System.Windows.Forms.TextBox _control = new System.Windows.Forms.TextBox();

        /// <summary>
        /// A text editor for values of that type.
        /// </summary>
        public TextBox(Type valueType)
            : base(valueType)
        {
            _control.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// The text box; its Text is the text being typed.
        /// </summary>
        public System.Windows.Forms.TextBox Control
        {
            get { return _control; }
        }

        internal override Control EditControl
        {
            get { return _control; }
        }

        internal override void ShowValue(object value)
        {
            _control.Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
            _control.SelectAll();
        }

        internal override bool TryGetValue(out object value)
        {
            value = null;
            try
            {
                value = Convert.ChangeType(_control.Text, ValueType, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A text editor for numbers within MinimumValue..MaximumValue.
    /// </summary>
    public class TextBoxNumeric : TextBox
    {
        /// <summary>
        /// A number editor for values of that type.
        /// </summary>
        public TextBoxNumeric(Type valueType)
            : base(valueType)
        {
            Control.KeyPress += (sender, e) => RaiseKeyPress(e);
        }

        /// <summary>
        /// The least value taken; null for none.
        /// </summary>
        public object MinimumValue { get; set; }

        /// <summary>
        /// The greatest value taken; null for none.
        /// </summary>
        public object MaximumValue { get; set; }

        /// <summary>
        /// Raised for each key typed; a handler may set Handled to drop the key.
        /// </summary>
        public event KeyPressEventHandler KeyPress;

        internal void RaiseKeyPress(KeyPressEventArgs e)
        {
            if (KeyPress != null)
                KeyPress(Control, e);
        }

        internal override bool TryGetValue(out object value)
        {
            if (!base.TryGetValue(out value))
                return false;
            IComparable number = (IComparable)value;
            if (MinimumValue != null && number.CompareTo(Convert.ChangeType(MinimumValue, ValueType)) < 0)
                return false;
            if (MaximumValue != null && number.CompareTo(Convert.ChangeType(MaximumValue, ValueType)) > 0)
                return false;
            return true;
        }
    }

    /// <summary>
    /// A drop-down editor offering its standard values.
    /// </summary>
    public class ComboBox : EditorBase
    {
        private readonly System.Windows.Forms.ComboBox _control = new System.Windows.Forms.ComboBox();
        private ICollection _standardValues;

        /// <summary>
        /// A drop-down editor for values of that type.
        /// </summary>
        public ComboBox(Type valueType)
            : base(valueType)
        {
        }

        /// <summary>
        /// The drop-down box.
        /// </summary>
        public System.Windows.Forms.ComboBox Control
        {
            get { return _control; }
        }

        /// <summary>
        /// The values offered.
        /// </summary>
        public ICollection StandardValues
        {
            get { return _standardValues; }
            set
            {
                _standardValues = value;
                _control.Items.Clear();
                foreach (object item in value)
                    _control.Items.Add(item);
            }
        }

        internal override Control EditControl
        {
            get { return _control; }
        }

        internal override void ShowValue(object value)
        {
            // A value outside the standard values selects nothing; the cell keeps it unless one
            // is picked.
            string text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
            _control.SelectedIndex = _control.Items.IndexOf(text);
        }

        internal override bool TryGetValue(out object value)
        {
            value = _control.SelectedItem;
            return _control.SelectedIndex >= 0;
        }
    }
}

namespace SourceGrid.Cells.Controllers
{
    /// <summary>
    /// Is told of the events of the cells it is added to, or of every cell when it is the grid's.
    /// </summary>
    public class ControllerBase
    {
        /// <summary>
        /// An edit changed the cell's value.
        /// </summary>
        public virtual void OnValueChanged(CellContext sender, EventArgs e)
        {
        }

        /// <summary>
        /// The cell became the current one.
        /// </summary>
        public virtual void OnFocusEntered(CellContext sender, EventArgs e)
        {
        }

        /// <summary>
        /// The pointer entered the cell.
        /// </summary>
        public virtual void OnMouseEnter(CellContext sender, EventArgs e)
        {
        }

        /// <summary>
        /// The pointer left the cell.
        /// </summary>
        public virtual void OnMouseLeave(CellContext sender, EventArgs e)
        {
        }
    }

    /// <summary>
    /// Shows the cell's ToolTipText while the pointer is on the cell.
    /// </summary>
    public class ToolTipText : ControllerBase
    {
        private readonly ToolTip _toolTip = new ToolTip();

        /// <summary>
        /// The tip's title.
        /// </summary>
        public string ToolTipTitle
        {
            get { return _toolTip.ToolTipTitle; }
            set { _toolTip.ToolTipTitle = value; }
        }

        /// <summary>
        /// The tip's icon.
        /// </summary>
        public ToolTipIcon ToolTipIcon
        {
            get { return _toolTip.ToolTipIcon; }
            set { _toolTip.ToolTipIcon = value; }
        }

        /// <summary>
        /// Whether the tip is a balloon.
        /// </summary>
        public bool IsBalloon
        {
            get { return _toolTip.IsBalloon; }
            set { _toolTip.IsBalloon = value; }
        }

        /// <inheritdoc />
        public override void OnMouseEnter(CellContext sender, EventArgs e)
        {
            string text = sender.Cell.ToolTipText;
            if (string.IsNullOrEmpty(text))
                return;
            Rectangle rect = sender.Grid.GetCellDisplayRectangle(sender.Position.Column, sender.Position.Row, false);
            _toolTip.Show(text, sender.Grid, rect.Left, rect.Bottom);
        }

        /// <inheritdoc />
        public override void OnMouseLeave(CellContext sender, EventArgs e)
        {
            _toolTip.Hide(sender.Grid);
        }
    }
}
