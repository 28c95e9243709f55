/*
 * Holds a WinForms activation dialog, a SOAP client proxy with one operation, and Piccolo helpers
 * that locate points on node bounds and zoom by dragging. In the dialog, the Shown handler caches
 * a hardware code from the LicenseValidator. The button handler then branches on the trimmed key's
 * length, 35 or 59, and sets resultCode to 786 on success or -1 otherwise. The accessors forward
 * values into the same validator, so they rely on the constructor having created it. The zoom
 * handler scales the camera by the horizontal drag distance from the press point, around the point
 * where the drag began.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using UMD.HCIL.Piccolo;
using UMD.HCIL.Piccolo.Util;

public sealed class MainForm2 : Form
{
    public MainForm2()
    {
        this.InitializeComponent();
        // The validator is created only after the controls exist and is null until then; the
        // accessors, the Shown handler and the button handler all dereference it.
        this.validator = new LicenseValidator();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Every control is built and placed between SuspendLayout and ResumeLayout so layout runs
    /// once. The progress bar's Maximum of 50 sets the range the validator can fill when it
    /// receives the bar during activation.
    /// </summary>
    private void InitializeComponent()
    {
        this.keyTextBox = new TextBox();
        this.keyLabel = new Label();
        this.activateButton = new Button();
        this.resultTextBox = new TextBox();
        this.progressBar = new ProgressBar();
        this.hardwareLabel = new Label();
        this.hardwareTextBox = new TextBox();
        base.SuspendLayout();
        this.keyTextBox.Font = new Font(StringTable.GetString(-123679437), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.keyTextBox.Location = new Point(3, 28);
        this.keyTextBox.Multiline = true;
        this.keyTextBox.Name = StringTable.GetString(-123696708);
        this.keyTextBox.ScrollBars = ScrollBars.Vertical;
        this.keyTextBox.Size = new Size(622, 46);
        this.keyTextBox.TabIndex = 0;
        this.keyLabel.AutoSize = true;
        this.keyLabel.Font = new Font(StringTable.GetString(-123679437), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.keyLabel.Location = new Point(3, 9);
        this.keyLabel.Name = StringTable.GetString(-123679263);
        this.keyLabel.Size = new Size(405, 16);
        this.keyLabel.TabIndex = 8;
        this.keyLabel.Text = StringTable.GetString(-123696728);
        this.activateButton.Font = new Font(StringTable.GetString(-123679437), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.activateButton.Location = new Point(552, 166);
        this.activateButton.Name = StringTable.GetString(-123696660);
        this.activateButton.Size = new Size(73, 23);
        this.activateButton.TabIndex = 1;
        this.activateButton.Text = StringTable.GetString(-123696676);
        this.activateButton.UseVisualStyleBackColor = true;
        this.activateButton.Click += new EventHandler(this.ActivateButton_Click);
        this.resultTextBox.Font = new Font(StringTable.GetString(-123679437), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.resultTextBox.Location = new Point(3, 195);
        this.resultTextBox.Multiline = true;
        this.resultTextBox.Name = StringTable.GetString(-123696695);
        this.resultTextBox.ScrollBars = ScrollBars.Vertical;
        this.resultTextBox.Size = new Size(622, 181);
        this.resultTextBox.TabIndex = 2;
        this.progressBar.Location = new Point(3, 166);
        this.progressBar.Maximum = 50;
        this.progressBar.Name = StringTable.GetString(-123697094);
        this.progressBar.Size = new Size(543, 23);
        this.progressBar.TabIndex = 5;
        this.hardwareLabel.AutoSize = true;
        this.hardwareLabel.Font = new Font(StringTable.GetString(-123679437), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.hardwareLabel.Location = new Point(0, 95);
        this.hardwareLabel.Name = StringTable.GetString(-123676648);
        this.hardwareLabel.Size = new Size(235, 16);
        this.hardwareLabel.TabIndex = 7;
        this.hardwareLabel.Text = StringTable.GetString(-123697107);
        this.hardwareTextBox.Font = new Font(StringTable.GetString(-123679437), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.hardwareTextBox.Location = new Point(3, 114);
        this.hardwareTextBox.Multiline = true;
        this.hardwareTextBox.Name = StringTable.GetString(-123697146);
        this.hardwareTextBox.ReadOnly = true;
        this.hardwareTextBox.ScrollBars = ScrollBars.Vertical;
        this.hardwareTextBox.Size = new Size(622, 46);
        this.hardwareTextBox.TabIndex = 6;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(629, 379);
        base.Controls.Add(this.hardwareLabel);
        base.Controls.Add(this.hardwareTextBox);
        base.Controls.Add(this.progressBar);
        base.Controls.Add(this.resultTextBox);
        base.Controls.Add(this.activateButton);
        base.Controls.Add(this.keyLabel);
        base.Controls.Add(this.keyTextBox);
        base.FormBorderStyle = FormBorderStyle.FixedSingle;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = StringTable.GetString(-123697038);
        this.Text = StringTable.GetString(-123697056);
        base.Shown += new EventHandler(this.MainForm2_Shown);
        base.FormClosed += new FormClosedEventHandler(this.MainForm2_FormClosed);
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    internal int GetProgress()
    {
        return this.progress;
    }

    /// <summary>
    /// The value is kept here and also pushed to the validator, so the two stay in step only while
    /// this setter is the one used.
    /// </summary>
    internal void SetProgress(int a)
    {
        this.progress = a;
        this.validator.SetKey(this.progress);
    }

    internal string GetSearchTerm()
    {
        return this.searchTerm;
    }

    /// <summary>
    /// The stored value later forms the window title in the Shown handler, so it must be set before
    /// the form is shown.
    /// </summary>
    internal void SetSearchTerm(string a)
    {
        this.searchTerm = a;
        this.validator.SetSerialNumber(this.searchTerm);
    }

    internal int GetResultCode()
    {
        return this.resultCode;
    }

    internal void SetResultCode(int a)
    {
        this.resultCode = a;
    }

    /// <summary>
    /// Reads from the validator, not from the key box, so typing in the box changes nothing here
    /// until a 59-character key is stored by the button handler.
    /// </summary>
    internal string GetContent()
    {
        return this.validator.GetLicenseKey();
    }

    /// <summary>
    /// The box is filled from what the validator returns after storing, not from the argument
    /// itself.
    /// </summary>
    internal void SetContent(string a)
    {
        this.validator.SetLicenseKey(a);
        this.keyTextBox.Text = this.validator.GetLicenseKey();
    }

    /// <summary>
    /// Calls the validator each time, unlike the hardwareCode field, which is cached once when the
    /// form is shown.
    /// </summary>
    internal string GetSessionToken()
    {
        return this.validator.GetHardwareCode();
    }

    private void ActivateButton_Click(object sender, EventArgs e)
    {
        // Resetting first means the early return for an invalid 35-character key leaves the code
        // at -1.
        this.resultCode = -1;
        bool activated = false;
        string request = string.Empty;
        // Trimming keeps surrounding whitespace from changing the length the switch tests.
        string key = this.keyTextBox.Text.Trim();
        this.resultTextBox.Text = string.Empty;
        // Lets the cleared result box repaint before a possibly long activation call.
        Application.DoEvents();
        try
        {
            // Any length other than 35 or 59 matches no case, so activated stays false and the
            // failure text is shown.
            switch (key.Length)
            {
                case 35:
                    // The uppercased key is written back so the box shows the form that is checked
                    // and sent.
                    key = key.ToUpper();
                    this.keyTextBox.Text = key;
                    if (!this.validator.IsKeyValid(key))
                    {
                        this.resultTextBox.Text = StringTable.GetString(-123697065);
                        return;
                    }
                    // The request joins the key, a separator and the hardware code cached in the
                    // Shown handler; if that handler has not run, the code part is empty.
                    request = key + StringTable.GetString(-123697479) + this.hardwareCode;
                    if (this.validator.Activate(request, this.progressBar))
                    {
                        // Success needs both a true result from Activate and a true result from
                        // NeedsActivation afterwards.
                        activated = this.validator.NeedsActivation();
                    }
                    break;
                case 59:
                    // A 59-character key is stored in the validator directly, with no Activate
                    // call and no progress.
                    this.validator.SetLicenseKey(key);
                    activated = this.validator.NeedsActivation();
                    break;
            }
        }
        catch (Exception x)
        {
            // Any exception from validation or activation is shown to the user and then treated as
            // a failed activation.
            MessageBox.Show(x.Message);
            activated = false;
        }

        if (activated)
        {
            // 786 is the same success code that UpdateResultCode sets.
            this.resultCode = 786;
            StringBuilder message = new StringBuilder();
            message.AppendLine(StringTable.GetString(-123696973));
            message.AppendLine(StringTable.GetString(-123696914));
            message.AppendLine(StringTable.GetString(-123696352));
            message.AppendLine();
            message.AppendLine(this.validator.GetLicenseKey());
            this.resultTextBox.Text = message.ToString();
        }
        else
        {
            this.resultCode = -1;
            StringBuilder message = new StringBuilder();
            message.AppendLine(StringTable.GetString(-123696263));
            message.AppendLine(StringTable.GetString(-123696205));
            message.AppendLine(StringTable.GetString(-123696151));
            message.AppendLine(StringTable.GetString(-123696590));
            message.AppendLine(StringTable.GetString(-123696529));
            message.AppendLine(StringTable.GetString(-123696482));
            message.AppendLine(string.Empty);
            message.AppendLine(StringTable.GetString(-123696445));
            message.AppendLine(StringTable.GetString(-123695760));
            message.AppendLine(string.Empty);
            message.AppendLine(StringTable.GetString(-123695691));
            message.AppendLine(StringTable.GetString(-123695626));
            message.AppendLine(string.Empty);
            message.AppendLine(StringTable.GetString(-123696079));
            message.AppendLine(string.Empty);
            // The failure text repeats the key as it was tested (uppercased on the 35-character
            // path) and the cached hardware code.
            message.AppendLine(StringTable.GetString(-123696009) + key);
            message.AppendLine(StringTable.GetString(-123696033) + this.hardwareCode);
            message.AppendLine(string.Empty);
            message.AppendLine(StringTable.GetString(-123696079));
            this.resultTextBox.Text = message.ToString();
        }
    }

    /// <summary>
    /// Recomputes the result code from the validator alone, without touching the form.
    /// </summary>
    public void UpdateResultCode()
    {
        if (this.validator.NeedsActivation())
        {
            this.resultCode = 786;
        }
        else
        {
            this.resultCode = -1;
        }
    }

    private void MainForm2_Shown(object sender, EventArgs e)
    {
        this.Text = this.GetSearchTerm() + StringTable.GetString(-123696059);
        // The button is disabled while the hardware code is fetched and re-enabled after, and the
        // code is cached for the activation request.
        this.activateButton.Enabled = false;
        this.hardwareCode = this.validator.GetHardwareCode();
        this.hardwareTextBox.Text = this.hardwareCode;
        this.activateButton.Enabled = true;
        Application.DoEvents();
    }

    private void MainForm2_FormClosed(object sender, FormClosedEventArgs e)
    {
        // Closing only hides the form.
        this.Hide();
    }

    private IContainer components = null;

    private TextBox keyTextBox;

    private Label keyLabel;

    private Button activateButton;

    private TextBox resultTextBox;

    private ProgressBar progressBar;

    private Label hardwareLabel;

    private TextBox hardwareTextBox;

    private int progress = 0;

    private string searchTerm = string.Empty;

    private int resultCode = -1;

    private LicenseValidator validator = null;

    private string hardwareCode = string.Empty;
}

namespace Tan.Soap
{
    [WebServiceBinding(Namespace = "http://service.example/", Name = "gGkjkljlFjjhjF8ghg6Soap")]
    internal class myWS : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://service.example/CommitIt", RequestNamespace = "http://service.example/", ResponseNamespace = "http://service.example/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CommitIt(string val)
        {
            // Sends the single argument and casts the first returned value to string, so a
            // non-string reply throws InvalidCastException.
            object[] results = this.Invoke(StringTable.GetString(-123674188), new object[] { val });
            return (string)results[0];
        }
    }
}

namespace Tan.Zui.PiccX
{
    [Serializable]
    internal sealed class PBoundsLocator : PNodeLocator
    {
        /// <summary>
        /// Picks one of eight points on a node's bounds by compass side; the Create methods are
        /// shorthands for each side.
        /// </summary>
        internal PBoundsLocator(PNode node, Direction side) : base(node)
        {
            this.side = side;
        }

        internal static PBoundsLocator CreateEast(PNode node)
        {
            return new PBoundsLocator(node, Direction.East);
        }

        internal static PBoundsLocator CreateNorthEast(PNode node)
        {
            return new PBoundsLocator(node, Direction.NorthEast);
        }

        internal static PBoundsLocator CreateNorthWest(PNode node)
        {
            return new PBoundsLocator(node, Direction.NorthWest);
        }

        internal static PBoundsLocator CreateNorth(PNode node)
        {
            return new PBoundsLocator(node, Direction.North);
        }

        internal static PBoundsLocator CreateSouth(PNode node)
        {
            return new PBoundsLocator(node, Direction.South);
        }

        internal static PBoundsLocator CreateWest(PNode node)
        {
            return new PBoundsLocator(node, Direction.West);
        }

        internal static PBoundsLocator CreateSouthWest(PNode node)
        {
            return new PBoundsLocator(node, Direction.SouthWest);
        }

        internal static PBoundsLocator CreateSouthEast(PNode node)
        {
            return new PBoundsLocator(node, Direction.SouthEast);
        }

        internal Direction GetSide()
        {
            return this.side;
        }

        internal void SetSide(Direction side)
        {
            this.side = side;
        }

        /// <summary>
        /// With X 10 and Width 40, the west sides give 10, North and South give 30 and the east
        /// sides give 50. Any other side value gives -1.
        /// </summary>
        internal override float GetX()
        {
            RectangleF bounds = base.node.Bounds;
            switch (this.side)
            {
                case Direction.NorthWest:
                case Direction.West:
                case Direction.SouthWest:
                    return bounds.X;
                case Direction.North:
                case Direction.South:
                    return bounds.X + bounds.Width / 2f;
                case Direction.East:
                case Direction.NorthEast:
                case Direction.SouthEast:
                    return bounds.X + bounds.Width;
                default:
                    return -1f;
            }
        }

        /// <summary>
        /// With Y 20 and Height 60, the north sides give 20, the south sides 80, and East and West
        /// 50. Any other side value gives -1.
        /// </summary>
        internal override float GetY()
        {
            RectangleF bounds = base.node.Bounds;
            switch (this.side)
            {
                case Direction.NorthEast:
                case Direction.NorthWest:
                case Direction.North:
                    return bounds.Y;
                case Direction.South:
                case Direction.SouthWest:
                case Direction.SouthEast:
                    return bounds.Y + bounds.Height;
                case Direction.East:
                case Direction.West:
                    return bounds.Y + bounds.Height / 2f;
                default:
                    return -1f;
            }
        }

        private Direction side;
    }

    [Serializable]
    internal abstract class PLocator
    {
        internal abstract float GetX();

        internal abstract float GetY();

        /// <summary>
        /// Calls GetX and then GetY, each reading the bounds again, so both come from subclasses.
        /// </summary>
        internal PointF ToPoint()
        {
            return new PointF(this.GetX(), this.GetY());
        }
    }

    [Serializable]
    internal class PNodeLocator : PLocator
    {
        internal PNodeLocator(PNode node)
        {
            this.node = node;
        }

        internal PNode GetNode()
        {
            return this.node;
        }

        internal void SetNode(PNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// Gives the centre of the node's bounds; a null node makes this throw.
        /// </summary>
        internal override float GetX()
        {
            return GeometryUtil.GetCenter2D(this.node.Bounds).X;
        }

        internal override float GetY()
        {
            return GeometryUtil.GetCenter2D(this.node.Bounds).Y;
        }

        protected PNode node;
    }
}

namespace UMD.HCIL.Piccolo.Event
{
    public class PZoomEventHandler : DragListenerBase
    {
        public PZoomEventHandler()
        {
            this.AcceptsEvent = new AcceptsEventDelegate(this.PZoomEventHandlerAcceptsEvent);
        }

        /// <summary>
        /// Only unhandled right-button mouse events start a zoom drag.
        /// </summary>
        protected virtual bool PZoomEventHandlerAcceptsEvent(InputEvent e)
        {
            bool result;
            if (!e.IsMouseEvent())
            {
                result = false;
            }
            else if (e.Handled())
            {
                result = false;
            }
            else
            {
                if (e.Button() != MouseButtons.Right)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        public virtual float MinScale
        {
            get
            {
                return this.minScale;
            }
            set
            {
                this.minScale = value;
            }
        }

        public virtual float MaxScale
        {
            get
            {
                return this.maxScale;
            }
            set
            {
                this.maxScale = value;
            }
        }

        protected override void OnDragActivityFirstStep(object sender, InputEvent e)
        {
            // The zoom centre is fixed at the press position for the whole drag.
            this.zoomPoint = e.Position();
            base.OnDragActivityFirstStep(sender, e);
        }

        protected override void OnDragActivityStep(object sender, InputEvent e)
        {
            // The delta is measured from the press point, not the last step, so a steady offset
            // compounds on each step: with dx 100, every step multiplies the scale by 1.1, and
            // viewScale 2 becomes 2.2, then 2.42.
            base.OnDragActivityStep(sender, e);
            PCamera camera = e.Camera();
            PointF canvasPoint = e.CanvasPosition();
            PointF pressPoint = this.Position;
            float dx = canvasPoint.X - pressPoint.X;
            float scaleDelta = 1f + 0.001f * dx;
            float viewScale = camera.ViewScale;
            float newScale = viewScale * scaleDelta;
            // Both clamps test the unclamped result newScale. With viewScale 2 and a drag of
            // -1500 px, scaleDelta is -0.5 and newScale is -1, so scaleDelta becomes 0.0001 / 2 =
            // 0.00005.
            if (newScale < this.minScale)
            {
                scaleDelta = this.minScale / viewScale;
            }
            // A maxScale of zero or less turns the upper clamp off.
            if (this.maxScale > 0f && newScale > this.maxScale)
            {
                scaleDelta = this.maxScale / viewScale;
            }
            camera.ScaleViewBy(scaleDelta, this.zoomPoint.X, this.zoomPoint.Y);
        }

        protected override string ParamString
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Lists the min and max scale and the zoom point, followed by the base class's
                // parameters.
                stringBuilder.Append(StringTable.GetString(-123678856) + this.minScale);
                stringBuilder.Append(StringTable.GetString(-123678872) + this.maxScale);
                stringBuilder.Append(StringTable.GetString(-123678887) + this.zoomPoint.ToString());
                stringBuilder.Append(',');
                stringBuilder.Append(base.ParamString);
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// The defaults allow scales from 0.0001 up to 100000.
        /// </summary>
        private float minScale = 0.0001f;

        private float maxScale = 100000f;

        private PointF zoomPoint;
    }
}
