using System;
using System.Drawing.Printing;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;


namespace BriteRex
{
    /// <summary>
    /// Prints or previews a TreeView by capturing it as one image. The image is then sliced into
    /// page-sized pieces, left to right, then band by band downward.
    /// </summary>
    public class TreeViewPrintUtility
    {

        private PrintDocument m_printDoc;
        private Point m_lastPrintPosition;
        private Image m_controlImage;
        private int m_nodeHeight = 0;
        private PrintDirection m_currentDir;
        private int m_scrollBarHeight;
        private int m_scrollBarWidth;
        private string m_title = "";
        private string m_header1 = "";
        private string m_header2 = "";
        private string m_header3 = "";
        private int m_pageNumber;
        private DateTime m_date;
        //used for iterating through the nodes when printing
        private enum PrintDirection
        {
            Horizontal,
            Vertical
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(
            IntPtr hWnd, int msg,
            IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll", CharSet=CharSet.Auto)]
        static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Handlers are attached once. BeginPrint resets the paging state, so the same document can
        /// be printed or previewed again.
        /// </summary>
        public TreeViewPrintUtility()
        {
            this.m_lastPrintPosition = new Point(0, 0);
            this.m_printDoc = new PrintDocument();
            this.m_printDoc.BeginPrint +=
                new PrintEventHandler(this.printDoc_BeginPrint);
            this.m_printDoc.PrintPage +=
                new PrintPageEventHandler(this.printDoc_PrintPage);
        }

        /// <summary>
        /// Header lines are drawn only under a non-empty title on page one. Pass empty strings, not
        /// null, because their Length is read while printing.
        /// </summary>
        public void SetHeader(
            string line1,
            string line2,
            string line3)
        {

            this.m_header1 = line1;
            this.m_header2 = line2;
            this.m_header3 = line3;
        }

        /// <summary>
        /// The image is captured before the dialog opens, and the preview pages are cut from that
        /// image.
        /// </summary>
        public void PrintPreviewTree(TreeView tree, string title)
        {
            this.m_title = title;
            this.PrepareTreeImage(tree);

            PrintPreviewDialog ppd = new PrintPreviewDialog();
            ppd.Document = this.m_printDoc;
            ppd.Show();
        }

        public void PrintTree(TreeView tree, string title)
        {
            this.m_title = title;
            this.PrepareTreeImage(tree);

            PrintDialog pd = new PrintDialog();
            pd.Document = this.m_printDoc;
            if (pd.ShowDialog() == DialogResult.OK)
            {
                this.m_printDoc.Print();
            }
        }
        /// <summary>
        /// The tree must have at least one root node. Only visible, expanded nodes are measured, so
        /// collapsed branches stay out of the printout.
        /// </summary>
        private void PrepareTreeImage(TreeView tree)
        {
            //Get the scroll bar dimensions
            m_scrollBarWidth = tree.Width - tree.ClientSize.Width;
            // These differences also include the border. For example, Width 200 with
            // ClientSize.Width 183 gives 17. Paging subtracts them so the strips are not treated
            // as content.
            m_scrollBarHeight = tree.Height - tree.ClientSize.Height;

            //Ensure the tree is expanded'
            tree.Nodes[0].EnsureVisible();


            //Get the size of the complete image to be created
            //we need to loop through each node and get its width and height
            //the Height of the image will be the sum of the individual
            //heights and the width will be equal to the last node's visible
            //width.
            int height = tree.Nodes[0].Bounds.Height;
            // Row height comes from the first node and is used to cut pages at whole rows, so rows
            // are taken to be equally high.
            this.m_nodeHeight = height;

            // For example, three visible nodes 16 high give a 48-pixel image height. The width is
            // the furthest right edge of any visible node.
            int width = tree.Nodes[0].Bounds.Right;
            TreeNode currnode = tree.Nodes[0].NextVisibleNode;

            while (currnode != null)
            {
                height += currnode.Bounds.Height;

                if (currnode.Bounds.Right > width)
                {
                    width = currnode.Bounds.Right;
                }
                currnode = currnode.NextVisibleNode;
            }

            //Get the Original values so we can later reset them
            int oldHeight = tree.Height;
            int oldWidth = tree.Width;
            BorderStyle oldBorder = tree.BorderStyle;
            bool oldScrollable = tree.Scrollable;
            TreeNode oldSelectedNode = tree.SelectedNode;
            // Cleared so the selection highlight is not captured in the image.
            tree.SelectedNode = null;
            DockStyle oldDock = tree.Dock;

            //Set the new height
            tree.Height = height + this.m_scrollBarHeight;
            tree.Width = width + this.m_scrollBarWidth;
            tree.BorderStyle = BorderStyle.None;
            // Docking is turned off so the parent layout does not override the new size. The
            // border is removed so it is not drawn into the image.
            tree.Dock = DockStyle.None;

            //Create image, freeing the one an earlier capture left
            if (this.m_controlImage != null)
                this.m_controlImage.Dispose();
            this.m_controlImage = this.GetImage(
                tree.Handle,
                tree.Width,
                tree.Height);

            //Sets back to original
            tree.BorderStyle = oldBorder;
            tree.Width = oldWidth;
            tree.Height = oldHeight;
            tree.Dock = oldDock;
            tree.Scrollable = oldScrollable;
            tree.SelectedNode = oldSelectedNode;

            //Refresh
            Application.DoEvents();
        }

        /// <summary>
        /// Paints the control into a bitmap of the given size by having it draw onto the bitmap's
        /// device context. The desktop DC is used only to create a compatible bitmap.
        /// </summary>
        private Image GetImage(
            IntPtr handle,
            int width,
            int height)
        {
            // Get the hDC of the desktop.
            IntPtr desktophDC = GetDC(IntPtr.Zero);

            // Create a Bitmap compatible with the desktop's hDC.
            IntPtr hBitmap = CreateCompatibleBitmap(
                desktophDC,
                width,
                height);

            // Create a .NET Image object from the bitmap handle.
            Bitmap controlBmp = Image.FromHbitmap(hBitmap);
            // The Image holds its own copy, so the bitmap handle is freed.
            DeleteObject(hBitmap);

            // Get a graphics context for the Bitmap.
            Graphics bitmapGraphics = Graphics.FromImage(controlBmp);

            //Get the handle of the bitmap HDC
            IntPtr bitmapHdc = bitmapGraphics.GetHdc();

            //Ask the control to draw itself into our bitmap.
            SendMessage(handle, 0x0318, bitmapHdc, (IntPtr)0x00000016);

            //Release the device context
            bitmapGraphics.ReleaseHdc(bitmapHdc);
            bitmapGraphics.Dispose();

            //Release the hdc of the desktop since we're done with it.
            ReleaseDC(IntPtr.Zero, desktophDC);

            return controlBmp;
        }

        /// <summary>
        /// Runs at the start of every print or preview pass, so each pass starts at the top-left on
        /// page one.
        /// </summary>
        private void printDoc_BeginPrint(
            object sender,
            PrintEventArgs e)
        {
            //Set the start position at 0, 0
            this.m_lastPrintPosition = new Point(0, 0);
            //Set the direction
            this.m_currentDir = PrintDirection.Horizontal;

            this.m_pageNumber = 0;
            this.m_date = DateTime.Now;
        }

        private void printDoc_PrintPage(
            object sender,
            PrintPageEventArgs e)
        {
            //Increment page
            this.m_pageNumber++;

            //Reference the graphics object
            Graphics g = e.Graphics;
            //This is the section of the image to print. I will always be the size of the page
            Rectangle orgRect = new Rectangle(this.m_lastPrintPosition, e.MarginBounds.Size);
            // The source piece is the margin size taken in image pixels and drawn into the margin
            // area.
            Rectangle destRect = e.MarginBounds;

            //Trim to a whole number of nodes
            if (orgRect.Height % m_nodeHeight > 0)
            {
                // Drops a partly fitting row so no node is split across pages. For example, 900
                // high with rows of 16 leaves 4 over, giving 896, which is 56 rows.
                orgRect.Height = orgRect.Height - (orgRect.Height % m_nodeHeight);
            }

            //Print the graphic
            g.DrawImage(
                this.m_controlImage,
                destRect,
                orgRect,
                GraphicsUnit.Pixel);

            // More pages follow while unprinted image lies to the right of or below this piece.
            // The scroll bar strips do not count.
            if (m_controlImage.Height - this.m_scrollBarHeight > orgRect.Bottom ||
                m_controlImage.Width - this.m_scrollBarWidth > orgRect.Right)
                e.HasMorePages = true;

            //Determine What to print next:
            if (this.m_currentDir == PrintDirection.Horizontal)
            {
                //Can we print more to the right?
                if (orgRect.Right < m_controlImage.Width - this.m_scrollBarWidth)
                {
                    // The next piece starts at this piece's right edge. For example, X 0 with
                    // width 650 gives 650.
                    this.m_lastPrintPosition.X += orgRect.Width;
                }
                else
                {
                    //Reset the X position
                    this.m_lastPrintPosition.X = 0;
                    //Move down
                    this.m_lastPrintPosition.Y += orgRect.Height;
                    //Change to Vertical Direction
                    this.m_currentDir = PrintDirection.Vertical;
                }
            }
            else if (this.m_currentDir == PrintDirection.Vertical)
            {
                // Vertical marks the first piece of a new band. If the image is wider, paging
                // moves right again across that band.
                if (orgRect.Right < m_controlImage.Width - this.m_scrollBarWidth)
                {
                    //Change to Horizontal Direction
                    this.m_currentDir = PrintDirection.Horizontal;
                    this.m_lastPrintPosition.X += orgRect.Width;
                }
                else
                {
                    this.m_lastPrintPosition.Y += orgRect.Height;
                }
            }

            //Print page #:
            Brush brs = new SolidBrush(Color.Black);
            string pageNumber = this.m_pageNumber.ToString(NumberFormatInfo.CurrentInfo);
            Font font = new Font(FontFamily.GenericSansSerif, 10.0f);
            SizeF stringSize = g.MeasureString(pageNumber, font);
            Rectangle r = e.PageBounds;
            // Centered in the bottom margin. Page bottom 1100 and margin bottom 1000 put the
            // number's center at y 1050.
            PointF p = new PointF(
                r.Width / 2,
                e.MarginBounds.Bottom + (e.PageBounds.Bottom - e.MarginBounds.Bottom) / 2);
            PointF p2 = new PointF(
                p.X - (stringSize.Width / 2.0f),
                p.Y - (stringSize.Height / 2.0f));

            g.DrawString(
                pageNumber,
                font,
                brs,
                p2);

            //Print the Title
            if (this.m_pageNumber == 1 && this.m_title.Length > 0)
            {
                // The title appears on page one only, at the left margin edge and vertically
                // centered in the top margin.
                Font font2 = new Font(
                    FontFamily.GenericSansSerif,
                    18.0f,
                    FontStyle.Bold,
                    GraphicsUnit.Point);
                SizeF stringSize2 = g.MeasureString(this.m_title, font2);

                PointF p3 = new PointF(
                    e.MarginBounds.Left,
                    (e.MarginBounds.Top - e.PageBounds.Top) / 2 - (stringSize2.Height / 2.0f));

                g.DrawString(
                    this.m_title,
                    font2,
                    brs,
                    p3);
                font2.Dispose();

                //Print the description
                Font font3 = new Font(
                    FontFamily.GenericSansSerif,
                    10.0f,
                    FontStyle.Regular,
                    GraphicsUnit.Point);
                SizeF stringSize3 = g.MeasureString(this.m_title, font3);
                // The first header line starts 18 units below the centered text line, measured
                // with the title in the small font. Each following line is 12 lower, and empty
                // lines leave no gap.
                float offsetY =
                    (e.MarginBounds.Top - e.PageBounds.Top) / 2 -
                    (stringSize3.Height / 2.0f) + 18;

                if (this.m_header1.Length > 0)
                {
                    PointF p4 = new PointF(e.MarginBounds.Left + 2, offsetY);
                    g.DrawString(
                        this.m_header1,
                        font3,
                        brs,
                        p4);
                    offsetY += 12;
                }

                if (this.m_header2.Length > 0)
                {
                    PointF p5 = new PointF(e.MarginBounds.Left + 2, offsetY);
                    g.DrawString(
                        this.m_header2,
                        font3,
                        brs,
                        p5);
                    offsetY += 12;
                }

                if (this.m_header3.Length > 0)
                {
                    PointF p6 = new PointF(e.MarginBounds.Left + 2, offsetY);
                    g.DrawString(
                        this.m_header3,
                        font3,
                        brs,
                        p6);
                }
                font3.Dispose();
            }
            font.Dispose();
            brs.Dispose();
        }
    }
}
