// Stand-in for the parts of the Piccolo.NET zooming 2-D scene graph that this program calls
// (no registry serves it). Written from the callers only: nodes with bounds, transforms,
// children, painting and picking; a camera with a view transform; a canvas control that paints
// the camera and hands WinForms input to the program's CanvasInputHandler.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using UMD.HCIL.Piccolo.Event;
using UMD.HCIL.Piccolo.Util;

namespace UMD.HCIL.Piccolo.Util
{
	public class PNodeList : List<PNode>
	{
		public PNodeList() { }
		public PNodeList(PNodeList list) : base(list) { }
	}

	public class PActivityList : List<Activity> { }

	/// <summary>A matrix whose operations are applied before the ones already held.</summary>
	public class PMatrix
	{
		private readonly Matrix matrix;
		public PMatrix() : this(new Matrix()) { }
		public PMatrix(Matrix matrix) { this.matrix = matrix; }
		public Matrix MatrixReference { get { return matrix; } }
		public void TranslateBy(float dx, float dy) { matrix.Translate(dx, dy); }
		public void ScaleBy(float sx, float sy) { matrix.Scale(sx, sy); }
	}
}

namespace UMD.HCIL.Piccolo
{
	public class PNode
	{
		protected RectangleF bounds = RectangleF.Empty;
		private readonly Matrix matrix = new Matrix();
		private PNode parent;
		private readonly PNodeList children = new PNodeList();
		private readonly List<BasicInputListener> listeners = new List<BasicInputListener>();
		private Brush brush;
		private bool visible = true;
		private EventHandlerList handlers;

		public bool Pickable = true;
		public object Tag;

		public RectangleF Bounds
		{
			get { return bounds; }
			set { SetBounds(value.X, value.Y, value.Width, value.Height); }
		}

		/// <summary>
		/// This stub returns nothing and applies even unchanged bounds, calling
		/// InternalUpdateBounds, telling each child and repainting every time, unlike Piccolo,
		/// whose SetBounds returns a bool and does nothing when the bounds are unchanged.
		/// </summary>
		public void SetBounds(float x, float y, float width, float height)
		{
			bounds = new RectangleF(x, y, width, height);
			InternalUpdateBounds(x, y, width, height);
			foreach (PNode child in children.ToArray()) child.ParentBoundsChanged();
			InvalidatePaint();
		}

		protected virtual void InternalUpdateBounds(float x, float y, float width, float height) { }
		public virtual void StartResizeBounds() { }
		public virtual void EndResizeBounds() { }
		public virtual void ParentBoundsChanged() { }

		public void CenterBoundsOnPoint(float x, float y)
		{
			PointF center = GeometryUtil.GetCenter2D(bounds);
			SetBounds(bounds.X + x - center.X, bounds.Y + y - center.Y, bounds.Width, bounds.Height);
		}

		/// <summary>Own and descendants' bounds, in the parent's coordinates.</summary>
		public RectangleF FullBounds
		{
			get
			{
				RectangleF full = bounds;
				foreach (PNode child in children)
					if (child.Visible) full = Union(full, child.FullBounds);
				return Transform(matrix, full);
			}
		}

		public RectangleF GlobalFullBounds
		{
			get { return parent == null ? FullBounds : parent.LocalToGlobal(FullBounds); }
		}

		private static RectangleF Union(RectangleF a, RectangleF b)
		{
			if (b.IsEmpty) return a;
			return a.IsEmpty ? b : RectangleF.Union(a, b);
		}

		private static RectangleF Transform(Matrix m, RectangleF r)
		{
			if (r.IsEmpty || m.IsIdentity) return r;
			PointF[] corners = { r.Location, new PointF(r.Right, r.Top), new PointF(r.Left, r.Bottom), new PointF(r.Right, r.Bottom) };
			m.TransformPoints(corners);
			RectangleF result = new RectangleF(corners[0], SizeF.Empty);
			foreach (PointF corner in corners)
				result = RectangleF.FromLTRB(Math.Min(result.Left, corner.X), Math.Min(result.Top, corner.Y), Math.Max(result.Right, corner.X), Math.Max(result.Bottom, corner.Y));
			return result;
		}

