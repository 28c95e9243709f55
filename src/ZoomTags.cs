/// <summary>
/// Places word nodes inside a shape without overlap, and handles click and marquee selection of
/// nodes in a Piccolo scene. PlacementEngine divides the shape's bounding box into an occupancy
/// grid and marks the cells that fall outside the shape as taken. For each node it then walks a
/// spiral from a jittered start point until the node's visibility cells sit only on free cells, and
/// stamps those cells into the grid so later nodes avoid them. PredicateFilter wraps a predicate
/// with a display description, and NodeTransform pairs a node with a matrix. NodeConnection keeps a
/// set of selected nodes drawn from the children of its target nodes. Its drag handlers either move
/// the selection or draw an animated marquee that adds or toggles nodes, and every call that
/// changes the set posts one selection event.
/// </summary>
public sealed class PlacementEngine {
    /// <summary>
    /// Cell count across the bounds: the quotient is rounded to nearest with ties to even, then one
    /// is added so a partial cell is still covered. For example, a width of 101 with cellSize 2
    /// gives 50.5, which rounds to 50, so the grid has 51 columns.
    /// </summary>
    private int gridWidth;
    private int gridHeight;
    /// <summary>
    /// Set per node in TryPlace and read by IsFree, so IsFree only gives a meaningful answer after
    /// TryPlace has sized these for the same node.
    /// </summary>
    private int nodeGridWidth;
    private OccupancyGrid grid;
    private int nodeGridHeight = 0;
    /// <summary>
    /// The bounding rectangle XORed with the path's region; because the bounds come from the path
    /// itself, this is the part of the box the shape does not cover.
    /// </summary>
    private System.Drawing.Region outsideRegion = null;
    private float cellSize = 2f;
    private System.Random random = null;
    private float angleStep = 0.09424778f;
    /// <summary>
    /// A quarter of the shorter side of the bounds, used as the upper radius for spiral steps. For
    /// example, 200x100 bounds give 25.
    /// </summary>
    private float maxRadius = 1f;
    private System.Drawing.RectangleF bounds = System.Drawing.RectangleF.Empty;
    /// <summary>
    /// cellSize must be positive because both grid dimensions are divided by it; grid cell (x, y)
    /// covers the cellSize square at bounds.X + x*cellSize, bounds.Y + y*cellSize.
    /// </summary>
    public PlacementEngine(System.Drawing.Drawing2D.GraphicsPath path, float cellSize) {
        this.cellSize = cellSize;
        if (random == null) {
            random = new System.Random(System.DateTime.Now.Millisecond);
        }
        bounds = path.GetBounds();
        gridWidth = System.Convert.ToInt32(bounds.Width / this.cellSize) + 1;
        gridHeight = System.Convert.ToInt32(bounds.Height / this.cellSize) + 1;
        maxRadius = System.Math.Min(bounds.Height, bounds.Width) / 4f;
        grid = new OccupancyGrid(gridWidth, gridHeight);
        outsideRegion = new System.Drawing.Region(bounds);
        System.Drawing.Region shape = new System.Drawing.Region(path);
        outsideRegion.Xor(shape);
        // outsideRegion already holds the XOR result, so the temporary shape region can be
        // released.
        shape.Dispose();
        for (int x = 0; x < gridWidth; x++) {
            for (int y = 0; y < gridHeight; y++) {
                grid.Cells[x][y] = false;
                // IsVisible with a rectangle is true when any part of the cell meets the outside
                // region, so cells straddling the shape's edge count as taken.
                if (outsideRegion.IsVisible(bounds.X + x * this.cellSize, bounds.Y + y * this.cellSize, this.cellSize, this.cellSize)) {
                    grid.Cells[x][y] = true;
                }
            }
        }
    }
    /// <summary>
    /// Returns false when the node is larger than the bounds, when no free spot is found within the
    /// attempt budget, or when anything throws. On success, location is the node's top-left corner
    /// in the path's coordinates, and the node's cells are marked as taken.
    /// </summary>
    public bool TryPlace(WordNode node, out System.Drawing.PointF location) {
        location = System.Drawing.PointF.Empty;
        try {
            float width = node.GetSelectionBounds().Width;
            float height = node.GetSelectionBounds().Height;
            if (width > bounds.Width || height > bounds.Height) {
                return false;
            }
            nodeGridWidth = System.Convert.ToInt32(width / cellSize) + 1;
            nodeGridHeight = System.Convert.ToInt32(height / cellSize) + 1;
            System.Drawing.PointF candidate = GetStartPoint(width, height);
            // Lower weight gives a longer search: weight 1 gives 1000 steps, weight 0 gives 2000,
            // and weight 0.25 gives 750 + 1000 = 1750.
            int attempts = (int)((1d - node.GetWeight()) * 1000d) + 1000;
            for (int step = 0; step < attempts; step++) {
                System.Drawing.SizeF offset = GetSpiralOffset(step, attempts);
                // Offsets accumulate onto the previous candidate rather than the start point, so
                // the rotating offsets trace a spiral around the start.
                candidate = System.Drawing.PointF.Add(candidate, offset);
                // The whole node must lie inside the bounds, with the right and bottom edges
                // exclusive. Rejected steps still advance the spiral because candidate was already
                // moved.
                if (candidate.X < bounds.X || candidate.Y < bounds.Y || candidate.X + width >= bounds.Right || candidate.Y + height >= bounds.Bottom) {
                    continue;
                }
                // Converts the candidate to a grid index by rounding to nearest. For example, an
                // offset of 7 from bounds.X with cellSize 2 gives 3.5, which rounds to cell 4.
                int cellX = System.Convert.ToInt32((candidate.X - bounds.X) / cellSize);
                int cellY = System.Convert.ToInt32((candidate.Y - bounds.Y) / cellSize);
                if (IsFree(node, cellX, cellY)) {
                    location = candidate;
                    // A node with an empty visibility grid stamps nothing, and IsFree accepts it,
                    // so it takes the first in-bounds candidate.
                    if (node.visibilityGrid.Cells.Length > 0) {
                        for (int dx = 0; dx < nodeGridWidth; dx++) {
                            for (int dy = 0; dy < nodeGridHeight; dy++) {
                                // Only the cells the node really covers are marked, so transparent
                                // parts of its footprint stay free for later nodes.
                                if (node.visibilityGrid.Cells[dx][dy]) grid.Cells[dx + cellX][dy + cellY] = true;
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        } catch (System.Exception) {
            return false;
        }
    }
    /// <summary>
    /// Checks every cell of the node's footprint against the grid at the offset (cellX, cellY). Any
    /// exception, such as an index past the grid, counts as not free.
    /// </summary>
    private bool IsFree(WordNode node, int cellX, int cellY) {
        try {
            if (node.visibilityGrid.Cells.Length <= 0) {
                return true;
            }
            for (int x = 0; x < nodeGridWidth; x++) {
                // Stops as soon as a column or row of the footprint would pass the grid's column
                // or row count.
                if (!(x + cellX <= gridWidth)) {
                    return false;
                }
                for (int y = 0; y < nodeGridHeight; y++) {
                    if (!(y + cellY <= gridHeight)) {
                        return false;
                    }
                    // A collision needs both the node's cell and the grid cell set.
                    if (node.visibilityGrid.Cells[x][y] && grid.Cells[x + cellX][y + cellY]) {
                        return false;
                    }
                }
            }
            return true;
        } catch (System.Exception) {
            return false;
        }
    }
    /// <summary>
    /// Starts at 40% of the free slack on each axis, plus a NextGaussian draw scaled by 10% of that
    /// slack. For example, 0,0,200x100 bounds and a 40x20 node leave 160 and 80 of slack, giving a
    /// base point of (64, 32) and jitter factors of 16 and 8.
    /// </summary>
    private System.Drawing.PointF GetStartPoint(float width, float height) {
        float baseX = bounds.Left + (bounds.Width - width) * 0.4f;
        float baseY = bounds.Top + (bounds.Height - height) * 0.4f;
        float jitterX = ColorBlender.NextGaussian(random) * ((bounds.Width - width) * 0.1f);
        float jitterY = ColorBlender.NextGaussian(random) * ((bounds.Height - height) * 0.1f);
        return new System.Drawing.PointF(baseX + jitterX, baseY + jitterY);
    }
    /// <summary>
    /// Both the radius and the angle step come from ColorBlender.ApplyPowerCurve over step in
    /// 0..total; the radius uses the pair 1 and maxRadius, and the angle step uses 0.5 and 0.3. The
    /// offset is the polar point (angleStep*step, radius) in Cartesian form. Each call also
    /// overwrites the angleStep field.
    /// </summary>
    public System.Drawing.SizeF GetSpiralOffset(int step, int total) {
        float radius = ColorBlender.ApplyPowerCurve(0.5f, (float)step, 0f, (float)total, 1f, maxRadius);
        angleStep = ColorBlender.ApplyPowerCurve(1f, (float)step, 0f, (float)total, 0.5f, 0.3f);
        float angle = angleStep * step;
        float offsetX = (float)(System.Math.Cos((double)angle) * radius);
        float offsetY = (float)(System.Math.Sin((double)angle) * radius);
        return new System.Drawing.SizeF(offsetX, offsetY);
    }
}
/// <summary>
/// A Filter that delegates matching to a predicate and shows its description through ToString.
/// </summary>
public sealed class PredicateFilter<T> : Filter<T> {
    private System.Predicate<T> predicate;
    private string description;
    private readonly string defaultDescription = StringTable.GetString(-123678410);
    public PredicateFilter(System.Predicate<T> predicate, string description) {
        // A null description falls back to the default text. A null predicate throws, so Matches
        // never runs without a predicate.
        this.description = description ?? defaultDescription;
        if (predicate != null) {
            this.predicate = predicate;
        } else {
            throw new System.ArgumentNullException(StringTable.GetString(-123678433), StringTable.GetString(-123678459));
        }
    }
    public bool Matches(T item) => predicate.Invoke(item);
    public override string ToString() => description;
}
/// <summary>
/// Holds a node together with a matrix; both fields are public and mutable, and neither is checked.
/// </summary>
internal sealed class NodeTransform {
    public UMD.HCIL.Piccolo.PNode TargetNode;
    public UMD.HCIL.Piccolo.Util.PMatrix TransformMatrix;
    public NodeTransform(UMD.HCIL.Piccolo.PNode targetNode, UMD.HCIL.Piccolo.Util.PMatrix transformMatrix) {
        TargetNode = targetNode;
        TransformMatrix = transformMatrix;
    }
}
internal class NodeConnection : DragListenerBase {
    private System.Drawing.Brush marqueeBrush;
    /// <summary>
    /// Used as a set: the keys are the selected nodes and the values are always true. Enumeration
    /// order is not defined.
    /// </summary>
    private System.Collections.Hashtable selection = null;
    /// <summary>
    /// The parent nodes whose direct children, or for a camera the children of its layers, can be
    /// selected.
    /// </summary>
    private UMD.HCIL.Piccolo.Util.PNodeList targets = null;
    private UMD.HCIL.Piccolo.Nodes.PPath marquee = null;
    private UMD.HCIL.Piccolo.PNode marqueeParent = null;
    private System.Drawing.PointF pressPoint = System.Drawing.PointF.Empty;
    private System.Drawing.PointF canvasPressPoint = System.Drawing.PointF.Empty;
    private float dashOffset = 0f;
    private System.Drawing.Pen[] dashPens = null;
    /// <summary>
    /// The nodes under the current marquee. UpdateMarquee rebuilds it on every drag event, and the
    /// Apply methods prune it to selectable nodes.
    /// </summary>
    private System.Collections.Hashtable marqueeNodes = null;
    private UMD.HCIL.Piccolo.Util.PNodeList nodesToRemove = null;
    /// <summary>
    /// Nodes the current marquee drag has taken note of. It is cleared at each marquee start, so in
    /// shift mode only this drag's additions can be taken back.
    /// </summary>
    private System.Collections.Hashtable marqueeAdded = null;
    /// <summary>
    /// Null means the press hit nothing or hit a camera, and the whole drag then works as a marquee
    /// drag.
    /// </summary>
    private UMD.HCIL.Piccolo.PNode pressedNode = null;
    private bool deleteKeyActive = true;
    public NodeConnection(UMD.HCIL.Piccolo.PNode marqueeParent, UMD.HCIL.Piccolo.PNode target) {
        this.marqueeParent = marqueeParent;
        targets = new UMD.HCIL.Piccolo.Util.PNodeList();
        targets.Add(target);
        // Initialize creates the pens and tables, so it must run before any selection call.
        Initialize();
    }
    public NodeConnection(UMD.HCIL.Piccolo.PNode marqueeParent, UMD.HCIL.Piccolo.Util.PNodeList targets) {
        this.marqueeParent = marqueeParent;
        this.targets = targets;
        Initialize();
    }
    public static readonly string SelectionEventKey = StringTable.GetString(-123678373);
    private static readonly int DashWidth = 5;
    private static readonly int PenCount = 10;
    /// <summary>
    /// Static, so it is shared by every instance. It snapshots the marqueeNodes keys so entries can
    /// be removed from the table while looping.
    /// </summary>
    private static System.Collections.ArrayList tempList = new System.Collections.ArrayList();
    protected virtual void Initialize() {
        // Dashes and gaps are both 5 long. Each of the 10 pens shifts the pattern by one more
        // unit, so cycling through the pens makes the dashes appear to move.
        float[] dashPattern = new float[2];
        dashPattern[0] = DashWidth;
        dashPattern[1] = DashWidth;
        dashPens = new System.Drawing.Pen[PenCount];
        for (int i = 0; i < PenCount; i++) {
            dashPens[i] = new System.Drawing.Pen(System.Drawing.Color.Black, 1f);
            dashPens[i].DashPattern = dashPattern;
            dashPens[i].DashOffset = (float)i;
        }
        selection = new System.Collections.Hashtable();
        marqueeNodes = new System.Collections.Hashtable();
        nodesToRemove = new UMD.HCIL.Piccolo.Util.PNodeList();
        marqueeAdded = new System.Collections.Hashtable();
    }
    public virtual void AddNodes(UMD.HCIL.Piccolo.Util.PNodeList nodes) {
        AddNodes((System.Collections.ICollection)nodes);
    }
    /// <summary>
    /// Posts at most one selection event for the whole batch, and only if at least one node was
    /// actually added.
    /// </summary>
    protected virtual void AddNodes(System.Collections.ICollection nodes) {
        bool changed = false;
        foreach (UMD.HCIL.Piccolo.PNode node in nodes) {
            changed |= TryAddNode(node);
        }
        if (changed) {
            PostSelectionChanged();
        }
    }
    /// <summary>
    /// Adds the dictionary's keys; used with marqueeNodes.
    /// </summary>
    protected virtual void AddNodes(System.Collections.IDictionary nodes) {
        AddNodes(nodes.Keys);
    }
    /// <summary>
    /// Ignores nodes already in the selection. OnNodeAdded runs after the node is inserted.
    /// </summary>
    protected virtual bool TryAddNode(UMD.HCIL.Piccolo.PNode node) {
        if (IsSelected(node)) return false; else {
            selection.Add(node, true);
            OnNodeAdded(node);
            return true;
        }
    }
    private void PostSelectionChanged() {
        MessageBus.GetDefault().Post(SelectionEventKey, this);
    }
    public virtual void AddNode(UMD.HCIL.Piccolo.PNode node) {
        if (TryAddNode(node)) {
            PostSelectionChanged();
        }
    }
    public virtual void OnNodeAdded(UMD.HCIL.Piccolo.PNode node) {
    }
    public virtual void RemoveNodes(UMD.HCIL.Piccolo.Util.PNodeList nodes) {
        RemoveNodes((System.Collections.ICollection)nodes);
    }
    protected virtual void RemoveNodes(System.Collections.ICollection nodes) {
        bool changed = false;
        foreach (UMD.HCIL.Piccolo.PNode node in nodes) {
            changed |= TryRemoveNode(node);
        }
        if (changed) {
            PostSelectionChanged();
        }
    }
    /// <summary>
    /// OnNodeRemoved runs before the node leaves the set, so the hook still sees the node as
    /// selected.
    /// </summary>
    protected virtual bool TryRemoveNode(UMD.HCIL.Piccolo.PNode node) {
        if (!IsSelected(node)) return false; else {
            OnNodeRemoved(node);
            selection.Remove(node);
            return true;
        }
    }
    public virtual void RemoveNode(UMD.HCIL.Piccolo.PNode node) {
        if (TryRemoveNode(node)) {
            PostSelectionChanged();
        }
    }
    public virtual void OnNodeRemoved(UMD.HCIL.Piccolo.PNode node) {
    }
    public virtual void ClearSelection() {
        // Copies the keys first, because RemoveNodes changes the table it would otherwise be
        // looping over.
        System.Collections.ArrayList selected = new System.Collections.ArrayList(selection.Keys);
        RemoveNodes(selected);
    }
    public virtual bool IsSelected(UMD.HCIL.Piccolo.PNode node) {
        // A null node is never selected.
        return node != null && selection.ContainsKey(node);
    }
    /// <summary>
    /// Returns a new list, so changes to it do not affect the selection.
    /// </summary>
    public virtual UMD.HCIL.Piccolo.Util.PNodeList GetSelectedNodeList() {
        UMD.HCIL.Piccolo.Util.PNodeList list = new UMD.HCIL.Piccolo.Util.PNodeList();
        foreach (UMD.HCIL.Piccolo.PNode node in selection.Keys) {
            list.Add(node);
        }
        return list;
    }
    /// <summary>
    /// Returns the live key collection, which reflects later changes; changing the selection while
    /// looping over it throws.
    /// </summary>
    public virtual System.Collections.ICollection GetSelection() => selection.Keys;
    /// <summary>
    /// True only for a direct child of a target, or of a layer of a camera target; deeper nodes do
    /// not match.
    /// </summary>
    protected virtual bool IsDescendantOfSelection(UMD.HCIL.Piccolo.PNode node) {
        foreach (UMD.HCIL.Piccolo.PNode target in targets) {
            if (target.ChildrenReference.Contains(node)) {
                return true;
            }
            if (target is UMD.HCIL.Piccolo.PCamera) {
                UMD.HCIL.Piccolo.PCamera camera = (UMD.HCIL.Piccolo.PCamera)target;
                for (int i = 0; i < camera.LayerCount; i++) {
                    UMD.HCIL.Piccolo.PLayer layer = camera.GetLayer(i);
                    if (layer.ChildrenReference.Contains(node)) {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    public virtual void AddTarget(UMD.HCIL.Piccolo.PNode target) {
        targets.Add(target);
    }
    public virtual void RemoveTarget(UMD.HCIL.Piccolo.PNode target) {
        targets.Remove(target);
    }
    public virtual void SetTarget(UMD.HCIL.Piccolo.PNode target) {
        targets.Clear();
        targets.Add(target);
    }
    public virtual void SetTargets(UMD.HCIL.Piccolo.Util.PNodeList newTargets) {
        targets.Clear();
        if (newTargets != null) {
            foreach (UMD.HCIL.Piccolo.PNode target in newTargets) {
                targets.Add(target);
            }
        }
    }
    /// <summary>
    /// Returns a copy, so callers cannot change the target list through it.
    /// </summary>
    public virtual UMD.HCIL.Piccolo.Util.PNodeList GetTargets() => new UMD.HCIL.Piccolo.Util.PNodeList(targets);
    /// <summary>
    /// A press on empty space starts a marquee: without Shift the selection is cleared first, and
    /// with Shift it is kept. A press on a node selects only that node, or with Shift toggles it.
    /// </summary>
    protected override void OnStartDrag(object sender, InputEvent e) {
        base.OnStartDrag(sender, e);
        RecordDragStart(e);
        if (HasNoDragTarget(e)) {
            StartMarquee(e);
            if (!IsShiftDown(e)) {
                ClearSelectionOnPress(e);
            } else {
                OnSelectionDragStart(e);
            }
        } else {
            if (!IsShiftDown(e)) {
                SelectDragTarget(e);
            } else {
                ToggleDragTarget(e);
            }
        }
    }
    /// <summary>
    /// Marquee drags recompute the covered nodes and update the selection on every move; node drags
    /// move all selected nodes.
    /// </summary>
    protected override void OnDrag(object sender, InputEvent e) {
        base.OnDrag(sender, e);
        if (HasNoDragTarget(e)) {
            UpdateMarquee(e);
            if (!IsShiftDown(e)) {
                ApplyMarqueeAdd(e);
            } else {
                ApplyMarqueeToggle(e);
            }
        } else {
            MoveSelectedNodes(e);
        }
    }
    protected override void OnEndDrag(object sender, InputEvent e) {
        base.OnEndDrag(sender, e);
        if (HasNoDragTarget(e)) {
            EndMarquee(e);
        } else {
            ClearDragTarget(e);
        }
    }
    /// <summary>
    /// Masks the modifier flags, so other modifiers held together with Shift still count.
    /// </summary>
    public virtual bool IsShiftDown(InputEvent e) => (e.Modifiers() & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift;
    public virtual bool HasNoDragTarget(InputEvent e) => pressedNode == null;
    protected virtual void RecordDragStart(InputEvent e) {
        canvasPressPoint = e.CanvasPosition();
        pressPoint = e.Position();
        pressedNode = e.PickedNode();
        // A press on a camera counts as empty space, so dragging the background draws a marquee.
        if (pressedNode is UMD.HCIL.Piccolo.PCamera) {
            pressedNode = null;
        }
    }
    protected virtual void StartMarquee(InputEvent e) {
        // Starts as a zero-size rectangle at the press point; UpdateMarquee resizes it on each
        // drag event.
        marquee = UMD.HCIL.Piccolo.Nodes.PPath.CreateRectangle(pressPoint.X, pressPoint.Y, 0f, 0f);
        marquee.Brush = marqueeBrush;
        marquee.Pen = dashPens[0];
        marqueeParent.AddChild(marquee);
        marqueeAdded.Clear();
    }
    protected virtual void OnSelectionDragStart(InputEvent e) {
    }
    protected virtual void ClearSelectionOnPress(InputEvent e) {
        ClearSelection();
    }
    protected virtual void SelectDragTarget(InputEvent e) {
        // Pressing an already selected node keeps the whole selection so it moves together.
        // Otherwise the selection is replaced by the node, or left empty if the node is not a
        // selectable child.
        if (!IsSelected(pressedNode)) {
            ClearSelection();
            if (IsDescendantOfSelection(pressedNode)) {
                AddNode(pressedNode);
            }
        }
    }
    protected virtual void ToggleDragTarget(InputEvent e) {
        if (IsDescendantOfSelection(pressedNode)) {
            if (IsSelected(pressedNode)) {
                RemoveNode(pressedNode);
            } else {
                AddNode(pressedNode);
            }
        }
    }
    /// <summary>
    /// The drawn rectangle uses canvas positions when the marquee lives under a camera and local
    /// positions otherwise, then is converted to the marquee's local space. The hit-test rectangle
    /// always uses the local press and current positions.
    /// </summary>
    protected virtual void UpdateMarquee(InputEvent e) {
        System.Drawing.RectangleF rect = System.Drawing.RectangleF.Empty;
        if (marqueeParent is UMD.HCIL.Piccolo.PCamera) {
            rect = GeometryUtil.AddPointToRect(rect, canvasPressPoint);
            rect = GeometryUtil.AddPointToRect(rect, e.CanvasPosition());
        } else {
            rect = GeometryUtil.AddPointToRect(rect, pressPoint);
            rect = GeometryUtil.AddPointToRect(rect, e.Position());
        }
        rect = marquee.GlobalToLocal(rect);
        marquee.Reset();
        TrySetMarqueeSize(rect.Width, rect.Height);
        marquee.SetPathToRectangle(rect.X, rect.Y, rect.Width, rect.Height);
        rect = System.Drawing.RectangleF.Empty;
        rect = GeometryUtil.AddPointToRect(rect, pressPoint);
        rect = GeometryUtil.AddPointToRect(rect, e.Position());
        // The covered set is rebuilt from scratch, so nodes the marquee no longer covers drop out.
        marqueeNodes.Clear();
        SelectionRegion region = CreateRegion(rect);
        foreach (UMD.HCIL.Piccolo.PNode target in targets) {
            UMD.HCIL.Piccolo.Util.PNodeList found;
            if (target is UMD.HCIL.Piccolo.PCamera) {
                found = new UMD.HCIL.Piccolo.Util.PNodeList();
                UMD.HCIL.Piccolo.PCamera camera = (UMD.HCIL.Piccolo.PCamera)target;
                for (int i = 0; i < camera.LayerCount; i++) {
                    // Camera targets are searched one layer at a time into a shared result list.
                    camera.GetLayer(i).GetAllNodes(region, found);
                }
            } else {
                found = target.GetAllNodes(region, null);
            }
            foreach (UMD.HCIL.Piccolo.PNode node in found) {
                marqueeNodes.Add(node, true);
            }
        }
    }
    /// <summary>
    /// Only when the perimeter is at most DashWidth does it pick the pen for the current dash
    /// offset, clamped to indexes 0 through 4, and return true. For example, a 1x1 marquee has
    /// perimeter 4 and returns true, while 10x0 has perimeter 20 and returns false.
    /// </summary>
    protected virtual bool TrySetMarqueeSize(float width, float height) {
        if (DashWidth >= width * 2f + height * 2f) {
            marquee.Pen = dashPens[System.Math.Min((int)dashOffset, DashWidth - 1)];
            return true;
        } else return false;
    }
    /// <summary>
    /// Without Shift, the selection follows the marquee exactly. Selected nodes outside it are
    /// removed, nodes that cannot be selected are pruned from the covered set, and the rest are
    /// added.
    /// </summary>
    protected virtual void ApplyMarqueeAdd(InputEvent e) {
        nodesToRemove.Clear();
        foreach (UMD.HCIL.Piccolo.PNode node in selection.Keys) {
            if (!marqueeNodes.ContainsKey(node)) {
                nodesToRemove.Add(node);
            }
        }
        RemoveNodes(nodesToRemove);
        tempList.Clear();
        tempList.AddRange(marqueeNodes.Keys);
        foreach (UMD.HCIL.Piccolo.PNode node in tempList) {
            // Newly covered selectable nodes are recorded in marqueeAdded. Nodes that cannot be
            // selected are dropped from marqueeNodes so AddNodes skips them.
            if (!selection.ContainsKey(node) && !marqueeAdded.ContainsKey(node) && IsDescendantOfSelection(node)) {
                marqueeAdded.Add(node, true);
            } else if (!IsDescendantOfSelection(node)) {
                marqueeNodes.Remove(node);
            }
        }
        AddNodes((System.Collections.IDictionary)marqueeNodes);
    }
    /// <summary>
    /// With Shift, only nodes this drag added and then uncovered are removed, so the selection that
    /// existed before the drag stays.
    /// </summary>
    protected virtual void ApplyMarqueeToggle(InputEvent e) {
        nodesToRemove.Clear();
        foreach (UMD.HCIL.Piccolo.PNode node in selection.Keys) {
            if (!marqueeNodes.ContainsKey(node) && marqueeAdded.ContainsKey(node)) {
                marqueeAdded.Remove(node);
                nodesToRemove.Add(node);
            }
        }
        RemoveNodes(nodesToRemove);
        tempList.Clear();
        tempList.AddRange(marqueeNodes.Keys);
        foreach (UMD.HCIL.Piccolo.PNode node in tempList) {
            if (!selection.ContainsKey(node) && !marqueeAdded.ContainsKey(node) && IsDescendantOfSelection(node)) {
                marqueeAdded.Add(node, true);
            } else if (!IsDescendantOfSelection(node)) {
                marqueeNodes.Remove(node);
            }
        }
        AddNodes((System.Collections.IDictionary)marqueeNodes);
    }
    /// <summary>
    /// An overridable hook for the shape used in marquee hit tests.
    /// </summary>
    protected virtual SelectionRegion CreateRegion(System.Drawing.RectangleF bounds) => new NodeConnection.RectangleSelection(bounds, this);
    /// <summary>
    /// Returns an empty rectangle when no marquee drag is in progress.
    /// </summary>
    protected virtual System.Drawing.RectangleF GetMarqueeBounds() {
        if (marquee != null) return marquee.Bounds; else return System.Drawing.RectangleF.Empty;
    }
    /// <summary>
    /// The canvas delta is turned into view coordinates through the camera, then into each node's
    /// parent space, so nodes under differently transformed parents move the same distance on
    /// screen. Every selected node needs a parent.
    /// </summary>
    protected virtual void MoveSelectedNodes(InputEvent e) {
        System.Drawing.SizeF delta = e.CanvasDelta();
        delta = e.Camera().LocalToView(delta);
        foreach (UMD.HCIL.Piccolo.PNode node in selection.Keys) {
            System.Drawing.SizeF localDelta = node.Parent.GlobalToLocal(delta);
            node.OffsetBy(localDelta.Width, localDelta.Height);
        }
    }
    /// <summary>
    /// Nulling the marquee also stops OnDragActivityStep from animating it.
    /// </summary>
    protected virtual void EndMarquee(InputEvent e) {
        marquee.RemoveFromParent();
        marquee = null;
    }
    /// <summary>
    /// Forgetting the pressed node lets the next press decide the mode afresh.
    /// </summary>
    protected virtual void ClearDragTarget(InputEvent e) => pressedNode = null;
    /// <summary>
    /// Advances the dash offset by 0.5 per step, wrapping at 10, and changes the pen only when the
    /// whole-number part changes, which happens every second step. For example, going from 3.5 to
    /// 4.0 selects pen 4. Tiny marquees get their clamped pen through TrySetMarqueeSize.
    /// </summary>
    protected override void OnDragActivityStep(object sender, InputEvent e) {
        base.OnDragActivityStep(sender, e);
        if (marquee != null) {
            float previousOffset = dashOffset;
            dashOffset = (dashOffset + 0.5f) % PenCount;
            if ((int)dashOffset != (int)previousOffset && !TrySetMarqueeSize(marquee.Width, marquee.Height)) {
                marquee.Pen = dashPens[(int)dashOffset];
            }
        }
    }
    public override void OnKeyDown(object sender, InputEvent e) {
        base.OnKeyDown(sender, e);
        // The Delete key takes every selected node out of the scene, but only while deletion is
        // enabled through SetDeletable.
        if (e.KeyCode() == System.Windows.Forms.Keys.Delete && deleteKeyActive) {
            // The selection is cleared through ClearSelection, so OnNodeRemoved and the selection
            // event fire for deleted nodes.
            foreach (UMD.HCIL.Piccolo.PNode node in selection.Keys) {
                node.RemoveFromParent();
            }
            ClearSelection();
        }
    }
    public virtual bool IsDeletable() => deleteKeyActive;
    public virtual void SetDeletable(bool deletable) => deleteKeyActive = deletable;
    public virtual System.Drawing.Brush GetMarqueeBrush() => marqueeBrush;
    public virtual void SetMarqueeBrush(System.Drawing.Brush brush) => marqueeBrush = brush;
    /// <summary>
    /// Holds the hit-test rectangle in global coordinates; Accept converts it into each node's
    /// local space before testing.
    /// </summary>
    protected sealed class RectangleSelection : SelectionRegion {
        protected NodeConnection Owner;
        protected System.Drawing.RectangleF Bounds;
        protected System.Drawing.RectangleF ClipBounds = System.Drawing.RectangleF.Empty;
        public RectangleSelection(System.Drawing.RectangleF bounds, NodeConnection owner) {
            Bounds = bounds;
            Owner = owner;
        }
        /// <summary>
        /// Takes pickable nodes whose bounds meet the rectangle, other than the marquee and the
        /// selectable parents themselves.
        /// </summary>
        public override bool Accept(UMD.HCIL.Piccolo.PNode node) => node.Pickable && node != Owner.marquee && !AcceptChildrenOf(node) && node.Bounds.IntersectsWith(node.GlobalToLocal(Bounds));
        /// <summary>
        /// Only targets are searched into, which means the targets themselves are never accepted.
        /// </summary>
        public override bool AcceptChildrenOf(UMD.HCIL.Piccolo.PNode node) => Owner.targets.Contains(node);
    }
}
