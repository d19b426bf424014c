/*
 * Draws a flat button whose Region is clipped to a rounded shape built from four arcs, with an
 * optional inset border painted on top. BorderRadius, BorderSize and BorderColor each call
 * Invalidate when set, and OnPaint reads all three on every paint. Painting reads the Parent's
 * BackColor, and the handle-creation hook subscribes to the Parent, so the button must sit on a
 * parent before either runs.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Records
{
	public class ThemedButton : Button
	{
		/// <summary>
		/// Both fields start at zero, so a new button draws no border and takes the square-corner
		/// branch of OnPaint.
		/// </summary>
		private int borderWidth;
		private int cornerRadius;

		public ThemedButton()
		{
			FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			// Hides the built-in flat border so that only the border drawn in OnPaint shows.
			FlatAppearance.BorderSize = 0;

			this.Size = new Size(150, 40);
			BackColor = Color.MediumSlateBlue;
			ForeColor = Color.White;
			Resize += RoundedButton_Resize;
		}

        private Color borderColor = Color.PaleVioletRed;

		/// <summary>
		/// Each arc is radius wide and high, so radius acts as the corner's diameter: for a 150x40
		/// rect with radius 20, the top-right arc starts at x 130.
		/// </summary>
		private GraphicsPath GetFigurePath(RectangleF rect, float radius)
		{
			GraphicsPath path = new GraphicsPath();
			path.StartFigure();
			path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
			path.AddArc(rect.Right - radius, rect.Y, radius, radius, 270, 90);
			path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90);
			path.AddArc(rect.X, rect.Bottom - radius, radius, radius, 90, 90);
			path.CloseFigure();
			return path;
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			pevent.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			// Border Styling
			int radius = this.BorderRadius;
			int borderSize = this.BorderSize;

			RectangleF outer = new RectangleF(0, 0, Width, Height);
			// Sits about one pixel inside the outer shape and gets a radius one smaller, giving
			// the path that the inset border is drawn along.
			RectangleF inner = new RectangleF(1, 1, Width - 0.8F, Height - 1);
			if (radius > 2) // Normal Rounded Rectangle
			{
				using (GraphicsPath outerPath = GetFigurePath(outer, radius))
				using (GraphicsPath innerPath = GetFigurePath(inner, radius - 1F))
				using (Pen penSurface = new Pen(this.Parent.BackColor, 2))
				using (Pen penBorder = new Pen(borderColor, borderSize))
				{
					penBorder.Alignment = PenAlignment.Inset;
					// Clips the control to the rounded outline, then the 2-pixel stroke in the
					// parent's color is drawn along that outline to blend the clipped edge into
					// the background.
					Region = new System.Drawing.Region(outerPath);
					// Button Surface
					pevent.Graphics.DrawPath(penSurface, outerPath);
					// Button Border
					if (borderSize >= 1)
						pevent.Graphics.DrawPath(penBorder, innerPath);
				}
			}
			else // No rounded corners, normal rectangle
			{
				this.Region = new System.Drawing.Region(outer);
				if (borderSize >= 1)
					using (Pen penBorder = new Pen(borderColor, borderSize))
					{
						penBorder.Alignment = PenAlignment.Inset;
						// Width - 1 and Height - 1 keep the right and bottom edges of the
						// rectangle inside the control's area.
						pevent.Graphics.DrawRectangle(penBorder, 0, 0, this.Width - 1, this.Height - 1);
					}
			}
		}

		protected override void OnHandleCreated(System.EventArgs e)
		{
			base.OnHandleCreated(e);
			// Parent is dereferenced here, so the button needs a parent by the time its handle is
			// created.
			Parent.BackColorChanged += new System.EventHandler(this.Parent_BackColorChanged);
		}

		private void Parent_BackColorChanged(object sender, System.EventArgs e)
		{
			// Invalidate on parent backcolor change for surface refresh while in design mode
			if (this.DesignMode)
				Invalidate();
		}

		/// <summary>
		/// Clamps only on resize, not in the BorderRadius setter: height 40 with radius 60 becomes
		/// 40.
		/// </summary>
		private void RoundedButton_Resize(object sender, System.EventArgs e)
		{
			// Prevent bad drawings
			if (cornerRadius > Height)
				cornerRadius = Height;
		}

		[Category("RoundedButton")]
		public int BorderSize
		{
			get
			{
				return borderWidth;
			}
			set
			{
				borderWidth = value;
				// Repaints so the new width shows at once; zero or less draws no border.
				Invalidate();
			}
		}

		[Category("RoundedButton")]
		public int BorderRadius
		{
			get
			{
				return cornerRadius;
			}
			set
			{
				cornerRadius = value;
				Invalidate();
			}
		}

		[Category("RoundedButton")]
		public Color BorderColor
		{
			get
			{
				return this.borderColor;
			}
			set
			{
				this.borderColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// BackgroundColor and TextColor are aliases for BackColor and ForeColor.
		/// </summary>
		[Category("RoundedButton")]
		public Color BackgroundColor
		{
			get
			{
				return this.BackColor;
			}
			set
			{
				this.BackColor = value;
			}
		}

		[Category("RoundedButton")]
		public Color TextColor
		{
			get
			{
				return this.ForeColor;
			}
			set
			{
				this.ForeColor = value;
			}
		}
	}
}
