/*
 * Draws each HotspotResult as a circle over an image, placed by percentages of the drawn size.
 * Every redraw clears the canvas and rebuilds all circles. The canvas is resized to the image and
 * redrawn whenever the image changes size. After HotspotResultsList changes, DrawHotspotResults
 * must be called, because the setter triggers no redraw.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Extras;

namespace ResponseSystem.Controls
{
    public partial class HotspotAnswers
    {
        public const int CANVAS_HOTSPOT_RATIO = 25;
        ObservableCollectionEx<HotspotResult> hotspotResultsList;
        public ObservableCollectionEx<HotspotResult> HotspotResultsList
        {
            get { return hotspotResultsList; }
            set
            {
                hotspotResultsList = value;
            }
        }
        public HotspotAnswers()
        {
            InitializeComponent();
            HotspotResultsList = new ObservableCollectionEx<HotspotResult>();
        }

        public void DrawHotspotResults()
        {
            ClearCanvas();

            double wi = Math.Max(picCanvas.Width, myImage.ActualWidth);
            double hi = Math.Max(picCanvas.Height, myImage.ActualHeight);

            // The size is one twenty-fifth of the smaller side, with a minimum of 8. For example,
            // 500 by 400 gives min(20, 16) = 16 and a stroke of about 2.9, and it gets the shadow
            // style because 16 is not above 20.
            double radius = Math.Max(Math.Min(wi / CANVAS_HOTSPOT_RATIO, (hi / CANVAS_HOTSPOT_RATIO)), 8);
            double stroke = radius / 5.5;
            foreach (HotspotResult hr in HotspotResultsList)
            {
                System.Windows.Shapes.Ellipse ellipse = new System.Windows.Shapes.Ellipse();
                ellipse.Height = radius;
                ellipse.Width = radius;
                System.Windows.Shapes.Shape myEllipse = ellipse;
                myEllipse.Stroke = System.Windows.Media.Brushes.White;
                myEllipse.StrokeThickness = stroke;
                if (radius > 20)
                {
                    myEllipse.Style = (Style)FindResource("BlackOutlineWhiteFill");
                }
                else
                {
                    myEllipse.Style = (Style)FindResource("BlackWhiteShadow");
                }

                // Subtracting half the size centres the circle on the point: an XValue of 50 on
                // width 500 gives 250 - 8 = 242.
                Canvas.SetLeft(myEllipse, (wi * hr.XValue) / 100d - radius / 2d);
                Canvas.SetTop(myEllipse, (hi * hr.YValue) / 100d - radius / 2d);
                picCanvas.Children.Add(myEllipse);

            }

        }

        private void ClearCanvas()
        {
            picCanvas.Children.Clear();
        }

        private void ImageBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            picCanvas.Width = myImage.ActualWidth;
            picCanvas.Height = myImage.ActualHeight;
            DrawHotspotResults();
        }
    }
}
