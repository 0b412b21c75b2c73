/*
 * Data holders with public fields and no logic of their own, plus a small class tree that paints
 * DICOM annotation graphics onto a GDI+ Graphics. ScanTask numbers its instances from a static
 * counter. DicomGraphElement keeps its drawing settings in writable statics. Its helpers stroke
 * lines and ellipses twice, first with a wider solid black pen and then in the chosen color on
 * top. DicomGraphObject turns its flat coordinate array into a point marker, a polyline or an
 * ellipse, and DicomGraphText places a caption on a shaded backing from its box or anchor point.
 */
using System;
using MelnoRix.Entities;
using IMAPI2;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using DicomAnonymizer;

namespace MelnoRix
{
    public class PrintRequest
    {
        public string Template;
        public Dictionary<string, string> Data;
    }

    public class BackupRequest
    {
        public Dictionary<int, char[]> Data;
        public string Reason;
        public int Anonimize;
    }



    public class ScanRequest
    {
        public char Type;
        public int? LinkId;
        public int LinkKind;
        public int[] ProcedureIds;
        public bool ReadQR;
    }

    public class ScanFile
    {
        public string FilePath;
        public string QRData;
        public int JpegWidth;
        public int JpegHeight;
        public bool IsColor;
        public string Name;
        public int SeriesNumber;
    }

    public class ScanTask
    {
        /// <summary>
        /// The counter is shared by every ScanTask; each constructor takes the current value and
        /// then increments it, so tasks get Ids 0, 1, 2 in creation order within the process.
        /// </summary>
        private static int _generator;
        public int Id { get; private set; }

        public AccessParam AccessParam;
        public FileType Type;
        public int? LinkId;
        public LinkKind LinkKind;
        public int[] ProcedureIds;
        public bool ReadQR;
        public List<ScanFile> Files;
        public ScanStatus Step;

        public ScanTask()
        {
            Id = _generator++;
            Files = new List<ScanFile>();
        }
    }

    /// <summary>
    /// DataAccess rewrites ServerUrl on a 302 reply, and ClientId and UserId from an AuthData reply
    /// header, so one instance carries that state from call to call.
    /// </summary>
    public class AccessParam
    {
        public string ServerUrl;    //server URL
        public string AuthString;
        public int ClientId;        //clientID (returned by the server)
        public int UserId;          //userID (returned by the server)
    }

    public class BurnProgress
    {
        public IDiscFormat2Data Data;
        public IDiscFormat2DataEventArgs Args;
    }





    public class DicomGraphLayer
    {
        public string Name;
        public string Description;
        public int Order;
    }

    public class DicomGraphGroup
    {
        public string Label;
        public string Description;
    }

    public abstract class DicomGraphElement
    {
        public static String DefaultFaceName = "Verdana";
        public static int FontSize = 14;

        /// <summary>
        /// These statics are shared and writable, so a change affects every element drawn
        /// afterwards.
        /// </summary>
        public static Color LineColor = Color.Yellow;
        public static int LineWidth = 2;
        public static Brush TextColor = Brushes.Yellow;
        public static Color AnchorLineColor = Color.FromArgb(255, 51, 176, 222);
        public static int SelectRadius = 4;

        public uint? GroupId;

        public abstract void Draw(Graphics graphics);

        /// <summary>
        /// Draws a plus-shaped marker whose arms reach SelectRadius + 1 pixels each way. With
        /// radius 4, a point at (100,50) gets lines from (95,50) to (105,50) and from (100,45) to
        /// (100,55). The last call passes a single point, which DrawLine has nothing to join to, so
        /// it draws nothing.
        /// </summary>
        protected void DrawPoint(Graphics graphics, Point point)
        {
            var r = SelectRadius + 1;
            DrawLine(graphics, new Point[] { new Point(point.X - r, point.Y), new Point(point.X + r, point.Y) }, 2, LineColor, DashStyle.Solid);
            DrawLine(graphics, new Point[] { new Point(point.X, point.Y - r), new Point(point.X, point.Y + r) }, 2, LineColor, DashStyle.Solid);
            DrawLine(graphics, new Point[] { point }, 1, LineColor, DashStyle.Solid);
        }

