/*
 * Draws a word as a vector path whose shape sets the node's bounds. SetPath copies a path in and
 * derives the bounds and largest extent; later bound changes rescale the path through
 * InternalUpdateBounds, and BuildVisibilityGrid marks which grid cells the shape covers. Paint
 * picks by on-screen size between skipping the word, filling its bounds rectangle and drawing the
 * full path.
 */
using System;

using System.Drawing;
using System.Drawing.Drawing2D;

using UMD.HCIL.Piccolo;

using UMD.HCIL.Piccolo.Util;

public sealed class WordNode : PNode {

	/// <summary>
	/// Compared in Paint against the scaled largest extent; with both at zero, any word of visible
	/// size is drawn as its full path.
	/// </summary>
	internal float drawScaleThreshold=0f;
	internal float fillScaleThreshold=0f;

	private float 
		maxExtent=0f;
	private RectangleF
		pathBounds=System.Drawing.RectangleF.Empty;
	private int index=0;
  private Item entry=null;
	private string label=string.Empty;
	private float weight=0f;
	private int groupId=-1;
	private bool selected=false;
	private RectangleF selectionBounds=System.Drawing.RectangleF.Empty;
	internal OccupancyGrid visibilityGrid=null;
	private GraphicsPath path= null;
	private SolidBrush fillBrush=(SolidBrush)System.Drawing.Brushes.Black;
	private Pen outlinePen=Pens.Black;
	private PointF anchorPoint=PointF.Empty;

  internal WordNode() { }
	internal  WordNode(string label, float weight) {
		this.label=label;
		this.weight=weight;
		groupId=-1;
  }
	internal void OnChildEvent(object sender, InputEvent e) {
	}
	internal void OnChildEndEvent(object sender, InputEvent e) {
  }

	internal int GetIndex() {
		return index;
	}
	internal void SetIndex(int value) {
		index =value;
	}
	internal Item GetEntry() {
		return entry;
	}
	internal void SetEntry(Item value) {
		entry = value;
	}
	internal string GetLabel() {
		return label;
	}
	internal void SetLabel(string value) {
		label = value;
	}
	internal float GetWeight() {
		return weight;
	}
	internal void SetWeight(float value) {
		weight =value;
	}
	internal int GetGroupId() {
		return groupId;
	}
	internal void SetGroupId(int value) {
		groupId =value;
	}
	internal bool IsSelected() {
		return selected;
	}
	internal void SetSelected(bool value) {
		selected =value;
	}
	internal RectangleF GetSelectionBounds() {
		return selectionBounds;
	}
	internal void SetSelectionBounds(RectangleF value) {
		selectionBounds=value;
	}
	internal GraphicsPath GetPath() {
		return path;
	}
	internal void SetPath(GraphicsPath value) {
		// The node keeps one path of its own, reused across calls, so the caller's path is
		// appended into it rather than held.
		if(path == null){
			path = new GraphicsPath();
		}
		path.Reset();
		// Mono's libgdiplus crashes adding a path without points (an empty trial word gives one);
		// a null path still goes to AddPath, which refuses it.
		if (value == null || value.PointCount > 0) path.AddPath(value,false);
		pathBounds =path.GetBounds();
		Bounds =path.GetBounds();
		maxExtent = Math.Max(Bounds.Width,Bounds.Height);
		SetSelectionBounds(bounds);
	}
	public  SolidBrush GetFillBrush() {
		return fillBrush;
	}
	public void SetFillBrush(SolidBrush value) {
		fillBrush =value;
	}
	public  System.Drawing.Pen GetOutlinePen() {
		return outlinePen;
	}
	public void SetOutlinePen(System.Drawing.Pen value) {
		outlinePen = value;
	}
  internal PointF GetAnchorPoint() {
		return anchorPoint;
	}
	internal void SetAnchorPoint(PointF value) {
		anchorPoint =value;
	}
	internal void BuildVisibilityGrid(float cellSize)
	{
		// Needs SetPath first. Convert.ToInt32 rounds half to even, so a width of 95 with cell
		// size 10 gives 10 plus one, 11 columns. A cell is set true where the shape touches it,
		// testing from the origin outward.
		int columns = Convert.ToInt32(path.GetBounds().Width / cellSize) + 1;
		int rows = Convert.ToInt32(path.GetBounds().Height / cellSize) + 1;

		Region region = new Region(path);
						
		visibilityGrid = new OccupancyGrid(columns, rows);
		for (int column = 0; column < columns; column++) {
			for (int row = 0; row < rows; row++) {
				if (region.IsVisible(column*cellSize, row*cellSize, cellSize, cellSize)) {
					visibilityGrid.Cells[column][row] = true;
				}
			}
		}
		region.Dispose();
	}

	public override void StartResizeBounds() { pathBounds = Bounds;}

	public override void EndResizeBounds() { pathBounds = Bounds;}

	/// <summary>
	/// Maps the path from its old bounds to the new ones: shift to the origin, scale, then move to
	/// x,y. For old bounds (10,10,100,20) and new (0,0,200,40) the scale is 2 and (10,10) maps to
	/// (0,0); a zero width or height keeps scale 1 on that axis.
	/// </summary>
	protected override void InternalUpdateBounds(float x, float y, float width, float height) {  // w,h
		var scaleX =  ( (width != 0) && (pathBounds.Width != 0) ) 
          ? width / pathBounds.Width 
          : 1;
		var scaleY = ( (height != 0) && (pathBounds.Height != 0) ) 
          ? height / pathBounds.Height
          : 1;
    var matrix = new PMatrix() ;
		matrix.TranslateBy(x,y);
		matrix.ScaleBy(scaleX,scaleY);
		matrix.TranslateBy(-pathBounds.X,-pathBounds.Y);
		if(matrix.MatrixReference.IsIdentity==false) {
			if(path!=null) { path.Transform(matrix.MatrixReference); }
		}
		pathBounds = Bounds;
		maxExtent= Math.Max(Bounds.Width,Bounds.Height);
	}
	protected bool ShouldDrawDetail(PaintContext paintContext) {
    // Elements[0] is the horizontal scale of the current transform, so this estimates the word's
    // on-screen size: at zoom 0.5 a 40-unit word gives 20.
    return (paintContext.Graphics.Transform.Elements[0] * this.maxExtent) > this.drawScaleThreshold;
	}

	protected override void Paint(PaintContext paintContext) {
		if(ColorPalette.GetShowHighlight()) {
			// In highlight mode only words assigned to a group are drawn.
			if (groupId == -1) return;
		}
    if (!ShouldDrawDetail(paintContext)) {
			return;
    }
    base.Paint(paintContext);
    try {
      Graphics graphics = paintContext.Graphics;
      // Words smaller than the fill threshold become a filled rectangle, cheaper than the path;
      // larger ones are outlined in layer mode and filled otherwise. Drawing errors are swallowed
      // so one word cannot stop the paint.
      if ((paintContext.Graphics.Transform.Elements[0] * this.maxExtent) < this.fillScaleThreshold) {
        graphics.FillRectangle(fillBrush, bounds);
      } else {
        if (ColorPalette.GetShowLayer()) {
          graphics.DrawPath(outlinePen, path);
        } else {
          graphics.FillPath(fillBrush, path);
        }
      }
    } catch{}      
	}
}
