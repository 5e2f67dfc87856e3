/*
 * Builds WPF DrawingVisual objects that each hold one shape: a circle, a rectangle, a line, an
 * open polyline or a closed four-corner outline. Each method creates a fresh visual, opens a
 * drawing context on it, issues one draw call and closes the context. OpenPath and Polygon first
 * assemble a PathGeometry from their points and then pass it to Geometry for the drawing step.
 * Callers receive a finished visual they can add to a visual tree.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections;


namespace DrawingVisualHelper
{
    class CreateDrawingVisual
    {
        /// <summary>
        /// The same radius is passed for both axes, so this draws a circle centred on point. A null
        /// brush leaves only the outline, and a null pen leaves only the fill.
        /// </summary>
        public static DrawingVisual Point(Point point, double radius, Brush brush, Pen pen)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawEllipse(brush, pen, point, radius, radius);
            // Closing the context commits what was drawn; the visual shows nothing until this
            // happens.
            drawingContext.Close();
            return drawingVisual;
        }

        public static DrawingVisual Rect(Rect rect, Brush brush, Pen pen)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawRectangle(brush, pen, rect);
            drawingContext.Close();
            return drawingVisual;
        }

        public static DrawingVisual Line(Point startPoint, Point endPoint, Pen pen)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawLine(pen, startPoint, endPoint);
            drawingContext.Close();
            return drawingVisual;
        }

        /// <summary>
        /// Expects an ArrayList of boxed Point values, and any other element type makes the cast
        /// below throw. With fewer than two points there is no segment to draw, so null is returned
        /// and callers must handle it.
        /// </summary>
        public static DrawingVisual OpenPath(ArrayList points, Pen pen)
        {
            if (points.Count < 2)
                return null;

            PathFigure pathFigure = new PathFigure();
            LineSegment pathSegment = new LineSegment();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            PathGeometry pathGeometry = new PathGeometry();

            for (int i = 0; i < points.Count; i++)
            {
                // The first point becomes the figure's start and each later point adds one
                // straight segment, so three points give two segments.
                if (i == 0)
                {
                    pathFigure.StartPoint = (Point)points[i];
                }
                else
                {
                    pathSegment = new LineSegment();
                    pathSegment.Point = (Point)points[i];
                    pathSegmentCollection.Add(pathSegment);
                }
            }

            pathFigure.Segments = pathSegmentCollection;
            // The figure is left open so the last point is not joined back to the first. A null
            // brush is passed below, so only the stroke is drawn.
            pathFigure.IsClosed = false;
            pathFigureCollection.Add(pathFigure);
            pathGeometry.Figures = pathFigureCollection;

            return CreateDrawingVisual.Geometry(pathGeometry, null, pen);
        }

        /// <summary>
        /// Traces point0 to point1 to point2 to point3 in that order, and IsClosed adds the fourth
        /// edge back to point0. Corners passed out of order produce a self-crossing outline.
        /// </summary>
        public static DrawingVisual Polygon(Point point0, Point point1, Point point2, Point point3, Brush brush, Pen pen)
        {
            PathFigure pathFigure = new PathFigure();
            LineSegment pathSegment = new LineSegment();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            PathGeometry pathGeometry = new PathGeometry();
            pathFigure.StartPoint = point0;

            pathSegment = new LineSegment();
            pathSegment.Point = point1;
            pathSegmentCollection.Add(pathSegment);

            pathSegment = new LineSegment();
            pathSegment.Point = point2;
            pathSegmentCollection.Add(pathSegment);

            pathSegment = new LineSegment();
            pathSegment.Point = point3;
            pathSegmentCollection.Add(pathSegment);

            pathFigure.Segments = pathSegmentCollection;
            pathFigure.IsClosed = true;
            pathFigureCollection.Add(pathFigure);
            pathGeometry.Figures = pathFigureCollection;

            return CreateDrawingVisual.Geometry(pathGeometry, brush, pen);
        }

        /// <summary>
        /// This is the drawing step the two path builders share. It accepts any Geometry, so
        /// callers can also pass shapes this class does not build.
        /// </summary>
        public static DrawingVisual Geometry(System.Windows.Media.Geometry geometry, Brush brush, Pen pen)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawGeometry(brush, pen, geometry);
            drawingContext.Close();
            return drawingVisual;
        }
    }
}