        /// <summary>
        /// Joins the first count points in order as an open polyline; with fewer than two points,
        /// nothing is drawn. The black pass uses (int)(LineWidth * 1.5), which is 3 for LineWidth
        /// 2, and the points are walked once per pass.
        /// </summary>
        protected void DrawLine(Graphics graphics, IEnumerable<Point> points, int count, Color color, DashStyle style)
        {
            if (count < 1) return;
            for (int i = 0; i < 2; i++)
            {
                using var pen = new Pen(i == 0 ? Color.Black : color)
                {
                    Width = i == 0 ? (int)(LineWidth * 1.5) : LineWidth,
                    DashStyle = i == 0 ? DashStyle.Solid : style,
                    EndCap = LineCap.Round
                };
                Point? prevPoint = null;
                int n = 0;
                foreach (var p in points)
                {
                    n++;
                    if (n > count)
                        break;
                    if (prevPoint.HasValue)
                        graphics.DrawLine(pen, prevPoint.Value, p);
                    prevPoint = p;
                }
            }
        }

        protected void DrawEllipse(Graphics graphics, Point point0, Point point1, Color color)
        {
            for (int i = 0; i < 2; i++)
            {
                using var pen = new Pen(i == 0 ? Color.Black : color)
                {
                    Width = i == 0 ? (int)(LineWidth * 1.5) : LineWidth
                };
                graphics.DrawEllipse(pen, point0.X, point0.Y, point1.X - point0.X, point1.Y - point0.Y);
            }
        }

        /// <summary>
        /// Reads the first count points, so count must be at least 2. With four points, points 0
        /// and 1 end one axis and points 2 and 3 end the other. The ellipse is centred on the
        /// midpoint of 0 to 1, sized by the two axis lengths and turned to lie along 0 to 1. Any
        /// other count treats points 0 and 1 as box corners.
        /// </summary>
        protected void DrawEllipse(Graphics graphics, IEnumerable<Point> points, int count, Color color)
        {
            var buf = new PointF[count];
            int n = 0;
            foreach (var p in points)
            {
                buf[n] = p;
                n++;
                if (n >= count)
                    break;
            }
            var center = new PointF(buf[0].X + (buf[1].X - buf[0].X) / 2, buf[0].Y + (buf[1].Y - buf[0].Y) / 2);
            for (int i = 0; i < 2; i++)
            {
                using var pen = new Pen(i == 0 ? Color.Black : color)
                {
                    Width = i == 0 ? (int)(LineWidth * 1.5) : LineWidth
                };

                if (count == 4)
                {
                    graphics.TranslateTransform(center.X, center.Y);
                    // The angle in degrees is 90 minus the arctangent of dx/dy, or 0 for a level
                    // axis. An axis from (0,0) to (10,10) gives 45, and one from (0,0) to (0,10)
                    // gives 90, so the drawn width follows the axis.
                    var angle = (float)(buf[1].Y == buf[0].Y ? 0 : 90 - 180 * Math.Atan((buf[1].X - buf[0].X) / (buf[1].Y - buf[0].Y)) / Math.PI);
                    graphics.RotateTransform(angle);
                    var w = (float)Math.Sqrt((buf[1].X - buf[0].X) * (buf[1].X - buf[0].X) + (buf[1].Y - buf[0].Y) * (buf[1].Y - buf[0].Y));
                    var h = (float)Math.Sqrt((buf[3].X - buf[2].X) * (buf[3].X - buf[2].X) + (buf[3].Y - buf[2].Y) * (buf[3].Y - buf[2].Y));
                    graphics.DrawEllipse(pen, -w / 2, -h / 2, w, h);
                    // ResetTransform clears the whole transform, including any transform the
                    // caller had set before this call.
                    graphics.ResetTransform();
                }
                else
                    graphics.DrawEllipse(pen, buf[0].X, buf[0].Y, buf[1].X - buf[0].X, buf[1].Y - buf[0].Y);
            }
        }

        /// <summary>
        /// With a box, returns its left, centre or right x by alignment at its vertical middle, so
        /// box (10,20,100,40) centred gives (60,40). Without a box it returns the anchor, which
        /// must then be present.
        /// </summary>
        protected Point GetTextPoint(Point? anchorPoint, Rectangle? bounds, StringAlignment alignmentX)
        {
            if (bounds != null)
            {
                var result = new Point(bounds.Value.X, bounds.Value.Top + bounds.Value.Height / 2);
                if (alignmentX == StringAlignment.Center)
                    result.X = bounds.Value.Left + (bounds.Value.Width / 2);
                else if (alignmentX == StringAlignment.Far)
                    result.X = bounds.Value.Right;
                return result;
            }
            return new Point(anchorPoint.Value.X, anchorPoint.Value.Y);
        }