		// Transform -------------------------------------------------------------------

		public PointF Offset
		{
			get { return new PointF(matrix.OffsetX, matrix.OffsetY); }
		}

		public void SetOffset(float x, float y)
		{
			float[] e = matrix.Elements;
			SetMatrix(new Matrix(e[0], e[1], e[2], e[3], x, y));
		}

		/// <summary>Moves the node by the given distance in its parent's coordinates.</summary>
		public void OffsetBy(float dx, float dy)
		{
			SetOffset(matrix.OffsetX + dx, matrix.OffsetY + dy);
		}

		private void SetMatrix(Matrix value)
		{
			lock (matrix)
			{
				matrix.Reset();
				matrix.Multiply(value);
			}
			InvalidatePaint();
		}

		public PMatrix LocalToGlobalMatrix
		{
			get
			{
				Matrix m = matrix.Clone();
				for (PNode p = parent; p != null; p = p.parent) m.Multiply(p.matrix, MatrixOrder.Append);
				return new PMatrix(m);
			}
		}

		private Matrix GlobalToLocalMatrix()
		{
			return Inverse(LocalToGlobalMatrix.MatrixReference);
		}

		public PointF LocalToGlobal(PointF point)
		{
			return TransformPoint(LocalToGlobalMatrix.MatrixReference, point);
		}

		public RectangleF LocalToGlobal(RectangleF rect)
		{
			return Transform(LocalToGlobalMatrix.MatrixReference, rect);
		}

		public PointF GlobalToLocal(PointF point)
		{
			return TransformPoint(GlobalToLocalMatrix(), point);
		}

		public SizeF GlobalToLocal(SizeF size)
		{
			return TransformSize(GlobalToLocalMatrix(), size);
		}

		public RectangleF GlobalToLocal(RectangleF rect)
		{
			return Transform(GlobalToLocalMatrix(), rect);
		}

		/// <summary>Maps a point of the parent's coordinates into this node's.</summary>
		internal PointF ParentToLocal(PointF point)
		{
			return TransformPoint(Inverse(matrix), point);
		}

		internal static Matrix Inverse(Matrix m)
		{
			Matrix inverse = m.Clone();
			inverse.Invert();
			return inverse;
		}

		internal static PointF TransformPoint(Matrix m, PointF point)
		{
			PointF[] points = { point };
			m.TransformPoints(points);
			return points[0];
		}

		internal static SizeF TransformSize(Matrix m, SizeF size)
		{
			PointF[] vectors = { new PointF(size.Width, size.Height) };
			m.TransformVectors(vectors);
			return new SizeF(vectors[0]);
		}

		internal virtual void FullPaint(PaintContext paintContext)
		{
			if (!visible) return;
			Graphics g = paintContext.Graphics;
			GraphicsState state = g.Save();
			// Set whole: libgdiplus turns the clip the wrong way on MultiplyTransform.
			Matrix transform = g.Transform;
			lock (matrix) transform.Multiply(matrix);
			g.Transform = transform;
			Paint(paintContext);
			foreach (PNode child in children.ToArray()) child.FullPaint(paintContext);
			g.Restore(state);
		}

		protected virtual void Paint(PaintContext paintContext)
		{
			if (brush != null && !bounds.IsEmpty) paintContext.Graphics.FillRectangle(brush, bounds);
		}

		/// <summary>Finds the topmost visible node under the rectangle (given in the parent's coordinates) and
		/// appends it, after its ancestors from this node down, to the path.</summary>
		internal bool Pick(RectangleF rect, List<PNode> path)
		{
			if (!visible) return false;
			PointF location = ParentToLocal(rect.Location);
			PointF corner = ParentToLocal(new PointF(rect.Right, rect.Bottom));
			RectangleF local = RectangleF.FromLTRB(Math.Min(location.X, corner.X), Math.Min(location.Y, corner.Y), Math.Max(location.X, corner.X), Math.Max(location.Y, corner.Y));
			path.Add(this);
			for (int i = children.Count - 1; i >= 0; i--)
				if (children[i].Pick(local, path)) return true;
			if (Pickable && !bounds.IsEmpty && bounds.IntersectsWith(local)) return true;
			path.RemoveAt(path.Count - 1);
			return false;
		}

