/*
 * Holds the editor's shared selection and view settings in one process-wide instance. It also
 * turns a mouse position into a wall, snap point or overlay selection on the cell under the
 * cursor. Each Select method reads HoveredTile and TileSize, so HoveredTile must already name the
 * cell under the mouse. The mouse position must be in the same pixel space, where cell (X, Y)
 * spans X*TileSize to (X+1)*TileSize. When no region matches, the wall and snap point selections
 * keep their previous values.
 */
using Microsoft.Xna.Framework;
using Sledgemapper.Shared.Entities;
using System;
using AsyncAwaitBestPractices;

namespace Sledgemapper {
    public sealed class State {
        /// <summary>
        /// Created eagerly at type initialisation; the private constructor makes it the only
        /// instance.
        /// </summary>
        private static readonly State instance = new State();

        public Guid SessionId { get; internal set; }

        public Tile SelectedTile { get; set; }
        public Tile HoveredTile { get; set; }
        public Wall SelectedWall { get; set; }
        public Overlay SelectedOverlay { get; set; }
        public SnapPoint SelectedSnapPoint { get; set; }
        public Note SelectedNote { get; set; }
        public int TileSize { get; set; }
        public string CurrentTileId { get; set; }
        public string CurrentWallId { get; set; }
        public string CurrentOverlayId { get; set; }
        public SnapPoint LineStart { get; internal set; }
        public float LineWidth { get; internal set; }
        public Vector3 ViewportCenter { get; set; }
        public InsertMode InsertMode { get; set; }
        public bool ShowCellNumbers { get; set; }
        public string CampaignName { get; set; }
        public Guid CampaignId { get; internal set; }
        public string MapName { get; internal set; }
        public Guid MapId { get; internal set; }

        /// <summary>
        /// Every selection starts at cell (1, 1) and the current ids start as empty strings, so
        /// these properties are non-null before any input arrives.
        /// </summary>
        private State() {
            CurrentTileId = "";
            CurrentWallId = "";
            CurrentOverlayId = "";

            SelectedTile = new Tile() {
                X = 1,
                Y = 1,
            };

            HoveredTile = new Tile() {
                X = 1,
                Y = 1,
            };

            SelectedWall = new Wall() {
                X = 1,
                Y = 1,
            };

            SelectedOverlay = new Overlay() {
                X = 1,
                Y = 1,
            };

            SelectedNote = new Note() {
                X = 1,
                Y = 1,
            };

            SelectedSnapPoint = new SnapPoint() {
                X = 1,
                Y = 1,
                Index = 1
            };

            TileSize = 30;
            LineWidth = 1;
            ViewportCenter = new Vector3(0, 0, 0);
        }

        public static State Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Splits the hovered cell into four triangles meeting at its centre p5: left and right
        /// pick vertical walls (Rotation 1), top and bottom pick horizontal ones (Rotation 0).
        /// Right and bottom walls are stored on the neighbouring cell (X+1 or Y+1). Example:
        /// TileSize 30, hovered (2, 3), mouse (62, 105) lies in p1 (60, 90), p5 (75, 105), p2 (60,
        /// 120), giving wall (2, 3) Rotation 1.
        /// </summary>
        public void SelectClosestWall(Point mousePosition) {
            Point p1 = new Point(HoveredTile.X * TileSize, HoveredTile.Y * TileSize);
            Point p2 = new Point(HoveredTile.X * TileSize, HoveredTile.Y * TileSize + TileSize);
            Point p3 = new Point(HoveredTile.X * TileSize + TileSize, HoveredTile.Y * TileSize);
            Point p4 = new Point(HoveredTile.X * TileSize + TileSize, HoveredTile.Y * TileSize + TileSize);
            Point p5 = new Point(HoveredTile.X * TileSize + TileSize / 2, HoveredTile.Y * TileSize + TileSize / 2);

            // Tests run in this order, so a point two triangles could accept goes to the first. A
            // mouse outside the cell matches none and SelectedWall is left unchanged.
            if (Utils.PointInTri(mousePosition, p1, p5, p2)) {
                SelectedWall.X = HoveredTile.X;
                SelectedWall.Y = HoveredTile.Y;
                SelectedWall.Rotation = 1;
            }
            else if (Utils.PointInTri(mousePosition, p3, p4, p5)) {
                SelectedWall.X = HoveredTile.X + 1;
                SelectedWall.Y = HoveredTile.Y;
                SelectedWall.Rotation = 1;
            }
            else if (Utils.PointInTri(mousePosition, p1, p3, p5)) {
                SelectedWall.X = HoveredTile.X;
                SelectedWall.Y = HoveredTile.Y;
                SelectedWall.Rotation = 0;
            }
            else if (Utils.PointInTri(mousePosition, p2, p5, p4)) {
                SelectedWall.X = HoveredTile.X;
                SelectedWall.Y = HoveredTile.Y + 1;
                SelectedWall.Rotation = 0;
            }
        }

        /// <summary>
        /// Compares squared distances to avoid a square root; the test is strict. Example: (0, 0)
        /// to (3, 4) gives 25, inside for d 6 (36) but not for d 5 (25).
        /// </summary>
        public bool CheckDistance(Point p1, Point p2, float d) {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y) < d * d;
        }