        /// <summary>
        /// Fills a half-transparent black rectangle 4 pixels wider than the measured text and draws
        /// the text 2 pixels in. The rectangle's top is the text point, or one text height higher
        /// when the anchor lies below that point. It shifts left by half or all of its width for
        /// centre or right alignment. A visible anchor with a box gets a dotted line to the backing
        /// corner whose x and y are each the nearer edge.
        /// </summary>
        protected void DrawText(Graphics graphics, string text, Point? anchorPoint, bool isAnchorVisible, Rectangle? bounds, StringAlignment alignmentX, Brush color)
        {
            if (String.IsNullOrEmpty(text))
                return;
            using var font = new Font(DefaultFaceName, FontSize);
            var point = GetTextPoint(anchorPoint, bounds, alignmentX);
            var stringSize = graphics.MeasureString(text, font);
            var dy = anchorPoint == null || anchorPoint.Value.Y <= point.Y ? 0 : -(int)stringSize.Height;
            var textBounds = new Rectangle(point.X, point.Y + dy, (int)stringSize.Width + 4, (int)stringSize.Height);
            if (alignmentX == StringAlignment.Center)
                textBounds.X = textBounds.X - textBounds.Width / 2;
            else if (alignmentX == StringAlignment.Far)
                textBounds.X = textBounds.X - textBounds.Width;
            using (var shade = new SolidBrush(Color.FromArgb(128, 0, 0, 0)))
                graphics.FillRectangle(shade, textBounds);
            graphics.DrawString(text, font, TextColor, textBounds.Left + 2, textBounds.Top);
            if (isAnchorVisible && anchorPoint != null && bounds != null)
                DrawLine(graphics, new Point[] { anchorPoint.Value, new Point(Math.Abs(anchorPoint.Value.X - textBounds.Left) < Math.Abs(anchorPoint.Value.X - textBounds.Right) ? textBounds.Left : textBounds.Right, Math.Abs(anchorPoint.Value.Y - textBounds.Top) < Math.Abs(anchorPoint.Value.Y - textBounds.Bottom) ? textBounds.Top : textBounds.Bottom) },
                    2, AnchorLineColor, DashStyle.Dot);
        }
    }

    public class DicomGraphObject : DicomGraphElement
    {
        public float[] Points;
        public DicomGraphType Type;
        public bool Filled;
        public String Units;

        public override void Draw(Graphics graphics)
        {
            switch (Type)
            {
                case DicomGraphType.POINT:
                    // Needs at least one x,y pair; here and below, coordinates are truncated to
                    // whole pixels.
                    if (Points.Length > 1)
                        DrawPoint(graphics, new Point((int)Points[0], (int)Points[1]));
                    break;
                case DicomGraphType.POLYLINE:
                case DicomGraphType.INTERPOLATED:
                    // Each pair of values is one vertex, and at least two vertices are needed; an
                    // odd last value is dropped by the halving.
                    if (Points.Length > 3)
                    {
                        var ps = new Point[Points.Length / 2];
                        for (int i = 0; i < ps.Length; i++)
                            ps[i] = new Point((int)Points[i * 2], (int)Points[i * 2 + 1]);
                        DrawLine(graphics, ps, ps.Length, LineColor, DashStyle.Solid);
                    }
                    break;
                case DicomGraphType.CIRCLE:
                    if (Points.Length > 3)
                    {
                        // Builds two axes from the first two points, with r half the distance
                        // between them. Points {10,10,30,30} give r of about 14.1 and axes from
                        // (10,24) to (30,24) and from (24,10) to (24,30). The result is a 20 by 20
                        // circle centred at (20,24) with angle 0.
                        var r = Math.Sqrt((Points[2] - Points[0]) * (Points[2] - Points[0]) + (Points[3] - Points[1]) * (Points[3] - Points[1])) / 2;
                        DrawEllipse(graphics, new Point[] {
                            new Point((int)Points[0],(int)(Points[1]+r)),
                            new Point((int)Points[2],(int)(Points[1]+r)),
                            new Point((int)(Points[0]+r),(int)Points[1]),
                            new Point((int)(Points[0]+r),(int)Points[3]) },
                            4, LineColor);
                    }
                    break;
                case DicomGraphType.ELLIPSE:
                    if (Points.Length > 3)
                    {
                        // Eight or more values are read as four axis end points; fewer values use
                        // the first two pairs as box corners. For {10,10,50,30} that gives rx 20
                        // and ry 10, axes from (10,20) to (50,20) and from (30,10) to (30,30), and
                        // a 40 by 20 ellipse centred at (30,20).
                        if (Points.Length > 7)
                            DrawEllipse(graphics, new Point[] {
                                new Point((int)Points[0],(int)Points[1]),
                                new Point((int)Points[2],(int)Points[3]),
                                new Point((int)Points[4],(int)Points[5]),
                                new Point((int)Points[6],(int)Points[7]) },
                                4, LineColor);
                        else
                        {
                            var rx = Math.Abs(Points[2] - Points[0]) / 2;
                            var ry = Math.Abs(Points[3] - Points[1]) / 2;
                            DrawEllipse(graphics, new Point[] {
                                new Point((int)Points[0],(int)(Points[1]+ry)),
                                new Point((int)Points[2],(int)(Points[1]+ry)),
                                new Point((int)(Points[0]+rx),(int)Points[1]),
                                new Point((int)(Points[0]+rx),(int)Points[3]) },
                                4, LineColor);
                        }
                    }
                    break;
            }
        }
    }