		// Tree ------------------------------------------------------------------------

		public virtual PNode Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		public CanvasControl Root
		{
			get
			{
				PNode node = this;
				while (node.parent != null) node = node.parent;
				return node as CanvasControl;
			}
		}

		public PNodeList ChildrenReference { get { return children; } }

		public void AddChild(PNode child)
		{
			if (child.parent != null) child.RemoveFromParent();
			children.Add(child);
			child.Parent = this;
			InvalidatePaint();
		}

		public void RemoveAllChildren()
		{
			foreach (PNode child in children.ToArray()) child.RemoveFromParent();
		}

		public void RemoveFromParent()
		{
			PNode oldParent = parent;
			if (oldParent == null) return;
			oldParent.children.Remove(this);
			Parent = null;
			oldParent.InvalidatePaint();
		}

		public PNodeList GetAllNodes(SelectionRegion filter, PNodeList results)
		{
			if (results == null) results = new PNodeList();
			if (filter == null || filter.Accept(this)) results.Add(this);
			if (filter == null || filter.AcceptChildrenOf(this))
				foreach (PNode child in children.ToArray()) child.GetAllNodes(filter, results);
			return results;
		}

		// Appearance ------------------------------------------------------------------

		public bool Visible
		{
			get { return visible; }
			set { visible = value; InvalidatePaint(); }
		}

		public Brush Brush
		{
			get { return brush; }
			set { brush = value; InvalidatePaint(); }
		}

		/// <summary>Repaints the canvas that shows this node; safe from any thread.</summary>
		public void InvalidatePaint()
		{
			CanvasControl root = Root;
			if (root != null) root.InvalidateCanvas();
		}

		protected virtual string ParamString
		{
			get { return "bounds=" + bounds; }
		}

		public override string ToString()
		{
			return base.ToString() + "[" + ParamString + "]";
		}

		// Events ----------------------------------------------------------------------

		public EventHandlerList HandlerList
		{
			get { return handlers ?? (handlers = new EventHandlerList()); }
		}

		protected void FirePropertyChangedEvent(object key, int code, object oldValue, object newValue)
		{
			ChangedHandler handler = HandlerList[key] as ChangedHandler;
			if (handler != null) handler(this, new PairEventArgs(oldValue, newValue));
		}

		public void AddInputEventListener(BasicInputListener listener)
		{
			if (!listeners.Contains(listener)) listeners.Add(listener);
		}

		public void RemoveInputEventListener(BasicInputListener listener)
		{
			listeners.Remove(listener);
		}

		/// <summary>Hands the event to each of this node's listeners.</summary>
		protected void FireInputEvent(InputEvent e)
		{
			foreach (BasicInputListener listener in listeners.ToArray()) listener.ProcessEvent(this, e);
		}

		public virtual void OnKeyDown(InputEvent e) { FireInputEvent(e); }
		public virtual void OnKeyPress(InputEvent e) { FireInputEvent(e); }
		public virtual void OnKeyUp(InputEvent e) { FireInputEvent(e); }
		public virtual void OnClick(InputEvent e) { FireInputEvent(e); }
		public virtual void OnDoubleClick(InputEvent e) { FireInputEvent(e); }
		public virtual void OnMouseDown(InputEvent e) { FireInputEvent(e); }
		public virtual void OnMouseDrag(InputEvent e) { FireInputEvent(e); }
		public virtual void OnMouseUp(InputEvent e) { FireInputEvent(e); }
		public virtual void OnMouseMove(InputEvent e) { FireInputEvent(e); }
		public virtual void OnMouseEnter(InputEvent e) { FireInputEvent(e); }
		public virtual void OnMouseLeave(InputEvent e) { FireInputEvent(e); }
		public virtual void OnMouseWheel(InputEvent e) { FireInputEvent(e); }
		public virtual void OnDragEnter(InputEvent e) { FireInputEvent(e); }
		public virtual void OnDragLeave(InputEvent e) { FireInputEvent(e); }
		public virtual void OnDragOver(InputEvent e) { FireInputEvent(e); }
		public virtual void OnDragDrop(InputEvent e) { FireInputEvent(e); }
		public virtual void OnGotFocus(InputEvent e) { FireInputEvent(e); }
		public virtual void OnLostFocus(InputEvent e) { FireInputEvent(e); }

