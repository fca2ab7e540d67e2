/*
 * Lays out a vertical stack of fragments, which are scaled images and text tables, and renders it
 * either to a printer or to a JPEG file. Each fragment reports its height at a given width through
 * Measure, then draws itself at a running vertical offset through Draw. Draw returns the height it
 * used, so the caller can place the next fragment directly below it. PrintPage owns the fragment
 * list and the page width. Save measures every fragment first to size its bitmap and then draws
 * them, while printing draws straight through in the PrintPage event. TableFragment uses one
 * column-width calculation for both measuring and drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using RMS.Data;
using RMS.Printing;
using RMS.Runtime;

namespace RMS.Printing
{
    /// <summary>
    /// A fragment that draws an image file stretched to the full page width, keeping its aspect
    /// ratio; the file is loaded again on every Measure and Draw call and disposed afterwards.
    /// </summary>
    public class ImageFragment : IPrintPageFragment
    {
        /// <summary>
        /// The file path is loaded on each call; a null path makes Draw return 0 without trying to
        /// load.
        /// </summary>
        private string Path;

        /// <summary>
        /// Returns the image height when scaled to pageWidth, computed as Height * pageWidth /
        /// Width; for example, a 400x200 image at width 300 gives 150. Any ArgumentException,
        /// IOException or OutOfMemoryException while loading yields 0, so an unreadable file takes
        /// no space.
        /// </summary>
        public float Measure(Graphics g, float pageWidth)
        {
            Image image = null;

			try { image = Image.FromFile(Path); }
			catch (ArgumentException)
			{ return 0; }
			catch (IOException)
			{ return 0; }
			catch (OutOfMemoryException)
			{ return 0; }

            if (image != null)
            {
                var h = ((float)image.Height) * pageWidth / ((float)image.Width);

                image.Dispose();

                return h;
            }
            else
                return 0;
        }

        /// <summary>
        /// Draws the image from x = 0 at the given offset, stretched to pageWidth with the same
        /// height formula as Measure, and returns that height so the caller's offset moves past it;
        /// load failures draw nothing and return 0.
        /// </summary>
        public float Draw(Graphics g, float offset, float pageWidth)
        {
            if (Path == null)
                return 0;

            Image image = null;

			try { image = Image.FromFile(Path); }
			catch (ArgumentException)
			{ return 0; }
			catch (IOException)
			{ return 0; }
			catch (OutOfMemoryException)
			{ return 0; }

            if (image != null)
            {
                // Draws at the given offset from the top of the graphics area.
                g.DrawImage(image, new RectangleF(0, offset, pageWidth, ((float)image.Height) * pageWidth / ((float)image.Width)));

                var h = ((float)image.Height) * pageWidth / ((float)image.Width);

                image.Dispose();

                return h;
            }
            else
            {
                return 0;
            }
        }

        public ImageFragment(string path)
        {
            this.Path = path;
        }
    }

    /// <summary>
    /// Holds the fragments and page width and outputs them through a PrintDocument or as a JPEG;
    /// fragments are stacked in list order, each starting where the previous one's returned height
    /// ended.
    /// </summary>
    public class PrintPage
    {
        private PrintDocument document = new PrintDocument();

        public List<IPrintPageFragment> Fragments { get; private set; }

        public float Width { get; set; }

        /// <summary>
        /// The print handler is attached only when printing is supported; Print and Save check the
        /// same flag and return false on other platforms.
        /// </summary>
        public PrintPage(float width, params IPrintPageFragment[] fragments)
        {
            this.Width = width;
            this.Fragments = new List<IPrintPageFragment>(fragments);

            if (!SystemInfo.PrintingSupport)
                return;

            document.PrintPage += new PrintPageEventHandler(document_PrintPage);
        }

        /// <summary>
        /// Prints to the named printer, or to the document's current printer when printerName is
        /// null. It returns false when printing is unsupported or any exception is thrown while
        /// setting the printer or printing, and true once Print returns without throwing.
        /// </summary>
        public bool Print(string printerName = null)
        {
            if (!RMS.Runtime.SystemInfo.PrintingSupport)
                return false;

            try
            {
                if (printerName != null)
                {
                    document.PrinterSettings.PrinterName = printerName;
                }

                document.Print();
            }
            catch (global::System.Drawing.Printing.InvalidPrinterException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renders the page to a JPEG at path in two passes. First it sums every fragment's Measure
        /// to learn the total height, then creates a Width x totalHeight bitmap rounded to whole
        /// pixels, paints it white and draws each fragment below the previous one. For example,
        /// Width 500 with fragments measuring 120 and 80.4 gives a 500x200 bitmap. Returns false
        /// when printing is unsupported or the save raises ExternalException.
        /// </summary>
        public bool Save(string path)
        {
            if (!RMS.Runtime.SystemInfo.PrintingSupport)
                return false;

            float totalHeight = 0;

            // Measuring needs a Graphics object but no real drawing surface, so a 1x1 bitmap
            // supplies it.
            var image = new System.Drawing.Bitmap(1, 1);
            var g = Graphics.FromImage(image);

            for (int i = 0; i < Fragments.Count; i++)
            {
                totalHeight += Fragments[i].Measure(g, Width);
            }


            image.Dispose();

            image = new Bitmap((int)Math.Round(Width), (int)Math.Round(totalHeight));
            g = Graphics.FromImage(image);

            // A new Bitmap starts transparent and JPEG keeps no alpha, so the background is
            // painted white explicitly.
            g.FillRectangle(new SolidBrush(Color.White), 0, 0, Width, totalHeight);

            // The running total is reset to serve as the vertical drawing offset, advanced by each
            // fragment's drawn height.
            totalHeight = 0;
            for (int i = 0; i < Fragments.Count; i++)
            {
                totalHeight += Fragments[i].Draw(g, totalHeight, Width);
            }

            try
            {
                // we need to save GDI when we are on linux!
                g.Save();

                image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                g.Dispose();
                image.Dispose();

                return true;
            }
            catch (global::System.Runtime.InteropServices.ExternalException)
            {
                return false;
            }
        }

        /// <summary>
        /// Draws every fragment onto the printed page, stacking them by the heights Draw returns;
        /// HasMorePages is left unset, so the document prints a single page.
        /// </summary>
        private void document_PrintPage(object sender, PrintPageEventArgs e)
        {
            float offset = 0;

            for (int i = 0; i < Fragments.Count; i++)
            {
                offset += Fragments[i].Draw(e.Graphics, offset, Width);
            }

            e.Graphics.Save();
        }
    }

    /// <summary>
    /// A text table with a header row and body rows; per-column wrap, ellipsis, font and alignment
    /// settings are kept in arrays indexed by column. A column with no setting defaults to wrapping
    /// on, ellipsis off, the body font and near alignment.
    /// </summary>
    public class TableFragment : IPrintPageFragment
    {
        /// <summary>
        /// Sets the gap between columns and between rows; it is also added next to border lines and
        /// enters both the width and height sums.
        /// </summary>
        public float CellSpacing { get; set; }
        public System.Drawing.Font HeaderFont { get; set; }
        public System.Drawing.Font BodyFont { get; set; }

        /// <summary>
        /// These fallbacks are used when HeaderFont or BodyFont is set to null.
        /// </summary>
        private static System.Drawing.Font DefaultHeaderFont = new System.Drawing.Font("Arial", 7, System.Drawing.FontStyle.Bold);
        private static System.Drawing.Font DefaultBodyFont = new System.Drawing.Font("Arial", 7);

        private String[] columns = null;
        /// <summary>
        /// Each row is an array of cell texts by column; a row may be shorter than the column list,
        /// and in that case its missing cells are simply not drawn.
        /// </summary>
        private List<String[]> rows = null;
        private bool[] colwraps = null;
        private bool[] colEllipsis = null;
        private Alignment[] colAligns = null;
        private System.Drawing.Font[] colFonts = null;

        public bool DrawHeaderBorder { get; set; }
        public bool DrawBodyBorder { get; set; }

        public void SetColumns(params string[] cols)
        {
            columns = cols;
        }

        public void AddRow(params string[] cols)
        {
            rows.Add(cols);
        }

        public void SetWraps(params bool[] cols)
        {
            colwraps = cols;
        }

        public void SetEllipsis(params bool[] cols)
        {
            colEllipsis = cols;
        }

        public void SetFonts(params System.Drawing.Font[] cols)
        {
            colFonts = cols;
        }

        public void SetAligns(params Alignment[] cols)
        {
            colAligns = cols;
        }

        /// <summary>
        /// Resets every column setting to an empty array and removes all rows; HeaderFont,
        /// BodyFont, CellSpacing and the border flags are kept.
        /// </summary>
        public void Clear()
        {
            columns = new String[0];
            colwraps = new bool[0];
            colFonts = new Font[0];
            colEllipsis = new bool[0];
            colAligns = new Alignment[0];

            rows.Clear();
        }

        public TableFragment()
        {
            columns = new String[0];
            colwraps = new bool[0];
            colEllipsis = new bool[0];
            colAligns = new Alignment[0];
            colFonts = new Font[0];
            rows = new List<string[]>();

            this.HeaderFont = new System.Drawing.Font("Arial", 7, System.Drawing.FontStyle.Bold);
            this.BodyFont = new System.Drawing.Font("Arial", 7);
        }

        public bool CanWrap(int colIndex)
        {
            // A column outside the wrap array counts as wrapping, so wrapping is on by default.
            return (colwraps.Length > colIndex && colIndex >= 0) ? colwraps[colIndex] : true;
        }

        private bool CanEllipsis(int colIndex)
        {
            // A column outside the ellipsis array is not ellipsized, so ellipsis is off by
            // default.
            return (colEllipsis.Length > colIndex && colIndex >= 0) ? colEllipsis[colIndex] : false;
        }

        /// <summary>
        /// The column widths for a table of the given width, the same for Measure and Draw.
        /// </summary>
        private float[] ColumnWidths(Graphics g, float tableWidth)
        {
            // Each column's natural width is the widest of its header text and body cells; the
            // header text width alone becomes its minimum.
            var widths = new float[columns.Length];
            var minimumWidths = new float[columns.Length];
            float totalWidth = 0;
            System.Drawing.Font font = null;

            for (int i = 0; i < columns.Length; i++)
            {
                font = (HeaderFont == null) ? DefaultHeaderFont : HeaderFont;

                minimumWidths[i] = widths[i] = g.MeasureString(columns[i], font).Width;

                for (int j = 0; j < rows.Count; j++)
                {
                    // A row too short to reach this column contributes nothing to its width.
                    if (rows[j].Length <= i)
                        continue;

                    font = (colFonts.Length > i) ? (colFonts[i] == null ? (BodyFont ?? DefaultBodyFont) : colFonts[i]) : (BodyFont ?? DefaultBodyFont);

                    widths[i] = Math.Max(widths[i], g.MeasureString(rows[j][i], font).Width);
                }

                totalWidth += widths[i] + CellSpacing;
            }

            // totalWidth counted spacing after every column; removing one copy leaves spacing only
            // between columns, so widths 40 and 60 with spacing 5 give 105.
            totalWidth -= CellSpacing;

            // When the columns are narrower than the table, the surplus is split equally: naturals
            // 40 and 60, spacing 0 and table width 120 give 50 and 70.
            if (totalWidth < tableWidth)
            {
                for (int i = 0; i < widths.Length; i++)
                    widths[i] += (tableWidth - totalWidth) / widths.Length;
            }
            else
            {
                // find the total number of columns which can expand/shrink
                int total_expands = 0;
                // Only columns that can wrap or be ellipsized and are wider than their header
                // share the overflow; all others keep their natural width.
                for (int j = 0; j < widths.Length; j++)
                {
                    if ((CanWrap(j) || CanEllipsis(j)) && widths[j] > minimumWidths[j])
                        total_expands++;
                }

                // go to the expandable columns and expand them
                var naturalWidths = (float[])widths.Clone();
                // Each shrinkable column gives up an equal share of the overflow. If one falls
                // below its header width, it is pinned there, totalWidth drops by what it did give
                // up, it leaves the count, and all widths restart from naturalWidths with j reset.
                // Example: naturals 100 (min 20) and 50 (min 45), spacing 0, table 100. Shares of
                // 25 give 75 and 25, column 1 is pinned at 45 and totalWidth becomes 145. The
                // retry takes 45 from column 0, ending at 55 and 45.
                for (int j = 0; j < widths.Length; j++)
                {
                    if ((CanWrap(j) || CanEllipsis(j)) && widths[j] > minimumWidths[j])
                    {
                        widths[j] -= (totalWidth - tableWidth) / total_expands;

                        if (widths[j] < minimumWidths[j])
                        {
                            totalWidth -= naturalWidths[j] - minimumWidths[j];
                            total_expands--;
                            widths[j] = minimumWidths[j];
                            naturalWidths[j] = minimumWidths[j];

                            // With no shrinkable column left, the pinned widths stand even if
                            // their sum still exceeds tableWidth.
                            if (total_expands == 0)
                            {
                                break;
                            }

                            Array.Copy(naturalWidths, widths, widths.Length);
                            j = -1;
                        }
                    }
                }
            }

            return widths;
        }

        /// <summary>
        /// Returns the height the table takes at tableWidth, summed from the header line height
        /// plus spacing, the header border allowance, each row's tallest cell plus spacing, and the
        /// body border allowance. With no columns it returns 0, as Draw does.
        /// </summary>
        public float Measure(Graphics g, float tableWidth)
        {
            if (columns.Length == 0)
                return 0;

            var widths = ColumnWidths(g, tableWidth);
            System.Drawing.Font font = null;

            font = (HeaderFont == null) ? DefaultHeaderFont : HeaderFont;
            float height = font.GetHeight(g) + CellSpacing;

            if (DrawHeaderBorder)
            {
                height += 4 + CellSpacing + CellSpacing;
            }

            for (int i = 0; i < rows.Count; i++)
            {
                float total_height = 0;
                for (int j = 0; j < widths.Length; j++)
                {
                    font = (colFonts.Length > j) ? (colFonts[j] == null ? (BodyFont ?? DefaultBodyFont) : colFonts[j]) : (BodyFont ?? DefaultBodyFont);

                    // A short row stops at its first missing column.
                    if (rows[i].Length <= j)
                        break;

                    // Ellipsis takes precedence over wrap, and an ellipsized cell is measured as
                    // unwrapped text, matching the height DrawEllipsis returns.
                    if (CanEllipsis(j))
                    {
                        total_height = Math.Max(total_height, g.MeasureString(rows[i][j], font).Height);
                    }
                    else if (CanWrap(j))
                    {
                        total_height = Math.Max(total_height, g.MeasureString(rows[i][j], font, (int)widths[j]).Height);
                    }
                    else
                    {
                        total_height = Math.Max(total_height, g.MeasureString(rows[i][j], font).Height);
                    }
                }

                height += total_height + CellSpacing;
            }


            if (DrawBodyBorder)
            {
                height += 2 + CellSpacing;
            }

            return height;
        }

        /// <summary>
        /// Center and Far map to their StringAlignment counterparts; every other value falls back
        /// to Near.
        /// </summary>
        private StringAlignment ConvertAlignment(Alignment align)
        {
            switch (align)
            {
                case RMS.Data.Alignment.Center: return StringAlignment.Center;
                case RMS.Data.Alignment.Far: return StringAlignment.Far;
            }

            return StringAlignment.Near;
        }

        /// <summary>
        /// Draws the table with its top at y and returns the total height used, so the caller can
        /// stack the next fragment. The order is an optional top line, header cells in the header
        /// font, an optional line under the header, each row at its tallest cell's height, then,
        /// with DrawBodyBorder, column separators and a bottom line.
        /// </summary>
        public float Draw(Graphics g, float y, float tableWidth)
        {
            if (columns.Length == 0)
                return 0;

            var widths = ColumnWidths(g, tableWidth);
            System.Drawing.Font font = null;

            float theight = 0;
            if (DrawHeaderBorder)
            {
                g.DrawLine(new Pen(Color.Black, 1), 0, y, tableWidth, y);
                y += 1 + CellSpacing;
            }


            font = (HeaderFont == null) ? DefaultHeaderFont : HeaderFont;
            float x = 0;
            for (int j = 0; j < columns.Length; j++)
            {
                // Header cells are drawn one font line high, in the column's alignment or Near
                // when none is set.
                theight = Math.Max(theight, Draw(g, columns[j], font, x, y, widths[j], (((colAligns.Length > j) ? (StringAlignment)ConvertAlignment(colAligns[j]) : StringAlignment.Near))));
                x += widths[j] + CellSpacing;
            }

            theight += CellSpacing;

            y += theight;

            if (DrawHeaderBorder)
            {
                g.DrawLine(new Pen(Color.Black, 1), 0, y, tableWidth, y);
                y += 1 + CellSpacing;
                // theight takes the 2 + 2 * CellSpacing that the two header lines moved y, so it
                // covers the header block.
                theight += 2 + CellSpacing + CellSpacing;
            }


            for (int i = 0; i < rows.Count; i++)
            {
                float total_height = 0;
                x = 0;
                for (int j = 0; j < widths.Length; j++)
                {
                    font = (colFonts.Length > j) ? (colFonts[j] == null ? (BodyFont ?? DefaultBodyFont) : colFonts[j]) : (BodyFont ?? DefaultBodyFont);

                    if (rows[i].Length <= j)
                        break;

                    if (CanEllipsis(j))
                    {
                        total_height = Math.Max(total_height, DrawEllipsis(g, rows[i][j], font, x, y, widths[j], ((colAligns.Length > j) ? (StringAlignment)ConvertAlignment(colAligns[j]) : StringAlignment.Near)));
                    }
                    else if (CanWrap(j))
                    {
                        total_height = Math.Max(total_height, DrawWrap(g, rows[i][j], font, x, y, widths[j], ((colAligns.Length > j) ? (StringAlignment)ConvertAlignment(colAligns[j]) : StringAlignment.Near)));
                    }
                    else
                    {
                        total_height = Math.Max(total_height, Draw(g, rows[i][j], font, x, y, widths[j], ((colAligns.Length > j) ? (StringAlignment)ConvertAlignment(colAligns[j]) : StringAlignment.Near)));
                    }

                    x += widths[j] + CellSpacing;
                }

                theight += total_height + CellSpacing;
                y += total_height + CellSpacing;
            }

            if (DrawBodyBorder)
            {
                x = 0;
                // Separators sit in the middle of each gap between columns, one fewer than the
                // column count, running from the table top (y - theight) to the current bottom;
                // with widths 50 and 70 and spacing 4, the single line is at x = 52.
                for (int i = 0; i < widths.Length - 1; i++)
                {
                    x += widths[i] + CellSpacing;

                    g.DrawLine(new Pen(Color.Black, 1), x - CellSpacing / 2f, y - theight, x - CellSpacing / 2f, y);
                }

                g.DrawLine(new Pen(Color.Black, 1), 0, y, tableWidth, y);

                theight += 1 + CellSpacing;
            }


            return theight;
        }

        /// <summary>
        /// Keeps text to one line of the column. It measures the unwrapped height, then removes
        /// characters from the end until the text wrapped at the column width is no taller. If
        /// anything was removed and more than three characters remain, the last three become "...".
        /// Returns the one-line height.
        /// </summary>
        private float DrawEllipsis(Graphics g, String text, Font font, float x, float y, float width, StringAlignment align)
        {
            System.Drawing.StringFormat format = new StringFormat();
            format.Alignment = align;

            float height = g.MeasureString(text, font).Height;
            SizeF size = g.MeasureString(text, font, (int)width);
            bool truncated = false;
            while (size.Height > height)
            {
                text = text.Substring(0, text.Length - 1);
                truncated = true;
                size = g.MeasureString(text, font, (int)width);
            }

            if (truncated && text.Length > 3)
                text = text.Substring(0, text.Length - 3) + "...";

            g.DrawString(text, font, new SolidBrush(Color.Black), new RectangleF(x, y, width, height), format);

            return height;
        }

        /// <summary>
        /// Draws text wrapped at the column width and returns its wrapped height, so a row grows to
        /// fit its tallest wrapped cell.
        /// </summary>
        private float DrawWrap(Graphics g, String text, Font font, float x, float y, float width, StringAlignment align)
        {
            System.Drawing.StringFormat format = new StringFormat();
            format.Alignment = align;

            SizeF size = g.MeasureString(text, font, (int)Math.Round(width));

            // The draw rectangle is as wide as the column, so alignment places the text within it.
            g.DrawString(text, font, new SolidBrush(Color.Black), new RectangleF(x, y, width, size.Height), format);
            return size.Height;
        }

        /// <summary>
        /// Draws text in a box one font line high and returns that height; it is used for header
        /// cells and for cells that neither wrap nor ellipsize.
        /// </summary>
        private float Draw(Graphics g, String text, Font font, float x, float y, float width, StringAlignment align)
        {
            System.Drawing.StringFormat format = new StringFormat();
            format.Alignment = align;

            float height = font.GetHeight(g);

            g.DrawString(text, font, new SolidBrush(Color.Black), new RectangleF(x, y, width, height), format);

            return height;
        }
    }
}