    public class DicomGraphText : DicomGraphElement
    {
        public string Text;
        public float[] BB;
        public String AlignBB;
        public String UnitsBB;
        public float[] AP;
        public bool VisibleAP;
        public String UnitsAP;

        public override void Draw(Graphics graphics)
        {
            if (String.IsNullOrEmpty(Text))
                return;
            // AlignBB must be set. It matches case-insensitively, with "center" giving centred,
            // "right" giving far and anything else giving left.
            var align = AlignBB.ToLower();
            var a = align == "center" ? StringAlignment.Center : (align == "right" ? StringAlignment.Far : StringAlignment.Near);
            // AP counts as an anchor only with two or more values, and BB counts as a box only
            // with four or more. The box corner is always the first pair and its size comes from
            // the absolute differences, so BB {50,40,10,20} gives a 40 by 20 box at (50,40).
            DrawText(graphics, Text,
                (AP != null && AP.Length > 1 ? new Point((int)AP[0], (int)AP[1]) : (Point?)null),
                VisibleAP,
                (BB != null && BB.Length > 3 ? new Rectangle((int)BB[0], (int)BB[1], (int)Math.Abs(BB[2] - BB[0]), (int)Math.Abs(BB[3] - BB[1])) : (Rectangle?)null),
                a, TextColor);
        }
    }

    public class DicomGraphReference
    {
        public string ClassUid;
        public string InstanceUid;
        public int FrameNumber;
    }

    public class DicomGraphItem
    {
        public string Layer;
        public List<DicomGraphReference> Images;
        public List<DicomGraphElement> Elements;
    }

    public class DicomAnnotations
    {
        public string SopInstanceUid;
        public string SeriesUid;
        public DateTime? CreationDate;
        public string CreatorName;
        public string ContentLabel;
        public string ContentDescription;
        public List<DicomGraphLayer> Layers;
        public Dictionary<uint, DicomGraphGroup> Groups;
        public List<DicomGraphItem> Items;
    }

    /// <summary>
    /// Inside namespace MelnoRix the name FileData binds to this class rather than
    /// Entities.FileData, so DataAccess writes Entities.FileData in full to reach the other type.
    /// </summary>
    public class FileData
    {
        public FileType FileType;
        public string FilePath;
        public string DicomUid;
        public bool Crypted;
    }

    public class EncounterData
    {
        public List<FileData> Files;
        public List<DicomAnnotations> Annotations;
    }

    public class BackupData
    {
        public ulong Size;
        public Dictionary<int, Dictionary<int, EncounterData>> Data;
        public string ViewerPath;
    }

    public class BackupList
    {
        public string Directory;
        public ulong Size;
        public bool HasDicoms;

        public List<FileData> Files;
        public string ViewerPath;
    }

    public class BackupParams
    {
        public AccessParam AccessParam;

        public string Reason;
        public Dictionary<int, FileType[]> Files;
        public SecurityProfileOptions Anonymize;
    }

    public class BurnParams
    {
        public BackupList BackupList;
        public string RecorderId;
        public string ClientName;
        public string VolumeLabel;
        public IMAPI_BURN_VERIFICATION_LEVEL Verification;
        public bool FullErase;
        public bool CloseMedia;
        public bool Eject;
    }

}