		// Animation -------------------------------------------------------------------

		/// <summary>Moves the bounds to the target over the given time, on the root's scheduler.</summary>
		public Activity AnimateToBounds(float x, float y, float width, float height, long duration)
		{
			CanvasControl root = Root;
			if (duration <= 0 || root == null)
			{
				SetBounds(x, y, width, height);
				return null;
			}
			RectangleF from = bounds;
			Activity activity = new Activity(duration, delegate(float t)
			{
				SetBounds(ColorBlender.Interpolate(t, from.X, x), ColorBlender.Interpolate(t, from.Y, y),
					ColorBlender.Interpolate(t, from.Width, width), ColorBlender.Interpolate(t, from.Height, height));
			});
			root.GetActivityScheduler().AddActivity(activity);
			return activity;
		}
	}

	public class PLayer : PNode { }

	/// <summary>
	/// Views its layers through a view transform (view coordinates to camera coordinates, which are
	/// the canvas's pixels), and shows its own children on top, untransformed.
	/// </summary>
	public class PCamera : PNode
	{
		private readonly List<PLayer> layers = new List<PLayer>();
		private Matrix viewMatrix = new Matrix();

		public PCanvas Canvas;
		public event CameraClickHandler DoubleClick;

		public int LayerCount { get { return layers.Count; } }
		public PLayer GetLayer(int index) { return layers[index]; }
		public void AddLayer(PLayer layer) { layers.Add(layer); }

		public float ViewScale { get { return viewMatrix.Elements[0]; } }

		public Matrix ViewMatrix
		{
			get { return viewMatrix.Clone(); }
			set
			{
				viewMatrix = value.Clone();
				// The handles hung on the camera follow the view.
				foreach (PNode child in ChildrenReference.ToArray()) child.ParentBoundsChanged();
				InvalidatePaint();
			}
		}

		public PointF LocalToView(PointF point)
		{
			return TransformPoint(Inverse(viewMatrix), point);
		}

		public SizeF LocalToView(SizeF size)
		{
			return TransformSize(Inverse(viewMatrix), size);
		}

		public RectangleF LocalToView(RectangleF rect)
		{
			PointF location = LocalToView(rect.Location);
			return new RectangleF(location, LocalToView(rect.Size));
		}

		public PointF ViewToLocal(PointF point)
		{
			return TransformPoint(viewMatrix, point);
		}

		/// <summary>Scales the view about the given point of view coordinates, which stays in place.</summary>
		public void ScaleViewBy(float scale, float x, float y)
		{
			Matrix m = ViewMatrix;
			m.Translate(x, y);
			m.Scale(scale, scale);
			m.Translate(-x, -y);
			ViewMatrix = m;
		}

		/// <summary>Pans the view by a distance in view coordinates.</summary>
		public void TranslateViewBy(float dx, float dy)
		{
			Matrix m = ViewMatrix;
			m.Translate(dx, dy);
			ViewMatrix = m;
		}

