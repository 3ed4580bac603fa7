using System;
using System.Drawing;
using System.Windows.Forms; 

namespace EvneRio
{

    /// <summary>
    /// Helpers for drawing symbols and animation.
    /// </summary>
    internal class DrawingHelpers : IDisposable
    {
		// Symbol and animation sizing
		private const int SizeAnimation = 125;
		/// <summary>
		/// Symbol coordinates run from -60 to 60 and are scaled by Height/300, so a symbol spans
		/// about 40% of the form height (120 of 300 units).
		/// </summary>
		private const int SizeSymbol = 300;
		/// <summary>
		/// Must equal the number of points PopulateLeafPoints fills, because DrawLeaf loops over
		/// this count.
		/// </summary>
		private const int LeafPointCount = 6;

        private MainForm mainForm;
        private Graphics myGraphics;

        private Point[] Cross;
        private Point[] CheckMark;
        private Point[] Leaf;

        /// <summary>
        /// Setup helpers.
        /// </summary>
        /// <param name="form">Parent form.</param>
        public DrawingHelpers(MainForm form)
        {
            mainForm = form;
            // One Graphics object is created for the form's lifetime and released in Dispose. What
            // it draws is not retained, so a repaint erases it unless it is drawn again.
            myGraphics = mainForm.CreateGraphics();
            PopulateCrossPoints();
            PopulateCheckmarkPoints();
            PopulateLeafPoints();
        }

        /// <summary>
        /// Clear form.
        /// </summary>
        public void ClearScreen()
        {            
            // Fills the whole form with its background color, erasing the previous symbol before
            // another is drawn.
            myGraphics.Clear(mainForm.BackColor);
        }

        #region Drawing Logic
        /// <summary>
        /// Sets up coordinates to be used when drawing a checkmark.
        /// </summary>
        private void PopulateCheckmarkPoints()
        {
            // Symbol units are centered on the origin with y growing downward. The last point
            // repeats the first to close the outline.
            CheckMark = new Point[8];
            CheckMark[0] = new Point(-10, 30);
            CheckMark[1] = new Point( 45,-60);
            CheckMark[2] = new Point( 60,-50);
            CheckMark[3] = new Point(  0, 60);
            CheckMark[4] = new Point(-20, 60);
            CheckMark[5] = new Point(-60, 20);
            CheckMark[6] = new Point(-40,  0);
            CheckMark[7] = new Point(-10, 30);
        }

        /// <summary>
        /// Sets up coordinates to be used when drawing a cross.
        /// </summary>
        private void PopulateCrossPoints()
        {
            // Traces the outline of both diagonal bars. The last point repeats the first.
            Cross = new Point[21];
            Cross[0] = new Point(0, -20);
            Cross[1] = new Point(40, -60);
            Cross[2] = new Point(50, -60);
            Cross[3] = new Point(60, -50);
            Cross[4] = new Point(60, -40);
            Cross[5] = new Point(20, 0);
            Cross[6] = new Point(60, 40);
            Cross[7] = new Point(60, 50);
            Cross[8] = new Point(50, 60);
            Cross[9] = new Point(40, 60);
            Cross[10] = new Point(0, 20);
            Cross[11] = new Point(-40, 60);
            Cross[12] = new Point(-50, 60);
            Cross[13] = new Point(-60, 50);
            Cross[14] = new Point(-60, 40);
            Cross[15] = new Point(-20, 0);
            Cross[16] = new Point(-60, -40);
            Cross[17] = new Point(-60, -50);
            Cross[18] = new Point(-50, -60);
            Cross[19] = new Point(-40, -60);
            Cross[20] = new Point(0, -20);
        }

        /// <summary>
        /// Sets up coordinates to be used when drawing leaf. Used with animation.
        /// </summary>
        private void PopulateLeafPoints()
        {
            // The leaf sits straight above the origin, from y -22 to -48, so rotating it about the
            // origin places it on a ring.
            Leaf = new Point[LeafPointCount];
            Leaf[0] = new Point(0, -22);
            Leaf[1] = new Point(5, -25);
            Leaf[2] = new Point(5, -45);
            Leaf[3] = new Point(0, -48);
            Leaf[4] = new Point(-5, -45);
            Leaf[5] = new Point(-5, -25);
        }

        /// <summary>
        /// Draw cross.
        /// </summary>
        public void DrawCross()
        {
			Color lightRed = Color.FromArgb(205,0,0);
            Pen pen = new Pen(lightRed);
            DrawGraphic(pen, Cross);
            pen.Dispose();
        }

        /// <summary>
        /// Draw checkmark.
        /// </summary>
        /// <param name="inUse">Paints extra circle around checkmark if true.</param>
        public void DrawCheckmark(bool inUse)
		{
			Color lightGreen = Color.FromArgb(0,205,0);
            Pen pen = new Pen(lightGreen, 2);
            DrawGraphic(pen, CheckMark);

			if ( inUse )
			{
				// Circle radius
				int shaveAmount = 90;

				// Resolution
				int scalingResolution = 1000;
				// Height 268 gives scalingFactor 1000*268/300 = 893 and drawing 893*90/1000 = 80,
				// so the circle is 160 px across. A radius of 90 units clears the checkmark's
				// farthest point, (60,-50), which is about 78 units out.
				int scalingFactor = scalingResolution * mainForm.Height / SizeSymbol;
        
				// pixel is 1/1000th of the shape --> factor 'shaving' the circle
				int drawing = scalingFactor * shaveAmount / scalingResolution;
                        
				// Move to center
				Point center = new Point(mainForm.Width / 2, mainForm.Height / 2);
				Rectangle r;

				r = new Rectangle(center.X - drawing, center.Y - drawing, drawing * 2, drawing * 2);

				myGraphics.DrawEllipse(pen, r);
			}
			pen.Dispose();
        }