        public void SelectClosestSnapPoint(Point mousePosition) {
            // Integer division: TileSize 30 gives 7. Corners and edge midpoints are 15 pixels
            // apart, and the centre is 15 from each midpoint, so at this size no two circles
            // overlap and check order never decides.
            int RADIUS = TileSize / 4;

            // A corner is stored as Index 1 of the cell whose top-left corner it is, so the other
            // three corners shift X and/or Y by one.
            if (CheckDistance(mousePosition, new Point(HoveredTile.X * TileSize, HoveredTile.Y * TileSize), RADIUS)) {
                // Each match assigns a new SnapPoint instead of editing the old one, so a
                // reference taken earlier still holds the previous point.
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X,
                    Y = HoveredTile.Y,
                    Index = 1
                };
            }
            else if (CheckDistance(mousePosition, new Point(HoveredTile.X * TileSize + TileSize / 2, HoveredTile.Y * TileSize + TileSize / 2), RADIUS)) {
                // The cell centre is the only point given Index 4.
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X,
                    Y = HoveredTile.Y,
                    Index = 4
                };
            }
            else if (CheckDistance(mousePosition, new Point((HoveredTile.X + 1) * TileSize, HoveredTile.Y * TileSize), RADIUS)) {
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X + 1,
                    Y = HoveredTile.Y,
                    Index = 1
                };
            }
            else if (CheckDistance(mousePosition, new Point((HoveredTile.X + 1) * TileSize, (HoveredTile.Y + 1) * TileSize), RADIUS)) {
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X + 1,
                    Y = HoveredTile.Y + 1,
                    Index = 1
                };
            }
            else if (CheckDistance(mousePosition, new Point(HoveredTile.X * TileSize, (HoveredTile.Y + 1) * TileSize), RADIUS)) {
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X,
                    Y = HoveredTile.Y + 1,
                    Index = 1
                };
            }
            else if (CheckDistance(mousePosition, new Point(HoveredTile.X * TileSize, HoveredTile.Y * TileSize + TileSize / 2), RADIUS)) {
                // Edge midpoints use Index 3 for vertical edges and Index 2 for horizontal ones.
                // On the far side they belong to the cell to the right or below, as the last two
                // branches show.
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X,
                    Y = HoveredTile.Y,
                    Index = 3
                };
            }
            else if (CheckDistance(mousePosition, new Point(HoveredTile.X * TileSize + TileSize / 2, HoveredTile.Y * TileSize), RADIUS)) {
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X,
                    Y = HoveredTile.Y,
                    Index = 2
                };
            }
            else if (CheckDistance(mousePosition, new Point(HoveredTile.X * TileSize + TileSize, HoveredTile.Y * TileSize + TileSize / 2), RADIUS)) {
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X + 1,
                    Y = HoveredTile.Y,
                    Index = 3
                };
            }
            else if (CheckDistance(mousePosition, new Point(HoveredTile.X * TileSize + TileSize / 2, HoveredTile.Y * TileSize + TileSize), RADIUS)) {
                SelectedSnapPoint = new SnapPoint() {
                    X = HoveredTile.X,
                    Y = HoveredTile.Y + 1,
                    Index = 2
                };
            }
        }

        /// <summary>
        /// Marks the overlay as on a grid intersection when the mouse is within TileSize / 3 of a
        /// corner of the hovered cell. X and Y then move to the cell whose top-left is that corner.
        /// Corners are tried top-left, top-right, bottom-right, bottom-left, and the first hit
        /// wins. Otherwise the overlay stays on the hovered cell with Intersection false.
        /// </summary>
        public void SelectOverlay(Point mousePosition) {
            SelectedOverlay.X = HoveredTile.X;
            SelectedOverlay.Y = HoveredTile.Y;

            double xSQ = Math.Pow(mousePosition.X - (HoveredTile.X * TileSize), 2);
            double ySQ = Math.Pow(HoveredTile.Y * TileSize - mousePosition.Y, 2);
            double distance = Math.Sqrt(xSQ + ySQ);
            // TileSize / 3 is integer division: 30 gives 10, so a distance of 9.9 counts and 10
            // does not.
            if (distance < TileSize / 3) {
                SelectedOverlay.Intersection = true;
                return;
            }
            // ySQ is kept from the top edge, so this measures to the top-right corner.
            xSQ = Math.Pow(mousePosition.X - ((HoveredTile.X + 1) * TileSize), 2);
            distance = Math.Sqrt(xSQ + ySQ);
            if (distance < TileSize / 3) {
                SelectedOverlay.X = SelectedOverlay.X + 1;
                SelectedOverlay.Intersection = true;
                return;
            }

            // xSQ is kept from the right edge, so this measures to the bottom-right corner.
            ySQ = Math.Pow((HoveredTile.Y + 1) * TileSize - mousePosition.Y, 2);
            distance = Math.Sqrt(xSQ + ySQ);
            if (distance < TileSize / 3) {
                SelectedOverlay.X = SelectedOverlay.X + 1;
                SelectedOverlay.Y = SelectedOverlay.Y + 1;
                SelectedOverlay.Intersection = true;
                return;
            }

            xSQ = Math.Pow(mousePosition.X - (HoveredTile.X * TileSize), 2);
            ySQ = Math.Pow((HoveredTile.Y + 1) * TileSize - mousePosition.Y, 2);
            distance = Math.Sqrt(xSQ + ySQ);
            if (distance < TileSize / 3) {
                SelectedOverlay.Y = SelectedOverlay.Y + 1;
                SelectedOverlay.Intersection = true;
                return;
            }
            // X and Y still equal the hovered cell here, since only the returning branches shift
            // them.
            SelectedOverlay.Intersection = false;
        }
    }
}
