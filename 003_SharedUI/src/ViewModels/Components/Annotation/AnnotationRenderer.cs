using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Http;
using System.Threading.Tasks;
using Blazor.Extensions;
using Blazor.Extensions.Canvas.Canvas2D;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class AnnotationRenderer : IAnnotationRenderer, IDisposable
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly BECanvasComponent _canvas;
        private readonly bool _setCanvasSizeFromVideoRect;

        private RectangleF _videoRect;

        /// <summary>
        /// Current screen width of the video element.
        /// </summary>
        public int VideoElementWidth { get; set; }
        /// <summary>
        /// VideoRect specifies what section of the parent BECanvasComponent the annotation should be drawn on.
        /// The other subcomponents all have their coordinates specified using a scale of 0 to 1. To allow for
        /// annotations to only be drawn on part of a canvas (eg. the Video element) the coordinates for the other
        /// components need to be scaled to the dimensions of the VideoRect component.
        /// </summary>
        public RectangleF VideoRect
        {
            get => _videoRect;
            set
            {
                _videoRect = value;
                if (_setCanvasSizeFromVideoRect && _canvas != null && _jsRuntime != null)
                {
                    _ = _jsRuntime.InvokeVoidAsync("SetProperty", _canvas.CanvasReference, "width", _videoRect.Width);
                    _ = _jsRuntime.InvokeVoidAsync("SetProperty", _canvas.CanvasReference, "height", _videoRect.Height);
                }
            }
        }
        /// <summary>
        /// Specifies the area that will be reset to transparent black before rendering any annotations.
        /// This allows calling code to specify area of the canvas that should not be rendered (that
        /// is because it will be covered by some other media element). It is in the coordinates specified
        /// by the overall canvas (and not scaled by VideoRect)
        /// </summary>
        public RectangleF ClearRect { get; set; }
        /// <summary>
        /// Specifies the area within the Canvas that will be clipped (content outside of this area will
        /// not be rendered). It is in the coordinates specified by the overall canvas
        /// (and not scaled by VideoRect)
        /// </summary>
        public RectangleF ClippingRect { get; set; }
        /// <summary>
        /// The standard thickness for the drawn lines (before scaling). Default is 2.
        /// </summary>
        public int LineThickness { get; set; } = 2;
        /// <summary>
        /// The text size (in pixels before scaling). Default is 20.
        /// </summary>
        public int TextSize { get; set; } = 20;

        private Canvas2DContext _context;

        private IJSObjectReference _annotationCanvasModule;

        public AnnotationRenderer(IJSRuntime jsRuntime, BECanvasComponent canvas, bool setCanvasSizeFromVideoRect = false)
        {
            _jsRuntime = jsRuntime;
            _canvas = canvas;
            _setCanvasSizeFromVideoRect = setCanvasSizeFromVideoRect;

            _ = Task.Run(async () =>
            {
                if (_canvas != null)
                {
                    _context = await _canvas.CreateCanvas2DAsync();
                }

                _annotationCanvasModule = await _jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Selrodex.UnifiedClient.SharedUI/Components/Annotation/AnnotationCanvas.razor.js");
            });
        }

        /// <summary>Disposes of resources</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Disposes of resources</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }

        private PointF GetDrawingPoint(PointF point)
        {
            return new PointF(point.X * VideoRect.Width + VideoRect.X, point.Y * VideoRect.Height + VideoRect.Y);
        }

        private async Task<List<string>> SplitWordAsync(string word, float width)
        {
            var lines = new List<string>();
            if (word == null || word.Length == 0) // This case shouldn't happen
            {
                lines.Add("");
            }
            else if (_context != null)
            {
                string line = word[0].ToString();
                for (int i = 1; i < word.Length; i++)
                {
                    if ((await _context.MeasureTextAsync(line + word[i])).Width < width)
                    {
                        line += word[i];
                    }
                    else
                    {
                        lines.Add(line);
                        line = word[i].ToString();
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        private async Task<List<String>> SplitLineAsync(string line, float width)
        {
            var lines = new List<string>();
            if (_context != null && line != null)
            {
                string[] words = line.Split(" ");

                string currentLine = words[0];

                var splitWord = await SplitWordAsync(currentLine, width);
                if (splitWord.Count > 1)
                {
                    lines.AddRange(splitWord.Slice(0, splitWord.Count - 1));
                    currentLine = splitWord[^1];
                }

                for (int i = 1; i < words.Length; i++)
                {
                    string word = words[i];

                    if ((await _context.MeasureTextAsync(currentLine + " " + word)).Width < width)
                    {
                        currentLine += " " + word;
                    }
                    else if ((await _context.MeasureTextAsync(word)).Width <= width)
                    {
                        lines.Add(currentLine);
                        currentLine = word;
                    }
                    else
                    {
                        // The current word is too wide to fit on a single line so it will have to be split into multiple lines
                        currentLine += " " + word;
                        splitWord = await SplitWordAsync(currentLine, width);
                        if (splitWord.Count > 1)
                        {
                            lines.AddRange(splitWord.Slice(0, splitWord.Count - 1));
                            currentLine = splitWord[^1];
                        }
                    }
                }
                lines.Add(currentLine);
            }

            return lines;
        }

        private async Task DrawItemAsync(AnnotationItemDM item, int textSize)
        {
            if (_context != null)
            {
                string color = ColorTranslator.ToHtml(item.Color); // This returns the hex value of the color (#RRGGBB)
                await _context.SetStrokeStyleAsync(color);
                await _context.SetFillStyleAsync(color);

                switch (item.Type)
                {
                    case AnnotationTypeDM.Freehand:
                        var points = new List<PointF>();
                        foreach (PointF point in item.Points)
                        {
                            points.Add(GetDrawingPoint(point));
                        }
                        await _context.BeginPathAsync();
                        await _context.MoveToAsync(points[0].X, points[0].Y);
                        if (points.Count >= 3)
                        {
                            // Use quadratic curves to smooth the drawn line
                            for (int i = 1; i < points.Count - 2; i++)
                            {
                                float xc = (points[i].X + points[i + 1].X) / 2;
                                float yc = (points[i].Y + points[i + 1].Y) / 2;

                                await _context.QuadraticCurveToAsync(points[i].X, points[i].Y, xc, yc);
                            }
                            await _context.QuadraticCurveToAsync(points[^2].X, points[^2].Y, points[^1].X, points[^1].Y);
                        }
                        else if (points.Count > 1)
                        {
                            // Connect the first and second points
                            for (int i = 1; i < points.Count; i++)
                            {
                                await _context.LineToAsync(points[i].X, points[i].Y);
                            }
                        }
                        await _context.StrokeAsync();
                        break;

                    case AnnotationTypeDM.Line:
                        if (item.Points.Count == 2)
                        {
                            PointF point1 = GetDrawingPoint(item.Points[0]);
                            PointF point2 = GetDrawingPoint(item.Points[1]);
                            await _context.BeginPathAsync();
                            await _context.MoveToAsync(point1.X, point1.Y);
                            await _context.LineToAsync(point2.X, point2.Y);
                            await _context.StrokeAsync();
                        }
                        break;

                    case AnnotationTypeDM.Arrow:
                        if (item.Points.Count == 2)
                        {
                            PointF point1 = GetDrawingPoint(item.Points[0]);
                            PointF point2 = GetDrawingPoint(item.Points[1]);

                            float length = (float)Math.Sqrt(Math.Pow(point2.X - point1.X, 2) + Math.Pow(point2.Y - point1.Y, 2));
                            float headLength = length / 8.0f;

                            if (headLength > 0)
                            {
                                var unitVector = new PointF(point2.X - (point2.X - point1.X) / length * headLength, point2.Y - (point2.Y - point1.Y) / length * headLength);

                                double angle = Math.Atan2(point2.Y - point1.Y, point2.X - point1.X) + (Math.PI / 2);

                                var point3 = new PointF(unitVector.X + (float)Math.Cos(angle) * headLength, unitVector.Y + (float)Math.Sin(angle) * headLength);

                                var point4 = new PointF(unitVector.X - (float)Math.Cos(angle) * headLength, unitVector.Y - (float)Math.Sin(angle) * headLength);

                                await _context.BeginPathAsync();
                                await _context.MoveToAsync(point1.X, point1.Y);
                                await _context.LineToAsync(point2.X, point2.Y);
                                await _context.MoveToAsync(point3.X, point3.Y);
                                await _context.LineToAsync(point2.X, point2.Y);
                                await _context.LineToAsync(point4.X, point4.Y);
                                await _context.StrokeAsync();
                            }
                        }
                        break;

                    case AnnotationTypeDM.Rectangle:
                        if (item.Points.Count == 2)
                        {
                            PointF point1 = GetDrawingPoint(item.Points[0]);
                            PointF point2 = GetDrawingPoint(item.Points[1]);
                            await _context.BeginPathAsync();
                            await _context.MoveToAsync(point1.X, point1.Y);
                            await _context.LineToAsync(point2.X, point1.Y);
                            await _context.LineToAsync(point2.X, point2.Y);
                            await _context.LineToAsync(point1.X, point2.Y);
                            await _context.ClosePathAsync();
                            await _context.StrokeAsync();
                        }
                        break;

                    case AnnotationTypeDM.Circle:
                        if (item.Points.Count == 2)
                        {
                            PointF point1 = GetDrawingPoint(item.Points[0]);
                            PointF point2 = GetDrawingPoint(item.Points[1]);
                            var center = new PointF(point1.X + ((point2.X - point1.X) / 2.0f), point1.Y + ((point2.Y - point1.Y) / 2.0f));

                            float radiusX = Math.Abs(center.X - point1.X);
                            float radiusY = Math.Abs(center.Y - point1.Y);
                            await _context.BeginPathAsync();
                            await _context.EllipseAsync(center.X, center.Y, radiusX, radiusY, 0, 0, 2 * Math.PI);
                            await _context.StrokeAsync();
                        }
                        break;
                    case AnnotationTypeDM.Text:
                        await _context.BeginPathAsync();
                        // Write the text with the specified size in the the specified color
                        if (item.Points.Count == 1 && !string.IsNullOrWhiteSpace(item.Text))
                        {
                            string[] lines = item.Text.Split("\n");
                            PointF drawingPt = GetDrawingPoint(item.Points[0]);
                            float maxLineWidth = (1.0f - item.Points[0].X) * VideoRect.Width; // Max line width should not go over the canvas width

                            foreach (string line in lines)
                            {
                                // SplitLine splits the line into multiple lines that all have a width no larger than maxLineWidth
                                List<string> splitLines = await SplitLineAsync(line, maxLineWidth);
                                foreach (string splitLine in splitLines)
                                {
                                    // NOTE: textBaseline and textAlign have been set to be "hanging" and "left" respectfully
                                    // This way the text will always start at Points[0] and grow to the right and down.
                                    // The origin of the text is the upper left corner
                                    await _context.FillTextAsync(splitLine, drawingPt.X, drawingPt.Y);
                                    drawingPt.Y += textSize;
                                }
                            }
                        }
                        break;

                    default:
                        // Default will not render anything
                        // This includes
                        // AnnotationTypeDM.NoAnnotation
                        break;
                }
            }
        }
        public async Task<string> GetDataURLAsync(string type = "image/jpeg", float quality = 1.0f)
        {
            return (_canvas != null && _annotationCanvasModule != null)
                ? await _annotationCanvasModule.InvokeAsync<string>("ToDataURL", _canvas.CanvasReference, type, quality) ?? string.Empty
                : string.Empty;
        }
        public async Task<string> GetBlobURLAsync(string type = "image/jpeg", float quality = 1.0f)
        {
            return (_canvas != null && _annotationCanvasModule != null)
                ? await _annotationCanvasModule.InvokeAsync<string>("ToBlobURL", _canvas.CanvasReference, type, quality) ?? string.Empty
                : string.Empty;
        }
        public async Task DrawURLAsync(string url)
        {
            try
            {
                if (_canvas != null && _annotationCanvasModule != null)
                {
                    await _annotationCanvasModule.InvokeAsync<string>("DrawURL", _canvas.CanvasReference, url);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        public async Task DrawImageAsync(IJSObjectReference image)
        {
            try
            {
                if (_canvas != null && _annotationCanvasModule != null)
                {
                    await _annotationCanvasModule.InvokeAsync<string>("DrawImage", _canvas.CanvasReference, image);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public async Task DrawAnnotationSetAsync(AnnotationSetDM set, AnnotationItemDM item)
        {
            if (_context != null)
            {
                float scale = 1.0f;
                if (VideoElementWidth != 0)
                {
                    scale = VideoRect.Width / VideoElementWidth; // Amount by which the draw geometries would need to be scaled to look appropriate
                }

                int scaledTextSize = (int)Math.Round(TextSize * scale);
                // Set any default formatting before going through each of the items in the AnnotationSet
                await _context.SaveAsync();
                await _context.SetFontAsync($"{scaledTextSize}px sans-serif");
                await _context.SetTextAlignAsync(TextAlign.Left);
                await _context.SetTextBaselineAsync(TextBaseline.Hanging);
                await _context.SetLineWidthAsync(LineThickness * scale);
                await _context.SetLineCapAsync(LineCap.Round);
                await _context.SetLineJoinAsync(LineJoin.Round);

                await _context.BeginBatchAsync();

                if (ClearRect.Width != 0 && ClearRect.Height != 0)
                {
                    await _context.ClearRectAsync(ClearRect.X, ClearRect.Y, ClearRect.Width, ClearRect.Height);
                }
                if (ClippingRect.Width != 0 && ClippingRect.Height != 0)
                {
                    await _context.BeginPathAsync();
                    await _context.RectAsync(ClippingRect.X, ClippingRect.Y, ClippingRect.Width, ClippingRect.Height);
                    await _context.ClipAsync();
                }

                foreach (AnnotationUserDM user in set.Users)
                {
                    foreach (AnnotationItemDM annotationItem in user.Items)
                    {
                        await DrawItemAsync(annotationItem, scaledTextSize);
                    }
                }

                if (item != null)
                {
                    await DrawItemAsync(item, scaledTextSize);
                }

                await _context.EndBatchAsync();
                await _context.RestoreAsync();
            }
        }
    }
}