        /// <summary>
        /// Draw shape.
        /// </summary>
        /// <param name="pen">Initializes a Pen object.</param>
        /// <param name="points">Coordinates to be drawn.</param>
        private void DrawGraphic(Pen pen, Point[] points)
        {
            // Move to center
            Point center = new Point(mainForm.Width/2, mainForm.Height/2);

			// Resolution (integer math)
			int scalingResolution = 1000;
			// Scaled by 1000 so integer math keeps three digits of the ratio. Height 268 gives
			// 893, where 268/300 alone would be 0.
			int scalingFactor = scalingResolution * mainForm.Height / SizeSymbol;

            // Only the pen's color is used for the fill. The pen's width matters only for the
            // ellipse in DrawCheckmark.
            Brush fillColor = new SolidBrush(pen.Color);

            // Scale
            Point[] calculatePoints = new Point[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                calculatePoints[i] = points[i];
                // Multiply before dividing or the factor is lost. Point 60 at factor 893 gives
                // 60*893/1000 = 53 px. Truncation toward zero shrinks negative and positive
                // coordinates alike.
                calculatePoints[i].X = (calculatePoints[i].X * scalingFactor) / scalingResolution;
                calculatePoints[i].Y = (calculatePoints[i].Y * scalingFactor) / scalingResolution;

                calculatePoints[i].X = calculatePoints[i].X + center.X;
                calculatePoints[i].Y = calculatePoints[i].Y + center.Y;
            }
            myGraphics.FillPolygon(fillColor, calculatePoints);
            fillColor.Dispose();
        }

        /// <summary>
        /// Draws animation.
        /// </summary>
        /// <param name="index">Progress to create rotation and color effects.</param>
        public void DrawProgress(int index)
        {            
            Color lightGray = Color.WhiteSmoke;
            Color lightBlue = Color.Blue;
            Brush brush;

            // Colors need to glowadually 												   
            int Rch = lightGray.R;
            int Gch = lightGray.G;
            int Bch = lightGray.B;

            // how many cycles with each color					
            int stepR = (lightBlue.R - lightGray.R) / 12;
            int stepG = (lightBlue.G - lightGray.G) / 12;
            int stepB = (lightBlue.B - lightGray.B) / 12;

            // Draw leaves in steps. There are total of 12 steps.
            for (int i = index*360/12; i < (360 + index*360/12); i += 30)
            {
                // Twelve leaves are drawn 30° apart starting at index*30°, each darker than the
                // last. Advancing index moves the lightest leaf one position per frame. Angles
                // reach 690°, which sin/cos handle.
                brush = new SolidBrush(Color.FromArgb(Rch, Gch, Bch));
                DrawLeaf(brush, i);
                brush.Dispose();
                
                Rch += stepR;
                Gch += stepG;
                Bch += stepB;
            }
        }

        /// <summary>
        /// Draws a single leaf.
        /// </summary>
        /// <param name="brush">RGB color and colormap.</param>
        /// <param name="angle">Rotation of the drawn leaf.</param>
        private void DrawLeaf(Brush brush, int angle)
		{
			// pixels / point
			int size_knob = mainForm.Height / SizeAnimation;                                     

			// Convert angle (degrees) to radians
			double angle_radians = angle * Math.PI / 180;
            double sin = 0, cos = 0;

			// ctr of drawing area
			Point center = new Point(mainForm.Width/2, mainForm.Height/2);          
			
			// Rotate leaves at an array
            Point[] temp_leaf = new Point[LeafPointCount];
            for (int i = 0; i < LeafPointCount; i++)
            {
                cos = Math.Cos(angle_radians);
                sin = Math.Sin(angle_radians);
                // Rotated coordinates are truncated to whole leaf units before scaling, so points
                // snap to a size_knob-pixel grid.
                temp_leaf[i].X = (int)(Leaf[i].X * cos - Leaf[i].Y * sin);
                temp_leaf[i].Y = (int)(Leaf[i].X * sin + Leaf[i].Y * cos);
    
                // Scale to match screen size
                temp_leaf[i].X = temp_leaf[i].X * size_knob;
                temp_leaf[i].Y = temp_leaf[i].Y * size_knob;

                // Move from origo to center
                temp_leaf[i].X = temp_leaf[i].X + center.X;
                temp_leaf[i].Y = temp_leaf[i].Y + center.Y;
            }

            // draw the leaf
            myGraphics.FillPolygon(brush, temp_leaf);
        }
        #endregion

        #region destroy
        /// <summary>
        /// Release resources.
        /// </summary>
        /// <param name="disposing">True if managed object should be disposed, if false just release resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the Graphics is owned here. The form belongs to the caller.
                myGraphics.Dispose();
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
