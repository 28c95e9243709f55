/*
 * Modal dialog that gathers an export bitrate from a trackbar, an image format from the encoders
 * listed by DrawingConverter, and an output path from ColorBlender's save dialog. After it closes,
 * callers read the results through the getters. When shown, the dialog resets the bitrate to 500
 * and refills the format list.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

public sealed class OptionsForm : Form
{
    private System.ComponentModel.IContainer components = null;

    private Label qualityLabel;

    private TrackBar qualityTrackBar;

    private ComboBox formatComboBox;

    private Label formatLabel;

    private Button okButton;

    /// <summary>
    /// This is only a placeholder until the Shown handler copies the trackbar value, 500, into it.
    /// </summary>
    private int m_Quality = 1;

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
        qualityLabel = new System.Windows.Forms.Label();
        qualityTrackBar = new System.Windows.Forms.TrackBar();
        formatComboBox = new System.Windows.Forms.ComboBox();
        formatLabel = new System.Windows.Forms.Label();
        okButton = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)qualityTrackBar).BeginInit();
        SuspendLayout();
        qualityLabel.AutoSize = true;
        qualityLabel.Location = new System.Drawing.Point(12, 11);
        qualityLabel.Name = "qualityLabel";
        qualityLabel.Size = new System.Drawing.Size(113, 13);
        qualityLabel.TabIndex = 0;
        qualityLabel.Text = "Bitrate to Export (kbps):";
        qualityTrackBar.Location = new System.Drawing.Point(12, 27);
        qualityTrackBar.Maximum = 5000;
        qualityTrackBar.Minimum = 50;
        qualityTrackBar.Name = "qualityTrackBar";
        qualityTrackBar.Size = new System.Drawing.Size(351, 45);
        qualityTrackBar.TabIndex = 1;
        qualityTrackBar.TickFrequency = 10;
        qualityTrackBar.Value = 500;
        qualityTrackBar.Scroll += new System.EventHandler(QualityTrackBar_Scroll);
        formatComboBox.FormattingEnabled = true;
        formatComboBox.Location = new System.Drawing.Point(106, 75);
        formatComboBox.Name = "formatComboBox";
        formatComboBox.Size = new System.Drawing.Size(81, 21);
        formatComboBox.TabIndex = 2;
        formatLabel.AutoSize = true;
        formatLabel.Location = new System.Drawing.Point(12, 78);
        formatLabel.Name = "formatLabel";
        formatLabel.Size = new System.Drawing.Size(74, 13);
        formatLabel.TabIndex = 3;
        formatLabel.Text = "Bitmap Format:";
        okButton.Location = new System.Drawing.Point(268, 73);
        okButton.Name = "okButton";
        okButton.Size = new System.Drawing.Size(95, 23);
        okButton.TabIndex = 4;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += new System.EventHandler(OkButton_Click);
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(392, 114);
        Controls.Add(okButton);
        Controls.Add(formatLabel);
        Controls.Add(formatComboBox);
        Controls.Add(qualityTrackBar);
        Controls.Add(qualityLabel);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "PacSave";
        Text = "PacSave";
        Shown += new System.EventHandler(PacSave_Shown);
        ((System.ComponentModel.ISupportInitialize)qualityTrackBar).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    public int GetQuality()
    {
        return m_Quality;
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
        // Setting Value in code raises no Scroll event, so the label and field are updated
        // directly.
        qualityTrackBar.Value = 500;
        UpdateQuality();
        foreach (string key in DrawingConverter.GetEncodersByMimeType().Keys)
        {
            // Each encoder key is turned into a display name, for example "image/png" becomes
            // "PNG", which lets the "PNG" selection below match.
            formatComboBox.Items.Add(key.ToUpperInvariant().Replace("IMAGE/", string.Empty));
        }
        formatComboBox.SelectedItem = "PNG";
    }

    private void QualityTrackBar_Scroll(object sender, System.EventArgs e)
    {
        UpdateQuality();
    }

    private void UpdateQuality()
    {
        m_Quality = qualityTrackBar.Value;
        qualityLabel.Text = string.Format("Bitrate to Export ({0} kbps):", m_Quality);
    }

    private void OkButton_Click(object sender, System.EventArgs e)
    {
        try
        {
            // Throws when no item is selected. The exception propagates before Close, so the dialog
            // stays up.
            m_Format = formatComboBox.SelectedItem.ToString().ToLowerInvariant();
            // The lowercased name is turned back into a MIME type, for example "png" becomes
            // "image/png".
            string mimeType = "image/{EXT}".Replace("{EXT}", m_Format);
            m_FileOut = ColorBlender.ShowSaveFileDialog(mimeType, "Predefined Asset Codec - " + m_Format, "*." + m_Format);
        }
        catch (System.Exception)
        {
            throw;
        }
        // Closing a form shown with ShowDialog does not dispose it, so the getters stay readable afterwards.
        Close();
    }
}
