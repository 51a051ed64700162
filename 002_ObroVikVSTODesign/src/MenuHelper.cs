using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Draws and measures the owner-drawn items of the editor forms' context menus: an image
	/// column on the left, the text with its shortcut, and a highlight on the selected item.
	/// </summary>
	[ComVisible(false)]
	internal class MenuHelper
	{
		private const int ImageColumnWidth = 24;
		private const int TextMargin = 8;
		private const int SeparatorHeight = 3;

		private MenuItem menuItem;
		private Graphics graphics;
		private ImageList images;

		public MenuHelper(MenuItem menuItem, Graphics graphics, ImageList images)
		{
			this.menuItem = menuItem;
			this.graphics = graphics;
			this.images = images;
		}

		public bool IsSeperator()
		{
			return menuItem.Text == "-";
		}

		private string ShortcutText
		{
			get
			{
				if (menuItem.Shortcut == Shortcut.None || !menuItem.ShowShortcut)
					return string.Empty;
				return TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString((Keys)menuItem.Shortcut);
			}
		}

		public int CalcHeight()
		{
			if (IsSeperator())
				return SeparatorHeight;
			int height = SystemInformation.MenuFont.Height + 4;
			if (images != null && images.ImageSize.Height + 4 > height)
				height = images.ImageSize.Height + 4;
			return height;
		}

		public int CalcWidth()
		{
			string text = menuItem.Text.Replace("&", string.Empty);
			int width = ImageColumnWidth + TextMargin + (int)graphics.MeasureString(text, SystemInformation.MenuFont).Width + TextMargin;
			if (ShortcutText != string.Empty)
				width += (int)graphics.MeasureString(ShortcutText, SystemInformation.MenuFont).Width + TextMargin;
			return width;
		}

		public void DrawBackground(Rectangle bounds, bool selected)
		{
			graphics.FillRectangle(SystemBrushes.Menu, bounds);
			graphics.FillRectangle(SystemBrushes.Control, bounds.Left, bounds.Top, ImageColumnWidth, bounds.Height);
			if (selected && menuItem.Enabled && !IsSeperator())
			{
				Rectangle highlight = new Rectangle(bounds.Left + 1, bounds.Top, bounds.Width - 3, bounds.Height - 1);
				graphics.FillRectangle(SystemBrushes.Highlight, highlight);
			}
		}

		public void DrawSeperator(Rectangle bounds)
		{
			int y = bounds.Top + bounds.Height / 2;
			graphics.DrawLine(SystemPens.ControlDark, bounds.Left + ImageColumnWidth + TextMargin, y, bounds.Right, y);
		}

		public void DrawMenu(Rectangle bounds, bool selected, int imageIndex)
		{
			if (images != null && imageIndex >= 0 && imageIndex < images.Images.Count)
			{
				int top = bounds.Top + (bounds.Height - images.ImageSize.Height) / 2;
				int left = bounds.Left + (ImageColumnWidth - images.ImageSize.Width) / 2;
				if (menuItem.Enabled)
					images.Draw(graphics, left, top, imageIndex);
				else
					ControlPaint.DrawImageDisabled(graphics, images.Images[imageIndex], left, top, SystemColors.Menu);
			}
			Brush brush = !menuItem.Enabled ? SystemBrushes.GrayText : (selected ? SystemBrushes.HighlightText : SystemBrushes.MenuText);
			using (StringFormat format = new StringFormat())
			{
				format.LineAlignment = StringAlignment.Center;
				format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
				RectangleF textBounds = new RectangleF(bounds.Left + ImageColumnWidth + TextMargin, bounds.Top, bounds.Width - ImageColumnWidth - 2 * TextMargin, bounds.Height);
				graphics.DrawString(menuItem.Text, SystemInformation.MenuFont, brush, textBounds, format);
				if (ShortcutText != string.Empty)
				{
					format.Alignment = StringAlignment.Far;
					graphics.DrawString(ShortcutText, SystemInformation.MenuFont, brush, textBounds, format);
				}
			}
		}
	}
}
