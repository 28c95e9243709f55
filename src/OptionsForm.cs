using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// GetQuality returns 1 until the form is shown. The format and path stay empty until OK is
/// clicked.
/// </summary>
public sealed class OptionsForm : Form
{
    private System.ComponentModel.IContainer components = null;

    private Label label1;

    private TrackBar trackBar1;

    private ComboBox comboBox1;

    private Label label2;

    private Button button1;

    private int m_Duration = 1;

    private string m_FileOut = string.Empty;

    private string m_Format = string.Empty;

    public OptionsForm()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        label1 = new System.Windows.Forms.Label();
        trackBar1 = new System.Windows.Forms.TrackBar();
        comboBox1 = new System.Windows.Forms.ComboBox();
        label2 = new System.Windows.Forms.Label();
        button1 = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)trackBar1).BeginInit();
        SuspendLayout();
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(12, 11);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(113, 13);
        label1.TabIndex = 0;
        label1.Text = "Bitrate to Export (kbps):";
        trackBar1.Location = new System.Drawing.Point(12, 27);
        trackBar1.Maximum = 5000;
        trackBar1.Minimum = 50;
        trackBar1.Name = "trackBar1";
        trackBar1.Size = new System.Drawing.Size(351, 45);
        trackBar1.TabIndex = 1;
        trackBar1.TickFrequency = 10;
        trackBar1.Value = 500;
        trackBar1.Scroll += new System.EventHandler(trackBar1_Scroll);
        comboBox1.FormattingEnabled = true;
        comboBox1.Location = new System.Drawing.Point(106, 75);
        comboBox1.Name = "comboBox1";
        comboBox1.Size = new System.Drawing.Size(81, 21);
        comboBox1.TabIndex = 2;
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(12, 78);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(74, 13);
        label2.TabIndex = 3;
        label2.Text = "Bitmap Format:";
        button1.Location = new System.Drawing.Point(268, 73);
        button1.Name = "button1";
        button1.Size = new System.Drawing.Size(95, 23);
        button1.TabIndex = 4;
        button1.Text = "OK";
        button1.UseVisualStyleBackColor = true;
        button1.Click += new System.EventHandler(button1_Click);
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(392, 114);
        Controls.Add(button1);
        Controls.Add(label2);
        Controls.Add(comboBox1);
        Controls.Add(trackBar1);
        Controls.Add(label1);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "PacSave";
        Text = "PacSave";
        Shown += new System.EventHandler(PacSave_Shown);
        ((System.ComponentModel.ISupportInitialize)trackBar1).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    public int GetQuality()
    {
        return m_Duration;
    }

    public string GetOutputPath()
    {
        return m_FileOut;
    }

    public string GetSelectedFormat()
    {
        return m_Format;
    }

    private void PacSave_Shown(object sender, System.EventArgs e)
    {
        trackBar1.Value = 500;
        UpdateDuration();
        foreach (string key in DrawingConverter.GetEncodersByMimeType().Keys)
        {
            string value = key;
            // Uppercasing first lets Replace match the prefix; a key image/png shows as PNG.
            comboBox1.Items.Add(value.ToUpperInvariant().Replace("IMAGE/", string.Empty));
        }
        // Selects nothing if no PNG entry was added.
        comboBox1.SelectedItem = "PNG";
    }

    private void trackBar1_Scroll(object sender, System.EventArgs e)
    {
        UpdateDuration();
    }

    private void UpdateDuration()
    {
        m_Duration = trackBar1.Value;
        label1.Text = string.Format("Bitrate to Export ({0} kbps):", m_Duration);
    }

    private void button1_Click(object sender, System.EventArgs e)
    {
        try
        {
            // Throws when no item is selected. The exception propagates before Close, so the dialog
            // stays up.
            m_Format = comboBox1.SelectedItem.ToString().ToLowerInvariant();
            // Rebuilds the MIME type from the lowercase name; png gives image/png.
            string value = "image/{EXT}".Replace("{EXT}", m_Format);
            m_FileOut = ColorBlender.ShowSaveFileDialog(value, "Predefined Asset Codec - " + m_Format, "*." + m_Format);
        }
        catch (System.Exception)
        {
            throw;
        }
        // Closing a form shown with ShowDialog does not dispose it, so the getters stay readable afterwards.
        Close();
    }
}
