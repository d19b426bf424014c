/*
 * Gives WinForms forms a light, flat look: it defines palette and icon-glyph constants, renders
 * small icons into bitmaps, and restyles controls through owner-drawn painting. ApplyFormTheme,
 * usually reached through HookFormLoad, walks a form's control tree once. It sends each control by
 * type to a matching Apply method and subscribes to ControlAdded so that children added later are
 * styled too. Buttons, group boxes, tabs and grids get Paint, DrawItem or CellPainting handlers.
 * These handlers read per-control state kept in ConditionalWeakTables: bold fonts, rendered icons
 * and icon-only markers. Handlers are detached before being attached so that repeated calls don't
 * stack them, while the resolved font name and the font cache are shared process-wide.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.Generic;
using App.Strings;
namespace Records
{
	/// <summary>
	/// Static holder for the palette, glyph constants, per-control theming state and the paint
	/// handlers that read it.
	/// </summary>
	internal static class Theme
	{
		/// <summary>
		/// Native entry point used only by ApplyTitleBarColors; it receives a 4-byte int value, and
		/// its HRESULT return is ignored there.
		/// </summary>
		[DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
		private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
		public static readonly Color FormBackground = Color.FromArgb(243, 244, 246);
		public static readonly Color SurfaceGray = Color.FromArgb(243, 244, 246);
		public static readonly Color DarkHeader = Color.FromArgb(19, 23, 29);
		/// <summary>
		/// Attribute id passed with the packed SurfaceGray value in ApplyTitleBarColors.
		/// </summary>
		private const int DwmCaptionColorAttribute = 35;
		public static readonly Color WhiteBackground = Color.White;
		public static readonly Color ControlBackground = Color.White;
		public static readonly Color BorderGray = Color.FromArgb(211, 217, 223);
		public static readonly Color FrameBorder = Color.FromArgb(160, 174, 192);
		public static readonly Color ToolStripBlue = Color.FromArgb(214, 228, 245);
		public static readonly Color PressedBlueLight = Color.FromArgb(170, 200, 235);
		public static readonly Color SelectedBlue = Color.FromArgb(145, 184, 228);
		public static readonly Color PressedBlue = Color.FromArgb(120, 166, 220);
		public static readonly Color TabInactive = Color.FromArgb(242, 243, 247);
		public static readonly Color AlternatingRow = Color.FromArgb(241, 244, 248);
		public static readonly Color ButtonFace = Color.FromArgb(245, 246, 249);
		public static readonly Color AccentBorder = Color.FromArgb(150, 190, 232);
		public static readonly Color TextDark = Color.FromArgb(19, 23, 29);
		public static readonly Color DisabledText = Color.FromArgb(75, 85, 99);
		public static readonly Color ErrorOrange = Color.FromArgb(194, 65, 12);
		public static readonly Color PrimaryBlue = Color.FromArgb(39, 108, 190);
		public static readonly Color PrimaryBlueDark = Color.FromArgb(36, 103, 174);
		public static readonly Color HoverBlue = Color.FromArgb(222, 236, 252);
		public static readonly Color PressedBlueBorder = Color.FromArgb(196, 220, 247);
		public static readonly Color LightCyan = Color.FromArgb(223, 240, 250);
		public static readonly Color DarkSlate = Color.FromArgb(27, 42, 58);
		public static readonly Color TealAccent = Color.FromArgb(58, 155, 181);
		public static readonly Color DisabledBackground = Color.FromArgb(242, 243, 245);
		public static readonly Color SelectionOrange = Color.FromArgb(253, 235, 220);
		public static readonly Color GridLine = Color.FromArgb(189, 195, 204);
		public static readonly Color SoftGray = Color.FromArgb(232, 234, 237);
		/// <summary>
		/// Private-use code points that draw as icons only when ResolveFontName finds one of its
		/// candidate fonts; otherwise RenderGlyphImage returns null for them.
		/// </summary>
		public const string GlyphGlobe = "\uE774";
		public const string GlyphSearch = "\uE721";
		public const string GlyphSave = "\uE74E";
		public const string GlyphNetwork = "\uE968";
		public const string GlyphSettings = "\uE713";
		public const string GlyphOpenFile = "\uE8E5";
		public const string GlyphRestore = "\uE777";
		public const string GlyphStatus = "\uE775";
		public const string GlyphDocument = "\uE8A5";
		public const string GlyphHistory = "\uE81C";
		public const string GlyphCode = "\uE943";
		public const string GlyphInfo = "\uE946";
		public const string GlyphLock = "\uE72E";
		public const string GlyphLightning = "\uE945";
		public const string GlyphFrigid = "\uE9CA";
		public const string GlyphPermissions = "\uE8D7";
		public const string GlyphCalendar = "\uE787";
		public const string GlyphChart = "\uE9D2";
		public const string GlyphDownload = "\uE896";
		public const string GlyphUpload = "\uE898";
		public const string GlyphAdd = "\uE710";
		public const string GlyphSync = "\uE895";
		public const string GlyphPlay = "\uE768";
		public const string GlyphStop = "\uE71A";
		public const string GlyphTools = "\uE82F";
		public const string GlyphDelete = "\uE74D";
		public const string GlyphCancel = "\uE711";
		public const string GlyphAccept = "\uE8FB";
		public const string GlyphCopy = "\uE8C8";
		public const string GlyphPaste = "\uE77F";
		public const string GlyphFolder = "\uE8B7";
		public const string GlyphMonitor = "\uE772";
		public const string GlyphShield = "\uEA18";
		public const string GlyphCloud = "\uEB95";
		public const string GlyphRecent = "\uE823";
		/// <summary>
		/// Attribute id passed with the packed DarkHeader value in ApplyTitleBarColors.
		/// </summary>
		private const int DwmTextColorAttribute = 36;
		/// <summary>
		/// Bold base font per themed button; an entry here is what marks a button as themed for
		/// FitButtonText and ReplaceButtonIcon. Because ConditionalWeakTable.Add throws on an
		/// existing key, every writer removes the entry first.
		/// </summary>
		private static readonly ConditionalWeakTable<Button, Font> buttonFonts = new ConditionalWeakTable<Button, Font>();
		/// <summary>
		/// Icon that PaintButton draws for a button; when no entry exists, it falls back to
		/// Button.Image.
		/// </summary>
		private static readonly ConditionalWeakTable<Button, Image> buttonIcons = new ConditionalWeakTable<Button, Image>();
		/// <summary>
		/// Icons set explicitly through ReplaceButtonIcon; ApplyButtonTheme prefers them over a
		/// rendered glyph, and GuessButtonImage skips buttons that have one.
		/// </summary>
		private static readonly ConditionalWeakTable<Button, Image> customButtonIcons = new ConditionalWeakTable<Button, Image>();
		private static readonly ConditionalWeakTable<GroupBox, Image> groupBoxIcons = new ConditionalWeakTable<GroupBox, Image>();
		/// <summary>
		/// Presence-only set: buttons whose image PaintButton centers and shrinks when they have no
		/// text.
		/// </summary>
		private static readonly ConditionalWeakTable<Button, object> iconOnlyButtons = new ConditionalWeakTable<Button, object>();
		/// <summary>
		/// Presence-only set that makes ApplyFormTheme run at most once per form.
		/// </summary>
		private static readonly ConditionalWeakTable<Form, object> themedForms = new ConditionalWeakTable<Form, object>();
		/// <summary>
		/// Set before the font lookup runs, so a null result (or a lookup that throws) is cached
		/// and never retried.
		/// </summary>
		private static bool fontResolved;
		private static string resolvedFontName;
		/// <summary>
		/// Shared fonts keyed by family, size and style; they are never disposed, so callers must
		/// not dispose what GetCachedFont returns.
		/// </summary>
		private static readonly Dictionary<string, Font> fontCache = new Dictionary<string, Font>();
		/// <summary>
		/// Re-entrancy guard for FitButtonText, because the Text and Font changes it makes raise
		/// the events that call it again.
		/// </summary>
		private static bool isFitting;
		/// <summary>
		/// Case-insensitive patterns tested against a button's Name and trimmed Text;
		/// GuessButtonGlyph returns the glyph of the first match, so order decides ties, and
		/// several patterns share one result.
		/// </summary>
		private static readonly KeyValuePair<Regex, string>[] glyphRules = new KeyValuePair<Regex, string>[]
		{
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2568(), RegexOptions.IgnoreCase), StringTable.LookupString2622()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2570(), RegexOptions.IgnoreCase), StringTable.LookupString2624()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2572(), RegexOptions.IgnoreCase), StringTable.LookupString1870()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2626(), RegexOptions.IgnoreCase), StringTable.LookupString1870()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2574(), RegexOptions.IgnoreCase), StringTable.LookupString1922()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2628(), RegexOptions.IgnoreCase), StringTable.LookupString1870()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2576(), RegexOptions.IgnoreCase), StringTable.LookupString2630()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2578(), RegexOptions.IgnoreCase), StringTable.LookupString1864()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2632(), RegexOptions.IgnoreCase), StringTable.LookupString2580()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2634(), RegexOptions.IgnoreCase), StringTable.LookupString2582()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2636(), RegexOptions.IgnoreCase), StringTable.LookupString2584()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2638(), RegexOptions.IgnoreCase), StringTable.LookupString1875()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2586(), RegexOptions.IgnoreCase), StringTable.LookupString1866()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2640(), RegexOptions.IgnoreCase), StringTable.LookupString2588()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2642(), RegexOptions.IgnoreCase), StringTable.LookupString2590()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2644(), RegexOptions.IgnoreCase), StringTable.LookupString2592()),
			new KeyValuePair<Regex, string>(new Regex(StringTable.LookupString2646(), RegexOptions.IgnoreCase), StringTable.LookupString2594())
		};
		/// <summary>
		/// Image factories run only when their pattern matches in GuessButtonImage; an exception
		/// from a factory makes that call return null.
		/// </summary>
		private static readonly KeyValuePair<Regex, Func<Image>>[] imageRules = new KeyValuePair<Regex, Func<Image>>[]
		{
			new KeyValuePair<Regex, Func<Image>>(new Regex(StringTable.LookupString2572(), RegexOptions.IgnoreCase), () => Shell.IconImages.DefaultIcon()),
			new KeyValuePair<Regex, Func<Image>>(new Regex(StringTable.LookupString2626(), RegexOptions.IgnoreCase), () => Shell.IconImages.AlternateIcon())
		};

		/// <summary>
		/// Returns the first installed candidate font family by exact name, in array order, or null
		/// when none is installed; the answer is computed once per process.
		/// </summary>
		public static string ResolveFontName()
		{
			if (!fontResolved)
			{
				fontResolved = true;
				using (InstalledFontCollection fonts = new InstalledFontCollection())
				{
					string[] candidates = new string[] { StringTable.LookupString2562(), StringTable.LookupString2616() };
					foreach (string candidate in candidates)
					{
						if (fonts.Families.Any(family => family.Name == candidate))
						{
							resolvedFontName = candidate;
							break;
						}
					}
				}
			}
			return resolvedFontName;
		}

		/// <summary>
		/// Rounds with Math.Round's default to-even rule: Scale(14, 1.25f) is 17.5 and gives 18,
		/// while Scale(10, 1.25f) is 12.5 and gives 12.
		/// </summary>
		public static int Scale(int value, float factor)
		{
			return (int)Math.Round(value * factor);
		}

		// Control.DeviceDpi (.NET Framework 4.7) is missing from Mono's WinForms, where the scale
		// stays 1 (96 dpi).
		private static readonly PropertyInfo deviceDpiProperty = typeof(Control).GetProperty(nameof(Control.DeviceDpi));

		/// <summary>
		/// Converts DeviceDpi to a factor relative to 96 dpi; for example, 144 dpi gives 1.5.
		/// </summary>
		private static float DpiScale(Control control) => deviceDpiProperty != null ? (int)deviceDpiProperty.GetValue(control) / 96f : 1f;

		public static Font GetCachedFont(FontFamily family, float size, FontStyle style)
		{
			// The key joins family name, size and style with a separator from the string table, so
			// the same three values always map to the same Font instance.
			string key = family.Name + StringTable.LookupString2564() + size.ToString() + StringTable.LookupString2564() + style.ToString();
			Font font;
			if (!fontCache.TryGetValue(key, out font))
			{
				font = new Font(family, size, style);
				fontCache[key] = font;
			}
			return font;
		}

		/// <summary>
		/// Draws one glyph centered in a size-by-size bitmap at 80 percent of the box, so size 20
		/// gives a 16-pixel glyph. It returns null when no icon font exists, when glyph is null or
		/// when size is not positive, and the caller owns the bitmap.
		/// </summary>
		public static Image RenderGlyphImage(string glyph, Color color, int size)
		{
			if (ResolveFontName() == null || glyph == null || size <= 0)
			{
				return null;
			}
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Font font = new Font(ResolveFontName(), size * 0.8f, FontStyle.Regular, GraphicsUnit.Pixel))
			using (SolidBrush brush = new SolidBrush(color))
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				graphics.DrawString(glyph, font, brush, new RectangleF(0f, 0f, size, size), format);
			}
			return bitmap;
		}

		/// <summary>
		/// Draws a vector icon on a 20-by-20 design grid that is scaled to the requested size; size
		/// 30 scales every coordinate by 1.5. The color is chosen by state, Other and unlisted
		/// values take the default teal shield, and a size of zero or less returns null.
		/// </summary>
		public static Image RenderStateIcon(IconState state, int size)
		{
			if (size <= 0)
			{
				return null;
			}
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.ScaleTransform(size / 20f, size / 20f);
				Color color;
				switch (state)
				{
					case IconState.Success:
						color = Color.FromArgb(22, 163, 74);
						break;
					case IconState.Server:
					case IconState.Document:
						color = Color.FromArgb(37, 99, 235);
						break;
					case IconState.Network:
					case IconState.Signal:
						color = Color.FromArgb(126, 34, 206);
						break;
					default:
						color = Color.FromArgb(13, 148, 136);
						break;
				}
				using (SolidBrush fill = new SolidBrush(color))
				using (SolidBrush whiteFill = new SolidBrush(Color.White))
				using (Pen pen = new Pen(color, 1.8f))
				using (Pen whitePen = new Pen(Color.White, 1.8f))
				{
					pen.StartCap = LineCap.Round;
					pen.EndCap = LineCap.Round;
					whitePen.StartCap = LineCap.Round;
					whitePen.EndCap = LineCap.Round;
					whitePen.LineJoin = LineJoin.Round;
					switch (state)
					{
						case IconState.Success:
							// Arch over a filled rounded block with a white dot and bar cut into
							// it.
							graphics.DrawArc(pen, 6f, 2.5f, 8f, 8f, 180f, 180f);
							graphics.DrawLine(pen, 6f, 6.5f, 6f, 9.5f);
							graphics.DrawLine(pen, 14f, 6.5f, 14f, 9.5f);
							using (GraphicsPath body = CreateRoundedPath(new Rectangle(3, 9, 14, 9), 2))
							{
								graphics.FillPath(fill, body);
							}
							graphics.FillEllipse(whiteFill, 8.6f, 11.6f, 2.8f, 2.8f);
							graphics.FillRectangle(whiteFill, 9.4f, 13f, 1.2f, 2.6f);
							break;
						case IconState.Server:
							// Two stacked rounded units, each with a white dot and a white line.
							foreach (int top in new int[] { 2, 11 })
							{
								using (GraphicsPath unit = CreateRoundedPath(new Rectangle(2, top, 16, 7), 2))
								{
									graphics.FillPath(fill, unit);
								}
								graphics.FillEllipse(whiteFill, 4.5f, top + 2.5f, 2f, 2f);
								graphics.DrawLine(whitePen, 9.5f, top + 3.5f, 15f, top + 3.5f);
							}
							break;
						case IconState.Document:
							// Outlined rounded frame with a stand and a base line below it.
							using (GraphicsPath screen = CreateRoundedPath(new Rectangle(2, 3, 16, 11), 2))
							{
								graphics.DrawPath(pen, screen);
							}
							graphics.DrawLine(pen, 10f, 14f, 10f, 17f);
							graphics.DrawLine(pen, 6f, 17.5f, 14f, 17.5f);
							break;
						case IconState.Network:
							// Four corner nodes, each joined by a spoke to a larger center node.
							foreach (PointF corner in new PointF[] { new PointF(3.5f, 3.5f), new PointF(16.5f, 3.5f), new PointF(3.5f, 16.5f), new PointF(16.5f, 16.5f) })
							{
								graphics.DrawLine(pen, 10f, 10f, corner.X, corner.Y);
								graphics.FillEllipse(fill, corner.X - 2.2f, corner.Y - 2.2f, 4.4f, 4.4f);
							}
							graphics.FillEllipse(fill, 6.5f, 6.5f, 7f, 7f);
							break;
						case IconState.Signal:
							// Dot in the lower left with three concentric quarter arcs opening
							// from it.
							graphics.FillEllipse(fill, 2.5f, 13.5f, 4f, 4f);
							graphics.DrawArc(pen, -1.5f, 9.5f, 12f, 12f, 270f, 90f);
							graphics.DrawArc(pen, -5.5f, 5.5f, 20f, 20f, 270f, 90f);
							graphics.DrawArc(pen, -9.5f, 1.5f, 28f, 28f, 270f, 90f);
							break;
						default:
							// Filled shield outline closed from two Bezier halves, with a white
							// check mark drawn over it.
							using (GraphicsPath shield = new GraphicsPath())
							{
								shield.AddLine(10f, 1.5f, 17.5f, 4.5f);
								shield.AddLine(17.5f, 4.5f, 17.5f, 9.5f);
								shield.AddBezier(17.5f, 9.5f, 17.5f, 14f, 14f, 17f, 10f, 18.5f);
								shield.AddBezier(10f, 18.5f, 6f, 17f, 2.5f, 14f, 2.5f, 9.5f);
								shield.AddLine(2.5f, 9.5f, 2.5f, 4.5f);
								shield.CloseFigure();
								graphics.FillPath(fill, shield);
							}
							graphics.DrawLines(whitePen, new PointF[] { new PointF(6.5f, 10f), new PointF(9f, 12.5f), new PointF(13.5f, 7.5f) });
							break;
					}
				}
			}
			return bitmap;
		}

		/// <summary>
		/// Builds a clockwise rounded rectangle from four quarter arcs, starting at the top-left
		/// corner; the caller disposes the returned path.
		/// </summary>
		public static GraphicsPath CreateRoundedPath(Rectangle bounds, int radius)
		{
			int diameter = radius * 2;
			GraphicsPath path = new GraphicsPath();
			path.AddArc(bounds.X, bounds.Y, diameter, diameter, 180f, 90f);
			path.AddArc(bounds.Right - diameter, bounds.Y, diameter, diameter, 270f, 90f);
			path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
			path.AddArc(bounds.X, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Treats fully transparent colors and colors whose channels differ by at most 10 as gray.
		/// For example, (243,244,246) has a spread of 3 and returns true, while PrimaryBlue has a
		/// spread of 151 and returns false. Callers only overwrite colors that pass this test,
		/// which keeps saturated colors set elsewhere.
		/// </summary>
		public static bool IsNearGray(Color color)
		{
			if (color.A == 0)
			{
				return true;
			}
			int max = Math.Max(color.R, Math.Max(color.G, color.B));
			int min = Math.Min(color.R, Math.Min(color.G, color.B));
			return max - min <= 10;
		}

		public static void ApplyToolStripTheme(ToolStrip toolStrip)
		{
			// Each call creates a new renderer instance.
			toolStrip.Renderer = new ThemedToolStripRenderer();
			toolStrip.BackColor = ToolStripBlue;
			if (IsNearGray(toolStrip.ForeColor))
			{
				toolStrip.ForeColor = TextDark;
			}
		}

		/// <summary>
		/// Applies the colors now if a window exists, and again on every HandleCreated, since a
		/// recreated handle is a new window that has none of the earlier attributes.
		/// </summary>
		public static void HookTitleBarTheme(Form form)
		{
			if (form.IsHandleCreated)
			{
				ApplyTitleBarColors(form);
			}
			form.HandleCreated += (sender, e) => ApplyTitleBarColors(form);
		}

		private static void ApplyTitleBarColors(Form form)
		{
			try
			{
				// Packs colors with red in the low byte. SurfaceGray (243,244,246) becomes 243 +
				// 244·256 + 246·65536 = 16184563.
				int captionColor = SurfaceGray.R | SurfaceGray.G << 8 | SurfaceGray.B << 16;
				int textColor = DarkHeader.R | DarkHeader.G << 8 | DarkHeader.B << 16;
				DwmSetWindowAttribute(form.Handle, DwmCaptionColorAttribute, ref captionColor, 4);
				DwmSetWindowAttribute(form.Handle, DwmTextColorAttribute, ref textColor, 4);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Switches the tabs to DrawTabItem and widens header padding by the scale; at 1.25 the
		/// padding is (18, 5). Pages with gray backgrounds become white.
		/// </summary>
		public static void ApplyTabControlTheme(TabControl tabControl, float scale)
		{
			tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
			tabControl.Padding = new Point(Scale(14, scale), Scale(4, scale));
			// Removing before adding keeps one subscription even if the theme is applied to the
			// same control twice.
			tabControl.DrawItem -= DrawTabItem;
			tabControl.DrawItem += DrawTabItem;
			tabControl.EnabledChanged -= OnTabControlEnabledChanged;
			tabControl.EnabledChanged += OnTabControlEnabledChanged;
			foreach (TabPage page in tabControl.TabPages)
			{
				if (IsNearGray(page.BackColor))
				{
					page.BackColor = WhiteBackground;
				}
			}
		}

		/// <summary>
		/// Forces a repaint so DrawTabItem switches headers to DisabledText when the whole control
		/// is enabled or disabled.
		/// </summary>
		private static void OnTabControlEnabledChanged(object sender, EventArgs e)
		{
			((Control)sender).Invalidate();
		}

		/// <summary>
		/// The filter is reachable through the HandleCreated and HandleDestroyed handlers it
		/// subscribes, so discarding the new instance does not end it.
		/// </summary>
		public static void AttachTabHeaderFilter(TabControl tabControl)
		{
			new TabHeaderFilter(tabControl);
		}

		/// <summary>
		/// Paints one header with a white or inactive fill and an 11-point font, bold when
		/// selected, whatever the control's own font size is. A tab is grayed out when either the
		/// control or that page is disabled, and the selected tab also gets side borders and a top
		/// accent bar that is Scale(3) tall.
		/// </summary>
		private static void DrawTabItem(object sender, DrawItemEventArgs e)
		{
			TabControl tabControl = (TabControl)sender;
			float scale = DpiScale(tabControl);
			Rectangle tabRect = tabControl.GetTabRect(e.Index);
			bool selected = e.Index == tabControl.SelectedIndex;
			using (SolidBrush background = new SolidBrush(selected ? WhiteBackground : TabInactive))
			{
				e.Graphics.FillRectangle(background, tabRect);
			}
			string text = tabControl.TabPages[e.Index].Text.Trim();
			Font font = GetCachedFont(tabControl.Font.FontFamily, 11f, selected ? FontStyle.Bold : FontStyle.Regular);
			Color textColor = !tabControl.Enabled || !tabControl.TabPages[e.Index].Enabled ? DisabledText : TextDark;
			TextRenderer.DrawText(e.Graphics, text, font, tabRect, textColor, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
			if (selected)
			{
				using (Pen border = new Pen(BorderGray))
				{
					e.Graphics.DrawLine(border, tabRect.Left, tabRect.Top, tabRect.Left, tabRect.Bottom);
					e.Graphics.DrawLine(border, tabRect.Right - 1, tabRect.Top, tabRect.Right - 1, tabRect.Bottom);
				}
				using (SolidBrush accent = new SolidBrush(PrimaryBlueDark))
				{
					e.Graphics.FillRectangle(accent, tabRect.Left, tabRect.Top, tabRect.Width, Scale(3, scale));
				}
			}
		}

		/// <summary>
		/// Makes the box white and routes its painting through PaintGroupBox, which redraws the
		/// whole surface.
		/// </summary>
		public static void ApplyGroupBoxTheme(GroupBox groupBox)
		{
			groupBox.BackColor = ControlBackground;
			if (IsNearGray(groupBox.ForeColor))
			{
				groupBox.ForeColor = TextDark;
			}
			groupBox.Paint -= PaintGroupBox;
			groupBox.Paint += PaintGroupBox;
		}

		/// <summary>
		/// Replaces any earlier icon; when the glyph cannot be rendered, the box is left with no
		/// icon rather than the old one.
		/// </summary>
		public static void SetGroupBoxIcon(GroupBox groupBox, string glyph)
		{
			groupBoxIcons.Remove(groupBox);
			Image icon = RenderGlyphImage(glyph, ErrorOrange, Scale(16, DpiScale(groupBox)));
			if (icon != null)
			{
				groupBoxIcons.Add(groupBox, icon);
			}
			groupBox.Invalidate();
		}

		/// <summary>
		/// Redraws the whole box as a rounded frame whose top edge passes through the middle of the
		/// title row, with the icon and title drawn over a cleared gap in that edge. When the title
		/// is empty, the frame starts at the top and nothing else is drawn.
		/// </summary>
		public static void PaintGroupBox(object sender, PaintEventArgs e)
		{
			GroupBox groupBox = (GroupBox)sender;
			float scale = DpiScale(groupBox);
			Graphics graphics = e.Graphics;
			// A missing or transparent parent color falls back to white, so the corners outside
			// the rounded frame are filled with an opaque color.
			Color parentBack = groupBox.Parent != null ? groupBox.Parent.BackColor : WhiteBackground;
			if (parentBack.A == 0)
			{
				parentBack = WhiteBackground;
			}
			graphics.Clear(parentBack);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			Font titleFont = GetCachedFont(groupBox.Font.FontFamily, 10f, FontStyle.Bold);
			string title = groupBox.Text.Trim();
			// Row height comes from a fixed sample string, so it does not depend on the title
			// text.
			int titleHeight = TextRenderer.MeasureText(graphics, StringTable.LookupString2618(), titleFont, Size.Empty, TextFormatFlags.NoPadding).Height;
			int frameTop = title.Length > 0 ? titleHeight / 2 : 0;
			float penWidth = Math.Max(1f, scale);
			// Insets the frame by half the pen width, rounded up, so the stroke is not clipped at
			// the edges; at 1.5 scale the pen is 1.5 wide and the inset is 1.
			int inset = (int)Math.Ceiling(penWidth / 2f);
			using (GraphicsPath frame = CreateRoundedPath(new Rectangle(inset, frameTop + inset, groupBox.Width - 1 - inset * 2, groupBox.Height - frameTop - 1 - inset * 2), Scale(6, scale)))
			using (SolidBrush fill = new SolidBrush(groupBox.BackColor))
			using (Pen border = new Pen(FrameBorder, penWidth))
			{
				graphics.FillPath(fill, frame);
				graphics.DrawPath(border, frame);
			}
			if (title.Length > 0)
			{
				int gap = Scale(4, scale);
				int titleLeft = Scale(10, scale);
				int textLeft = titleLeft;
				Image icon;
				groupBoxIcons.TryGetValue(groupBox, out icon);
				if (icon != null)
				{
					// The title text moves right by the icon's width plus a gap.
					textLeft += icon.Width + Scale(4, scale);
				}
				TextFormatFlags drawFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
				int availableWidth = Math.Max(0, groupBox.Width - textLeft - titleLeft);
				TextFormatFlags measureFlags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
				// Uses the larger of the GDI and GDI+ widths so the cleared gap covers the text
				// under either measure, then caps it at the space available.
				int textWidth = Math.Min(Math.Max(TextRenderer.MeasureText(graphics, title, titleFont, new Size(int.MaxValue, int.MaxValue), measureFlags).Width, (int)Math.Ceiling(graphics.MeasureString(title, titleFont).Width)), availableWidth);
				int trailing = Scale(8, scale);
				// At scale 1, the gap starts at 10 - 4 = 6 and runs 4 pixels past the text plus an
				// 8-pixel trailing margin.
				int clearLeft = titleLeft - gap;
				int clearWidth = textLeft + textWidth - titleLeft + gap + trailing;
				using (SolidBrush outerFill = new SolidBrush(parentBack))
				using (SolidBrush innerFill = new SolidBrush(groupBox.BackColor))
				{
					// Above the frame line the gap gets the parent's color, and below it the box's
					// own fill, so the frame line disappears behind the title.
					graphics.FillRectangle(outerFill, clearLeft, 0, clearWidth, frameTop);
					graphics.FillRectangle(innerFill, clearLeft, frameTop, clearWidth, titleHeight - frameTop + inset);
				}
				if (icon != null)
				{
					graphics.DrawImage(icon, titleLeft, (titleHeight - icon.Height) / 2, icon.Width, icon.Height);
				}
				TextRenderer.DrawText(graphics, title, titleFont, new Rectangle(textLeft, 0, availableWidth, titleHeight), TextDark, drawFlags);
			}
		}

		/// <summary>
		/// Finds a static non-public field of Control and a non-public instance property of
		/// Component by names taken from the string table. It returns quietly if either is missing;
		/// otherwise it removes whatever delegate the control's handler list holds under that key.
		/// </summary>
		public static void ClearClickHandler(Control control)
		{
			FieldInfo eventKeyField = typeof(Control).GetField(StringTable.LookupString2566(), BindingFlags.Static | BindingFlags.NonPublic);
			PropertyInfo eventsProperty = typeof(Component).GetProperty(StringTable.LookupString2620(), BindingFlags.Instance | BindingFlags.NonPublic);
			if (eventKeyField == null || eventsProperty == null)
			{
				return;
			}
			object eventKey = eventKeyField.GetValue(null);
			EventHandlerList handlers = (EventHandlerList)eventsProperty.GetValue(control, null);
			Delegate handler = handlers[eventKey];
			if (handler != null)
			{
				handlers.RemoveHandler(eventKey, handler);
			}
		}

		/// <summary>
		/// Turns a button flat and bold, hands painting to PaintButton and stores the icon to draw.
		/// An icon registered through ReplaceButtonIcon wins over the glyph, and the glyph is
		/// rendered 20 pixels square before scaling, in white on primary buttons and ErrorOrange
		/// otherwise. The call ends by fitting the text to the current size.
		/// </summary>
		public static void ApplyButtonTheme(Button button, string glyph, bool primary, float scale, Font baseFont)
		{
			button.UseVisualStyleBackColor = false;
			button.FlatStyle = FlatStyle.Flat;
			button.FlatAppearance.BorderSize = 0;
			button.FlatAppearance.MouseOverBackColor = primary ? PrimaryBlueDark : HoverBlue;
			button.FlatAppearance.MouseDownBackColor = primary ? PrimaryBlueDark : PressedBlueBorder;
			button.BackColor = primary ? PrimaryBlue : ButtonFace;
			button.ForeColor = primary ? Color.White : TextDark;
			Font boldFont = GetCachedFont(baseFont.FontFamily, baseFont.Size, baseFont.Style | FontStyle.Bold);
			// Recording the bold font here marks the button as themed, which FitButtonText and
			// ReplaceButtonIcon check for.
			buttonFonts.Remove(button);
			buttonFonts.Add(button, boldFont);
			button.Font = boldFont;
			button.Cursor = Cursors.Hand;
			ThemedButton themedButton = button as ThemedButton;
			if (themedButton != null)
			{
				themedButton.BorderRadius = Scale(12, scale);
				themedButton.BorderSize = 0;
				themedButton.BorderColor = primary ? PrimaryBlueDark : AccentBorder;
			}
			button.FlatAppearance.BorderColor = primary ? PrimaryBlueDark : AccentBorder;
			button.Paint -= PaintButton;
			button.Paint += PaintButton;
			Image icon;
			if (!customButtonIcons.TryGetValue(button, out icon))
			{
				icon = RenderGlyphImage(glyph, primary ? Color.White : ErrorOrange, Scale(20, scale));
			}
			StoreButtonIcon(button, icon);
			button.TextAlign = ContentAlignment.MiddleCenter;
			// Text and size changes re-run FitButtonText so the font keeps fitting the button.
			button.TextChanged -= OnButtonLayoutChanged;
			button.TextChanged += OnButtonLayoutChanged;
			button.SizeChanged -= OnButtonLayoutChanged;
			button.SizeChanged += OnButtonLayoutChanged;
			FitButtonText(button);
		}

		/// <summary>
		/// A null icon only clears the entry, leaving PaintButton to draw Button.Image. A real icon
		/// also clears the native images so that only the stored icon is drawn.
		/// </summary>
		private static void StoreButtonIcon(Button button, Image icon)
		{
			buttonIcons.Remove(button);
			if (icon == null)
			{
				return;
			}
			buttonIcons.Add(button, icon);
			button.Image = null;
			button.BackgroundImage = null;
			button.TextImageRelation = TextImageRelation.Overlay;
		}

		/// <summary>
		/// Resamples the image into a square of Scale(30) pixels, so a non-square source is
		/// stretched; the original image is not kept.
		/// </summary>
		public static void SetScaledButtonIcon(Button button, Image image)
		{
			if (image == null)
			{
				return;
			}
			int size = Scale(30, DpiScale(button));
			Bitmap scaled = new Bitmap(size, size);
			using (Graphics graphics = Graphics.FromImage(scaled))
			{
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawImage(image, 0, 0, size, size);
			}
			ReplaceButtonIcon(button, scaled);
		}

		/// <summary>
		/// Renders the glyph in ErrorOrange at Scale(20) pixels; when it cannot be rendered, the
		/// button keeps its current icon.
		/// </summary>
		public static void SetButtonIconFromName(Button button, string glyph)
		{
			Image icon = RenderGlyphImage(glyph, ErrorOrange, Scale(20, DpiScale(button)));
			if (icon == null)
			{
				return;
			}
			ReplaceButtonIcon(button, icon);
		}

		/// <summary>
		/// Adds the button to the set that PaintButton uses to center and shrink the image of a
		/// button with empty text.
		/// </summary>
		public static void MarkButtonNoIcon(Button button)
		{
			iconOnlyButtons.Remove(button);
			iconOnlyButtons.Add(button, null);
			button.Invalidate();
		}

		/// <summary>
		/// Always records the icon as the custom one, so a later ApplyButtonTheme uses it. It takes
		/// effect at once only for a button that already has a font entry, meaning one that is
		/// already themed.
		/// </summary>
		private static void ReplaceButtonIcon(Button button, Image icon)
		{
			customButtonIcons.Remove(button);
			customButtonIcons.Add(button, icon);
			Font font;
			if (buttonFonts.TryGetValue(button, out font))
			{
				StoreButtonIcon(button, icon);
				FitButtonText(button);
				button.Invalidate();
			}
		}

		private static void OnButtonLayoutChanged(object sender, EventArgs e)
		{
			FitButtonText((Button)sender);
		}

		/// <summary>
		/// Picks the largest font that lets the trimmed text wrap inside the button, stepping down
		/// by 0.5 point from the base size to 8; a 9-point base tries 9, 8.5 and 8. If no size fits
		/// both ways, the first size that fits the width is used, and the base font is used as a
		/// last resort. When there is a stored icon, it then reserves space for the icon with left
		/// padding.
		/// </summary>
		public static void FitButtonText(Button button)
		{
			Font baseFont;
			if (isFitting || !buttonFonts.TryGetValue(button, out baseFont))
			{
				return;
			}
			isFitting = true;
			try
			{
				string text = button.Text.Trim();
				// Writing back trimmed text raises TextChanged, which the isFitting guard stops
				// from recursing.
				if (button.Text != text)
				{
					button.Text = text;
				}
				if (text.Length == 0)
				{
					return;
				}
				float scale = DpiScale(button);
				int sidePadding = Scale(8, scale);
				int iconGap = Scale(6, scale);
				int extraPadding = Scale(8, scale);
				int iconLeft = Scale(12, scale);
				Image icon;
				buttonIcons.TryGetValue(button, out icon);
				bool nativeImage = icon == null && button.Image != null;
				int iconSpace = icon != null ? icon.Width + iconGap : nativeImage ? button.Image.Width + iconGap : 0;
				// At scale 1 with a 20-pixel icon on a 120-pixel button: 120 - 16 - 26 - 8 - 4 =
				// 66 pixels for the text.
				int maxWidth = button.Width - sidePadding * 2 - iconSpace - extraPadding - (icon != null ? iconLeft - sidePadding : 0);
				int maxHeight = button.Height - Scale(8, scale);
				if (maxWidth <= 0 || maxHeight <= 0)
				{
					return;
				}
				TextFormatFlags flags = TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;
				Font fittingFont = null;
				Font widthFittingFont = null;
				for (float size = baseFont.Size; size >= 8f; size -= 0.5f)
				{
					// Uses the stored base font itself at the first size, so an unchanged button
					// keeps the same Font instance and no reassignment happens.
					Font candidate = size == baseFont.Size ? baseFont : GetCachedFont(baseFont.FontFamily, size, baseFont.Style);
					Size measured = TextRenderer.MeasureText(text, candidate, new Size(maxWidth, int.MaxValue), flags);
					if (measured.Width <= maxWidth)
					{
						if (widthFittingFont == null)
						{
							widthFittingFont = candidate;
						}
						if (measured.Height <= maxHeight)
						{
							fittingFont = candidate;
							break;
						}
					}
				}
				if (fittingFont == null)
				{
					fittingFont = widthFittingFont ?? baseFont;
				}
				if (!ReferenceEquals(button.Font, fittingFont))
				{
					button.Font = fittingFont;
				}
				if (nativeImage)
				{
					return;
				}
				if (icon == null)
				{
					if (button.Padding != Padding.Empty)
					{
						button.Padding = Padding.Empty;
					}
					return;
				}
				// At scale 1 with a 20-pixel icon, the left padding is 12 + 26 = 38.
				button.Padding = new Padding(iconLeft + iconSpace, 0, sidePadding, 0);
			}
			finally
			{
				isFitting = false;
			}
		}

		/// <summary>
		/// Moves each channel linearly toward the target and returns an opaque color. For example,
		/// PrimaryBlue blended 0.35 toward white gives (115,159,213).
		/// </summary>
		private static Color BlendColors(Color from, Color to, float amount)
		{
			return Color.FromArgb((int)Math.Round(from.R + (to.R - from.R) * amount), (int)Math.Round(from.G + (to.G - from.G) * amount), (int)Math.Round(from.B + (to.B - from.B) * amount));
		}

		/// <summary>
		/// Paints the whole button: a shadow slab offset downward by depth, then a face with a
		/// vertical gradient and a border that drops onto the shadow when pressed. An icon goes on
		/// the left, or centered for icon-only buttons with no text, and the wrapped text is
		/// centered in the remaining width. Hover and press state are read from the cursor position
		/// and mouse capture rather than from events.
		/// </summary>
		private static void PaintButton(object sender, PaintEventArgs e)
		{
			Button button = (Button)sender;
			float scale = DpiScale(button);
			Graphics graphics = e.Graphics;
			ThemedButton themedButton = button as ThemedButton;
			Color parentBack = button.Parent != null ? button.Parent.BackColor : WhiteBackground;
			// Any parent color that is not fully opaque is replaced with white, so the cleared
			// corners never show through.
			if (parentBack.A < 255)
			{
				parentBack = ControlBackground;
			}
			graphics.Clear(parentBack);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			bool hovered = button.Enabled && button.ClientRectangle.Contains(button.PointToClient(Cursor.Position));
			bool pressed = hovered && button.Capture && (Control.MouseButtons & MouseButtons.Left) != 0;
			// Chooses the face color by state: disabled, pressed, hovered, then normal. An empty
			// or transparent choice falls back to BackColor.
			Color face = !button.Enabled ? DisabledBackground : pressed ? button.FlatAppearance.MouseDownBackColor : hovered ? button.FlatAppearance.MouseOverBackColor : button.BackColor;
			if (face.IsEmpty || face.A == 0)
			{
				face = button.BackColor;
			}
			Color border = !button.Enabled ? BorderGray : themedButton != null ? themedButton.BorderColor : button.FlatAppearance.BorderColor;
			if (border.IsEmpty)
			{
				border = AccentBorder;
			}
			// Taller buttons get a deeper shadow: at scale 1, a 40-pixel button has depth 2 and a
			// 30-pixel button has depth 1.
			int depth = Scale(button.Height >= Scale(32, scale) ? 2 : 1, scale);
			int pressOffset = pressed ? depth : 0;
			// ThemedButton radii are halved with a minimum of 2. For example, a BorderRadius of 24
			// gives 12.
			int radius = themedButton != null ? Math.Max(2, themedButton.BorderRadius / 2) : Scale(4, scale);
			// At scale 1 with height 40, the shadow runs from y 3 and the face from y 1, both 35
			// tall; pressing moves the face to y 3 so it covers the shadow.
			Rectangle shadowRect = new Rectangle(1, 1 + depth, button.Width - 3, button.Height - 3 - depth);
			Rectangle faceRect = new Rectangle(1, 1 + pressOffset, button.Width - 3, button.Height - 3 - depth);
			if (faceRect.Width <= 0 || faceRect.Height <= 0)
			{
				return;
			}
			using (GraphicsPath shadowPath = CreateRoundedPath(shadowRect, radius))
			using (SolidBrush shadowBrush = new SolidBrush(BlendColors(border, parentBack, 0.3f)))
			{
				graphics.FillPath(shadowBrush, shadowPath);
			}
			using (GraphicsPath facePath = CreateRoundedPath(faceRect, radius))
			{
				Color light = BlendColors(face, Color.White, 0.35f);
				Color dark = BlendColors(face, Color.Black, 0.03f);
				// The gradient bounds extend one pixel past the face at top and bottom. The light
				// color is on top when the button is at rest, and the order flips when pressed.
				using (LinearGradientBrush gradient = new LinearGradientBrush(new Rectangle(faceRect.X, faceRect.Y - 1, faceRect.Width, faceRect.Height + 2), pressed ? dark : light, pressed ? light : dark, LinearGradientMode.Vertical))
				{
					graphics.FillPath(gradient, facePath);
				}
				using (Pen borderPen = new Pen(border, 1f))
				{
					graphics.DrawPath(borderPen, facePath);
				}
			}
			if (!pressed && button.Enabled)
			{
				using (Pen highlight = new Pen(Color.FromArgb(110, Color.White), 1f))
				{
					graphics.DrawLine(highlight, (float)(faceRect.X + radius), faceRect.Y + 1.5f, (float)(faceRect.Right - radius), faceRect.Y + 1.5f);
				}
			}
			int imageLeft = Scale(12, scale);
			int imageGap = Scale(6, scale);
			int sidePadding = Scale(8, scale);
			Image image;
			if (!buttonIcons.TryGetValue(button, out image))
			{
				image = button.Image;
			}
			int textLeft = sidePadding;
			if (image != null)
			{
				int imageWidth = image.Width;
				int imageHeight = image.Height;
				object marker;
				// Icon-only buttons shrink their image to fit inside a 3-pixel margin, never
				// enlarge it, and center it horizontally.
				if (button.Text.Length == 0 && iconOnlyButtons.TryGetValue(button, out marker))
				{
					int margin = Scale(3, scale);
					float ratio = Math.Min(1f, Math.Min((float)(faceRect.Width - margin * 2) / imageWidth, (float)(faceRect.Height - margin * 2) / imageHeight));
					if (ratio > 0f && ratio < 1f)
					{
						imageWidth = Math.Max(1, (int)(imageWidth * ratio));
						imageHeight = Math.Max(1, (int)(imageHeight * ratio));
					}
					imageLeft = faceRect.X + (faceRect.Width - imageWidth) / 2;
				}
				int imageTop = faceRect.Y + (faceRect.Height - imageHeight) / 2;
				if (button.Enabled)
				{
					graphics.DrawImage(image, imageLeft, imageTop, imageWidth, imageHeight);
				}
				else if (imageWidth == image.Width && imageHeight == image.Height)
				{
					ControlPaint.DrawImageDisabled(graphics, image, imageLeft, imageTop, face);
				}
				else
				{
					using (Bitmap scaledImage = new Bitmap(image, imageWidth, imageHeight))
					{
						ControlPaint.DrawImageDisabled(graphics, scaledImage, imageLeft, imageTop, face);
					}
				}
				textLeft = imageLeft + imageWidth + imageGap;
			}
			string text = button.Text;
			if (text.Length == 0)
			{
				return;
			}
			TextFormatFlags flags = TextFormatFlags.HidePrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;
			int availableWidth = button.Width - textLeft - sidePadding;
			if (availableWidth <= 0)
			{
				return;
			}
			Size measured = TextRenderer.MeasureText(graphics, text, button.Font, new Size(availableWidth, int.MaxValue), flags);
			int textWidth = Math.Min(measured.Width + Scale(2, scale), availableWidth);
			// Centers the text on the whole button, but never lets it start left of the area after
			// the icon.
			int textX = Math.Max(textLeft, (button.Width - textWidth) / 2);
			Rectangle textRect = new Rectangle(textX, faceRect.Y, textWidth, faceRect.Height);
			TextRenderer.DrawText(graphics, text, button.Font, textRect, button.Enabled ? button.ForeColor : DisabledText, flags | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}

		/// <summary>
		/// Returns an image for a button with no custom or native image that is at least Scale(110)
		/// by Scale(28). It uses the first imageRules pattern matching the button's Name or trimmed
		/// Text; a throwing factory gives null, and no match also gives null.
		/// </summary>
		private static Image GuessButtonImage(Button button, float scale)
		{
			Image existing;
			if (customButtonIcons.TryGetValue(button, out existing))
			{
				return null;
			}
			if (button.Image != null || button.BackgroundImage != null)
			{
				return null;
			}
			if (button.Width < Scale(110, scale) || button.Height < Scale(28, scale))
			{
				return null;
			}
			foreach (KeyValuePair<Regex, Func<Image>> rule in imageRules)
			{
				if (rule.Key.IsMatch(button.Name ?? StringTable.LookupString23()) || rule.Key.IsMatch(button.Text.Trim()))
				{
					try
					{
						return rule.Value();
					}
					catch (Exception)
					{
						return null;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same size and native-image checks as GuessButtonImage, but it ignores custom icons and
		/// returns the glyph of the first matching glyphRules entry, or null.
		/// </summary>
		private static string GuessButtonGlyph(Button button, float scale)
		{
			if (button.Image != null || button.BackgroundImage != null)
			{
				return null;
			}
			if (button.Width < Scale(110, scale) || button.Height < Scale(28, scale))
			{
				return null;
			}
			foreach (KeyValuePair<Regex, string> rule in glyphRules)
			{
				if (rule.Key.IsMatch(button.Name ?? StringTable.LookupString23()) || rule.Key.IsMatch(button.Text.Trim()))
				{
					return rule.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Restyles the grid with flat borders, gray bold headers, white cells and dark text.
		/// Selection colors are replaced only when they are unset or equal to the system highlight,
		/// and the alternating row color only when it is unset.
		/// </summary>
		public static void ApplyGridTheme(DataGridView grid, float scale)
		{
			grid.BackgroundColor = ControlBackground;
			grid.BorderStyle = BorderStyle.None;
			grid.GridColor = GridLine;
			grid.EnableHeadersVisualStyles = false;
			grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			grid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
			ApplyHeaderCellStyle(grid.ColumnHeadersDefaultCellStyle);
			ApplyHeaderCellStyle(grid.RowHeadersDefaultCellStyle);
			grid.ColumnHeadersDefaultCellStyle.Font = GetCachedFont(grid.Font.FontFamily, grid.Font.Size, FontStyle.Bold);
			DataGridViewCellStyle cellStyle = grid.DefaultCellStyle;
			if (IsNearGray(cellStyle.BackColor))
			{
				cellStyle.BackColor = ControlBackground;
			}
			if (IsNearGray(cellStyle.ForeColor))
			{
				cellStyle.ForeColor = TextDark;
			}
			// Colors are compared by ARGB value, so a custom color that matches the system
			// highlight is also replaced.
			if (cellStyle.SelectionBackColor.IsEmpty || cellStyle.SelectionBackColor.ToArgb() == SystemColors.Highlight.ToArgb())
			{
				cellStyle.SelectionBackColor = SelectionOrange;
				cellStyle.SelectionForeColor = TextDark;
			}
			if (grid.AlternatingRowsDefaultCellStyle.BackColor.IsEmpty)
			{
				grid.AlternatingRowsDefaultCellStyle.BackColor = AlternatingRow;
			}
			grid.CellPainting -= OnGridCellPainting;
			grid.CellPainting += OnGridCellPainting;
		}

		private static void ApplyHeaderCellStyle(DataGridViewCellStyle style)
		{
			style.BackColor = DisabledBackground;
			style.ForeColor = TextDark;
			style.SelectionBackColor = DisabledBackground;
			style.SelectionForeColor = TextDark;
		}

		private static void OnGridCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			// Index -1 on either axis marks a header cell, so header colors are applied again on
			// every header paint.
			if (e.RowIndex == -1 || e.ColumnIndex == -1)
			{
				ApplyHeaderCellStyle(e.CellStyle);
			}
		}

		public static void HookFormLoad(Form form)
		{
			// Each call adds another Load handler; ApplyFormTheme's once-per-form check makes the
			// extra calls harmless.
			form.Load += (sender, e) => ApplyFormTheme(form);
		}

		/// <summary>
		/// Themes a form once: it replaces gray form colors, hooks the title bar colors and walks
		/// the children with layout suspended. Any exception stops the walk silently and can leave
		/// the form partly themed, but layout is always resumed.
		/// </summary>
		public static void ApplyFormTheme(Form form)
		{
			object marker;
			if (themedForms.TryGetValue(form, out marker))
			{
				return;
			}
			themedForms.Add(form, null);
			float scale = DpiScale(form);
			form.SuspendLayout();
			try
			{
				if (IsNearGray(form.BackColor))
				{
					form.BackColor = FormBackground;
				}
				if (IsNearGray(form.ForeColor))
				{
					form.ForeColor = TextDark;
				}
				HookTitleBarTheme(form);
				ApplyChildrenTheme(form, scale);
			}
			catch (Exception)
			{
			}
			finally
			{
				form.ResumeLayout(true);
			}
		}

		/// <summary>
		/// Recurses through ApplyControlTheme, which calls back here for containers, and keeps
		/// listening for children added later.
		/// </summary>
		private static void ApplyChildrenTheme(Control parent, float scale)
		{
			foreach (Control child in parent.Controls)
			{
				ApplyControlTheme(child, scale);
			}
			parent.ControlAdded -= OnControlAdded;
			parent.ControlAdded += OnControlAdded;
		}

		private static void OnControlAdded(object sender, ControlEventArgs e)
		{
			// Late-added controls use their own DPI rather than the scale of the original walk.
			ApplyControlTheme(e.Control, DpiScale(e.Control));
		}

		/// <summary>
		/// Dispatches by type, and order matters. Buttons, grids, text boxes and the listed input
		/// controls return without visiting children. Group boxes, tab controls, labels, check
		/// boxes and other containers fall through to the recursive walk at the end.
		/// </summary>
		private static void ApplyControlTheme(Control control, float scale)
		{
			if (control is Button)
			{
				Button button = (Button)control;
				// Only buttons still at visual-style or gray colors are restyled. A guessed image
				// is registered as a custom icon first, so ApplyButtonTheme uses it instead of the
				// guessed glyph.
				if (button.UseVisualStyleBackColor || IsNearGray(button.BackColor))
				{
					Image image = GuessButtonImage(button, scale);
					if (image != null)
					{
						SetScaledButtonIcon(button, image);
					}
					ApplyButtonTheme(button, GuessButtonGlyph(button, scale), false, scale, button.Font);
				}
				return;
			}
			if (control is DataGridView)
			{
				ApplyGridTheme((DataGridView)control, scale);
				return;
			}
			if (control is TextBoxBase)
			{
				TextBox textBox = control as TextBox;
				if (textBox != null && textBox.BorderStyle == BorderStyle.Fixed3D)
				{
					textBox.BorderStyle = BorderStyle.FixedSingle;
				}
				return;
			}
			if (control is ComboBox || control is NumericUpDown || control is DateTimePicker || control is ListBox || control is ListView || control is TreeView)
			{
				return;
			}
			if (control is ToolStrip)
			{
				ApplyToolStripTheme((ToolStrip)control);
				return;
			}
			if (control is GroupBox)
			{
				ApplyGroupBoxTheme((GroupBox)control);
			}
			else if (control is TabControl)
			{
				ApplyTabControlTheme((TabControl)control, scale);
			}
			else if (control is Label)
			{
				if (IsNearGray(control.ForeColor))
				{
					control.ForeColor = TextDark;
				}
				if (IsNearGray(control.BackColor))
				{
					control.BackColor = Color.Transparent;
				}
			}
			else if (control is CheckBox || control is RadioButton)
			{
				if (IsNearGray(control.ForeColor))
				{
					control.ForeColor = TextDark;
				}
				if (IsNearGray(control.BackColor))
				{
					control.BackColor = Color.Transparent;
				}
			}
			else if (!(control is TabPage) && control.Controls.Count > 0 && IsNearGray(control.BackColor))
			{
				if (control.Parent == null || control.Parent.BackColor.A <= 0)
				{
					control.BackColor = FormBackground;
				}
				else
				{
					control.BackColor = control.Parent.BackColor;
				}
				if (IsNearGray(control.ForeColor))
				{
					control.ForeColor = TextDark;
				}
			}
			ApplyChildrenTheme(control, scale);
		}

		/// <summary>
		/// Color table that gives the professional renderer the palette used for tool strips,
		/// menus, status strips and their items.
		/// </summary>
		public class AppColorTable : ProfessionalColorTable
		{
			public override Color ToolStripGradientBegin { get { return Theme.ToolStripBlue; } }
			public override Color ToolStripGradientMiddle { get { return Theme.ToolStripBlue; } }
			public override Color ToolStripGradientEnd { get { return Theme.ToolStripBlue; } }
			public override Color ToolStripDropDownBackground { get { return Theme.ControlBackground; } }
			public override Color ImageMarginGradientBegin { get { return Theme.ControlBackground; } }
			public override Color ImageMarginGradientMiddle { get { return Theme.ControlBackground; } }
			public override Color ImageMarginGradientEnd { get { return Theme.ControlBackground; } }
			public override Color MenuStripGradientBegin { get { return Theme.ControlBackground; } }
			public override Color MenuStripGradientEnd { get { return Theme.ControlBackground; } }
			public override Color StatusStripGradientBegin { get { return Theme.ControlBackground; } }
			public override Color StatusStripGradientEnd { get { return Theme.ControlBackground; } }
			public override Color MenuBorder { get { return Theme.BorderGray; } }
			public override Color MenuItemBorder { get { return Theme.PressedBlueBorder; } }
			public override Color MenuItemSelected { get { return Theme.HoverBlue; } }
			public override Color MenuItemSelectedGradientBegin { get { return Theme.SelectedBlue; } }
			public override Color MenuItemSelectedGradientEnd { get { return Theme.SelectedBlue; } }
			public override Color MenuItemPressedGradientBegin { get { return Theme.PressedBlueLight; } }
			public override Color MenuItemPressedGradientEnd { get { return Theme.PressedBlueLight; } }
			public override Color ButtonSelectedHighlight { get { return Theme.HoverBlue; } }
			public override Color ButtonSelectedGradientBegin { get { return Theme.HoverBlue; } }
			public override Color ButtonSelectedGradientMiddle { get { return Theme.HoverBlue; } }
			public override Color ButtonSelectedGradientEnd { get { return Theme.HoverBlue; } }
			public override Color ButtonSelectedBorder { get { return Theme.PressedBlueBorder; } }
			public override Color ButtonPressedGradientBegin { get { return Theme.PressedBlue; } }
			public override Color ButtonPressedGradientMiddle { get { return Theme.PressedBlue; } }
			public override Color ButtonPressedGradientEnd { get { return Theme.PressedBlue; } }
			public override Color SeparatorDark { get { return Theme.BorderGray; } }
			public override Color SeparatorLight { get { return Theme.ControlBackground; } }
		}

		/// <summary>
		/// Professional renderer that draws rounded buttons and a single top border line on
		/// non-dropdown strips, and leaves dropdowns to the base renderer.
		/// </summary>
		public class ThemedToolStripRenderer : ToolStripProfessionalRenderer
		{
			public ThemedToolStripRenderer() : base(new AppColorTable())
			{
				RoundedEdges = false;
			}

			protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
			{
				if (e.ToolStrip is ToolStripDropDown)
				{
					base.OnRenderButtonBackground(e);
					return;
				}
				ToolStripButton button = e.Item as ToolStripButton;
				// Every button gets a rounded background, pressed or hovered or idle, with an
				// accent border even when it is not selected.
				Color background = button != null && button.Pressed ? Theme.PressedBlueBorder : e.Item.Selected ? Theme.HoverBlue : Theme.ButtonFace;
				Rectangle bounds = new Rectangle(1, 2, e.Item.Width - 3, e.Item.Height - 5);
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				using (GraphicsPath path = Theme.CreateRoundedPath(bounds, 5))
				using (SolidBrush brush = new SolidBrush(background))
				using (Pen pen = new Pen(Theme.AccentBorder, 1.5f))
				{
					e.Graphics.FillPath(brush, path);
					e.Graphics.DrawPath(pen, path);
				}
			}

			protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
			{
				if (e.ToolStrip is ToolStripDropDown)
				{
					base.OnRenderToolStripBorder(e);
					return;
				}
				// Line thickness follows the device DPI, rounded to even with a minimum of 1: 144
				// dpi gives 1.5, which rounds to 2, and 120 dpi gives 1.
				int thickness = Math.Max(1, (int)Math.Round(e.Graphics.DpiY / 96f));
				using (SolidBrush brush = new SolidBrush(Theme.GridLine))
				{
					e.Graphics.FillRectangle(brush, 0, 0, e.ToolStrip.Width, thickness);
				}
			}
		}

		/// <summary>
		/// Subclasses a tab control's window to drop left-button presses and double clicks on the
		/// headers of disabled pages, so those pages cannot be selected with the mouse.
		/// </summary>
		private sealed class TabHeaderFilter : NativeWindow
		{
			private const int WmLButtonDown = 513;
			private const int WmLButtonDoubleClick = 515;
			private readonly TabControl tabControl;

			public TabHeaderFilter(TabControl tabControl)
			{
				this.tabControl = tabControl;
				// Reattaches whenever the control's handle is recreated and detaches when it is
				// destroyed.
				tabControl.HandleCreated += (sender, e) => AssignHandle(tabControl.Handle);
				tabControl.HandleDestroyed += (sender, e) => ReleaseHandle();
				if (tabControl.IsHandleCreated)
				{
					AssignHandle(tabControl.Handle);
				}
			}

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == WmLButtonDown || m.Msg == WmLButtonDoubleClick)
				{
					long lParam = m.LParam.ToInt64();
					// Client coordinates come from the low and high words of lParam, read as
					// signed 16-bit values.
					Point point = new Point((short)(lParam & 65535L), (short)(lParam >> 16 & 65535L));
					for (int i = 0; i < tabControl.TabCount; i++)
					{
						if (!tabControl.TabPages[i].Enabled && tabControl.GetTabRect(i).Contains(point))
						{
							return;
						}
					}
				}
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// Selects the drawing and color in RenderStateIcon; Other shares the default teal shield
		/// with any undefined value.
		/// </summary>
		public enum IconState
		{
			Success,
			Server,
			Document,
			Network,
			Signal,
			Other
		}
	}
}
