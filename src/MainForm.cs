/*
 * Main window that loads text into the shared WordCloud from a file, a line file, a data set, the
 * clipboard, a folder or an ODBC query, and lists its entries in a sortable, filterable grid. Each
 * load handler calls a WordCloud loader, then Layout, then RefreshGrid, which copies
 * WordCloud.Entries into the list behind the binding view and rebinds the grid. Three numeric
 * controls push word count, label length and stretch into WordCloud. Most handlers catch any
 * exception and show its message in a MessageBox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Equin.ApplicationFramework;

public sealed class MainForm : Form
{
    /// <summary>
    /// InitializeComponent creates no container, so this stays null and Dispose skips it.
    /// </summary>
    private IContainer components = null;
    private Panel leftPanel;
    private Panel topPanel;
    private Panel gridPanel;
    private Button loadDataSetButton;
    private Button pasteButton;
    private Button loadLinesButton;
    private Button loadFolderButton;
    private Button loadTextButton;
    private Label stretchLabel;
    private NumericUpDown stretchUpDown;
    private Label labelLengthLabel;
    private NumericUpDown labelLengthUpDown;
    private Label wordCountLabel;
    private NumericUpDown wordCountUpDown;
    private Button queryHelpButton;
    private Button connectionHelpButton;
    private Button loadDatabaseButton;
    private Label queryLabel;
    private TextBox queryTextBox;
    private Label connectionLabel;
    private TextBox connectionTextBox;
    private Button closeButton;
    private Label filterLabel;
    private TextBox filterTextBox;
    private DataGridView itemsGrid;
    private Button shapeButton;
    private Button showTextButton;
    private Button removeButton;
    /// <summary>
    /// Backing list of itemsView. RefreshGrid refills it in place, so the view keeps wrapping the
    /// same list object.
    /// </summary>
    private List<Item> items;
    /// <summary>
    /// Supplies sorting, filtering and row-to-object mapping for the grid.
    /// </summary>
    private SortableBindingList<Item> itemsView;

    /// <summary>
    /// Builds the three docked panels and wires the handlers. The decimal arrays set a scale of 1
    /// when bits[3] is 65536, giving the value bits[0]/10. Stretch therefore runs from 0.1 to 10.0
    /// in 0.1 steps, starting at 1.0. Word count runs from 50 to 1000 in steps of 10, starting at
    /// 100. Label length has a minimum of 10, steps of 5 and starts at 25. Each ValueChanged
    /// handler is attached after its initial Value, so construction triggers no Layout.
    /// </summary>
    private void InitializeComponent()
    {
        this.leftPanel = new Panel();
        this.removeButton = new Button();
        this.showTextButton = new Button();
        this.shapeButton = new Button();
        this.closeButton = new Button();
        this.queryHelpButton = new Button();
        this.connectionHelpButton = new Button();
        this.loadDatabaseButton = new Button();
        this.queryLabel = new Label();
        this.queryTextBox = new TextBox();
        this.connectionLabel = new Label();
        this.connectionTextBox = new TextBox();
        this.stretchLabel = new Label();
        this.stretchUpDown = new NumericUpDown();
        this.labelLengthLabel = new Label();
        this.labelLengthUpDown = new NumericUpDown();
        this.wordCountLabel = new Label();
        this.wordCountUpDown = new NumericUpDown();
        this.loadDataSetButton = new Button();
        this.pasteButton = new Button();
        this.loadLinesButton = new Button();
        this.loadFolderButton = new Button();
        this.loadTextButton = new Button();
        this.topPanel = new Panel();
        this.filterTextBox = new TextBox();
        this.filterLabel = new Label();
        this.gridPanel = new Panel();
        this.itemsGrid = new DataGridView();
        this.leftPanel.SuspendLayout();
        this.stretchUpDown.BeginInit();
        this.labelLengthUpDown.BeginInit();
        this.wordCountUpDown.BeginInit();
        this.topPanel.SuspendLayout();
        this.gridPanel.SuspendLayout();
        ((ISupportInitialize)this.itemsGrid).BeginInit();
        this.SuspendLayout();
        this.leftPanel.Controls.Add(this.removeButton);
        this.leftPanel.Controls.Add(this.showTextButton);
        this.leftPanel.Controls.Add(this.shapeButton);
        this.leftPanel.Controls.Add(this.closeButton);
        this.leftPanel.Controls.Add(this.queryHelpButton);
        this.leftPanel.Controls.Add(this.connectionHelpButton);
        this.leftPanel.Controls.Add(this.loadDatabaseButton);
        this.leftPanel.Controls.Add(this.queryLabel);
        this.leftPanel.Controls.Add(this.queryTextBox);
        this.leftPanel.Controls.Add(this.connectionLabel);
        this.leftPanel.Controls.Add(this.connectionTextBox);
        this.leftPanel.Controls.Add(this.stretchLabel);
        this.leftPanel.Controls.Add(this.stretchUpDown);
        this.leftPanel.Controls.Add(this.labelLengthLabel);
        this.leftPanel.Controls.Add(this.labelLengthUpDown);
        this.leftPanel.Controls.Add(this.wordCountLabel);
        this.leftPanel.Controls.Add(this.wordCountUpDown);
        this.leftPanel.Controls.Add(this.loadDataSetButton);
        this.leftPanel.Controls.Add(this.pasteButton);
        this.leftPanel.Controls.Add(this.loadLinesButton);
        this.leftPanel.Controls.Add(this.loadFolderButton);
        this.leftPanel.Controls.Add(this.loadTextButton);
        this.leftPanel.Dock = DockStyle.Left;
        this.leftPanel.Location = new System.Drawing.Point(0, 0);
        this.leftPanel.Name = StringTable.GetString(-123679391);
        this.leftPanel.Size = new System.Drawing.Size(288, 426);
        this.leftPanel.TabIndex = 0;
        this.removeButton.Location = new System.Drawing.Point(155, 157);
        this.removeButton.Name = StringTable.GetString(-123677070);
        this.removeButton.Size = new System.Drawing.Size(121, 23);
        this.removeButton.TabIndex = 39;
        this.removeButton.Text = StringTable.GetString(-123677083);
        this.removeButton.UseVisualStyleBackColor = true;
        this.removeButton.Click += new EventHandler(this.RemoveButton_Click);
        this.showTextButton.Location = new System.Drawing.Point(155, 128);
        this.showTextButton.Name = StringTable.GetString(-123677112);
        this.showTextButton.Size = new System.Drawing.Size(121, 23);
        this.showTextButton.TabIndex = 38;
        this.showTextButton.Text = StringTable.GetString(-123676996);
        this.showTextButton.UseVisualStyleBackColor = true;
        this.showTextButton.Click += new EventHandler(this.ShowTextButton_Click);
        this.shapeButton.Location = new System.Drawing.Point(12, 128);
        this.shapeButton.Name = StringTable.GetString(-123677010);
        this.shapeButton.Size = new System.Drawing.Size(121, 23);
        this.shapeButton.TabIndex = 37;
        this.shapeButton.Text = StringTable.GetString(-123677027);
        this.shapeButton.UseVisualStyleBackColor = true;
        this.shapeButton.Click += new EventHandler(this.ShapeButton_Click);
        this.closeButton.Location = new System.Drawing.Point(218, 391);
        this.closeButton.Name = StringTable.GetString(-123677053);
        this.closeButton.Size = new System.Drawing.Size(58, 23);
        this.closeButton.TabIndex = 36;
        this.closeButton.Text = StringTable.GetString(-123676942);
        this.closeButton.UseVisualStyleBackColor = true;
        this.closeButton.Click += new EventHandler(this.CloseButton_Click);
        this.queryHelpButton.Location = new System.Drawing.Point(258, 308);
        this.queryHelpButton.Name = StringTable.GetString(-123676946);
        this.queryHelpButton.Size = new System.Drawing.Size(18, 21);
        this.queryHelpButton.TabIndex = 35;
        this.queryHelpButton.Text = StringTable.GetString(-123676963);
        this.queryHelpButton.UseVisualStyleBackColor = true;
        this.queryHelpButton.Click += new EventHandler(this.QueryHelpButton_Click);
        this.connectionHelpButton.Location = new System.Drawing.Point(258, 234);
        this.connectionHelpButton.Name = StringTable.GetString(-123676971);
        this.connectionHelpButton.Size = new System.Drawing.Size(18, 21);
        this.connectionHelpButton.TabIndex = 34;
        this.connectionHelpButton.Text = StringTable.GetString(-123676963);
        this.connectionHelpButton.UseVisualStyleBackColor = true;
        this.connectionHelpButton.Click += new EventHandler(this.ConnectionHelpButton_Click);
        this.loadDatabaseButton.Location = new System.Drawing.Point(12, 378);
        this.loadDatabaseButton.Name = StringTable.GetString(-123676988);
        this.loadDatabaseButton.Size = new System.Drawing.Size(121, 23);
        this.loadDatabaseButton.TabIndex = 33;
        this.loadDatabaseButton.Text = StringTable.GetString(-123676368);
        this.loadDatabaseButton.UseVisualStyleBackColor = true;
        this.loadDatabaseButton.Click += new EventHandler(this.LoadDatabaseButton_Click);
        this.queryLabel.AutoSize = true;
        this.queryLabel.Location = new System.Drawing.Point(9, 312);
        this.queryLabel.Name = StringTable.GetString(-123676380);
        this.queryLabel.Size = new System.Drawing.Size(28, 13);
        this.queryLabel.TabIndex = 32;
        this.queryLabel.Text = StringTable.GetString(-123676399);
        this.queryTextBox.Location = new System.Drawing.Point(12, 328);
        this.queryTextBox.Multiline = true;
        this.queryTextBox.Name = StringTable.GetString(-123676405);
        this.queryTextBox.ScrollBars = ScrollBars.Vertical;
        this.queryTextBox.Size = new System.Drawing.Size(264, 44);
        this.queryTextBox.TabIndex = 31;
        this.queryTextBox.Text = StringTable.GetString(-123676296);
        this.connectionLabel.AutoSize = true;
        this.connectionLabel.Location = new System.Drawing.Point(9, 238);
        this.connectionLabel.Name = StringTable.GetString(-123676326);
        this.connectionLabel.Size = new System.Drawing.Size(130, 13);
        this.connectionLabel.TabIndex = 30;
        this.connectionLabel.Text = StringTable.GetString(-123676329);
        this.connectionTextBox.Location = new System.Drawing.Point(12, 254);
        this.connectionTextBox.Multiline = true;
        this.connectionTextBox.Name = StringTable.GetString(-123676234);
        this.connectionTextBox.ScrollBars = ScrollBars.Vertical;
        this.connectionTextBox.Size = new System.Drawing.Size(264, 49);
        this.connectionTextBox.TabIndex = 29;
        this.connectionTextBox.Text = StringTable.GetString(-123676254);
        this.stretchLabel.AutoSize = true;
        this.stretchLabel.Location = new System.Drawing.Point(152, 77);
        this.stretchLabel.Name = StringTable.GetString(-123676201);
        this.stretchLabel.Size = new System.Drawing.Size(71, 13);
        this.stretchLabel.TabIndex = 28;
        this.stretchLabel.Text = StringTable.GetString(-123676220);
        this.stretchUpDown.DecimalPlaces = 1;
        NumericUpDown numericUpDown = this.stretchUpDown;
        int[] bits = new int[4];
        bits[0] = 1;
        bits[3] = 65536;
        numericUpDown.Increment = new decimal(bits);
        this.stretchUpDown.Location = new System.Drawing.Point(229, 75);
        NumericUpDown numericUpDown2 = this.stretchUpDown;
        int[] bits2 = new int[4];
        bits2[0] = 100;
        bits2[3] = 65536;
        numericUpDown2.Maximum = new decimal(bits2);
        NumericUpDown numericUpDown3 = this.stretchUpDown;
        int[] bits3 = new int[4];
        bits3[0] = 1;
        bits3[3] = 65536;
        numericUpDown3.Minimum = new decimal(bits3);
        this.stretchUpDown.Name = StringTable.GetString(-123676632);
        this.stretchUpDown.Size = new System.Drawing.Size(47, 20);
        this.stretchUpDown.TabIndex = 27;
        this.stretchUpDown.TextAlign = HorizontalAlignment.Right;
        NumericUpDown numericUpDown4 = this.stretchUpDown;
        Int32[] bits4 = new int[4];
        bits4[0] = 10;
        bits4[3] = 65536;
        numericUpDown4.Value = new decimal(bits4);
        this.stretchUpDown.ValueChanged += new EventHandler(this.StretchUpDown_ValueChanged);
        this.labelLengthLabel.AutoSize = true;
        this.labelLengthLabel.Location = new System.Drawing.Point(152, 47);
        this.labelLengthLabel.Name = StringTable.GetString(-123676648);
        this.labelLengthLabel.Size = new System.Drawing.Size(66, 13);
        this.labelLengthLabel.TabIndex = 26;
        this.labelLengthLabel.Text = StringTable.GetString(-123676651);
        NumericUpDown numericUpDown5 = this.labelLengthUpDown;
        int[] bits5 = new int[4];
        bits5[0] = 5;
        numericUpDown5.Increment = new decimal(bits5);
        this.labelLengthUpDown.Location = new System.Drawing.Point(229, 45);
        NumericUpDown numericUpDown6 = this.labelLengthUpDown;
        int[] bits6 = new int[4];
        bits6[0] = 10;
        numericUpDown6.Minimum = new decimal(bits6);
        this.labelLengthUpDown.Name = StringTable.GetString(-123676665);
        this.labelLengthUpDown.Size = new System.Drawing.Size(47, 20);
        this.labelLengthUpDown.TabIndex = 25;
        this.labelLengthUpDown.TextAlign = HorizontalAlignment.Right;
        NumericUpDown numericUpDown7 = this.labelLengthUpDown;
        Int32[] bits7 = new int[4];
        bits7[0] = 25;
        numericUpDown7.Value = new decimal(bits7);
        this.labelLengthUpDown.ValueChanged += new EventHandler(this.LabelLengthUpDown_ValueChanged);
        this.wordCountLabel.AutoSize = true;
        this.wordCountLabel.Location = new System.Drawing.Point(152, 17);
        this.wordCountLabel.Name = StringTable.GetString(-123679263);
        this.wordCountLabel.Size = new System.Drawing.Size(60, 13);
        this.wordCountLabel.TabIndex = 24;
        this.wordCountLabel.Text = StringTable.GetString(-123676553);
        NumericUpDown numericUpDown8 = this.wordCountUpDown;
        int[] bits8 = new int[4];
        bits8[0] = 10;
        numericUpDown8.Increment = new decimal(bits8);
        this.wordCountUpDown.Location = new System.Drawing.Point(229, 15);
        NumericUpDown numericUpDown9 = this.wordCountUpDown;
        int[] bits9 = new int[4];
        bits9[0] = 1000;
        numericUpDown9.Maximum = new decimal(bits9);
        NumericUpDown numericUpDown10 = this.wordCountUpDown;
        int[] bits10 = new int[4];
        bits10[0] = 50;
        numericUpDown10.Minimum = new decimal(bits10);
        this.wordCountUpDown.Name = StringTable.GetString(-123676584);
        this.wordCountUpDown.Size = new System.Drawing.Size(47, 20);
        this.wordCountUpDown.TabIndex = 23;
        this.wordCountUpDown.TextAlign = HorizontalAlignment.Right;
        NumericUpDown numericUpDown11 = this.wordCountUpDown;
        Int32[] bits11 = new int[4];
        bits11[0] = 100;
        numericUpDown11.Value = new decimal(bits11);
        this.wordCountUpDown.ValueChanged += new EventHandler(this.WordCountUpDown_ValueChanged);
        this.loadDataSetButton.Location = new System.Drawing.Point(12, 70);
        this.loadDataSetButton.Name = StringTable.GetString(-123676587);
        this.loadDataSetButton.Size = new System.Drawing.Size(121, 23);
        this.loadDataSetButton.TabIndex = 22;
        this.loadDataSetButton.Text = StringTable.GetString(-123676606);
        this.loadDataSetButton.UseVisualStyleBackColor = true;
        this.loadDataSetButton.Click += new EventHandler(this.LoadDataSetButton_Click);
        this.pasteButton.Location = new System.Drawing.Point(12, 99);
        this.pasteButton.Name = StringTable.GetString(-123676490);
        this.pasteButton.Size = new System.Drawing.Size(121, 23);
        this.pasteButton.TabIndex = 21;
        this.pasteButton.Text = StringTable.GetString(-123676507);
        this.pasteButton.UseVisualStyleBackColor = true;
        this.pasteButton.Click += new EventHandler(this.PasteButton_Click);
        this.loadLinesButton.Location = new System.Drawing.Point(12, 41);
        this.loadLinesButton.Name = StringTable.GetString(-123676544);
        this.loadLinesButton.Size = new System.Drawing.Size(121, 23);
        this.loadLinesButton.TabIndex = 20;
        this.loadLinesButton.Text = StringTable.GetString(-123676419);
        this.loadLinesButton.UseVisualStyleBackColor = true;
        this.loadLinesButton.Click += new EventHandler(this.LoadLinesButton_Click);
        this.loadFolderButton.Location = new System.Drawing.Point(12, 157);
        this.loadFolderButton.Name = StringTable.GetString(-123676441);
        this.loadFolderButton.Size = new System.Drawing.Size(121, 23);
        this.loadFolderButton.TabIndex = 19;
        this.loadFolderButton.Text = StringTable.GetString(-123676458);
        this.loadFolderButton.UseVisualStyleBackColor = true;
        this.loadFolderButton.Click += new EventHandler(this.LoadFolderButton_Click);
        this.loadTextButton.Location = new System.Drawing.Point(12, 12);
        this.loadTextButton.Name = StringTable.GetString(-123675843);
        this.loadTextButton.Size = new System.Drawing.Size(121, 23);
        this.loadTextButton.TabIndex = 18;
        this.loadTextButton.Text = StringTable.GetString(-123675861);
        this.loadTextButton.UseVisualStyleBackColor = true;
        this.loadTextButton.Click += new EventHandler(this.LoadTextButton_Click);
        this.topPanel.Controls.Add(this.filterTextBox);
        this.topPanel.Controls.Add(this.filterLabel);
        this.topPanel.Dock = DockStyle.Top;
        this.topPanel.Location = new System.Drawing.Point(288, 0);
        this.topPanel.Name = StringTable.GetString(-123679685);
        this.topPanel.Size = new System.Drawing.Size(493, 48);
        this.topPanel.TabIndex = 1;
        this.filterTextBox.Font = new System.Drawing.Font(StringTable.GetString(-123682513), 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.filterTextBox.Location = new System.Drawing.Point(107, 9);
        this.filterTextBox.Name = StringTable.GetString(-123675888);
        this.filterTextBox.Size = new System.Drawing.Size(190, 26);
        this.filterTextBox.TabIndex = 4;
        this.filterTextBox.TextChanged += new EventHandler(this.FilterTextBox_TextChanged);
        this.filterLabel.AutoSize = true;
        this.filterLabel.Font = new System.Drawing.Font(StringTable.GetString(-123682513), 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.filterLabel.Location = new System.Drawing.Point(19, 15);
        this.filterLabel.Name = StringTable.GetString(-123675904);
        this.filterLabel.Size = new System.Drawing.Size(82, 20);
        this.filterLabel.TabIndex = 3;
        this.filterLabel.Text = StringTable.GetString(-123675779);
        this.gridPanel.Controls.Add(this.itemsGrid);
        this.gridPanel.Dock = DockStyle.Fill;
        this.gridPanel.Location = new System.Drawing.Point(288, 48);
        this.gridPanel.Name = StringTable.GetString(-123675808);
        this.gridPanel.Size = new System.Drawing.Size(493, 378);
        this.gridPanel.TabIndex = 2;
        this.itemsGrid.AllowUserToAddRows = false;
        this.itemsGrid.AllowUserToDeleteRows = false;
        this.itemsGrid.AllowUserToOrderColumns = true;
        this.itemsGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.itemsGrid.Dock = DockStyle.Fill;
        this.itemsGrid.Location = new System.Drawing.Point(0, 0);
        this.itemsGrid.Name = StringTable.GetString(-123675811);
        this.itemsGrid.Size = new System.Drawing.Size(493, 378);
        this.itemsGrid.TabIndex = 5;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(781, 426);
        base.Controls.Add(this.gridPanel);
        base.Controls.Add(this.topPanel);
        base.Controls.Add(this.leftPanel);
        base.Name = StringTable.GetString(-123675829);
        this.Text = StringTable.GetString(-123675715);
        base.Shown += new EventHandler(this.MainForm_Shown);
        this.leftPanel.ResumeLayout(false);
        this.leftPanel.PerformLayout();
        this.stretchUpDown.EndInit();
        this.labelLengthUpDown.EndInit();
        this.wordCountUpDown.EndInit();
        this.topPanel.ResumeLayout(false);
        this.topPanel.PerformLayout();
        this.gridPanel.ResumeLayout(false);
        ((ISupportInitialize)this.itemsGrid).EndInit();
        base.ResumeLayout(false);
    }

    /// <summary>
    /// Setting each Value raises ValueChanged, so the word count and label length handlers re-run
    /// Layout here. A WordCloud value outside a control's range throws, and the remaining settings
    /// are then skipped.
    /// </summary>
    private void MainForm_Shown(object sender, EventArgs e)
    {
        try
        {
            this.RefreshGrid();
            this.wordCountUpDown.Value = WordCloud.MaxWordCount();
            this.labelLengthUpDown.Value = WordCloud.MaxLabelLength();
            this.stretchUpDown.Value = (decimal)WordCloud.HorizontalStretch();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void RefreshGrid()
    {
        try
        {
            // Refilling in place and then calling Refresh lets the existing view pick up the
            // replaced contents.
            this.items.Clear();
            this.items.AddRange(WordCloud.Entries.Values);
            this.itemsView.Refresh();
            // The sort is reapplied on every refresh because the list contents were just replaced.
            this.itemsView.ApplySort(StringTable.GetString(-123675748));
            this.itemsGrid.DataSource = this.itemsView;
            this.itemsGrid.Focus();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void PasteFromClipboard()
    {
        try
        {
            string text = string.Empty;
            IDataObject dataObject = Clipboard.GetDataObject();
            // Only the text format is read; any other clipboard content leaves text empty.
            if (dataObject.GetDataPresent(DataFormats.Text))
            {
                text = Clipboard.GetText();
            }
            // Empty text skips loading and layout, but the grid is still refreshed.
            if (text.Length > 0)
            {
                WordCloud.LoadFromText(text);
                WordCloud.Layout();
            }
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void WordCountUpDown_ValueChanged(object sender, EventArgs e)
    {
        // The decimal value is truncated to int. Each change re-runs Layout at once.
        WordCloud.SetMaxWordCount(((int)this.wordCountUpDown.Value));
        WordCloud.Layout();
    }

    private void LabelLengthUpDown_ValueChanged(object sender, EventArgs e)
    {
        WordCloud.SetMaxLabelLength(((int)this.labelLengthUpDown.Value));
        WordCloud.Layout();
    }

    private void StretchUpDown_ValueChanged(object sender, EventArgs e)
    {
        // Unlike the other two settings, a stretch change does not call Layout.
        WordCloud.SetHorizontalStretch(((float)this.stretchUpDown.Value));
    }

    private void LoadTextButton_Click(object sender, EventArgs e)
    {
        try
        {
            string text = ColorBlender.SelectFile(StringTable.GetString(-123675762), StringTable.GetString(-123675668));
            // Loading and layout run only when the returned path names an existing file; otherwise
            // the grid is just refreshed.
            if (File.Exists(text))
            {
                WordCloud.LoadFromTextFile(text);
                WordCloud.Layout();
            }
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void LoadLinesButton_Click(object sender, EventArgs e)
    {
        try
        {
            string text = ColorBlender.SelectFile(StringTable.GetString(-123675688), StringTable.GetString(-123676119));
            if (File.Exists(text))
            {
                WordCloud.LoadLinesFromFile(text);
                WordCloud.Layout();
            }
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void LoadDataSetButton_Click(object sender, EventArgs e)
    {
        try
        {
            string text = ColorBlender.SelectFile(StringTable.GetString(-123676123), StringTable.GetString(-123676158));
            // Same existence check as the other file loaders.
            if (File.Exists(text))
            {
                WordCloud.LoadFromDataSetFile(text);
                WordCloud.Layout();
            }
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void PasteButton_Click(object sender, EventArgs e)
    {
        this.PasteFromClipboard();
    }

    private void LoadFolderButton_Click(object sender, EventArgs e)
    {
        try
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // Loading runs only when the dialog returns OK.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    WordCloud.LoadFromDirectory(dialog.SelectedPath);
                    WordCloud.Layout();
                }
            }
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void ShapeButton_Click(object sender, EventArgs e)
    {
        try
        {
            string text = ColorBlender.SelectFile(StringTable.GetString(-123679455), StringTable.GetString(-123679371));
            if (File.Exists(text))
            {
                // Adds the shape without calling Layout.
                WordCloud.AddImageShape(text);
            }
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void ConnectionHelpButton_Click(object sender, EventArgs e)
    {
        MessageBox.Show(StringTable.GetString(-123676034));
    }

    private void QueryHelpButton_Click(object sender, EventArgs e)
    {
        MessageBox.Show(StringTable.GetString(-123675217));
    }

    private void LoadDatabaseButton_Click(object sender, EventArgs e)
    {
        try
        {
            // A new connection object is created on each click. A failure in connecting, querying
            // or loading skips Layout and the refresh and is shown as a message.
            OdbcDatabase database = new OdbcDatabase();
            database.ResetConnection(this.connectionTextBox.Text);
            DataTable dataTable = database.QueryTable(this.queryTextBox.Text);
            WordCloud.LoadFromDataTable(dataTable);
            WordCloud.Layout();
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    private void FilterTextBox_TextChanged(object sender, EventArgs e)
    {
        // Re-filters on every keystroke. An empty filter matches every item, because Contains("")
        // is true.
        this.itemsView.ApplyFilter(new Predicate<Item>(this.MatchesFilter));
    }

    private void ShowTextButton_Click(object sender, EventArgs e)
    {
        try
        {
            WordCloud.ShowEntriesAsText();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void RemoveButton_Click(object sender, EventArgs e)
    {
        try
        {
            // GetObjectView maps the row index through the view's current sort and filter order,
            // so the removed entry is the one shown in that row. With no current row, CurrentRow
            // is null and the resulting exception is shown.
            ObjectView<Item> view = this.itemsView.GetObjectView(this.itemsGrid.CurrentRow.Index);
            Item item = view.Object;
            WordCloud.RemoveEntry(item);
            this.RefreshGrid();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Case-insensitive substring match using the current culture's lowercasing.
    /// </summary>
    private bool MatchesFilter(Item item) =>
        item.Text.ToLower().Contains(this.filterTextBox.Text.ToLower());

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    public MainForm()
    {
        this.items = null;
        this.itemsView = null;
        this.InitializeComponent();
        // The list is built from WordCloud.Entries after the controls exist. MainForm_Shown later
        // refills it and binds the grid.
        this.items = new List<Item>(WordCloud.Entries.Values);
        this.itemsView = new SortableBindingList<Item>(this.items);
    }
}