		/// <summary>Animates the view so that the view rectangle is centred in the camera, scaled to fit if asked.</summary>
		public Activity AnimateViewToCenterBounds(RectangleF target, bool scaleToFit, long duration)
		{
			RectangleF own = Bounds;
			float scale = ViewScale;
			if (scaleToFit && target.Width > 0 && target.Height > 0)
				scale = Math.Min(own.Width / target.Width, own.Height / target.Height);
			if (scale <= 0) return null;
			PointF center = GeometryUtil.GetCenter2D(target);
			PointF ownCenter = GeometryUtil.GetCenter2D(own);
			float[] from = viewMatrix.Elements;
			float[] to = { scale, 0, 0, scale, ownCenter.X - center.X * scale, ownCenter.Y - center.Y * scale };
			Activity activity = new Activity(duration, delegate(float t)
			{
				float[] e = new float[6];
				for (int i = 0; i < 6; i++) e[i] = ColorBlender.Interpolate(t, from[i], to[i]);
				ViewMatrix = new Matrix(e[0], e[1], e[2], e[3], e[4], e[5]);
			});
			CanvasControl root = Root;
			if (duration <= 0 || root == null)
			{
				activity.Step(0);
				return null;
			}
			root.GetActivityScheduler().AddActivity(activity);
			return activity;
		}

		/// <summary>Picks the topmost node under the point of camera coordinates: first the camera's
		/// own children, then the layers through the view; the camera itself when nothing else is there.</summary>
		public EventTarget Pick(float x, float y, float halo)
		{
			RectangleF rect = new RectangleF(x - halo, y - halo, 2 * halo, 2 * halo);
			List<PNode> path = new List<PNode>();
			PNodeList children = ChildrenReference;
			for (int i = children.Count - 1; i >= 0; i--)
				if (children[i].Pick(rect, path)) return new EventTarget(this, path);
			RectangleF view = LocalToView(rect);
			for (int i = layers.Count - 1; i >= 0; i--)
				if (layers[i].Pick(view, path)) return new EventTarget(this, path);
			return new EventTarget(this, path);
		}

		public EventTarget ToPickPath()
		{
			return new EventTarget(this, new List<PNode>());
		}

		public override void OnDoubleClick(InputEvent e)
		{
			base.OnDoubleClick(e);
			if (DoubleClick != null) DoubleClick(this, e);
		}

		internal override void FullPaint(PaintContext paintContext)
		{
			if (!Visible) return;
			Graphics g = paintContext.Graphics;
			GraphicsState state = g.Save();
			Paint(paintContext);
			g.MultiplyTransform(viewMatrix);
			foreach (PLayer layer in layers) layer.FullPaint(paintContext);
			g.Restore(state);
			foreach (PNode child in ChildrenReference.ToArray()) child.FullPaint(paintContext);
		}
	}

	/// <summary>A control showing a camera on a layer; its input goes to the root's CanvasInputHandler.</summary>
	public class PCanvas : Control
	{
		private readonly CanvasControl root;
		private readonly PCamera camera = new PCamera();
		private readonly PLayer layer = new PLayer();
		private readonly Stack<Cursor> cursors = new Stack<Cursor>();

		public PCanvas()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = Color.White;
			root = new CanvasControl(this);
			root.AddChild(camera);
			root.AddChild(layer);
			camera.AddLayer(layer);
			camera.Canvas = this;
			PanEventHandler = new PPanEventHandler();
			ZoomEventHandler = new PZoomEventHandler();
			AddInputEventListener(PanEventHandler);
			AddInputEventListener(ZoomEventHandler);
		}

		public PCamera Camera { get { return camera; } }
		public PLayer Layer { get { return layer; } }
		public CanvasControl Root { get { return root; } }
		public PPanEventHandler PanEventHandler { get; private set; }
		public PZoomEventHandler ZoomEventHandler { get; private set; }

		public void AddInputEventListener(BasicInputListener listener) { camera.AddInputEventListener(listener); }
		public void RemoveInputEventListener(BasicInputListener listener) { camera.RemoveInputEventListener(listener); }

		public void PushCursor(Cursor cursor)
		{
			cursors.Push(Cursor);
			Cursor = cursor;
		}

		public void PopCursor()
		{
			if (cursors.Count > 0) Cursor = cursors.Pop();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			camera.SetBounds(0, 0, ClientSize.Width, ClientSize.Height);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			camera.FullPaint(new PaintContext(e.Graphics));
		}

