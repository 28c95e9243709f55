/*
 * Builds a word cloud on a Piccolo canvas from weighted entries. The entries can come from plain
 * text, delimited lines, XML data sets, data tables, directory listings or traced images. Loaders
 * fill the shared Entries dictionary and set layoutDirty. Layout turns the entries into WordNodes,
 * sorts and trims them, and normalizes their weights. ArrangeWords builds each node's sized,
 * stretched, rotated and coloured path, guarded by renderDirty. StartLayoutWorker then places the
 * nodes on a background worker, animating placed ones on the UI thread and stacking the rest
 * beside the root shape. Initialize must run before any of this, since it creates the root, the
 * highlighter, the tooltip, the font, the angle pool and the dictionary.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using System.Threading;
using UMD.HCIL.Piccolo;
using UMD.HCIL.Piccolo.Util;

/// <summary>
/// All state is static, so every caller in the application domain shares one cloud, one canvas and
/// one set of settings.
/// </summary>
public sealed class WordCloud
{
    static CaptionNode tooltip = null;
    static BasicInputListener hoverListener = null;
    static NodeConnectionHighlighter highlighter = null;
    /// <summary>
    /// Root shape node whose path bounds the placement area. It keeps group id 0, so ExportSvg
    /// writes it along with the placed words.
    /// </summary>
    internal static WordNode CloudRoot = null;
    /// <summary>
    /// Counts the nodes that OnLayoutCompleted stacks beside the shape, which are the ones the
    /// engine did not place. It is reset at the start of each completion pass.
    /// </summary>
    public static int PlacedCount = 0;
    static CaptionNode watermark = new CaptionNode ();
    static CaptionNode busyCaption = new CaptionNode ();

    /// <summary>
    /// Two-stage invalidation. layoutDirty means the node set must be rebuilt from Entries.
    /// renderDirty means only the node paths and colours must be rebuilt. Layout clears the first
    /// and sets the second.
    /// </summary>
    public static bool layoutDirty = true;
    public static bool renderDirty = true;
    /// <summary>
    /// Keyed by the entry text, so a repeated word adds to one entry's weight instead of creating a
    /// second node.
    /// </summary>
    public static Dictionary <string, Item> Entries = null;
    public static List <WordNode> WordNodes = null;
    /// <summary>
    /// Pool from which ArrangeWords draws each node's angle uniformly. Repeated values make an
    /// angle more likely.
    /// </summary>
    public static List<float> RotationAngles = null;
    /// <summary>
    /// Never changed in this class. It is passed to BuildVisibilityGrid and to PlacementEngine, so
    /// both work at the same scale.
    /// </summary>
    static float wordScale = 1.0f;
    /// <summary>
    /// Seeded from the current millisecond, so colours and angles differ between runs.
    /// </summary>
    static Random random = null;
    static CloudHostForm hostForm = null;
    static Font wordFont = null;
    /// <summary>
    /// Index of the angle pool chosen in UpdateRotationAngles; 1 by default.
    /// </summary>
    static int rotationMode = 1;
    static int maxWordCount = 100;
    static int maxLabelLength = 25;
    static float horizontalStretch = 1f;
    static PCanvas canvas = null;
    static bool tooltipsEnabled = false;
    static bool isBusy = false;
    /// <summary>
    /// Captured in StartLayoutWorker so the worker thread can run node resets synchronously on the
    /// thread that started it.
    /// </summary>
    static SynchronizationContext layoutContext = null;
    static PNodeList selectableNodes = null;
    static PlacementEngine placementEngine = null;

    public static Font WordFont ()
    {
        return wordFont;
    }

    public static void SetWordFont (Font font)
    {
        wordFont = font;
        renderDirty = true;
    }

    public static void ApplyRootShape (GraphicsPath shape)
    {
        CloudRoot.SetPath (shape);
        CloudRoot.SetFillBrush (ColorPalette.GetBackgroundBrush ());
        CloudRoot.SetOutlinePen (ColorPalette.GetBackgroundPen ());
    }

    public static int RotationMode ()
    {
        return rotationMode;
    }

    public static void SetRotationMode (int mode)
    {
        rotationMode = mode;
        UpdateRotationAngles ();
    }

    public static int MaxWordCount ()
    {
        return maxWordCount;
    }

    public static void SetMaxWordCount (int count)
    {
        // Clamps to 50..1000. For example, 20 becomes 50, 5000 becomes 1000, and 200 stays 200.
        maxWordCount = Math.Max (50, count);
        maxWordCount = Math.Min (1000, maxWordCount);
        layoutDirty = true;
    }

    public static int MaxLabelLength ()
    {
        return maxLabelLength;
    }

    public static void SetMaxLabelLength (int length)
    {
        // Clamps to 10..100 characters. Layout uses this value to cut labels, so a change here
        // needs a new layout.
        maxLabelLength = Math.Max (10, length);
        maxLabelLength = Math.Min (100, maxLabelLength);
        layoutDirty = true;
    }

    public static float HorizontalStretch ()
    {
        return horizontalStretch;
    }

    public static void SetHorizontalStretch (float stretch)
    {
        // Clamps to 0.1..10. It sets only renderDirty, because stretching changes path shapes but
        // not which words appear.
        horizontalStretch = Math.Max (0.1f, stretch);
        horizontalStretch = Math.Min (10f, horizontalStretch);
        renderDirty = true;
    }

    public static PCanvas Canvas ()
    {
        return canvas;
    }

    public static bool TooltipsEnabled ()
    {
        return tooltipsEnabled;
    }

    public static void SetTooltipsEnabled (bool enabled)
    {
        tooltipsEnabled = enabled;
    }

    public static bool IsBusy ()
    {
        return isBusy;
    }

    public static void SetIsBusy (bool busy)
    {
        isBusy = busy;
    }

    public static void Initialize (PCanvas targetCanvas, Form owner)
    {
        // The generator is created once, so calling Initialize again keeps the existing sequence.
        if (random == null) random = new Random (DateTime.Now.Millisecond);
        // hostForm stays null for any other owner type, and then OnLayoutCompleted has no form to
        // notify.
        if (owner is CloudHostForm) hostForm = (CloudHostForm) owner;

        canvas = targetCanvas;
        CanvasHelper.CheckLicense (canvas);
        canvas.Camera.DoubleClick += new CameraClickHandler (OnCameraDoubleClick);
        // CreateRoot must run before CreateHighlighter, because the highlighter's selectable list
        // includes CloudRoot.
        CreateRoot (canvas);
        CreateHighlighter ();
        ColorPalette.Initialize (canvas);
        CreateTooltip ();

        watermark.SetText (CanvasHelper.WatermarkText);
        watermark.SetFont (new Font (StringTable.GetString (-123695968), 50f));
        busyCaption.SetText (StringTable.GetString (-123695979));
        busyCaption.SetTextBrush (new System.Drawing.SolidBrush (Color.Red));
        busyCaption.SetOffset (10f, 10f);
        busyCaption.SetFont (new Font (StringTable.GetString (-123695968), 20f));
        busyCaption.Visible = false;
        // Attached to the camera rather than the layer, so the busy caption stays fixed on screen
        // while the view pans and zooms. It stays hidden until a layout worker starts.
        targetCanvas.Camera.AddChild (busyCaption);

        // by default lets show 200 words
        SetMaxWordCount (200);
        wordFont = new Font (StringTable.GetString (-123679238), 30.0f);
        // RotationAngles has to exist before UpdateRotationAngles clears it. Calling
        // SetRotationMode before this line would dereference a null list.
        RotationAngles = new List<float> ();
        UpdateRotationAngles ();
        // Loaders other than AddImageShape assume this dictionary exists and call Clear on it.
        Entries = new Dictionary <string, Item> ();
    }

    static void CreateRoot (PCanvas targetCanvas)
    {
        CloudRoot = new WordNode ();
        CloudRoot.SetGroupId (0);

        GraphicsPath shape = new GraphicsPath ();
        // The default placement area is a 4500 by 3000 rectangle at the origin. ApplyRootShape or
        // LoadFromXml can replace it.
        shape.AddRectangle (new RectangleF (0, 0, 4500, 3000));
        ApplyRootShape (shape);
        targetCanvas.Layer.Tag = StringTable.GetString (-123695882);
        targetCanvas.Layer.AddChild (CloudRoot);
        targetCanvas.Focus ();
    }

    #region tooltip

    static void OnCameraDoubleClick (object sender, InputEvent e)
    {
        ZoomToFit ();
    }

    static void OnPointerMove (object sender, InputEvent e)
    {
        UpdateTooltip (sender, e);
    }

    static void OnPointerExit (object sender, InputEvent e)
    {
        UpdateTooltip (sender, e);
    }

    /// <summary>
    /// Shows the root's size when the root is hovered, or the narration of a word's entry when a
    /// word is hovered. Anything else gets empty text. The pointer position is converted from
    /// canvas coordinates into camera-local ones because the tooltip is a camera child, then offset
    /// 8 units right and 8 up.
    /// </summary>
    static void UpdateTooltip (object sender, InputEvent e)
    {
        if (tooltipsEnabled == false) return;

        PNode picked = e.InputHandler ().HoverTarget ().PickedNode;
        string text = string.Empty;
        if (picked is WordNode)
        {
            if (picked.Equals (CloudRoot))
            {
                text = string.Format (StringTable.GetString (-123695890), (int) picked.Bounds.Width, (int) picked.Bounds.Height);
            }
            else if (((WordNode) picked).GetEntry () != null)
            {
                text = ((WordNode) picked).GetEntry ().Narration;
            }
        }

        PointF position = e.CanvasPosition ();
        position = e.Transform ().CanvasToLocal (position, canvas.Camera);
        tooltip.SetText (text);
        tooltip.SetOffset (position.X + 8, position.Y - 8);
    }

    #endregion tooltip

    /// <summary>
    /// The tooltip is made non-pickable so that it never becomes the hover target itself and hides
    /// the word beneath it.
    /// </summary>
    static void CreateTooltip ()
    {
        hoverListener = new BasicInputListener ();
        hoverListener.PointerMove = new PointerMoveHandler (OnPointerMove);
        hoverListener.PointerExit = new PointerExitHandler (OnPointerExit);
        canvas.Camera.AddInputEventListener (hoverListener);
        tooltip = new CaptionNode ();
        tooltip.Pickable = false;
        canvas.Camera.AddChild (tooltip);
    }

    static void CreateHighlighter ()
    {
        selectableNodes = new PNodeList ();
        selectableNodes.Add (canvas.Layer);
        selectableNodes.Add (CloudRoot);
        highlighter = new NodeConnectionHighlighter (canvas.Layer, selectableNodes, canvas.Camera);
        // Every selection change on the message bus moves the handles to match the camera's
        // current view.
        MessageBus.GetDefault ().AddListener (NodeConnection.SelectionEventKey, new SelectionChangedHandler (OnSelectionChanged));
    }

    /// <summary>
    /// Selection and navigation are exclusive. Enabling selection removes pan and zoom and adds the
    /// highlighter. Disabling it puts pan and zoom back and clears the selection before removing
    /// the highlighter. Either way, keyboard focus returns to the camera.
    /// </summary>
    internal static void SetSelectionMode (bool enabled)
    {
        if (enabled == true)
        {
            canvas.RemoveInputEventListener (canvas.PanEventHandler);
            canvas.RemoveInputEventListener (canvas.ZoomEventHandler);
            canvas.AddInputEventListener (highlighter);
        }
        else
        {
            canvas.AddInputEventListener (canvas.PanEventHandler);
            canvas.AddInputEventListener (canvas.ZoomEventHandler);
            highlighter.ClearSelection ();
            canvas.RemoveInputEventListener (highlighter);
        }

        canvas.Root.GetInputHandler ().FocusTarget (canvas.Camera.ToPickPath ());
    }

    static void OnSelectionChanged (object sender, InputEvent e)
    {
        HighlightUtil.RelocateHandles (canvas.Camera);
    }

    public static PNode GetFirstSelected ()
    {
        PNode selected = null;
        // Returns null when there is no highlighter, no selection list, or an empty list.
        // Otherwise it returns the first selected node.
        if (highlighter != null) if (highlighter.GetSelectedNodeList () != null) if (highlighter.GetSelectedNodeList ().Count > 0) selected = highlighter.GetSelectedNodeList ()[0];
        return selected;
    }

    /// <summary>
    /// Replaces the angle pool for the current mode. In mode 1, five of the seven entries are 0, so
    /// about 5/7 of words stay horizontal and 1/7 turn each way. Mode 4 makes every word vertical.
    /// Any unknown mode keeps the initial array, which matches mode 1.
    /// </summary>
    static void UpdateRotationAngles ()
    {
        float[] angles = {0, 0, 0, 0, 0, 90, -90};
        RotationAngles.Clear ();
        switch (rotationMode)
        {
        case 0:
            angles = new float[] {0};
            break;
        case 1:
            angles = new float[] {0, 0, 0, 0, 0, 90, -90};
            break;
        case 2:
            angles = new float[] {90, 0, -90, 0, 90, 0, -90};
            break;
        case 3:
            angles = new float[] {0, 0, 90, -90, 90, -90, 90};
            break;
        case 4:
            angles = new float[] {90, -90};
            break;
        }

        RotationAngles.AddRange (angles);
        renderDirty = true;
    }

    /// <summary>
    /// Counts word frequencies in a text file. A missing file returns early and leaves Entries
    /// untouched. Each token is cleaned and then dropped if it is blank, a stop word, or a number.
    /// Every remaining occurrence adds 1, so "cat dog cat" gives cat 2 and dog 1.
    /// </summary>
    public static void LoadFromTextFile (string path)
    {
        if (File.Exists (path) == false) return;

        try
        {
            List <string> stopWords = new List <String> ();
            // The stop list is split on the same delimiter characters as the text, so its entries
            // line up with the tokens.
            stopWords.AddRange (Delimiters.StopWords.Split ((StringTable.GetString (-123675541).ToCharArray ())));

            // Clearing happens inside the try block, so a failure part-way through leaves only the
            // entries read so far.
            Entries.Clear ();
            using (StreamReader reader = File.OpenText (path))
            {
                while (reader.EndOfStream == false)
                {
                    string line = reader.ReadLine ();
                    string[] tokens = line.Split ((StringTable.GetString (-123675541).ToCharArray ()));
                    foreach (string token in tokens)
                    {
                        string word = ColorBlender.CleanWord (token);
                        if (word.Trim ().Length > 0)
                        {
                            // The stop-word test uses the lowercase form, but the dictionary key
                            // keeps the original case. "Cat" and "cat" therefore count separately.
                            if (stopWords.Contains (word.ToLower ()) == false)
                            {
                                double number = 0;
                                // NumberStyles.Any with invariant info rejects tokens such as
                                // "3.5", "1,000" or "-2" as words.
                                bool isNumber = double.TryParse (word, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out number);
                                if (isNumber == false)
                                {
                                    word = word.Replace (StringTable.GetString (-123695915), string.Empty);
                                    if (Entries.ContainsKey (word))
                                    {
                                        Entries[word].Weight += 1;
                                    }
                                    else
                                    {
                                        Entries.Add (word, new Item (word, 1f));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695923)); }

        layoutDirty = true;
    }

    /// <summary>
    /// Reads one entry per line as word, optional weight and optional narration, split on one
    /// delimiter set. Blank lines are skipped because their first part is empty. A repeated word
    /// adds its weight to the earlier entry and keeps the first narration. For example, lines for
    /// sun with weights 3 and 2 give sun a weight of 5.
    /// </summary>
    public static void LoadLinesFromFile (string path)
    {
        if (File.Exists (path) == false) return;
        Entries.Clear ();
        string[] lines = File.ReadAllLines (path);
        foreach (string line in lines)
        {
            string trimmed = line.Trim ();
            string narration = string.Empty;
            string[] parts = trimmed.Split ((StringTable.GetString (-123695316).ToCharArray ()));
            try
            {
                string word = parts[0].Trim ();
                if (word.Length > 0)
                {
                    float weight = 1f;
                    // Convert.ToSingle parses with the current culture, so the decimal separator
                    // in the file must match it.
                    if (parts.Length > 1) weight = Convert.ToSingle (parts[1]);
                    if (parts.Length > 2) narration = Convert.ToString (parts[2]).Trim ();
                    if (Entries.ContainsKey (word))
                    {
                        Entries[word].Weight += weight;
                    }
                    else
                    {
                        Item item = new Item (word, weight);
                        if (narration.Length > 0) item.Narration = narration;
                        Entries.Add (word, item);
                    }
                }
            }
            catch (Exception) { throw new Exception (StringTable.GetString (-123695323)); }
        }

        layoutDirty = true;
    }

    /// <summary>
    /// Same parsing rules as LoadLinesFromFile, but the lines come from a string split on a
    /// separate delimiter set. Empty text returns early without clearing Entries.
    /// </summary>
    public static void LoadFromText (string text)
    {
        if (text.Length == 0) return;
        Entries.Clear ();
        string[] lines = text.Split ((StringTable.GetString (-123695359).ToCharArray ()));
        foreach (string line in lines)
        {
            string trimmed = line.Trim ();
            string narration = string.Empty;
            string[] parts = trimmed.Split ((StringTable.GetString (-123695316).ToCharArray ()));
            try
            {
                string word = parts[0].Trim ();
                if (word.Length > 0)
                {
                    float weight = 1f;
                    if (parts.Length > 1) weight = Convert.ToSingle (parts[1]);
                    if (parts.Length > 2) narration = Convert.ToString (parts[2]).Trim ();
                    if (Entries.ContainsKey (word))
                    {
                        Entries[word].Weight += weight;
                    }
                    else
                    {
                        Item item = new Item (word, weight);
                        if (narration.Length > 0) item.Narration = narration;
                        Entries.Add (word, item);
                    }
                }
            }
            catch (Exception) { throw new Exception (StringTable.GetString (-123695239)); }
        }

        layoutDirty = true;
    }

    /// <summary>
    /// Reads an XML data set and takes its last table. Column 0 is the word, column 1 the weight
    /// and column 2 the narration, when those columns exist. A missing file returns without
    /// changing Entries.
    /// </summary>
    public static void LoadFromDataSetFile (string path)
    {
        if (File.Exists (path) == false) return;

        try
        {
            DataSet dataSet = new DataSet ();
            XmlReaderSettings readerSettings = new XmlReaderSettings ();
            // DTDs are refused and no resolver is set, so the reader does not load external
            // documents while parsing.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            using (XmlReader xmlReader = XmlReader.Create (path, readerSettings))
            {
                dataSet.ReadXml (xmlReader);
            }
            DataTable table = dataSet.Tables[dataSet.Tables.Count - 1];

            Entries.Clear ();
            foreach (DataRow row in table.Rows)
            {
                try
                {
                    string word = Convert.ToString (row[0]);
                    string narration = string.Empty;
                    float weight = 1f;
                    if (table.Columns.Count > 1) weight = Convert.ToSingle (row[1]);
                    if (table.Columns.Count > 2) narration = Convert.ToString (row[2]).Trim ();
                    if (Entries.ContainsKey (word))
                    {
                        Entries[word].Weight += weight;
                    }
                    else
                    {
                        Item item = new Item (word, weight);
                        if (narration.Length > 0) item.Narration = narration;
                        Entries.Add (word, item);
                    }
                }
                catch (Exception) { throw new Exception (StringTable.GetString (-123695323)); }
            }
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695278)); }

        layoutDirty = true;
    }

    /// <summary>
    /// Same column rules as LoadFromDataSetFile. A null or empty table returns early and keeps the
    /// current entries.
    /// </summary>
    public static void LoadFromDataTable (DataTable table)
    {
        if (table == null) return;
        if (table.Rows.Count == 0) return;
        Entries.Clear ();
        foreach (DataRow row in table.Rows)
        {
            try
            {
                string word = Convert.ToString (row[0]);
                float weight = 1f;
                string narration = string.Empty;
                if (table.Columns.Count > 1) weight = Convert.ToSingle (row[1]);
                if (table.Columns.Count > 2) narration = Convert.ToString (row[2]).Trim ();
                if (Entries.ContainsKey (word))
                {
                    Entries[word].Weight += weight;
                }
                else
                {
                    Item item = new Item (word, weight);
                    if (narration.Length > 0) item.Narration = narration;
                    Entries.Add (word, item);
                }
            }
            catch (Exception) { throw new Exception (StringTable.GetString (-123695323)); }
        }

        layoutDirty = true;
    }

    /// <summary>
    /// Makes one entry per file in the top directory level only. The file name is the word and the
    /// byte length is the weight. Names are unique within a directory, so Add cannot collide here.
    /// WordNodes is also replaced with a new empty list.
    /// </summary>
    public static void LoadFromDirectory (string path)
    {
        if (Directory.Exists (path) == false) return;
        try
        {
            Entries.Clear ();
            DirectoryInfo directory = new DirectoryInfo (path);
            List <WordNode> nodes = new List <WordNode> ();
            WordNodes = nodes;
            FileInfo[] files = directory.GetFiles ();
            for (int index = 0; index < files.Length; index++)
            {
                FileInfo file = files[index];
                Entries.Add (file.Name, new Item (file.Name, file.Length));
            }
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695171)); }

        layoutDirty = true;
    }

    /// <summary>
    /// Adds a traced image outline as one more entry, without clearing the existing ones. The entry
    /// is keyed by the file path, so adding the same path twice throws from Add. Its weight is the
    /// current maximum, which puts the shape among the largest items.
    /// </summary>
    public static void AddImageShape (string path)
    {
        try
        {
            if (Entries == null) Entries = new Dictionary <string, Item> ();

            Bitmap bitmap = (Bitmap) Bitmap.FromFile (path, true);
            GraphicsPath outline = ImageOutliner.TraceOutline (bitmap);
            // The bitmap is only needed for tracing, so it is released before the outline is
            // stored as text on the item.
            bitmap.Dispose ();
            float weight = GetMaxWeight ();
            Item item = new Item (path, weight);
            item.SetShapePath (DrawingConverter.FormatGraphicsPath (outline));
            Entries.Add (item.Text, item);
        }
        catch { throw; }
    }

    /// <summary>
    /// Returns float.MinValue when Entries is empty, because no weight replaces the start value.
    /// </summary>
    static float GetMaxWeight ()
    {
        float maxWeight = float.MinValue;
        foreach (Item item in Entries.Values)
        {
            maxWeight = Math.Max (maxWeight, item.Weight);
        }

        return maxWeight;
    }

    /// <summary>
    /// Rebuilds the node list from Entries when layoutDirty is set. Labels are cut to
    /// MaxLabelLength, so a 30-character word shows its first 25 characters at the default limit.
    /// The nodes are sorted heaviest first and trimmed to maxWordCount, and the weights are then
    /// normalized into 0..1.
    /// </summary>
    public static void Layout ()
    {
        try
        {
            if (!layoutDirty) return;

            if (WordNodes == null)
            {
                WordNodes = new List<WordNode> ();
            }

            WordNodes.Clear ();
            // Removing every layer child also removes old words and the watermark. Only the root
            // is put back, so ArrangeWords re-adds the words.
            canvas.Layer.RemoveAllChildren ();
            canvas.Layer.AddChild (CloudRoot);

            foreach (Item entry in Entries.Values)
            {
                string label = entry.Text.Length > MaxLabelLength () ? entry.Text.Substring (0, MaxLabelLength ()) : entry.Text;
                WordNode node = new WordNode (label, entry.Weight);
                node.SetEntry (entry);
                WordNodes.Add (node);
            }

            WordNodes.Sort (CompareByWeight);
            if (WordNodes.Count > maxWordCount)
            {
                WordNodes.RemoveRange (maxWordCount, WordNodes.Count - maxWordCount);
            }

            float range = WordNodes[0].GetWeight ();
            float minWeight = WordNodes[WordNodes.Count - 1].GetWeight ();
            // The range is at least 1. With weights 10, 4 and 2, the range is 8 and the minimum 2,
            // giving 1, 0.25 and 0. With all weights equal, the range becomes 1 and every node
            // gets 0.
            range = Math.Max (1, (range - minWeight));

            // When LicenseState returns 0, extra words are put at the front with weight range*0.6.
            // They are marked selected so ArrangeWords gives them the default colours. Each gets
            // an empty Item so GetEntry is never null for them.
            if (CanvasHelper.LicenseState () == 0)
            {
                string trialText = StringTable.GetString (-123695193);
                string[] trialWords = trialText.Split ((StringTable.GetString (-123675533).ToCharArray ()));
                foreach (string trialWord in trialWords)
                {
                    WordNode trialNode = new WordNode (trialWord.Trim (), range * .6f);
                    trialNode.SetSelected (true);
                    trialNode.SetEntry (new Item ());
                    WordNodes.Insert (0, trialNode);
                }
            }

            foreach (WordNode node in WordNodes)
            {
                // Abs keeps values non-negative. With range 8 and minimum 2, an inserted weight of
                // 4.8 becomes (4.8-2)/8 = 0.35.
                node.SetWeight (Math.Abs (node.GetWeight () - minWeight) / range);
            }

            layoutDirty = false;
            renderDirty = true;
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695134)); }
    }

    /// <summary>
    /// Builds each node's path when renderDirty is set. The size comes from the normalized weight
    /// together with the bounds 40 and 280. Shape entries are scaled uniformly so their width
    /// equals that size. Text is drawn in the word font at that em size. Colours and angles are
    /// drawn at random again on every pass.
    /// </summary>
    public static void ArrangeWords ()
    {
        try
        {
            if (!renderDirty) return;

            foreach (WordNode node in WordNodes)
            {
                GraphicsPath path = new GraphicsPath ();
                float size = ColorBlender.Interpolate (node.GetWeight (), 40, 280);
                if (node.GetEntry ().HasShape ())
                {
                    path.AddPath (DrawingConverter.ParseGraphicsPath (node.GetEntry ().GetShapePath ()), false);
                    float targetWidth = size;
                    RectangleF shapeBounds = path.GetBounds ();
                    float scale = targetWidth/shapeBounds.Width;
                    Matrix scaling = new Matrix ();
                    scaling.Scale (scale, scale);
                    path.Transform (scaling);
                }
                else
                {
                    path.AddString (node.GetLabel (), wordFont.FontFamily, (int) wordFont.Style, size, PointF.Empty, StringFormat.GenericTypographic);
                }

                Matrix transform = new Matrix ();
                // Stretch happens before rotation, so the stretch runs along the word's reading
                // direction. At stretch 2 and 90 degrees, the word's on-screen height doubles.
                transform.Scale (horizontalStretch, 1f);
                path.Transform (transform);
                transform = new Matrix ();
                float angle = RotationAngles[random.Next (RotationAngles.Count)];
                transform.Rotate (angle);
                path.Transform (transform);
                RectangleF bounds = path.GetBounds ();
                // Moves the rotated path so its bounds start at 0,0. The node offset alone then
                // decides where the word sits.
                transform = new Matrix ();
                transform.Translate (-bounds.X, -bounds.Y);
                path.Transform (transform);
                node.SetPath (path);

                if (node.IsSelected ())
                {
                    node.SetFillBrush (ColorPalette.DefaultBrush);
                    node.SetOutlinePen (ColorPalette.DefaultPen);
                }
                else
                {
                    int colorIndex = random.Next (ColorPalette.Colors.Count);
                    node.SetFillBrush (ColorPalette.Brushes[colorIndex]);
                    node.SetOutlinePen (ColorPalette.Pens[colorIndex]);
                }

                // The visibility grid is built from the final path, so it must come after every
                // transform above.
                node.BuildVisibilityGrid (wordScale);
                // Only new nodes are added to the layer. Nodes that are already attached keep
                // their place and just get a new path.
                if (node.Parent == null) canvas.Layer.AddChild (node);
                if (CanvasHelper.LicenseState () == 0)
                {
                    if (watermark.Parent == null) canvas.Layer.AddChild (watermark);
                }
            }

            renderDirty = false;
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695164)); }
    }

    /// <summary>
    /// Starts placement once per batch; isBusy is cleared only in OnLayoutCompleted. Call it from
    /// the UI thread. The captured SynchronizationContext and BackgroundWorker's progress and
    /// completion events both depend on it. It does not call Layout or ArrangeWords, so WordNodes
    /// must already hold finished paths.
    /// </summary>
    public static void StartLayoutWorker ()
    {
        if (isBusy == true) return;

        isBusy = true;
        busyCaption.Visible = true;
        try
        {
            ZoomToFit ();
            BackgroundWorker worker = new BackgroundWorker ();
            worker.WorkerReportsProgress = true;
            layoutContext = SynchronizationContext.Current;
            worker.DoWork += new DoWorkEventHandler (OnLayoutWork);
            worker.ProgressChanged += new ProgressChangedEventHandler (OnLayoutProgress);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler (OnLayoutCompleted);
            worker.RunWorkerAsync ();
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695577)); }
    }

    /// <summary>
    /// Stacks each node still marked below zero in a column to the right of the root. The column
    /// starts a gap of 10% of the root width past its right edge, top-aligned. For a 4500-wide root
    /// at x 0, the column is at 4950. Each node moves down by 1.05 times its height, so 100 becomes
    /// 105.
    /// </summary>
    static void OnLayoutCompleted (object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            RectangleF rootBounds = CloudRoot.GetPath ().GetBounds ();
            PointF position = new PointF (rootBounds.Right + (rootBounds.Width*.1f), rootBounds.Top);
            PlacedCount = 0;
            foreach (WordNode node in WordNodes)
            {
                if (node.GetGroupId () < 0)
                {
                    node.AnimateToBounds (position.X + CloudRoot.Offset.X, position.Y + CloudRoot.Offset.Y, node.GetSelectionBounds ().Width, node.GetSelectionBounds ().Height, 2000);
                    position.Y = position.Y + (node.GetSelectionBounds ().Height*1.05f);
                    PlacedCount++;
                }
            }

            if (CanvasHelper.LicenseState () == 0)
            {
                // The watermark goes just below the root, 1% of its height under the bottom edge.
                position = new PointF (rootBounds.Left, rootBounds.Bottom + (rootBounds.Height*0.01f));
                watermark.AnimateToBounds (position.X + CloudRoot.Offset.X, position.Y + CloudRoot.Offset.Y, watermark.Bounds.Width, watermark.Bounds.Height, 2000);
            }

            ZoomToFit ();
            isBusy = false;
            busyCaption.Visible = false;
            if (hostForm != null) hostForm.OnBuildFinished ();
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695577)); }
    }

    /// <summary>
    /// Runs on the UI thread for each placed node. It animates the node to its anchor over 2000 ms
    /// and sets group id 0 to mark it as placed.
    /// </summary>
    static void OnLayoutProgress (object sender, ProgressChangedEventArgs e)
    {
        try
        {
            if (e.UserState is WordNode)
            {
                WordNode node = (WordNode) e.UserState;
                WordNode target = node;
                target.AnimateToBounds (node.GetAnchorPoint ().X, node.GetAnchorPoint ().Y, node.GetSelectionBounds ().Width, node.GetSelectionBounds ().Height, 2000);
                node.SetGroupId (0);
                node.InvalidatePaint ();
            }
        }
        catch (Exception) { throw new Exception (StringTable.GetString (-123695577)); }
    }

    static void OnLayoutWork (object sender, DoWorkEventArgs e)
    {
        BackgroundWorker worker = sender as BackgroundWorker;
        try
        {
            // A new engine is made for each run from the current root path, so a changed shape
            // takes effect on the next placement.
            placementEngine = new PlacementEngine (CloudRoot.GetPath (), wordScale);
            PointF position = PointF.Empty;
            foreach (var node in WordNodes)
            {
                // Each node starts this pass at -1. OnLayoutProgress sets it to 0 only for nodes
                // the engine placed. OnLayoutCompleted stacks the nodes still below zero beside
                // the shape, and ExportSvg writes only nodes at 0. The shown node is reset on the
                // UI thread, which paints and animates it.
                layoutContext.Send (delegate { node.SetGroupId (-1); node.SetOffset (0f, 0f); }, null);
                if (placementEngine.TryPlace (node, out position))
                {
                    // The engine reports positions relative to the root path, so the root's offset
                    // is added to turn them into layer coordinates.
                    node.SetAnchorPoint (PointF.Add (position, new SizeF (CloudRoot.Offset)));
                    worker.ReportProgress (1, node);
                    // A 50 ms pause after each placement spaces out the animations. For example,
                    // 200 placed words take at least 10 seconds.
                    Thread.Sleep (50);
                }
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Turns the single selected word a quarter turn clockwise, since the y axis points down. The
    /// path is moved to the origin, rotated, and moved back to the origin. The bounds keep the old
    /// top-left but take the rotated size, so 300x80 becomes 80x300. Anything other than exactly
    /// one selected WordNode throws.
    /// </summary>
    public static void RotateSingleWord ()
    {
        WordNode word = null;
        Matrix matrix = new Matrix ();

        try
        {
            if ((highlighter.GetSelectedNodeList () != null) && (highlighter.GetSelectedNodeList ().Count == 1) && (highlighter.GetSelectedNodeList ()[0] is WordNode))
            {
                word = (WordNode) highlighter.GetSelectedNodeList ()[0];
                GraphicsPath path = (GraphicsPath) word.GetPath ().Clone ();
                RectangleF originalBounds = path.GetBounds ();
                matrix = new Matrix ();
                matrix.Translate (-(originalBounds.X), -(originalBounds.Y));
                path.Transform (matrix);
                matrix = new Matrix ();
                matrix.Rotate (90);
                path.Transform (matrix);
                RectangleF rotatedBounds = path.GetBounds ();
                matrix = new Matrix ();
                matrix.Translate (-(rotatedBounds.X), -(rotatedBounds.Y));
                path.Transform (matrix);
                word.SetPath (path);
                word.BuildVisibilityGrid (wordScale);
                word.Bounds = new RectangleF (originalBounds.X, originalBounds.Y, rotatedBounds.Width, rotatedBounds.Height);
                word.InvalidatePaint ();
                HighlightUtil.RelocateHandles (canvas.Camera);
            }
            else
            {
                throw new Exception (StringTable.GetString (-123695603));
            }
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Inflate adds the given amount to each side, so 10% per side grows the view by 20% in total.
    /// A 5000-wide layer is shown as 6000 wide, animated over 1000 ms.
    /// </summary>
    static void ZoomToFit ()
    {
        RectangleF bounds = canvas.Layer.GlobalFullBounds;
        bounds.Inflate (bounds.Width*.1f, bounds.Height*.1f);
        canvas.Camera.AnimateViewToCenterBounds (bounds, true, 1000);
    }

    /// <summary>
    /// Writes an SVG of every layer child that is a WordNode with group id 0. That includes the
    /// root and the placed words, but not unplaced nodes or the watermark. The scale fits the root
    /// bounds into 1024x661. For bounds of 4500x3000, the scale is min(0.2276, 0.2203) = 0.2203.
    /// The content is then shifted so its top-left lands at 10,10.
    /// </summary>
    public static void ExportSvg (string path)
    {
        if (CloudRoot == null) return;
        try
        {
            StringBuilder svg = new StringBuilder ();
            string fragment = DrawingConverter.BuildHeader ();
            RectangleF bounds = CloudRoot.FullBounds;
            float scale = Math.Min (1024/bounds.Width, 661/bounds.Height);
            fragment = fragment.Replace (StringTable.GetString (-123695550), scale.ToString (CultureInfo.InvariantCulture));
            fragment = fragment.Replace (StringTable.GetString (-123695425), ((-scale*bounds.X) + 10).ToString (CultureInfo.InvariantCulture));
            fragment = fragment.Replace (StringTable.GetString (-123695441), ((-scale*bounds.Y) + 10).ToString (CultureInfo.InvariantCulture));
            svg.AppendLine (fragment);
            foreach (PNode child in canvas.Layer.ChildrenReference)
            {
                if (child is WordNode)
                {
                    WordNode node = (WordNode) child;
                    if (node.GetGroupId () == 0)
                    {
                        GraphicsPath outline = (GraphicsPath) node.GetPath ().Clone ();
                        // The path is a clone moved into global coordinates, so the node's own
                        // path and offset stay unchanged.
                        outline.Transform (node.LocalToGlobalMatrix.MatrixReference);
                        fragment = DrawingConverter.FormatPathData (outline);
                        // With the layer display turned on, words are written as outlines using
                        // their pen. Otherwise they are written as fills using their brush.
                        if (ColorPalette.GetShowLayer () == true)
                        {
                            fragment = fragment.Replace (StringTable.GetString (-123695457), DrawingConverter.FormatPenStyle (node.GetOutlinePen ()));
                        }
                        else
                        {
                            fragment = fragment.Replace (StringTable.GetString (-123695457), DrawingConverter.FormatBrushStyle (node.GetFillBrush ()));
                        }

                        svg.AppendLine (fragment);
                    }
                }
            }

            svg.AppendLine (DrawingConverter.BuildFooter ());
            File.WriteAllText (path, svg.ToString ());
            // The written file is opened with the shell's default program for its extension.
            Process.Start (path);
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Writes three groups in this order: root shape and background, cloud settings, and entries.
    /// Weight and stretch are written with culture-sensitive ToString. LoadFromXml reads them with
    /// float.Parse, so a file reads back correctly under the culture it was written in.
    /// </summary>
    public static void SaveToXml (string path)
    {
        try
        {
            StringBuilder builder = new StringBuilder ();
            XmlWriterSettings settings = new XmlWriterSettings ();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create (builder, settings))
            {
                writer.WriteStartDocument (true);
                writer.WriteStartElement (StringTable.GetString (-123695476));
                writer.WriteStartElement (StringTable.GetString (-123695366));
                writer.WriteElementString (StringTable.GetString (-123695381), DrawingConverter.FormatGraphicsPath (CloudRoot.GetPath ()));
                writer.WriteElementString (StringTable.GetString (-123695406), DrawingConverter.FormatBrushArgb (ColorPalette.GetBackgroundBrush ()));
                writer.WriteElementString (StringTable.GetString (-123694791), DrawingConverter.FormatPen (ColorPalette.GetBackgroundPen ()));
                writer.WriteEndElement ();

                writer.WriteStartElement (StringTable.GetString (-123694802));
                writer.WriteElementString (StringTable.GetString (-123694821), RotationMode ().ToString ());
                writer.WriteElementString (StringTable.GetString (-123694833), MaxWordCount ().ToString ());
                writer.WriteElementString (StringTable.GetString (-123694731), MaxLabelLength ().ToString ());
                writer.WriteElementString (StringTable.GetString (-123694756), HorizontalStretch ().ToString ());
                writer.WriteElementString (StringTable.GetString (-123694779), DrawingConverter.FormatFont (WordFont ()));
                writer.WriteElementString (StringTable.GetString (-123694665), DrawingConverter.FormatColorArgb (ColorPalette.GetGradientStart ()));
                writer.WriteElementString (StringTable.GetString (-123694691), DrawingConverter.FormatColorArgb (ColorPalette.GetGradientEnd ()));
                writer.WriteElementString (StringTable.GetString (-123694717), ColorPalette.GetRainbow () ? StringTable.GetString (-123694616) : StringTable.GetString (-123695882));
                writer.WriteEndElement ();

                writer.WriteStartElement (StringTable.GetString (-123694624));
                foreach (Item entry in Entries.Values)
                {
                    writer.WriteStartElement (StringTable.GetString (-123694626));
                    // The text element is written first in each entry because LoadFromXml adds the
                    // item to Entries as soon as it reads the text.
                    writer.WriteElementString (StringTable.GetString (-123694648), entry.Text);
                    writer.WriteElementString (StringTable.GetString (-123694649), entry.Weight.ToString ());
                    writer.WriteElementString (StringTable.GetString (-123695064), entry.Narration);
                    writer.WriteElementString (StringTable.GetString (-123695076), entry.GetShapePath ());
                    writer.WriteEndElement ();
                }

                writer.WriteEndElement ();
                writer.WriteEndElement ();
                writer.WriteEndDocument ();
            }

            // The XML is stored through BinaryCodec, and LoadFromXml reverses it with Decode. Both
            // methods must change together.
            File.WriteAllBytes (path, BinaryCodec.Encode (builder.ToString ()));
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Reads the elements in stream order and applies each one as it arrives. An entry element
    /// starts a new item. Its text element adds the item to Entries at once, and later weight,
    /// narration and shape elements update that same object. A repeated text throws from Add.
    /// Settings go through the clamping setters. layoutDirty is set only if the whole file is read.
    /// </summary>
    public static void LoadFromXml (string path)
    {
        try
        {
            Entries.Clear ();
            string content = (string) BinaryCodec.Decode (File.ReadAllBytes (path));
            using (StringReader stringReader = new StringReader (content))
            {
                Item item = null;
                using (XmlReader reader = XmlReader.Create (stringReader))
                {
                    while (reader.Read ())
                    {
                        if (reader.IsStartElement ())
                        {
                            string name = reader.Name;
                            if (name == StringTable.GetString (-123694624))
                            {
                                Entries.Clear ();
                            }
                            else if (name == StringTable.GetString (-123694626))
                            {
                                item = new Item ();
                            }
                            else if (name == StringTable.GetString (-123694648))
                            {
                                item.Text = reader.ReadString ();
                                Entries.Add (item.Text, item);
                            }
                            else if (name == StringTable.GetString (-123694649))
                            {
                                item.Weight = float.Parse (reader.ReadString ());
                            }
                            else if (name == StringTable.GetString (-123695064))
                            {
                                item.Narration = reader.ReadString ();
                            }
                            else if (name == StringTable.GetString (-123695076))
                            {
                                string shape = reader.ReadString ();
                                if (shape.Trim ().Length > 0) item.SetShapePath (shape);
                            }
                            else if (name == StringTable.GetString (-123695381))
                            {
                                CloudRoot.SetPath (DrawingConverter.ParseGraphicsPath (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123695406))
                            {
                                // The brush's colour is changed in place, so anything already
                                // holding this brush shows the loaded colour.
                                ColorPalette.GetBackgroundBrush ().Color = ((SolidBrush) DrawingConverter.ParseSolidBrush (reader.ReadString ())).Color;
                            }
                            else if (name == StringTable.GetString (-123694791))
                            {
                                ColorPalette.GetBackgroundPen ().Color = DrawingConverter.ParsePen (reader.ReadString ()).Color;
                            }
                            else if (name == StringTable.GetString (-123694821))
                            {
                                SetRotationMode (int.Parse (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123694833))
                            {
                                SetMaxWordCount (int.Parse (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123694731))
                            {
                                SetMaxLabelLength (int.Parse (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123694756))
                            {
                                SetHorizontalStretch (float.Parse (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123694779))
                            {
                                SetWordFont (DrawingConverter.ParseFont (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123694665))
                            {
                                ColorPalette.SetGradientStart (DrawingConverter.ParseArgbColor (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123694691))
                            {
                                ColorPalette.SetGradientEnd (DrawingConverter.ParseArgbColor (reader.ReadString ()));
                            }
                            else if (name == StringTable.GetString (-123694717))
                            {
                                ColorPalette.SetRainbow (reader.ReadString () == StringTable.GetString (-123694616));
                            }
                        }
                    }
                }
            }

            layoutDirty = true;
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Writes every entry that has no shape as word, separator, weight and, when present, a
    /// separator and narration. The result goes into a temporary file whose name has one string
    /// replaced, which is then opened with the shell.
    /// </summary>
    public static void ShowEntriesAsText ()
    {
        try
        {
            StringBuilder builder = new StringBuilder ();
            foreach (Item entry in Entries.Values)
            {
                if (!entry.HasShape ())
                {
                    builder.Append (entry.Text + StringTable.GetString (-123679021));
                    builder.Append (entry.Weight);
                    if (entry.Narration.Length > 0)
                        builder.Append (StringTable.GetString (-123679021));
                    builder.AppendLine (entry.Narration);
                }
            }

            string tempFile = Path.GetTempFileName ().Replace (StringTable.GetString (-123695104), StringTable.GetString (-123697457));
            File.WriteAllText (tempFile, builder.ToString ());
            Process.Start (tempFile);
        }
        catch { throw; }
    }

    /// <summary>
    /// Finds the first key whose value equals the given item by a linear scan, and removes it. If
    /// no value matches, keyToRemove stays empty and nothing is removed.
    /// </summary>
    public static void RemoveEntry (Item entry)
    {
        try
        {
            string keyToRemove = string.Empty;
            foreach (string key in Entries.Keys)
            {
                if (entry.Equals (Entries[key]))
                {
                    keyToRemove = key;
                    break;
                }
            }

            if (keyToRemove.Length > 0) Entries.Remove (keyToRemove);
        }
        catch { throw; }
    }

    /// <summary>
    /// Sorts heaviest first: second is compared with first. For weights 3 and 7, the result is
    /// positive, so 7 comes before 3.
    /// </summary>
    static int CompareByWeight (WordNode first, WordNode second)
    {
        return second.GetWeight ().CompareTo (first.GetWeight ());
    }
}