		private void Send(EventArgs e, InputEventType type)
		{
			root.GetInputHandler().BeginEvent(e, type, camera, this);
		}

		protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); Focus(); Send(e, InputEventType.MouseDown); }
		protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); Send(e, e.Button == MouseButtons.None ? InputEventType.MouseMove : InputEventType.MouseDrag); }
		protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); Send(e, InputEventType.MouseUp); }
		protected override void OnMouseWheel(MouseEventArgs e) { base.OnMouseWheel(e); Send(e, InputEventType.MouseWheel); }
		protected override void OnMouseClick(MouseEventArgs e) { base.OnMouseClick(e); Send(e, InputEventType.Click); }
		protected override void OnMouseDoubleClick(MouseEventArgs e) { base.OnMouseDoubleClick(e); Send(e, InputEventType.DoubleClick); }
		protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); Send(e, InputEventType.KeyDown); }
		protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); Send(e, InputEventType.KeyUp); }
		protected override void OnKeyPress(KeyPressEventArgs e) { base.OnKeyPress(e); Send(e, InputEventType.KeyPress); }
		protected override void OnDragOver(DragEventArgs e) { base.OnDragOver(e); Send(e, InputEventType.DragOver); }
		protected override void OnDragDrop(DragEventArgs e) { base.OnDragDrop(e); Send(e, InputEventType.DragDrop); }
	}
}

namespace UMD.HCIL.Piccolo.Nodes
{
	/// <summary>A node drawing a GraphicsPath with a pen and a brush; its bounds follow the path.</summary>
	public class PPath : PNode
	{
		private readonly GraphicsPath path = new GraphicsPath();
		private bool updatingPath;
		private Pen pen = new Pen(Color.Black);

		public Pen Pen
		{
			get { return pen; }
			set { pen = value; InvalidatePaint(); }
		}

		public static PPath CreateRectangle(float x, float y, float width, float height)
		{
			PPath result = new PPath();
			result.SetPathToRectangle(x, y, width, height);
			return result;
		}

		public GraphicsPath PathReference { get { return path; } }
		public float Width { get { return Bounds.Width; } }
		public float Height { get { return Bounds.Height; } }

		public void AddPath(GraphicsPath addition, bool connect)
		{
			path.AddPath(addition, connect);
			UpdateBoundsFromPath();
		}

		public void Reset()
		{
			path.Reset();
			UpdateBoundsFromPath();
		}

		public void SetPathToRectangle(float x, float y, float width, float height)
		{
			path.Reset();
			path.AddRectangle(new RectangleF(x, y, width, height));
			UpdateBoundsFromPath();
		}

		private void UpdateBoundsFromPath()
		{
			updatingPath = true;
			RectangleF b = path.PointCount > 0 ? path.GetBounds() : RectangleF.Empty;
			SetBounds(b.X, b.Y, b.Width, b.Height);
			updatingPath = false;
		}

		/// <summary>Moves and scales the path into the new bounds.</summary>
		protected override void InternalUpdateBounds(float x, float y, float width, float height)
		{
			if (updatingPath || path.PointCount == 0) return;
			RectangleF old = path.GetBounds();
			Matrix m = new Matrix();
			m.Translate(x, y);
			m.Scale(old.Width != 0 && width != 0 ? width / old.Width : 1, old.Height != 0 && height != 0 ? height / old.Height : 1);
			m.Translate(-old.X, -old.Y);
			path.Transform(m);
		}

		protected override void Paint(PaintContext paintContext)
		{
			if (Brush != null) paintContext.Graphics.FillPath(Brush, path);
			if (Pen != null) paintContext.Graphics.DrawPath(Pen, path);
		}
	}
}

namespace UMD.HCIL.Piccolo.Event
{
	/// <summary>Left-drag pans the camera's view.</summary>
	public class PPanEventHandler : DragListenerBase
	{
		protected override void OnDrag(object sender, InputEvent e)
		{
			base.OnDrag(sender, e);
			SizeF delta = e.Delta();
			e.Camera().TranslateViewBy(delta.Width, delta.Height);
		}
	}
}
